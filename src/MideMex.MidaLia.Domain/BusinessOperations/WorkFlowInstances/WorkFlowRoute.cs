using System;
using System.ComponentModel.DataAnnotations.Schema;
using Volo.Abp.Domain.Entities;
using Volo.Abp.MultiTenancy;
using MideMex.MidaLia.SystemDictionaries.WorkFlows.WorkFlowInstances;

namespace MideMex.MidaLia.BusinessOperations.WorkFlowInstances;

/// <summary>
/// 工作流任务路由，工作流设计器到这里的连接
/// </summary>
public class WorkFlowRoute : Entity<Guid>, IMultiTenant
{
    /// <summary>
    /// 工作流任务信号ID
    /// </summary>
    public required Guid WorkFlowInstanceId { get; set; }
    /// <summary>
    /// 工作流当前节点ID
    /// </summary>
    [ForeignKey(nameof(WorkFlowNodeTask))]
    public Guid? CurrentWorkFlowNodeId { get; set; }
    /// <summary>
    /// 工作流下一个任务节点ID
    /// </summary>
    public required Guid NextWorkFlowNodeId { get; set; }
    /// <summary>
    /// 激活方式
    /// </summary>
    public required ActivationType ActivationType { get; set; }
    /// <summary>
    /// 租户ID
    /// </summary>
    public Guid? TenantId { get; set; }
}
