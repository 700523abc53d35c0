/*
 * Event payload carrying the id of an assigned workflow task.
 */
using System;

namespace MideMex.MidaLia.BusinessOperations.WorkFlowInstances.WorkFlowEvents;

/// <summary>
/// 工作流任务委派间事件
/// </summary>
public class WorkFlowAssignTaskEvent
{
    public Guid AssignTaskId { get; set; }
}
