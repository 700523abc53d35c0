/*
 * Task assignment: Starting (random), the same handler as the previous node, or all handlers.
 */
using System.ComponentModel;

namespace MideMex.MidaLia.SystemDictionaries.WorkFlows;

/// <summary>
/// 任务分配方式
/// </summary>
[Description("任务分配方式")]
public enum TaskAllocationMethod
{
    [Description("随机分配")]
    Starting,

    [Description("同前一节点处理人")]
    AheadNode,

    [Description("全部处理人")]
    AllExecutors
}
