/*
 * When a workflow instance finishes, the handler looks up the node task recorded as the instance's
 * parent. If that task exists and is still open, it is finished through the workflow engine
 * manager.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.EventBus;
using MideMex.MidaLia.BusinessDefinitions.WorkFlows;
using MideMex.MidaLia.SystemDictionaries.WorkFlows.WorkFlowInstances;

namespace MideMex.MidaLia.BusinessOperations.WorkFlowInstances.WorkFlowEvents;

/// <summary>
/// 工作流完成实例事件处理器
/// </summary>
public class WorkFlowFinishInstanceHandler : ILocalEventHandler<WorkFlowFinishInstanceEvent>, ITransientDependency
{
    private readonly WorkFlowEngineManager _workFlowEngineManager;
    private readonly IRepository<WorkFlowInstance, Guid> _workFlowInstanceRepository;
    private readonly IRepository<WorkFlowNodeTask, Guid> _workFlowNodeTaskRepository;
    private readonly IRepository<WorkFlowNode, Guid> _workFlowNodeRepository;

    public WorkFlowFinishInstanceHandler(
        WorkFlowEngineManager workFlowEngineManager,
        IRepository<WorkFlowInstance, Guid> workFlowInstanceRepository,
        IRepository<WorkFlowNodeTask, Guid> workFlowNodeTaskRepository,
        IRepository<WorkFlowNode, Guid> workFlowNodeRepository)
    {
        _workFlowEngineManager = workFlowEngineManager;
        _workFlowInstanceRepository = workFlowInstanceRepository;
        _workFlowNodeTaskRepository = workFlowNodeTaskRepository;
        _workFlowNodeRepository = workFlowNodeRepository;
    }

    public async Task HandleEventAsync(WorkFlowFinishInstanceEvent eventData)
    {
        var instance = await _workFlowInstanceRepository.GetAsync(eventData.InstanceId);

        // FirstOrDefaultAsync returns null when no task has the instance's ParentNodeTaskId, and
        // the check below then skips the finish.
        var nodeTask = await _workFlowNodeTaskRepository.FirstOrDefaultAsync(a => a.Id == instance.ParentNodeTaskId);
        // Matches only a non-null task whose status is not Finished, so a parent task that is
        // already finished is not finished again.
        if (nodeTask is { WorkFlowNodeStatus: not WorkFlowNodeStatus.Finished })
        {
            await _workFlowEngineManager.FinishNodeTaskAsync(nodeTask.Id);
        }
    }
}
