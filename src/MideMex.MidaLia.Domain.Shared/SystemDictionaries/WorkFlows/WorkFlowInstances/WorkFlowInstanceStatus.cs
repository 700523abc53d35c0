/*
 * Workflow instance states: draft, in progress, frozen, closed or finished, each with a Chinese
 * description.
 */
using System.ComponentModel;

namespace MideMex.MidaLia.SystemDictionaries.WorkFlows.WorkFlowInstances;

/// <summary>
/// 流程实例状态
/// </summary>
[Description("流程实例状态")]
public enum WorkFlowInstanceStatus
{
    [Description("草稿")]
    Draft,

    [Description("进行中")]
    Processing,

    [Description("冻结")]
    Frozen,

    [Description("关闭")]
    Close,

    [Description("已完成")]
    Finish
}
