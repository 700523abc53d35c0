/*
 * Transient local handler for task-finish events. It returns a completed task without reading the
 * event.
 */
using System.Threading.Tasks;
using Volo.Abp.DependencyInjection;
using Volo.Abp.EventBus;

namespace MideMex.MidaLia.BusinessOperations.WorkFlowInstances.WorkFlowEvents;

public class WorkFlowFinishTaskHandler : ILocalEventHandler<WorkFlowFinishTaskEvent>, ITransientDependency
{
    public Task HandleEventAsync(WorkFlowFinishTaskEvent eventData)
    {
        return Task.CompletedTask;
    }
}
