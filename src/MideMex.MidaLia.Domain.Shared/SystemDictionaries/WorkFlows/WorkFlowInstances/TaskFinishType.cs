/*
 * How a task was finished: normally, forced, sent back, or by jumping to another node.
 */
using System.ComponentModel;

namespace MideMex.MidaLia.SystemDictionaries.WorkFlows.WorkFlowInstances;

/// <summary>
/// 任务完成方式
/// </summary>
[Description("任务完成方式")]
public enum TaskFinishType
{
    [Description("正常")]
    Normal,

    [Description("强制")]
    Force,

    [Description("退回")]
    GoBack,

    [Description("跳转")]
    GoTo
}
