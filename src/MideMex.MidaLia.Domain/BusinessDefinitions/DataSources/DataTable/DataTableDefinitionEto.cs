using System;
using System.Collections.Generic;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.Domain.Entities.Events.Distributed;
using Volo.Abp.EventBus;
using Volo.Abp.MultiTenancy;
using MideMex.MidaLia.BusinessDefinitions.ApplicationModules;

namespace MideMex.MidaLia.BusinessDefinitions.DataSources.DataTable;

/// <summary>
/// The EventName string is the name used on the distributed event bus. Renaming the class keeps
/// that name, but editing the string changes the name subscribers match on. Fields travel inline in
/// DataTableFields, which starts as an empty list rather than null.
/// </summary>
[EventName("MideMex.MidaLia.DataTableDefinition")]
public class DataTableDefinitionEto
    : EntityEto<Guid>,  IHasDataModule,
    IHasDataSource, IMultiTenant, IMustHaveAppModule
{
    /// <summary>
    /// 表名 
    /// </summary>
    public string Title { get; set; } = string.Empty;
    /// <summary>
    /// 表代码 
    /// </summary>
    public string Code { get; set; } = string.Empty;
    /// <summary>
    /// 是否参与辅助代码生成（Dto、BLL、MVC）
    /// </summary>
    public bool IsDataView { get; set; }
    /// <summary>
    /// 是否为业务表
    /// </summary>
    public bool IsBusinessTable { get; set; }
    /// <summary>
    /// 是否为流程表
    /// </summary>
    public bool IsWorkFlowTable { get; set; }= false;
    /// <summary>
    /// 表模块类型
    /// </summary>
    public Guid DataTableModuleId { get; set; }
    /// <summary>
    /// 表字段
    /// </summary>
    public List<DataTableFieldEto> DataTableFields { get; set; } = new();
    /// <summary>
    /// 排序
    /// </summary>
    public int SortNo { get; set; }
    /// <summary>
    /// 是否参与导入导出
    /// </summary>
    public bool IsImport { get; set; }
    /// <summary>
    /// 数据源
    /// </summary>
    public Guid DataSourceId { get; set; }
    /// <summary>
    /// 数据模块
    /// </summary>
    public Guid DataModuleId { get; set; }
    /// <summary>
    /// 租户区分
    /// </summary>
    public Guid? TenantId { get; set; }
    /// <summary>
    /// 应用模块标识
    /// </summary>
    public Guid AppModuleId { get; set; }
    /// <summary>
    /// Defaults to an empty string, never null, so consumers can read it without a null check even
    /// when it is not set.
    /// </summary>
    public string ModuleName { get; set; } = string.Empty;
}
