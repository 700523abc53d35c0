/*
 * Task assignment kinds: normal, assigned to a specific user, or circulated for reading.
 */
using System.ComponentModel;

namespace MideMex.MidaLia.SystemDictionaries.WorkFlows.WorkFlowInstances;

/// <summary>
/// 分配任务类型
/// </summary>
[Description("分配任务类型")]
public enum AssignTaskType
{
    [Description("普通")]
    Normal,

    [Description("指定用户")]
    AssignToUser,

    [Description("传阅")]
    Circulate
}
