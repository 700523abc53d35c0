using System;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;
using MideMex.MidaLia.BusinessDefinitions.ApplicationModules;
using MideMex.MidaLia.SystemDictionaries.DataSourceDefinitions;


namespace MideMex.MidaLia.BusinessDefinitions.DataSources.DataBase;

/// <summary>
/// Aggregate root scoped by tenant and app module. IMustHaveAppModule makes AppModuleId a
/// non-nullable Guid here, unlike the nullable one on ExternalApi. Port, credentials and database
/// name are required at construction but not range- or format-checked in this class.
/// </summary>
public class DataSourceDefinition : FullAuditedAggregateRoot<Guid>, IMultiTenant, IMustHaveAppModule
{
    /// <summary>
    /// 标题
    /// </summary>
    public required string Title { get; set; }
    /// <summary>
    /// 数据库类型
    /// </summary>
    public required DataBaseType DataBaseType { get; set; }
    /// <summary>
    /// 数据库地址
    /// </summary> 
    public required string ServerAddress { get; set; }
    /// <summary>
    /// 数据库端口
    /// </summary>
    public required int Port { get; set; }
    /// <summary>
    /// 数据库名
    /// </summary>
    public required string DataBaseName { get; set; }
    /// <summary>
    /// 用户名
    /// </summary>
    public required string UserName { get; set; }
    /// <summary>
    /// 密码
    /// </summary>
    public required string Password { get; set; }
    /// <summary>
    /// 排序
    /// </summary>
    public int SortNo { get; set; }
    /// <summary>
    /// 租户区分
    /// </summary>
    public Guid? TenantId { get; set; }
    /// <summary>
    /// 应用模块标识
    /// </summary>
    public Guid AppModuleId { get; set; }
    /// <summary>
    /// 是否为系统数据源
    /// </summary>
    public bool IsSystemDataBase { get; set; } = false;

}
