using Volo.Abp.Data;
using MideMex.MidaLia.Operators;
using MideMex.MidaLia.SystemDictionaries.WorkFlows;
using MideMex.MidaLia.SystemDictionaries.WorkFlows.WorkFlowInstances;

namespace MideMex.MidaLia.BusinessDefinitions.WorkFlows;

/// <summary>
/// 工作流节点
/// </summary>
public class WorkFlowNode: Volo.Abp.Domain.Entities.Entity<Guid> ,IHasExtraProperties
{
    public WorkFlowNode()
    {
        // Must be created before SetDefaultsForExtraProperties, which writes into this dictionary.
        // The setter is protected, so only this type or derived types can replace it.
        ExtraProperties = new();
        // Fills in defaults for any extra properties configured for this entity type, so a new
        // node has them before a caller sets anything.
        this.SetDefaultsForExtraProperties();
    }
    /// <summary>
    /// 标题
    /// </summary>
    public required string Title { get; set; }

    /// <summary>
    /// 编码
    /// </summary>
    public required string Code { get; set; }

    /// <summary>
    /// 流程节点类型
    /// </summary>
    public required WorkFlowNodeType WorkFlowNodeType { get; set; }

    /// <summary>
    /// 流入方式
    /// </summary>
    public InFlowMethod InFlowMethod { get; set; }

    /// <summary>
    /// 流出方式
    /// </summary>
    public OutFlowMethod OutFlowMethod { get; set; }

    /// <summary>
    /// 额外属性
    /// </summary>
    public ExtraPropertyDictionary ExtraProperties { get; protected set; }

    /// <summary>
    /// 是否等待响应
    /// </summary>
    public bool? IsWaitingResponse { get; set; }

    /// <summary>
    /// 任务分配方式
    /// </summary>
    public TaskAllocationMethod TaskAllocationMethod { get; set; }

    /// <summary>
    /// 成功率
    /// </summary>
    public int? DecisionMakingRate { get; set; }

    /// <summary>
    /// 嵌套工作流Id
    /// </summary>
    public Guid? SubWorkFlowId { get; set; }

    /// <summary>
    /// 嵌套工作流数据Id
    /// </summary>
    public Guid? SubDataId { get; set; }

    /// <summary>
    /// 执行者
    /// </summary>
    public SysOperator Executor { get; set; }

    /// <summary>
    /// 通知接收者
    /// </summary>
    public SysOperator NotificationRecipient { get; set; }

    /// <summary>
    /// 决策项
    /// </summary>
    public Dictionary<string, bool> DecisionItems { get; set; }

    /// <summary>
    /// 功能按钮
    /// </summary>
    public virtual ICollection<WorkFlowNodeButton> WorkFlowNodeButtons { get; set; }
}
