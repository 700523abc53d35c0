/*
 * Workflow node states: in progress, waiting to finish, awaiting automatic execution, or finished.
 */
using System.ComponentModel;

namespace MideMex.MidaLia.SystemDictionaries.WorkFlows.WorkFlowInstances;

/// <summary>
/// 流程节点状态
/// </summary>
[Description("流程节点状态")]
public enum WorkFlowNodeStatus
{
    [Description("进行中")]
    Processing,

    [Description("等待结束")]
    AwaitFinish,

    [Description("待自动执行")]
    AutoExecuted,

    [Description("结束")]
    Finished
}
