/*
 * Event payload naming the workflow instance being started.
 */
using System;

namespace MideMex.MidaLia.BusinessOperations.WorkFlowInstances.WorkFlowEvents;

public class WorkFlowStartUpEvent
{
    public Guid InstanceId { get; set; }
}
