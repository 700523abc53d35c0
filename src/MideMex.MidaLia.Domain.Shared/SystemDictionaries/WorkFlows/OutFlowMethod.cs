/*
 * How a node flows onward: when any or all finish, to a node chosen in the task, by proportional
 * vote, not at all, automatically, or as designed.
 */
using System.ComponentModel;

namespace MideMex.MidaLia.SystemDictionaries.WorkFlows;

/// <summary>
/// 流出方式
/// </summary>
[Description("流出方式")]
public enum OutFlowMethod
{
    [Description("任一完成")]
    Any,

    [Description("全部完成")]
    All,

    [Description("任务中选择流转节点")]
    Decentralized,

    [Description("按比例投票")]
    Vote,

    [Description("不流转")]
    Notflow,

    [Description("自动")]
    Automation,

    [Description("按设计流转")]
    FromDesign
}
