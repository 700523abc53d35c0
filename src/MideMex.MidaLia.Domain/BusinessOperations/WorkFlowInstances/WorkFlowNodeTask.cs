using JetBrains.Annotations;
using System;
using Volo.Abp.Domain.Entities;
using Volo.Abp.MultiTenancy;
using MideMex.MidaLia.SystemDictionaries.WorkFlows.WorkFlowInstances;

namespace MideMex.MidaLia.BusinessOperations.WorkFlowInstances;

/// <summary>
/// 节点任务 记录流程实例中每个节点的执行信息。
/// </summary>
public class WorkFlowNodeTask : Entity<Guid>, IMultiTenant
{
    /// <summary>
    /// 所属流程实例ID
    /// </summary>
    public required Guid WorkFlowInstanceId { get; set; }
    /// <summary>
    /// 对应流程定义中的节点ID
    /// </summary>
    public required Guid WorkFlowNodeId { get; set; }
    /// <summary>
    /// 节点名称（冗余存储，方便查询）
    /// </summary>
    public required string WorkFlowNodeTitle { get; set; }
    /// <summary>
    /// 关联的业务数据ID（业务实例）
    /// </summary>
    public required Guid BusinessDataId { get; set; }
    /// <summary>
    /// 业务页面ID（前端路由或页面标识）
    /// </summary>
    public required Guid BusinessPageId { get; set; }
    /// <summary>
    /// 查看页面ID，用于只读查看
    /// </summary>
    public required Guid BusinessViewId { get; set; }
    /// <summary>
    /// 节点状态：等待中/进行中/结束/跳过 
    /// </summary>
    public WorkFlowNodeStatus WorkFlowNodeStatus { get; set; }
    /// <summary>
    /// 本节点被顶替产生的下一个节点ID
    /// </summary>
    public Guid? NextNodeId { get; set; }
    /// <summary>
    /// 节点激活时间（进入该节点）
    /// </summary>
    public DateTime ActivationTime { get; set; }
    /// <summary>
    /// 节点完成时间
    /// </summary>
    public DateTime? FinishTime { get; set; }
    /// <summary>
    /// 租户ID
    /// </summary>
    [CanBeNull]
    public Guid? TenantId { get; set; }
}
