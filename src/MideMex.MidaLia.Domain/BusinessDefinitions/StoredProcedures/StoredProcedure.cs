using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;
using MideMex.MidaLia.BusinessDefinitions.ApplicationModules;
using MideMex.MidaLia.BusinessDefinitions.DataSources;
using MideMex.MidaLia.Conditions;

namespace MideMex.MidaLia.BusinessDefinitions.StoredProcedures;

/// <summary>
/// 存储过程
/// </summary>
public class StoredProcedure:FullAuditedAggregateRoot<Guid>,IHasDataSource,IMultiTenant, IMustHaveAppModule
{
    /// <summary>
    /// 标题
    /// </summary>
    public required string Title { get; set; }

    /// <summary>
    /// 名称
    /// </summary>
    public required string Name { get; set; }

    /// <summary>
    /// 参数集
    /// </summary>
    public List<DefinitionParameter> Parameters { get; set; } = new List<DefinitionParameter>();

    /// <summary>
    /// 数据源Id
    /// </summary>
    public Guid DataSourceId { get; set; }

    /// <summary>
    /// 业务库Id
    /// </summary>
    public Guid DataModuleId { get; set; }

    /// <summary>
    /// 租户Id
    /// </summary>
    public Guid? TenantId { get; set; }

    /// <summary>
    /// Non-nullable and required by IMustHaveAppModule, so every stored procedure belongs to
    /// exactly one application module, while TenantId may be null for host-level rows.
    /// </summary>
    public Guid AppModuleId { get; set; }
}
