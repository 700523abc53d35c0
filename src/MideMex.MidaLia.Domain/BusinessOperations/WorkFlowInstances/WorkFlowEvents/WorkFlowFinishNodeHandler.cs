/*
 * Handles node-finish events by loading three things: the finished node task, its node definition,
 * and every link leaving that node. Those links name the nodes that can follow it.
 */
using System;
using System.Threading.Tasks;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.EventBus;
using MideMex.MidaLia.BusinessDefinitions.WorkFlows;

namespace MideMex.MidaLia.BusinessOperations.WorkFlowInstances.WorkFlowEvents;

/// <summary>
/// 工作流完成节点事件处理器
/// </summary>
public class WorkFlowFinishNodeHandler : ILocalEventHandler<WorkFlowFinishNodeEvent>, ITransientDependency
{
    private readonly IRepository<WorkFlowNode, Guid> _workFlowNodeRepository;
    private readonly IRepository<WorkFlowNodeTask, Guid> _workFlowNodeTaskRepository;
    private readonly IRepository<WorkFlowLink, Guid> _workFlowLinkRepository;
    private readonly WorkFlowManager _workFlowManager;

    public WorkFlowFinishNodeHandler(IRepository<WorkFlowNode, Guid> workFlowNodeRepository, IRepository<WorkFlowNodeTask, Guid> workFlowNodeTaskRepository, IRepository<WorkFlowLink, Guid> workFlowLinkRepository, WorkFlowManager workFlowManager)
    {
        _workFlowNodeRepository = workFlowNodeRepository;
        _workFlowNodeTaskRepository = workFlowNodeTaskRepository;
        _workFlowLinkRepository = workFlowLinkRepository;
        _workFlowManager = workFlowManager;
    }

    public async Task HandleEventAsync(WorkFlowFinishNodeEvent eventData)
    {
        //工作流完成节点事件处理器，对当前节点进行完成处理，并且取出下一个节点任务。
        var nodeTask = await _workFlowNodeTaskRepository.GetAsync(eventData.NodeTaskId);
        // GetAsync throws when the task or node id has no entity.
        var node = await _workFlowNodeRepository.GetAsync(nodeTask.WorkFlowNodeId);

        // Outgoing links are those whose PreviousNodeId is this node. A node with none gives an
        // empty list.
        var links = await _workFlowLinkRepository.GetListAsync(x => x.PreviousNodeId == node.Id);
    }
}
