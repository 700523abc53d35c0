/*
 * Starts a workflow instance by finding the entry automation node in its definition. It creates a
 * node task for that node and has the engine manager finish the task straight away. An instance
 * whose definition has no such node is left as it is.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.EventBus;
using Volo.Abp.EventBus.Local;
using MideMex.MidaLia.BusinessDefinitions.WorkFlows;
using MideMex.MidaLia.SystemDictionaries.WorkFlows;
using MideMex.MidaLia.SystemDictionaries.WorkFlows.WorkFlowInstances;

namespace MideMex.MidaLia.BusinessOperations.WorkFlowInstances.WorkFlowEvents;

/// <summary>
/// 工作流-启动实例事件处理器
/// </summary>
public class WorkFlowStartUpHandler : ILocalEventHandler<WorkFlowStartUpEvent>, ITransientDependency
{
    private readonly IRepository<WorkFlowInstance, Guid> _workFlowInstanceRepository;
    private readonly IRepository<WorkFlowDefinition, Guid> _workFlowDefinitionRepository;
    private readonly WorkFlowManager _workFlowManager;
    private readonly ILocalEventBus _localEventBus;
    private readonly WorkFlowEngineManager _workFlowEngineManager;

    public WorkFlowStartUpHandler(
        IRepository<WorkFlowInstance, Guid> workFlowInstanceRepository,
        IRepository<WorkFlowDefinition, Guid> workFlowDefinitionRepository,
        WorkFlowManager workFlowManager,
        ILocalEventBus localEventBus,
        WorkFlowEngineManager workFlowEngineManager)
    {
        _workFlowInstanceRepository = workFlowInstanceRepository;
        _workFlowDefinitionRepository = workFlowDefinitionRepository;
        _workFlowManager = workFlowManager;
        _localEventBus = localEventBus;
        _workFlowEngineManager = workFlowEngineManager;
    }

    public async Task HandleEventAsync(WorkFlowStartUpEvent eventData)
    {
        var flowInstance = await _workFlowInstanceRepository.GetAsync(eventData.InstanceId);

        var flow = await _workFlowDefinitionRepository.GetAsync(flowInstance.WorkFlowDefinitionId);
        // An entry node is an AutomationTask node that no link points to. When there are several,
        // FirstOrDefault takes the first in list order. Example: with links A→B and B→C, A is the
        // only candidate, if A is an automation task.
        WorkFlowNode auto = flow.WorkFlowNodes
            .FirstOrDefault(a => a.WorkFlowNodeType == WorkFlowNodeType.AutomationTask && flow.WorkFlowLinks.All(l => l.NextNodeId != a.Id));
        if (auto == null) return;


        // The task must be created first, because finishing works on the new task's id.
        var autoTask = await _workFlowManager.CreateNodeTask(flowInstance.Id, auto.Id);
        await _workFlowEngineManager.FinishNodeTaskAsync(autoTask.Id);
    }
}
