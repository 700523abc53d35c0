/*
 * Subscribes to node-activation events on the local event bus. It is registered as transient, so
 * each resolution gets a new instance with its workflow managers and repositories injected.
 */
using System;
using System.Threading.Tasks;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.EventBus;
using MideMex.MidaLia.BusinessDefinitions.WorkFlows;
using MideMex.MidaLia.BusinessOperations.BusinessDatas;

namespace MideMex.MidaLia.BusinessOperations.WorkFlowInstances.WorkFlowEvents;

/// <summary>
/// 工作流节点被激活事件处理器
/// </summary>
public class WorkFlowActivateNodeHandler : ILocalEventHandler<WorkFlowActivateNodeEvent>, ITransientDependency
{
    private readonly WorkFlowManager _workFlowManager;
    private readonly IRepository<WorkFlowDefinition, Guid> _workFlowDefinitionRepository;
    private readonly IRepository<WorkFlowNodeTask, Guid> _workFlowNodeTaskRepository;
    private readonly IRepository<WorkFlowNode, Guid> _workFlowNodeRepository;
    private readonly IRepository<WorkFlowInstance, Guid> _workFlowInstanceRepository;
    private readonly BusinessDataManager _businessDataManager;
    private readonly WorkFlowEngineManager _workFlowEngineManager;

    /// <summary>
    /// All seven dependencies come from the ABP container, and the constructor only stores them.
    /// </summary>
    public WorkFlowActivateNodeHandler(
        WorkFlowManager workFlowManager,
        IRepository<WorkFlowNodeTask, Guid> workFlowNodeTaskRepository,
        IRepository<WorkFlowNode, Guid> workFlowNodeRepository,
        IRepository<WorkFlowInstance, Guid> workFlowInstanceRepository,
        IRepository<WorkFlowDefinition, Guid> workFlowDefinitionRepository,
        BusinessDataManager businessDataManager,
        WorkFlowEngineManager workFlowEngineManager)
    {
        _workFlowManager = workFlowManager;
        _workFlowNodeTaskRepository = workFlowNodeTaskRepository;
        _workFlowNodeRepository = workFlowNodeRepository;
        _workFlowInstanceRepository = workFlowInstanceRepository;
        _workFlowDefinitionRepository = workFlowDefinitionRepository;
        _businessDataManager = businessDataManager;
        _workFlowEngineManager = workFlowEngineManager;
    }

    /// <summary>
    /// Called by the local event bus, with the activated node task's id in eventData.
    /// </summary>
    public async Task HandleEventAsync(WorkFlowActivateNodeEvent eventData)
    {
    }
}
