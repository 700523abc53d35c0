/*
 * Drives workflow instances through their definition graph: starting an instance, activating
 * nodes, finishing node tasks and assign tasks, jumping or sending back to the start node, and
 * freezing, closing or unfreezing instances. StartUpAsync creates an instance and activates its
 * Start node. ActivateNodeAsync and FinishNodeTaskAsync call each other, so Start, End and
 * non-waiting SubReview nodes advance in one call until a node needs people to act.
 * FinishAssignTaskAsync is the entry point when a person completes a task; it applies the node's
 * out-flow rule to decide whether the node task finishes. Record creation and completion go
 * through WorkFlowManager, and events go out on the local event bus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Services;
using Volo.Abp.EventBus.Local;
using MideMex.MidaLia.BusinessDefinitions.WorkFlows;
using MideMex.MidaLia.BusinessOperations.BusinessDatas;
using MideMex.MidaLia.BusinessOperations.Operators;
using MideMex.MidaLia.BusinessOperations.WorkFlowInstances.WorkFlowEvents;
using MideMex.MidaLia.Operators;
using MideMex.MidaLia.SystemDictionaries.WorkFlows;
using MideMex.MidaLia.SystemDictionaries.WorkFlows.WorkFlowInstances;

namespace MideMex.MidaLia.BusinessOperations.WorkFlowInstances
{
    public class WorkFlowEngineManager : DomainService
    {
        /// <summary>
        /// Creates instances, node tasks, routes, assign and user tasks, and finishes them; this
        /// class decides when each call happens.
        /// </summary>
        private readonly WorkFlowManager _workFlowManager;
        private readonly IRepository<WorkFlowDefinition, Guid> _workFlowDefinitionRepository;
        private readonly ILocalEventBus _localEventBus;
        private readonly IRepository<WorkFlowNode, Guid> _workFlowNodeRepository;
        private readonly IRepository<WorkFlowInstance, Guid> _workFlowInstanceRepository;
        private readonly BusinessDataManager _businessDataManager;
        private readonly IRepository<WorkFlowAssignTask, Guid> _workFlowAssignTaskRepository;
        private readonly IRepository<WorkFlowNodeTask, Guid> _workFlowNodeTaskRepository;
        private readonly SysOperatorManager _sysOperatorManager;

        public WorkFlowEngineManager(
            WorkFlowManager workFlowManager,
            IRepository<WorkFlowDefinition, Guid> workFlowDefinitionRepository,
            ILocalEventBus localEventBus,
            IRepository<WorkFlowNode, Guid> workFlowNodeRepository,
            IRepository<WorkFlowInstance, Guid> workFlowInstanceRepository,
            BusinessDataManager businessDataManager,
            IRepository<WorkFlowAssignTask, Guid> workFlowAssignTaskRepository,
            IRepository<WorkFlowNodeTask, Guid> workFlowNodeTaskRepository,
            SysOperatorManager sysOperatorManager)
        {
            _workFlowManager = workFlowManager;
            _workFlowDefinitionRepository = workFlowDefinitionRepository;
            _localEventBus = localEventBus;
            _workFlowNodeRepository = workFlowNodeRepository;
            _workFlowInstanceRepository = workFlowInstanceRepository;
            _businessDataManager = businessDataManager;
            _workFlowAssignTaskRepository = workFlowAssignTaskRepository;
            _workFlowNodeTaskRepository = workFlowNodeTaskRepository;
            _sysOperatorManager = sysOperatorManager;
        }

        public async Task<WorkFlowInstance> StartUpAsync(Guid workFlowId, Guid businessId, Guid? parentInstanceId, Guid? parentNodeTaskId)
        {
            // The parent ids are set only when a SubReview node starts a child flow; a top-level
            // start passes null for both.
            var flowInstance = await _workFlowManager.CreateInstanceAsync(workFlowId, businessId, parentInstanceId, parentNodeTaskId);

            // The start event is published before the Start node is activated.
            await _localEventBus.PublishAsync(new WorkFlowStartUpEvent { InstanceId = flowInstance.Id });

            var workFlow = await _workFlowDefinitionRepository.GetAsync(flowInstance.WorkFlowDefinitionId);
            // First throws if the definition has no Start node; later Start nodes are ignored.
            var startNode = workFlow.WorkFlowNodes.First(a => a.WorkFlowNodeType == WorkFlowNodeType.Start);

            // Passing null for the source node means no route is recorded for the entry into the
            // Start node.
            await ActivateNodeAsync(flowInstance.Id, startNode.Id, null);

            return flowInstance;
        }

        public async Task ActivateNodeAsync(Guid instanceId, Guid nodeId, Guid? fromNodeId)
        {
            // A node task is created for every activation, so reaching the same node again gives a
            // new node task.
            var nodeTask = await _workFlowManager.CreateNodeTask(instanceId, nodeId);
            if (fromNodeId != null)
            {
                // Records the forward move from the previous node; GetValueOrDefault cannot yield
                // Guid.Empty here because null was ruled out.
                await _workFlowManager.CreateRoute(instanceId, fromNodeId.GetValueOrDefault(), nodeId, ActivationType.Forward);
            }
            var node = await _workFlowNodeRepository.GetAsync(nodeTask.WorkFlowNodeId);
            var instance = await _workFlowInstanceRepository.GetAsync(nodeTask.WorkFlowInstanceId);
            switch (node.WorkFlowNodeType)
            {
                case WorkFlowNodeType.Start:
                    // A Draft instance stops at the Start node with a task for the initiator, used
                    // at first submission and after GoBackModifyAsync; any other status passes
                    // straight through the Start node.
                    if (instance.WorkFlowInstanceStatus == WorkFlowInstanceStatus.Draft)
                    {
                        await _workFlowManager.CreateUserTask(nodeTask.Id, instance.Initiator, AssignTaskType.AssignToUser, null);
                    }
                    else
                    {
                        await FinishNodeTaskAsync(nodeTask.Id);
                    }
                    break;
                case WorkFlowNodeType.Normal:
                    // Normal nodes wait for their assign tasks; nothing moves on until
                    // FinishAssignTaskAsync finishes the node task.
                    await _workFlowManager.CreateAssignTask(nodeTask.Id);
                    break;
                case WorkFlowNodeType.SubReview:
                    var subWorkFlowDefinition = await _workFlowDefinitionRepository.GetAsync(node.SubWorkFlowId.GetValueOrDefault());
                    // The child flow's business id is read from a field of this instance's
                    // business data, chosen by the node's SubDataId.
                    var subBusinessId = await _businessDataManager.GetFieldDataAsync(node.SubDataId.GetValueOrDefault(), instance.BusinessDataId);
                    await StartUpAsync(subWorkFlowDefinition.Id, subBusinessId, instance.Id, nodeTask.Id);
                    // When the node waits for a response, the node task is left open by this
                    // method and the parent flow stays at this node.
                    if (!node.IsWaitingResponse.GetValueOrDefault())
                    {
                        await FinishNodeTaskAsync(nodeTask.Id);
                    }
                    break;
                case WorkFlowNodeType.End:
                    // Finishing an End node task is what finishes the whole instance, inside
                    // FinishNodeTaskAsync.
                    await FinishNodeTaskAsync(nodeTask.Id);
                    break;
            }
        }

        public async Task FinishNodeTaskAsync(Guid nodeTaskId)
        {
            var nodeTask = await _workFlowManager.FinishNodeTask(nodeTaskId);
            var instance = await _workFlowInstanceRepository.GetAsync(nodeTask.WorkFlowInstanceId);
            var node = await _workFlowNodeRepository.GetAsync(nodeTask.WorkFlowNodeId);
            var flowDefinition = await _workFlowDefinitionRepository.GetAsync(instance.WorkFlowDefinitionId);
            // Outgoing links of the finished node; an End node normally has none, so the loop
            // below does nothing.
            var nextLinks = flowDefinition.WorkFlowLinks.Where(a => a.PreviousNodeId == nodeTask.WorkFlowNodeId).ToList();

            if (node.OutFlowMethod == OutFlowMethod.Decentralized)
            {
                // Decentralized nodes follow only the branch chosen by the user. Example: links to
                // B and C with NextNodeId = C leave only the C link; a null NextNodeId removes
                // them all.
                nextLinks.RemoveAll(a => a.NextNodeId != nodeTask.NextNodeId);
            }

            // Assign tasks still open when the node task finishes are force-finished, e.g. the
            // other assignees under the Any rule.
            await CloseOpenTasksAsync(nodeTaskId);

            foreach (var workFlowLink in nextLinks)
            {
                // A successor is activated only if the link's condition passes and the manager's
                // parent-node check for the target also passes; otherwise that branch is skipped
                // for now.
                if (await _workFlowManager.CheckNodeLinkAsync(instance.Id, workFlowLink.Id))
                {
                    if (await _workFlowManager.CheckParentNodeFinish(instance.Id, workFlowLink.NextNodeId))
                    {
                        await ActivateNodeAsync(nodeTask.WorkFlowInstanceId, workFlowLink.NextNodeId, nodeTask.WorkFlowNodeId);
                    }
                }
            }

            // Checked after the successor loop, so the finish-instance event comes before this
            // node's finish event.
            if (node.WorkFlowNodeType == WorkFlowNodeType.End)
            {
                await _workFlowManager.FinishInstance(instance.Id);
                await _localEventBus.PublishAsync(new WorkFlowFinishInstanceEvent { InstanceId = instance.Id });
            }

            await _localEventBus.PublishAsync(new WorkFlowFinishNodeEvent { NodeTaskId = nodeTaskId });
        }

        public async Task GoBackModifyAsync(Guid assignTaskId, string remark)
        {
            var assignTask = await _workFlowAssignTaskRepository.GetAsync(assignTaskId);
            var instance = await _workFlowInstanceRepository.GetAsync(assignTask.WorkFlowInstanceId);
            // Draft must be saved before the Start node is activated below, because
            // ActivateNodeAsync re-reads the instance and only Draft gives the initiator a task.
            instance.WorkFlowInstanceStatus = WorkFlowInstanceStatus.Draft;
            await _workFlowInstanceRepository.UpdateAsync(instance, true);
            var workFlow = await _workFlowDefinitionRepository.GetAsync(instance.WorkFlowDefinitionId);
            var startNode = workFlow.WorkFlowNodes.First(a => a.WorkFlowNodeType == WorkFlowNodeType.Start);

            // The returning task is marked GoBack with its remark, and any other open tasks on the
            // node are force-finished.
            await _workFlowManager.FinishAssignTask(assignTaskId, TaskFinishType.GoBack, null, remark);
            await CloseOpenTasksAsync(assignTask.WorkFlowNodeTaskId);
            // The node task is finished directly rather than through FinishNodeTaskAsync, so no
            // outgoing links are followed and no finish events are published.
            await _workFlowManager.FinishNodeTask(assignTask.WorkFlowNodeTaskId);
            // The route is recorded from the current node back to the Start node.
            await ActivateNodeAsync(instance.Id, startNode.Id, assignTask.WorkFlowNodeId);
        }

        /// <summary>
        /// 强制完结节点任务中未完成的分配任务
        /// </summary>
        private async Task CloseOpenTasksAsync(Guid nodeTaskId)
        {
            // Only unfinished tasks of this node task are touched; finished ones keep their
            // original finish type.
            var openTasks = await _workFlowAssignTaskRepository.GetListAsync(a => a.WorkFlowNodeTaskId == nodeTaskId && a.IsFinished == false);
            foreach (var openTask in openTasks)
            {
                // Force-finished tasks get empty decision opinion and remark strings.
                await _workFlowManager.FinishAssignTask(openTask.Id, TaskFinishType.Force, "", "");
            }
        }

        public async Task FinishAssignTaskAsync(Guid assignTaskId, string remark, string decisionOpinion, Guid? nextNodeId)
        {
            var assignTask = await _workFlowAssignTaskRepository.GetAsync(assignTaskId);
            var node = await _workFlowNodeRepository.GetAsync(assignTask.WorkFlowNodeId);
            // A Decentralized node needs a chosen target node, except for circulate tasks, which
            // are only shown to users and do not advance the flow.
            if (node.OutFlowMethod == OutFlowMethod.Decentralized && nextNodeId.GetValueOrDefault() == Guid.Empty && assignTask.AssignTaskType != AssignTaskType.Circulate)
            {
                throw new BusinessException("请选择流转节点！");
            }
            // This task is finished before the counts below, so the All and Vote checks already
            // count it as finished.
            await _workFlowManager.FinishAssignTask(assignTaskId, TaskFinishType.Normal, decisionOpinion, remark);
            switch (assignTask.AssignTaskType)
            {
                case AssignTaskType.Normal:
                    switch (node.OutFlowMethod)
                    {
                        case OutFlowMethod.Any:
                            await FinishNodeTaskAsync(assignTask.WorkFlowNodeTaskId);
                            break;
                        case OutFlowMethod.All:
                            // Circulate tasks are ignored. Example: three assignees; after the
                            // third finishes no open tasks remain and the node task finishes.
                            var openTasks = await _workFlowAssignTaskRepository.GetListAsync(a => a.WorkFlowNodeTaskId == assignTask.WorkFlowNodeTaskId && a.AssignTaskType != AssignTaskType.Circulate && !a.IsFinished);
                            if (!openTasks.Any())
                            {
                                await FinishNodeTaskAsync(assignTask.WorkFlowNodeTaskId);
                            }
                            break;
                        case OutFlowMethod.Decentralized:
                            var nodeTask = await _workFlowNodeTaskRepository.GetAsync(assignTask.WorkFlowNodeTaskId);
                            // The chosen target is saved on the node task, and FinishNodeTaskAsync
                            // reads it to filter outgoing links.
                            nodeTask.NextNodeId = nextNodeId;
                            await _workFlowNodeTaskRepository.UpdateAsync(nodeTask, true);
                            await FinishNodeTaskAsync(assignTask.WorkFlowNodeTaskId);
                            break;
                        case OutFlowMethod.Vote:
                            // All assign tasks of the node task count, finished or not, and they
                            // include the current one, so the divisor is at least 1.
                            var voteTasks = await _workFlowAssignTaskRepository.GetListAsync(a => a.WorkFlowNodeTaskId == assignTask.WorkFlowNodeTaskId);
                            // The agreeing opinion is the key of the first decision item whose
                            // value is true.
                            var agreeItem = node.DecisionItems.FirstOrDefault(a => a.Value).Key;
                            // Integer percent, compared strictly. Example: 3 of 5 agree gives
                            // 3*100/5 = 60, which passes a rate of 50 but not 60; 2 of 3 gives 66.
                            if (voteTasks.Where(a => a.DecisionOpinion == agreeItem).Count() * 100 / voteTasks.Count() > node.DecisionMakingRate)
                            {
                                await FinishNodeTaskAsync(assignTask.WorkFlowNodeTaskId);
                            }
                            break;
                    }
                    break;
                // The initiator's task at a Draft Start node has this type; finishing it puts the
                // instance into Processing and moves past the Start node.
                case AssignTaskType.AssignToUser:
                    var instance = await _workFlowInstanceRepository.GetAsync(assignTask.WorkFlowInstanceId);
                    instance.WorkFlowInstanceStatus = WorkFlowInstanceStatus.Processing;
                    await _workFlowInstanceRepository.UpdateAsync(instance, true);
                    await FinishNodeTaskAsync(assignTask.WorkFlowNodeTaskId);
                    break;
            }
        }

        public async Task AddTaskAsync(Guid assignTaskId, SysOperator sysOperator, AssignTaskType assignTaskType, string remark)
        {
            var assignTask = await _workFlowAssignTaskRepository.GetAsync(assignTaskId);
            // One user task is created per user id resolved from the operator; an empty result
            // adds nothing.
            var userIds = await _sysOperatorManager.GetSysOperatorUserIdsAsync(sysOperator);
            foreach (var userId in userIds)
            {
                await _workFlowManager.CreateUserTask(assignTask.WorkFlowNodeTaskId, userId, assignTaskType, remark);
            }
        }

        public async Task GoToNodeAsync(Guid assignTaskId, Guid goToNodeId, string remark)
        {
            var assignTask = await _workFlowAssignTaskRepository.GetAsync(assignTaskId);
            var nodeTask = await _workFlowNodeTaskRepository.GetAsync(assignTask.WorkFlowNodeTaskId);
            // Every unfinished task on the node task, including the caller's own, is closed with
            // the GoTo finish type.
            var tasks = await _workFlowAssignTaskRepository.GetListAsync(a => a.WorkFlowNodeTaskId == assignTask.WorkFlowNodeTaskId && !a.IsFinished);

            foreach (var task in tasks)
            {
                await _workFlowManager.FinishAssignTask(task.Id, TaskFinishType.GoTo, null, null);
            }
            // Finished directly, like GoBackModifyAsync, so the definition's links are bypassed
            // and the target node is activated with a route from the current node.
            await _workFlowManager.FinishNodeTask(assignTask.WorkFlowNodeTaskId);
            await ActivateNodeAsync(assignTask.WorkFlowInstanceId, goToNodeId, assignTask.WorkFlowNodeId);
        }

        public async Task FreezeInstanceAsync(Guid instanceId, string remark)
        {
            var instance = await _workFlowInstanceRepository.GetAsync(instanceId);
            switch (instance.WorkFlowInstanceStatus)
            {
                case WorkFlowInstanceStatus.Frozen:
                    throw new BusinessException("流程已冻结！");
                case WorkFlowInstanceStatus.Close:
                    throw new BusinessException("流程已关闭！");
                case WorkFlowInstanceStatus.Finish:
                    throw new BusinessException("流程已完成！");
                default:
                    // The current status is kept in WorkFlowInstanceStatusBak so
                    // UnfreezeInstanceAsync can restore it.
                    instance.WorkFlowInstanceStatusBak = instance.WorkFlowInstanceStatus;
                    instance.WorkFlowInstanceStatus = WorkFlowInstanceStatus.Frozen;
                    break;
            }
        }

        public async Task CloseInstanceAsync(Guid instanceId, string remark)
        {
            var instance = await _workFlowInstanceRepository.GetAsync(instanceId);
            // Same checks as freezing: only an instance that is not already frozen, closed or
            // finished can be closed.
            switch (instance.WorkFlowInstanceStatus)
            {
                case WorkFlowInstanceStatus.Frozen:
                    throw new BusinessException("流程已冻结！");
                case WorkFlowInstanceStatus.Close:
                    throw new BusinessException("流程已关闭！");
                case WorkFlowInstanceStatus.Finish:
                    throw new BusinessException("流程已完成！");
                default:
                    instance.WorkFlowInstanceStatusBak = instance.WorkFlowInstanceStatus;
                    instance.WorkFlowInstanceStatus = WorkFlowInstanceStatus.Close;
                    break;
            }
        }

        public async Task UnfreezeInstanceAsync(Guid instanceId, string remark)
        {
            var instance = await _workFlowInstanceRepository.GetAsync(instanceId);
            switch (instance.WorkFlowInstanceStatus)
            {
                case WorkFlowInstanceStatus.Frozen:
                    // Restores the status saved when the instance was frozen.
                    instance.WorkFlowInstanceStatus = instance.WorkFlowInstanceStatusBak;
                    break;
                // Closed and finished instances cannot be unfrozen, so closing is not reversed by
                // this method.
                case WorkFlowInstanceStatus.Close:
                    throw new BusinessException("流程已关闭！");
                case WorkFlowInstanceStatus.Finish:
                    throw new BusinessException("流程已完成！");
                default:
                    throw new BusinessException("流程未冻结！");
            }
        }
    }
}
