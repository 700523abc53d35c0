/*
 * Runs the persistence steps of a workflow instance. It creates the instance, evaluates a link's
 * conditions against the business record, checks whether a node's predecessors are done, records
 * routes, creates node tasks and per-user assignment tasks, and marks instances, node tasks and
 * assignment tasks finished. Each method reloads what it needs by id from the injected
 * repositories, so no state is kept between calls. The usual chain runs: instance id into
 * CreateNodeTask, node task id into CreateAssignTask, which calls CreateUserTask for each chosen
 * user; the Finish methods then close the records, in an order the caller decides.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Services;
using Volo.Abp.Identity;
using Volo.Abp.Users;
using MideMex.MidaLia.BusinessDefinitions.PageDefinitions;
using MideMex.MidaLia.BusinessDefinitions.WorkFlows;
using MideMex.MidaLia.BusinessOperations.BusinessDatas;
using MideMex.MidaLia.BusinessOperations.Operators;
using MideMex.MidaLia.SystemDictionaries.WorkFlows;
using MideMex.MidaLia.SystemDictionaries.WorkFlows.WorkFlowInstances;
using MideMex.MidaLia.BusinessOperations.DynamicDates;

namespace MideMex.MidaLia.BusinessOperations.WorkFlowInstances
{
    public class WorkFlowManager : DomainService
    {

        /// <summary>
        /// All repositories are keyed by Guid; their GetAsync calls throw when no entity has the
        /// requested id, so every lookup below fails on an unknown id rather than returning null.
        /// </summary>
        private readonly IRepository<WorkFlowInstance, Guid> _workFlowInstanceRepository;
        private readonly IRepository<WorkFlowDefinition, Guid> _workFlowDefinitionRepository;
        private readonly IRepository<WorkFlowNode, Guid> _workFlowNodeRepository;
        private readonly IRepository<WorkFlowNodeTask, Guid> _workFlowNodeTaskRepository;
        private readonly IRepository<WorkFlowAssignTask, Guid> _workFlowAssignTaskRepository;
        private readonly IRepository<WorkFlowLink, Guid> _workFlowLinkRepository;
        private readonly IRepository<WorkFlowRoute, Guid> _workFlowRouteRepository;
        private readonly BusinessDataManager _businessDataManager;
        private readonly ICurrentUser _currentUser;
        private readonly SysOperatorManager _operatorManager;
        private readonly IDynamicDataRepository _dynamicDataRepository;
        private readonly IIdentityUserRepository _identityUserRepository;
        private readonly WorkFlowDataManager _workFlowDataManager;
        public WorkFlowManager(IRepository<WorkFlowInstance, Guid> workFlowInstanceRepository,
                               IRepository<WorkFlowDefinition, Guid> workFlowDefinitionRepository,
                               BusinessDataManager businessDataManager,
                               ICurrentUser currentUser,
                               IRepository<WorkFlowNode, Guid> workFlowNodeRepository,
                               IRepository<WorkFlowNodeTask, Guid> workFlowNodeTaskRepository,
                               IRepository<WorkFlowAssignTask, Guid> workFlowAssignTaskRepository,
                               IRepository<WorkFlowLink, Guid> workFlowLinkRepository,
                               IRepository<WorkFlowRoute, Guid> workFlowRouteRepository,
                               SysOperatorManager operatorManager,
                               IIdentityUserRepository identityUserRepository,
                               IDynamicDataRepository dynamicDataRepository,
                               WorkFlowDataManager workFlowDataManager)
        {
            _workFlowInstanceRepository = workFlowInstanceRepository;
            _workFlowDefinitionRepository = workFlowDefinitionRepository;
            _businessDataManager = businessDataManager;
            _currentUser = currentUser;
            _workFlowNodeRepository = workFlowNodeRepository;
            _workFlowNodeTaskRepository = workFlowNodeTaskRepository;
            _workFlowAssignTaskRepository = workFlowAssignTaskRepository;
            _workFlowLinkRepository = workFlowLinkRepository;
            _workFlowRouteRepository = workFlowRouteRepository;
            _operatorManager = operatorManager;
            _identityUserRepository = identityUserRepository;
            _dynamicDataRepository = dynamicDataRepository;
            _workFlowDataManager = workFlowDataManager;
        }

        /// <summary>
        /// 创建工作实例
        /// </summary>
        /// <param name="workFlowId"></param>
        /// <param name="businessId"></param>
        /// <returns></returns>
        public async Task<WorkFlowInstance> CreateInstanceAsync(Guid workFlowId, Guid businessId, Guid? parentInstanceId, Guid? parentNodeTaskId)
        {
            var workFlowDefinition = await _workFlowDefinitionRepository.GetAsync(workFlowId);
            string title = workFlowDefinition.Title;
            // A non-blank TitleFormula means the title is computed from the business record by
            // GetInstanceTitle; otherwise the definition's plain Title is used.
            if (!workFlowDefinition.TitleFormula.Trim().IsNullOrEmpty())
            {
                title = await _workFlowDataManager.GetInstanceTitle(workFlowDefinition, businessId);
            }
            // Guid.Empty as ManagerId means no manager is configured, and the current user becomes
            // the investigator.
            var investigatorId = workFlowDefinition.ManagerId;
            var investigatorName = "";
            if (investigatorId == Guid.Empty)
            {
                // Requires a signed-in user: Id!.Value throws when Id has no value.
                investigatorId = _currentUser.Id!.Value;
                investigatorName = _currentUser.Name;
            }
            else
            {
                // The manager is looked up only to get a display name; an id with no matching user
                // throws here.
                var identityUser = await _identityUserRepository.GetAsync(workFlowDefinition.ManagerId);
                investigatorId = identityUser.Id;
                investigatorName = identityUser.Name;
            }
            // Title may be the formula result, while WorkFlowName always keeps the definition's
            // raw title. Initiator becomes Guid.Empty when there is no current user id. Times here
            // and below come from DateTime.Now, so they are local time.
            var workFlowInstance = new WorkFlowInstance
            {
                Title = title,
                BusinessDataId = businessId,
                BusinessPageId = workFlowDefinition.PageDefinitionId,
                ParentNodeTaskId = parentNodeTaskId,
                WorkFlowDefinitionId = workFlowDefinition.Id,
                ParentInstanceId = parentInstanceId,
                WorkFlowInstanceStatus = WorkFlowInstanceStatus.Processing,
                Initiator = _currentUser.Id.GetValueOrDefault(),
                StartTime = DateTime.Now,
                BusinessViewId = workFlowDefinition.ViewControlId,
                WorkFlowName = workFlowDefinition.Title,
                Investigator = investigatorId,
                InitiatorName = _currentUser.Name,
                InvestigatorName = investigatorName
            };

            // autoSave flushes the insert at once instead of waiting for the end of the unit of
            // work.
            await _workFlowInstanceRepository.InsertAsync(workFlowInstance, autoSave: true);
            return workFlowInstance;
        }

        /// <summary>
        /// 验证线程是否允许执行
        /// </summary>
        /// <param name="instanceId"></param>
        /// <param name="linkId"></param>
        public async Task<bool> CheckNodeLinkAsync(Guid instanceId, Guid linkId)
        {
            var instance = await _workFlowInstanceRepository.GetAsync(instanceId);
            var link = await _workFlowLinkRepository.GetAsync(linkId);

            // The test is true when WorkFlowConditions is null or empty, so a link with no
            // conditions is always allowed.
            if (!(link.WorkFlowConditions?.Count > 0)) return true;

            var values = new List<object?>();
            // GetFormula is given the empty values list while it builds the formula, and both are
            // then passed together to CalcBySQLAsync, which evaluates them for the instance's page
            // and business record.
            var formula = WorkFlowCondition.GetFormula(link.WorkFlowConditions!.ToList(), values);

            return await _businessDataManager.CalcBySQLAsync(
                instance.BusinessPageId,
                instance.BusinessDataId,
                formula, values);
        }

        /// <summary>
        /// 验证前节点是否执行完成
        /// </summary>
        /// <param name="instanceId"></param>
        /// <param name="nodeId"></param>
        /// <returns></returns>
        public async Task<bool> CheckParentNodeFinish(Guid instanceId, Guid nodeId)
        {
            var instance = await _workFlowInstanceRepository.GetAsync(instanceId);
            var flowDefinition = await _workFlowDefinitionRepository.GetAsync(instance.WorkFlowDefinitionId);

            var node = await _workFlowNodeRepository.GetAsync(nodeId);

            //获取父节点
            var parentNodeIds = flowDefinition.WorkFlowLinks.Where(a => a.NextNodeId == node.Id).Select(a => a.PreviousNodeId).ToList();
            List<WorkFlowNode> parentNodes = flowDefinition.WorkFlowNodes.Where(a => parentNodeIds.Contains(a.Id)).ToList();


            // With AllPassRequired and no parent nodes, the loop never runs and the method returns
            // true. Under the any-parent rule below, the same case returns false.
            if (node.InFlowMethod == InFlowMethod.AllPassRequired)//所有父节点完成
            {

                foreach (var workFlowNode in parentNodes)
                {
                    //查询节点记录
                    var tasks = await _workFlowNodeTaskRepository.GetListAsync(a => a.WorkFlowNodeId == workFlowNode.Id && a.WorkFlowInstanceId == instanceId, includeDetails: false);

                    // A parent blocks when it has no node task in this instance, or any of its
                    // tasks is not Finished. Example: parent A has [Finished] and parent B has
                    // none, so B makes the result false.
                    var isNotAll = tasks.Count == 0 || tasks.Any(a => a.WorkFlowNodeStatus != WorkFlowNodeStatus.Finished);
                    if (isNotAll)
                    {
                        return false;
                    }
                }

                return true;
            }
            //父节点任一完成
            foreach (var workFlowNode in parentNodes)
            {
                var tasks = await _workFlowNodeTaskRepository.GetListAsync(a => a.WorkFlowNodeId == workFlowNode.Id && a.WorkFlowInstanceId == instanceId, includeDetails: false);

                // Any other InFlowMethod passes as soon as one parent has at least one task and
                // all its tasks are Finished. Example: A has [Finished, Processing] and B has
                // [Finished], so A is skipped and B returns true.
                var isOne = tasks.Count > 0 && tasks.All(a => a.WorkFlowNodeStatus == WorkFlowNodeStatus.Finished);
                if (isOne)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 生成路由
        /// </summary>
        /// <param name="instanceId"></param>
        /// <param name="fromNode"></param>
        /// <param name="toNode"></param>
        /// <param name="activationType"></param>
        /// <returns></returns>
        public async Task<WorkFlowRoute> CreateRoute(Guid instanceId, Guid fromNode, Guid toNode, ActivationType activationType = ActivationType.Echeloned)
        {

            // Records which edge was taken from fromNode to toNode. The activation type defaults
            // to Echeloned.
            var route = new WorkFlowRoute
            {
                WorkFlowInstanceId = instanceId,
                CurrentWorkFlowNodeId = fromNode,
                NextWorkFlowNodeId = toNode,
                ActivationType = activationType
            };

            // No autoSave here, so the route is written when the surrounding unit of work saves.
            await _workFlowRouteRepository.InsertAsync(route);

            return route;
        }

        /// <summary>
        /// 生成工作节点，并生成节点任务
        /// </summary>
        /// <param name="workFlowInstanceId"></param>
        /// <param name="nodeId"></param>
        /// <returns></returns>
        public async Task<WorkFlowNodeTask> CreateNodeTask(Guid workFlowInstanceId, Guid nodeId)
        {
            var instance = await _workFlowInstanceRepository.GetAsync(workFlowInstanceId);

            var node = await _workFlowNodeRepository.GetAsync(nodeId);

            var nodeTask = new WorkFlowNodeTask
            {
                WorkFlowInstanceId = instance.Id,
                WorkFlowNodeId = node.Id,
                WorkFlowNodeStatus = node.WorkFlowNodeType switch
                {
                    WorkFlowNodeType.Start => WorkFlowNodeStatus.Finished,
                    WorkFlowNodeType.End => WorkFlowNodeStatus.AwaitFinish,
                    WorkFlowNodeType.AutomationTask => WorkFlowNodeStatus.AutoExecuted,
                    _ => WorkFlowNodeStatus.Processing
                },
                ActivationTime = DateTime.Now,
                WorkFlowNodeTitle = node.Title,
                BusinessDataId = instance.BusinessDataId,
                BusinessPageId = instance.BusinessPageId,
                BusinessViewId = instance.BusinessViewId
            };
            // As with routes, this insert is saved with the unit of work rather than immediately.
            await _workFlowNodeTaskRepository.InsertAsync(nodeTask);

            return nodeTask;
        }

        /// <summary>
        /// 创建分派任务
        /// </summary>
        /// <param name="nodeTaskId"></param>
        /// <returns></returns>
        public async Task<List<WorkFlowAssignTask>> CreateAssignTask(Guid nodeTaskId)
        {
            var nodeTask = await _workFlowNodeTaskRepository.GetAsync(nodeTaskId);

            var flowInstance = await _workFlowInstanceRepository.GetAsync(nodeTask.WorkFlowInstanceId);

            var node = await _workFlowNodeRepository.GetAsync(nodeTask.WorkFlowNodeId);
            // Automation nodes get no user assignments, so the caller receives an empty list.
            if (node.WorkFlowNodeType == WorkFlowNodeType.AutomationTask)
            {
                return new List<WorkFlowAssignTask>();
            }

            // Candidates come from resolving the node's Executor setting to user ids.
            List<Guid> users = await _operatorManager.GetSysOperatorUserIdsAsync(node.Executor);
            if (users.Count == 0)
            {
                // With no resolved users, the instance's initiator is the single candidate, so any
                // non-automation node gets at least one assignment.
                users.Add(flowInstance.Initiator);//如果没有处理人，默认为流程流程发起人
            }

            switch (node.TaskAllocationMethod)
            {
                // Starting keeps one candidate at random. Example: with [u1, u2, u3], Next(0, 3)
                // returns 0, 1 or 2, and every other id is removed.
                case TaskAllocationMethod.Starting:
                    var random = new Random();
                    var index = random.Next(0, users.Count);
                    var userId = users[index];
                    users.RemoveAll(a => a != userId);
                    break;
                case TaskAllocationMethod.AheadNode:
                    var assignTasks = await _workFlowAssignTaskRepository.GetQueryableAsync();
                    // The query filters only on node id, so the most recent assignment for this
                    // node across all instances is found by TaskStartTime.
                    var lastTask = assignTasks.Where(a => a.WorkFlowNodeId == node.Id)
                        .OrderBy(a => a.TaskStartTime).LastOrDefault();
                    // If that earlier owner is still a candidate, only they remain. Otherwise only
                    // the first candidate is kept. Example: the last owner is u2 and candidates
                    // are [u1, u2], so u2 remains.
                    if (lastTask != null && users.Contains(lastTask.OwnerId))
                    {
                        users.RemoveAll(a => a != lastTask.OwnerId);
                    }
                    else
                    {
                        users.RemoveAll(a => a != users.First());
                    }

                    // Any other allocation method keeps every candidate, and each one gets a task.
                    break;
            }
            // Creates one Normal assignment with no remark for each remaining user, in list order.
            return users.Select(a => CreateUserTask(nodeTaskId, a, AssignTaskType.Normal, null).Result).ToList();
        }

        /// <summary>
        /// 收尾流程实例
        /// </summary>
        /// <param name="instanceId"></param>
        /// <returns></returns>
        public async Task FinishInstance(Guid instanceId)
        {
            var instance = await _workFlowInstanceRepository.GetAsync(instanceId);
            // Marks the instance finished with a finish time. The node and assignment tasks of the
            // instance are left unchanged.
            instance.WorkFlowInstanceStatus = WorkFlowInstanceStatus.Finish;
            instance.FinishTime = DateTime.Now;
            await _workFlowInstanceRepository.UpdateAsync(instance, autoSave: true);
        }

        /// <summary>
        /// 完结流程节点
        /// </summary>
        /// <param name="nodeTaskId"></param>
        /// <returns></returns>
        public async Task<WorkFlowNodeTask> FinishNodeTask(Guid nodeTaskId)
        {
            var nodeTask = await _workFlowNodeTaskRepository.GetAsync(nodeTaskId);
            nodeTask.FinishTime = DateTime.Now;
            // Finished is the status CheckParentNodeFinish looks for, so successor nodes can pass
            // only after this call. The saved entity is returned.
            nodeTask.WorkFlowNodeStatus = WorkFlowNodeStatus.Finished;
            return await _workFlowNodeTaskRepository.UpdateAsync(nodeTask, autoSave: true);
        }

        /// <summary>
        /// 完结流程节点任务
        /// </summary>
        /// <param name="assignTaskId"></param>
        /// <returns></returns>
        public async Task FinishAssignTask(Guid assignTaskId, TaskFinishType finishType, string decisionOpinion, string remark)
        {
            var assignTask = await _workFlowAssignTaskRepository.GetAsync(assignTaskId);
            assignTask.FinishTime = DateTime.Now;
            // The executor is the current user, who may differ from the OwnerId the task was
            // assigned to.
            assignTask.ExecutorId = _currentUser.Id!;
            assignTask.Executor = _currentUser.Name;
            assignTask.Remark = remark;
            assignTask.TaskFinishType = finishType;
            // Only this assignment is closed. Finishing its node task is a separate FinishNodeTask
            // call.
            assignTask.IsFinished = true;
            assignTask.DecisionOpinion = decisionOpinion;

            await _workFlowAssignTaskRepository.UpdateAsync(assignTask, autoSave: true);
        }

        /// <summary>
        /// 获取下一个节点
        /// </summary>
        /// <param name="currentNodeId"></param>
        /// <returns></returns>
        public async Task<List<WorkFlowNode>> GetNextNode(Guid currentNodeId)
        {
            // Follows outgoing links by PreviousNodeId without evaluating their conditions;
            // callers use CheckNodeLinkAsync for that. A node with no outgoing links gives an
            // empty list.
            var links = await _workFlowLinkRepository
                .GetListAsync(a => a.PreviousNodeId == currentNodeId, includeDetails: false);

            // The target ids are collected from the loaded links and matched against node ids in
            // the node repository.
            var nodes = await _workFlowNodeRepository
                .GetListAsync(a => links.Select(b => b.NextNodeId).ToList().Contains(a.Id));

            return nodes;
        }

        /// <summary>
        /// 创建人工任务
        /// </summary>
        /// <param name="nodeTaskId"></param>
        /// <param name="userId"></param>
        /// <param name="assignTaskType"></param>
        /// <param name="remark"></param>
        /// <returns></returns>
        public async Task<WorkFlowAssignTask> CreateUserTask(Guid nodeTaskId, Guid userId,
            AssignTaskType assignTaskType, string? remark)
        {
            var nodeTask = await _workFlowNodeTaskRepository.GetAsync(nodeTaskId);

            // The instance is loaded only to copy its business data, page and view ids onto the
            // assignment.
            var instance = await _workFlowInstanceRepository.GetAsync(a => a.Id == nodeTask.WorkFlowInstanceId);

            var assignUserTask = new WorkFlowAssignTask()
            {
                WorkFlowInstanceId = nodeTask.WorkFlowInstanceId,
                WorkFlowNodeTaskId = nodeTask.Id,
                OwnerId = userId,
                TaskStartTime = DateTime.Now,
                AssignTaskType = assignTaskType,
                WorkFlowNodeId = nodeTask.WorkFlowNodeId,
                Remark = remark,
                BusinessDataId = instance.BusinessDataId,
                BusinessPageId = instance.BusinessPageId,
                BusinessViewId = instance.BusinessViewId,
                Owner = _identityUserRepository.GetAsync(userId).Result.Name
            };

            // Saved at once, so each assignment created by CreateAssignTask is written before the
            // next one is built.
            await _workFlowAssignTaskRepository.InsertAsync(assignUserTask, autoSave: true);
            return assignUserTask;
        }
    }


}
