/*
 * Event payload naming the assigned task that finished.
 */
using System;

namespace MideMex.MidaLia.BusinessOperations.WorkFlowInstances.WorkFlowEvents;

public class WorkFlowFinishTaskEvent
{
    public Guid AssignTaskId { get; set;  }
}
