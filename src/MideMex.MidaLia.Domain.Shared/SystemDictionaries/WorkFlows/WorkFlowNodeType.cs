/*
 * Workflow node kinds: start, normal, sub-process, automated task and end.
 */
using System.ComponentModel;

namespace MideMex.MidaLia.SystemDictionaries.WorkFlows;

/// <summary>
/// 流程节点类型
/// </summary>
[Description("流程节点类型")]
public enum WorkFlowNodeType
{
    [Description("开始")]
    Start,

    [Description("普通")]
    Normal,

    [Description("子流程")]
    SubReview,

    [Description("自动任务")]
    AutomationTask,

    [Description("结束")]
    End
}
