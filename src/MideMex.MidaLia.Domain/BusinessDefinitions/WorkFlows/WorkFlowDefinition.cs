using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;
using MideMex.MidaLia.BusinessDefinitions.ApplicationModules;
using MideMex.MidaLia.PageDefinitions;

namespace MideMex.MidaLia.BusinessDefinitions.WorkFlows;

/// <summary>
/// 定义工作流
/// </summary>
public class WorkFlowDefinition: FullAuditedAggregateRoot<Guid>,IMultiTenant, IMustHaveAppModule
{
    /// <summary>
    /// 标题
    /// </summary>
    public required string Title { get; set; }

    /// <summary>
    /// 页面定义Id
    /// </summary>
    public required Guid PageDefinitionId { get; set; }

    /// <summary>
    /// 控件Id(表单)
    /// </summary>
    public required Guid ViewControlId { get; set; }

    /// <summary>
    /// 流程节点
    /// </summary>
    public virtual ICollection<WorkFlowNode> WorkFlowNodes { get; set; }

    /// <summary>
    /// 流程连线
    /// </summary>
    public virtual ICollection<WorkFlowLink> WorkFlowLinks { get; set; }

    /// <summary>
    /// 流程状态
    /// </summary>
    public virtual ICollection<WorkFlowStatus> WorkFlowStatuses { get; set; }

    /// <summary>
    /// 数据标题公式
    /// </summary>
    public required string TitleFormula { get; set; }

    /// <summary>
    /// 维护者
    /// </summary>
    public required Guid ManagerId { get; set; }

    /// <summary>
    /// 描述
    /// </summary>
    public string? Describe { get; set; }

    /// <summary>
    /// 是否允许数据重复发起
    /// </summary>
    public bool IsAllowDuplicates { get; set; }

    /// <summary>
    /// 流程通知
    /// </summary>
    public List<BindNotification> FlowNotifications { get; set; } = new List<BindNotification>();

    /// <summary>
    /// 租户Id
    /// </summary>
    public Guid? TenantId { get; set; }

    /// <summary>
    /// 应用模块Id
    /// </summary>
    public Guid AppModuleId { get; set; }
}
