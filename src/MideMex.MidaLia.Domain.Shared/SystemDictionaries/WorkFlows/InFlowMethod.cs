/*
 * When a workflow node is entered: after all of its parent nodes finish, or after any one of them
 * finishes.
 */
using System.ComponentModel;

namespace MideMex.MidaLia.SystemDictionaries.WorkFlows;

/// <summary>
/// 流入方式
/// </summary>
[Description("流入方式")]
public enum InFlowMethod
{
    [Description("所有父节点完成")]
    AllPassRequired,

    [Description("任一父节点完成")]
    AnyPassRequired
}
