/*
 * Reacts to a task assignment by loading the assignment, its node definition and its node task,
 * then acting on the node's out-flow method. A non-flowing node has its task finished at once. A
 * decentralized node must already carry a chosen next node. Automation and designer-driven nodes
 * need nothing here.
 */
using System;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.EventBus;
using MideMex.MidaLia.BusinessDefinitions.WorkFlows;
using MideMex.MidaLia.SystemDictionaries.WorkFlows;

namespace MideMex.MidaLia.BusinessOperations.WorkFlowInstances.WorkFlowEvents;

/// <summary>
/// 工作流委派任务事件处理器
/// </summary>
public class WorkFlowAssignTaskHandler : ILocalEventHandler<WorkFlowAssignTaskEvent>, ITransientDependency
{
    private readonly WorkFlowManager _workFlowManager;
    private readonly IRepository<WorkFlowAssignTask, Guid> _workFlowAssignTaskRepository;
    private readonly IRepository<WorkFlowNode, Guid> _workFlowNodeRepository;
    private readonly IRepository<WorkFlowNodeTask, Guid> _workFlowNodeTaskRepository;


    public WorkFlowAssignTaskHandler(WorkFlowManager workFlowManager, IRepository<WorkFlowAssignTask, Guid> workFlowAssignTaskRepository, IRepository<WorkFlowNode, Guid> workFlowNodeRepository, IRepository<WorkFlowNodeTask, Guid> workFlowNodeTaskRepository)
    {
        _workFlowManager = workFlowManager;
        _workFlowAssignTaskRepository = workFlowAssignTaskRepository;
        _workFlowNodeRepository = workFlowNodeRepository;
        _workFlowNodeTaskRepository = workFlowNodeTaskRepository;
    }

    public async Task HandleEventAsync(WorkFlowAssignTaskEvent eventData)
    {
        //工作流分派任务事件
        var task=await _workFlowAssignTaskRepository.GetAsync(eventData.AssignTaskId);
        // Each GetAsync throws if the id has no entity, so a dangling assignment stops the handler
        // before the switch.
        var node = await _workFlowNodeRepository.GetAsync(task.WorkFlowNodeId);
        var nodeTask = await _workFlowNodeTaskRepository.GetAsync(task.WorkFlowNodeTaskId);


        switch (node.OutFlowMethod)
        {
            case OutFlowMethod.Notflow:
                 await _workFlowManager.FinishNodeTask(task.WorkFlowNodeTaskId);
                 break;
            case OutFlowMethod.Decentralized:
                // An unset choice may be null or Guid.Empty, and either one raises the business
                // error.
                if (nodeTask.NextNodeId is null || nodeTask.NextNodeId == Guid.Empty)
                {
                    // Raised as a business error with code Flow.Node.001 and logged at warning
                    // level. The message says that no flow node was selected.
                    throw new BusinessException("Flow.Node.001",message:"未选择流转节点", logLevel:Microsoft.Extensions.Logging.LogLevel.Warning);
                }
                break;

            case OutFlowMethod.Automation:
            case OutFlowMethod.FromDesign:
                break;
            default:
                // Any enum value not listed above throws.
                throw new ArgumentOutOfRangeException();
        }
    }
}
