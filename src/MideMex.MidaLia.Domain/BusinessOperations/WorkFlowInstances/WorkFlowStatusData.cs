using JetBrains.Annotations;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Volo.Abp.Domain.Entities;
using Volo.Abp.MultiTenancy;

namespace MideMex.MidaLia.BusinessOperations.WorkFlowInstances;

/// <summary>
/// 工作流节点状态记录
/// </summary>
public class WorkFlowStatusData : Entity<Guid>, IMultiTenant
{
    /// <summary>
    /// 工作流实例ID
    /// </summary>
    public required Guid WorkFlowInstanceId { get; set; }
    /// <summary>
    /// 状态节点ID
    /// </summary>
    public required Guid WorkFlowStatusId { get; set; }
    /// <summary>
    /// 当前任务ID
    /// </summary>
    [ForeignKey(nameof(WorkFlowNodeTask))]
    public Guid? WorkFlowNodeTaskId { get; set; }

    /// <summary>
    /// 状态键（变量名）
    /// </summary>
    public required string Key { get; set; }
    /// <summary>
    /// 数据类型
    /// </summary>
    public DataType DataType { get; set; }
    /// <summary>
    /// 状态值（例如已执行节点的结果）
    /// </summary>
    public string? Value { get; set; }
    /// <summary>
    /// 租户ID
    /// </summary>
    [CanBeNull]
    public Guid? TenantId { get; set; }
}
