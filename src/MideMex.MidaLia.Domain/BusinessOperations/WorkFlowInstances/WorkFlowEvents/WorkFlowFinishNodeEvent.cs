/*
 * Event payload naming, by id, the node task that finished.
 */
using System;

namespace MideMex.MidaLia.BusinessOperations.WorkFlowInstances.WorkFlowEvents;

public class WorkFlowFinishNodeEvent
{
    public Guid NodeTaskId { get; set; }
}
