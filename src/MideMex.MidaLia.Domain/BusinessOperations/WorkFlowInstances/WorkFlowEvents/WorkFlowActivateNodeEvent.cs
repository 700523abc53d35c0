/*
 * Event payload naming, by id, the node task that was activated.
 */
using System;

namespace MideMex.MidaLia.BusinessOperations.WorkFlowInstances.WorkFlowEvents;

public class WorkFlowActivateNodeEvent
{
    public Guid NodeTaskId { get; set; }
}
