using System;
using System.ComponentModel.DataAnnotations;
using Volo.Abp.Domain.Entities;
using Volo.Abp.MultiTenancy;
using MideMex.MidaLia.SystemDictionaries.WorkFlows.WorkFlowInstances;

namespace MideMex.MidaLia.BusinessOperations.WorkFlowInstances;


///<summary>
///任务分配记录实体
///</summary>
public class WorkFlowAssignTask : Entity<Guid>, IMultiTenant
{
    /// <summary>
    /// 流程实例ID
    /// </summary>
    [Required]
    public required Guid WorkFlowInstanceId { get; set; }

    /// <summary>
    /// 业务节点实例ID
    /// </summary>
    [Required]
    public required Guid WorkFlowNodeTaskId { get; set; }

    /// <summary>
    /// 业务节点设计ID
    /// </summary>
    [Required]
    public required Guid WorkFlowNodeId { get; set; }

    /// <summary>
    /// 业务实体数据ID
    /// </summary>
    [Required]
    public required Guid BusinessDataId { get; set; }

    /// <summary>
    /// 业务页面ID,有可能业务页面会发生变化
    /// </summary>
    [Required]
    public required Guid BusinessPageId { get; set; }

    /// <summary>
    /// 业务视图ID，决定该页面那些信息可以被展示给领导
    /// </summary>
    [Required]
    public required Guid BusinessViewId { get; set; }

    /// <summary>
    /// 任务分配人ID
    /// </summary>
    [Required]
    public required Guid OwnerId { get; set; }

    /// <summary>
    /// Display name shown for OwnerId. It is required, so every assignment record carries a
    /// readable assigner name, and it is capped at 100 characters by MaxLength.
    /// </summary>
    [Required]
    [MaxLength(100)]
    public required string Owner { get; set; }

    /// <summary>
    /// 任务创建时间
    /// </summary>
    [Required]
    public required DateTime TaskStartTime { get; set; }

    /// <summary>
    /// 任务分配方式
    /// </summary>
    [Required]
    public AssignTaskType AssignTaskType { get; set; }

    /// <summary>
    /// 任务执行人ID，领取前为null
    /// </summary>
    public Guid? ExecutorId { get; set; }
    /// <summary>
    /// Display name for ExecutorId. Unlike Owner, it is nullable, so it can stay empty while no
    /// executor has claimed the task. When set, it is limited to 100 characters.
    /// </summary>
    [MaxLength(100)]
    public string? Executor { get; set; }
    /// <summary>
    /// 任务优先级，用于界面显示
    /// </summary>
    public int Priority { get; set; }

    /// <summary>
    /// 任务完成时间
    /// </summary>
    public DateTime? FinishTime { get; set; }

    /// <summary>
    /// 任务完成状态
    /// </summary>
    public bool IsFinished { get; set; }

    /// <summary>
    /// 任务完成方式
    /// </summary>
    public TaskFinishType? TaskFinishType { get; set; }

    /// <summary>
    /// 决策意见，当为决策节点时才有
    /// </summary>
    public string? DecisionOpinion { get; set; }

    /// <summary>
    /// 任务备注
    /// </summary>
    public string? Remark { get; set; }

    /// <summary>
    /// 租户ID
    /// </summary>
    public Guid? TenantId { get; set; }
}
