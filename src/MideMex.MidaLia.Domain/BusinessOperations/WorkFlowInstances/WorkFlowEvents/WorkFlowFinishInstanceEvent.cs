/*
 * Event payload naming the workflow instance that has finished.
 */
using System;

namespace MideMex.MidaLia.BusinessOperations.WorkFlowInstances.WorkFlowEvents;

/// <summary>
/// 工作流完成实例事件
/// </summary>
public class WorkFlowFinishInstanceEvent
{
    public Guid InstanceId { get; set; }
}
