using System;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;
using MideMex.MidaLia.BusinessDefinitions.ApplicationModules;

namespace MideMex.MidaLia.BusinessDefinitions.DataSources.DataModule;

/// <summary>
/// Groups tables under one data source through DataSourceDefinitionId. It also must have an app
/// module, so AppModuleId is non-nullable.
/// </summary>
public class DataTableModule : FullAuditedAggregateRoot<Guid>, IMultiTenant, IMustHaveAppModule
{
    /// <summary>
    /// 标题
    /// </summary>
    public required string Title { get; set; }
    /// <summary>
    /// 自动处理时所有表的统一前缀
    /// </summary>
    public string? Prefix { get; set; }
    /// <summary>
    /// 数据库类型
    /// </summary>
    public Guid DataSourceDefinitionId { get; set; }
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
}
