/*
 * Drives the workflow engine end to end against the test database. Each test builds a definition
 * from node codes and a compact link string, then creates users and business rows. It starts an
 * instance and pushes it along by finishing, adding, returning or jumping assign tasks, checking
 * instance status, node tasks and open assign tasks. Every test signs in a user before starting
 * instances. Status checks read the same objects returned earlier, not reloaded copies, so they
 * rely on the engine updating those entities in place.
 */
using System.Reflection;
using MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages;
using MideMex.MidaLia.BusinessDefinitions.WorkFlows;
using MideMex.MidaLia.BusinessOperations.WorkFlowInstances;
using MideMex.MidaLia.Operators;
using MideMex.MidaLia.SystemDictionaries.WorkFlows;
using MideMex.MidaLia.SystemDictionaries.WorkFlows.WorkFlowInstances;
using Volo.Abp;
using Volo.Abp.BackgroundWorkers;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Identity;
using Volo.Abp.Threading;
using Volo.Abp.Users;
using Xunit;

namespace MideMex.MidaLia;

public class WorkFlowTests : MidaLiaTestBase
{
    /// <summary>
    /// Resolved from the container on each access, so each engine call in a test goes through a
    /// service instance the container supplies.
    /// </summary>
    private WorkFlowEngineManager Engine => GetRequiredService<WorkFlowEngineManager>();

    // ---- a small flow builder: nodes by code, links as "S>A A>E" ----
    private static WorkFlowNode N(string code, WorkFlowNodeType type = WorkFlowNodeType.Normal,
        OutFlowMethod outFlow = OutFlowMethod.Any, InFlowMethod inFlow = InFlowMethod.AllPassRequired) => new()
    {
        Title = code, Code = code, WorkFlowNodeType = type, OutFlowMethod = outFlow, InFlowMethod = inFlow,
        Executor = new SysOperator(), DecisionItems = new()
    };

    /// <summary>
    /// Passing no view gives the definition random page and view ids, so such flows are tied to no
    /// fixture page and their business ids match no row.
    /// </summary>
    private Task<WorkFlowDefinition> FlowAsync(string links, params WorkFlowNode[] nodes) => FlowAsync(null, links, nodes);

    /// <summary>
    /// Wraps the given nodes between a Start node "S" and an End node "E", inserts the definition,
    /// then adds the links and saves it again. Links are built from the node Ids of the inserted
    /// flow, so node codes must be unique within a flow.
    /// </summary>
    private async Task<WorkFlowDefinition> FlowAsync(ViewControl? view, string links, params WorkFlowNode[] nodes)
    {
        var repository = GetRequiredService<IRepository<WorkFlowDefinition, Guid>>();
        // TitleFormula is empty here, and ManagerId is the empty Guid; tests that need a title
        // formula or conditions set them afterwards and update the definition again.
        var flow = await repository.InsertAsync(new WorkFlowDefinition
        {
            Title = "流程", PageDefinitionId = view?.PageDefinitionId ?? Guid.NewGuid(), ViewControlId = view?.Id ?? Guid.NewGuid(), TitleFormula = "",
            ManagerId = Guid.Empty, WorkFlowNodes = nodes.Prepend(N("S", WorkFlowNodeType.Start)).Append(N("E", WorkFlowNodeType.End)).ToList(),
            WorkFlowLinks = new List<WorkFlowLink>()
        });
        // The link string is split on single spaces and each piece on '>'. For example, "S>A A>E"
        // yields links S to A and A to E. A doubled or trailing space gives a piece with no '>',
        // and link[1] then throws.
        foreach (var link in links.Split(' ').Select(l => l.Split('>')))
        {
            flow.WorkFlowLinks.Add(new WorkFlowLink { PreviousNodeId = Node(flow, link[0]).Id, NextNodeId = Node(flow, link[1]).Id });
        }
        return await repository.UpdateAsync(flow);
    }

    /// <summary>
    /// First throws when no node has the code, so a misspelled code in a link string fails while
    /// the flow is being built.
    /// </summary>
    private static WorkFlowNode Node(WorkFlowDefinition flow, string code) => flow.WorkFlowNodes.First(n => n.Code == code);

    /// <summary>
    /// The optional setup runs before the insert, so roles and organization units added there are
    /// stored with the user; the e-mail is derived from the name.
    /// </summary>
    private async Task<Guid> UserAsync(string name, Action<IdentityUser>? setup = null)
    {
        var user = new IdentityUser(Guid.NewGuid(), name, name + "@midalia.test") { Name = name };
        setup?.Invoke(user);
        return (await GetRequiredService<IIdentityUserRepository>().InsertAsync(user)).Id;
    }

    /// <summary>
    /// When no business id is given, a fresh random one is used, so the instance points at no
    /// existing row.
    /// </summary>
    private async Task<WorkFlowInstance> StartAsync(WorkFlowDefinition flow, Guid? businessId = null) =>
        await Engine.StartUpAsync(flow.Id, businessId ?? Guid.NewGuid(), null, null);

    /// <summary>
    /// Returns every node task of the instance at that node, finished or not, so the count tells
    /// how many times the node was reached; empty means it never was.
    /// </summary>
    private async Task<List<WorkFlowNodeTask>> NodeTasksAsync(WorkFlowInstance instance, WorkFlowDefinition flow, string code) =>
        await GetRequiredService<IRepository<WorkFlowNodeTask, Guid>>()
            .GetListAsync(t => t.WorkFlowInstanceId == instance.Id && t.WorkFlowNodeId == Node(flow, code).Id);

    /// <summary>
    /// Only unfinished assign tasks are returned, which is what tests finish next; finished or
    /// force-closed tasks drop out of this list.
    /// </summary>
    private async Task<List<WorkFlowAssignTask>> OpenTasksAsync(WorkFlowInstance instance, WorkFlowDefinition flow, string code) =>
        await GetRequiredService<IRepository<WorkFlowAssignTask, Guid>>()
            .GetListAsync(t => t.WorkFlowInstanceId == instance.Id && t.WorkFlowNodeId == Node(flow, code).Id && !t.IsFinished);

    /// <summary>
    /// Switches the current user to the id until the returned handle is disposed; the user name is
    /// "u" plus the first four hex digits of the id, e.g. "u3f2a".
    /// </summary>
    private IDisposable SignIn(Guid userId) => GetRequiredService<CurrentUser>().Change(userId, "u" + userId.ToString("N")[..4]);

    /// <summary>Inserts a row into a fixture table (the business data) and gives its id.</summary>
    private async Task<Guid> RowAsync(string table, string columns, string values)
    {
        var id = Guid.NewGuid();
        // The values text is spliced into the SQL verbatim, so string values must carry their own
        // quotes, as in "'大单', 50"; IsDeleted is set to 0 alongside the given columns.
        await PageFixture.QueryAsync(Application.ServiceProvider, $"INSERT INTO `{table}` (Id, IsDeleted, {columns}) VALUES ('{id}', 0, {values})");
        return id;
    }

    [Fact]
    public async Task A_flow_goes_from_start_to_end_down_the_link_whose_condition_the_row_meets_and_takes_its_title_from_the_row()
    {
        var page = await PageFixture.CreateAsync(Application.ServiceProvider);
        using var _ = SignIn(await UserAsync("甲"));
        // A splits into Big and Small, and both of them join at E.
        var flow = await FlowAsync(page.MainView, "S>A A>Big A>Small Big>E Small>E", N("A"), N("Big"), N("Small"));
        // The instance title is computed from the business row, so "大单" becomes the title "订单:大单".
        flow.TitleFormula = "CONCAT('订单:', <订单>.<名称>)";
        WorkFlowCondition Qty(JudgmentMethod judgment) => new() { Key = "<订单>.<数量>", JudgmentMethod = judgment, Value = "10" };
        // The link into Big carries two conditions, quantity above 10 and name equal to "大单". The
        // second has SortNo 1.
        flow.WorkFlowLinks.Single(l => l.NextNodeId == Node(flow, "Big").Id).WorkFlowConditions =
            [Qty(JudgmentMethod.GreaterThan), new() { Key = "<订单>.<名称>", JudgmentMethod = JudgmentMethod.Equal, Value = "大单", SortNo = 1 }];
        // The link into Small carries only quantity at most 10, so the two rows below each meet
        // exactly one branch.
        flow.WorkFlowLinks.Single(l => l.NextNodeId == Node(flow, "Small").Id).WorkFlowConditions = [Qty(JudgmentMethod.LessThanOrEqual)];
        // E must move on when either parent finishes, because only one branch is ever taken. With
        // AllPassRequired the branch never reached would count as unfinished, as a later test
        // shows.
        Node(flow, "E").InFlowMethod = InFlowMethod.AnyPassRequired;
        await GetRequiredService<IRepository<WorkFlowDefinition, Guid>>().UpdateAsync(flow);

        // Each case gives the row's name and quantity, the branch expected and the branch skipped.
        // 50 with "大单" meets both Big conditions, and 5 is at most 10, so it goes to Small.
        foreach (var (name, qty, taken, skipped) in new[] { ("大单", 50, "Big", "Small"), ("小单", 5, "Small", "Big") })
        {
            var instance = await StartAsync(flow, await RowAsync(page.MainTable, "Name, Qty", $"'{name}', {qty}"));
            Assert.Equal("订单:" + name, instance.Title);
            await Engine.FinishAssignTaskAsync((await OpenTasksAsync(instance, flow, "A")).Single().Id, "", "", null);
            // The skipped branch gets no node task at all, not an unfinished one.
            Assert.Empty(await NodeTasksAsync(instance, flow, skipped));
            await Engine.FinishAssignTaskAsync((await OpenTasksAsync(instance, flow, taken)).Single().Id, "", "", null);
            // Finishing the single task on the taken branch is enough to carry the instance
            // through E to Finish.
            Assert.Equal(WorkFlowInstanceStatus.Finish, instance.WorkFlowInstanceStatus);
        }
    }

    [Fact]
    public async Task A_sub_review_starts_a_child_flow_on_the_related_row_and_the_child_finishing_moves_the_parent_on()
    {
        var page = await PageFixture.CreateAsync(Application.ServiceProvider);
        using var _ = SignIn(await UserAsync("甲"));
        var child = await FlowAsync(page.CustomerView, "S>A A>E", N("A"));
        var review = N("R", WorkFlowNodeType.SubReview);
        (review.SubWorkFlowId, review.SubDataId, review.IsWaitingResponse) = (child.Id, page.Controls["Customer"].Id, true);
        var parent = await FlowAsync(page.MainView, "S>R R>E", review);
        var customer = await RowAsync(page.CustomerTable, "CustName", "'客户甲'");
        // The parent row's Customer column holds the customer row's id, which the child instance
        // is expected to take as its business data id.
        var instance = await StartAsync(parent, await RowAsync(page.MainTable, "Name, Customer", $"'订单', '{customer}'"));

        var childInstance = await GetRequiredService<IRepository<WorkFlowInstance, Guid>>().GetAsync(i => i.ParentInstanceId == instance.Id);
        Assert.Equal(customer, childInstance.BusinessDataId);
        // While the child runs, the parent's review node task stays Processing.
        Assert.Equal(WorkFlowNodeStatus.Processing, (await NodeTasksAsync(instance, parent, "R")).Single().WorkFlowNodeStatus);
        await Engine.FinishAssignTaskAsync((await OpenTasksAsync(childInstance, child, "A")).Single().Id, "", "", null);
        Assert.Equal(WorkFlowInstanceStatus.Finish, childInstance.WorkFlowInstanceStatus);
        Assert.Equal(WorkFlowInstanceStatus.Finish, instance.WorkFlowInstanceStatus);
    }

    [Fact]
    public async Task All_waits_for_every_assignee_added_through_users_roles_and_units_while_any_moves_on_at_the_first()
    {
        var roleId = Guid.NewGuid();
        var units = GetRequiredService<IOrganizationUnitRepository>();
        var unit = await units.InsertAsync(new OrganizationUnit(Guid.NewGuid(), "总部", "00001"));
        // The child unit's code extends the parent's code, marking it as a sub-unit.
        var child = await units.InsertAsync(new OrganizationUnit(Guid.NewGuid(), "财务", "00001.00001", unit.Id));
        var initiator = await UserAsync("发起人");
        var byUser = await UserAsync("用户");
        var byRole = await UserAsync("角色", u => u.AddRole(roleId));
        var byUnit = await UserAsync("部门", u => u.AddOrganizationUnit(child.Id));
        // A bystander with no user, role or unit link to the executor, who must receive no task.
        await UserAsync("旁人");
        // Names one user, one role and the parent unit. The expected assignees below include the
        // member of the child unit, so unit membership is expected to reach sub-units.
        var added = new SysOperator { Users = { [byUser] = "" }, Roles = { [roleId] = "" }, OrganizationUnits = { [unit.Id] = "" } };
        using var _ = SignIn(initiator);

        WorkFlowNode ToAll(WorkFlowNode node)
        {
            node.Executor = added;
            // AllExecutors creates one assign task per resolved user. Here that is three: byUser,
            // byRole and byUnit, never the initiator or the bystander.
            node.TaskAllocationMethod = TaskAllocationMethod.AllExecutors;
            return node;
        }
        var all = await FlowAsync("S>A A>E", ToAll(N("A", outFlow: OutFlowMethod.All)));
        var allInstance = await StartAsync(all);
        var open = await OpenTasksAsync(allInstance, all, "A");
        Assert.Equal(new[] { byUser, byRole, byUnit }.Order(), open.Select(t => t.OwnerId).Order());
        // Finishes all but one task; with OutFlowMethod.All the instance must still be Processing.
        foreach (var task in open.SkipLast(1))
        {
            await Engine.FinishAssignTaskAsync(task.Id, "", "", null);
        }
        Assert.Equal(WorkFlowInstanceStatus.Processing, allInstance.WorkFlowInstanceStatus);
        await Engine.FinishAssignTaskAsync(open.Last().Id, "", "", null);
        Assert.Equal(WorkFlowInstanceStatus.Finish, allInstance.WorkFlowInstanceStatus);

        // The same node with OutFlowMethod.Any moves on when its first task is finished.
        var any = await FlowAsync("S>A A>E", ToAll(N("A", outFlow: OutFlowMethod.Any)));
        var anyInstance = await StartAsync(any);
        var anyFirst = (await OpenTasksAsync(anyInstance, any, "A")).First();
        await Engine.FinishAssignTaskAsync(anyFirst.Id, "", "", null);
        Assert.Equal(WorkFlowInstanceStatus.Finish, anyInstance.WorkFlowInstanceStatus);
        // This query includes finished tasks, so it sees the two remaining assign tasks, which
        // must have been closed with TaskFinishType.Force, not left open.
        var forced = await GetRequiredService<IRepository<WorkFlowAssignTask, Guid>>()
            .GetListAsync(t => t.WorkFlowInstanceId == anyInstance.Id && t.Id != anyFirst.Id);
        Assert.Equal(2, forced.Count);
        Assert.All(forced, t => Assert.Equal(TaskFinishType.Force, t.TaskFinishType));
    }

    [Fact]
    public async Task Same_as_before_allocation_gives_the_task_to_a_current_executor_when_the_last_owner_is_none()
    {
        var node = N("A");
        // AheadNode allocation; on a node with no earlier owner the task is expected to go to the
        // user currently signed in.
        node.TaskAllocationMethod = TaskAllocationMethod.AheadNode;
        var flow = await FlowAsync("S>A A>E", node);
        foreach (var name in new[] { "甲", "乙" })
        {
            var user = await UserAsync(name);
            // Declared inside the loop, so each sign-in is disposed at the end of its iteration
            // before the next user signs in.
            using var _ = SignIn(user);
            Assert.Equal(user, (await OpenTasksAsync(await StartAsync(flow), flow, "A")).Single().OwnerId);
        }
    }

    [Fact]
    public async Task A_vote_moves_on_only_once_the_agreeing_share_passes_the_rate()
    {
        var users = new[] { await UserAsync("甲"), await UserAsync("乙"), await UserAsync("丙") };
        using var _ = SignIn(users[0]);
        var vote = N("V", outFlow: OutFlowMethod.Vote);
        // The rate is a percentage that the agreeing share must pass; decision items map each
        // answer to whether it counts as agreement.
        vote.DecisionMakingRate = 50;
        vote.DecisionItems = new() { ["同意"] = true, ["不同意"] = false };
        var flow = await FlowAsync("S>V V>E", vote);
        var instance = await StartAsync(flow);
        var first = (await OpenTasksAsync(instance, flow, "V")).Single();
        // Adds tasks for the other two users alongside the first, giving three open vote tasks.
        await Engine.AddTaskAsync(first.Id, new SysOperator { Users = { [users[1]] = "", [users[2]] = "" } }, AssignTaskType.Normal, "");
        var tasks = await OpenTasksAsync(instance, flow, "V");

        await Engine.FinishAssignTaskAsync(tasks[0].Id, "", "同意", null);
        await Engine.FinishAssignTaskAsync(tasks[1].Id, "", "不同意", null);
        // After one agree and one disagree, the agreeing share is at most one half (1 of 2 votes
        // cast, or 1 of 3 voters). That does not pass 50.
        Assert.Equal(WorkFlowInstanceStatus.Processing, instance.WorkFlowInstanceStatus);
        await Engine.FinishAssignTaskAsync(tasks[2].Id, "", "同意", null);
        // The third agree makes it 2 of 3, about 67, which passes 50, so the instance finishes.
        Assert.Equal(WorkFlowInstanceStatus.Finish, instance.WorkFlowInstanceStatus);
    }

    [Fact]
    public async Task A_decentralized_node_refuses_without_a_chosen_node_and_then_goes_only_to_the_chosen_one()
    {
        using var _ = SignIn(await UserAsync("甲"));
        var flow = await FlowAsync("S>A A>B A>C B>E C>E", N("A", outFlow: OutFlowMethod.Decentralized), N("B"), N("C"));
        var instance = await StartAsync(flow);
        var task = (await OpenTasksAsync(instance, flow, "A")).Single();

        // A Decentralized node refuses a finish with no chosen node id and throws a
        // BusinessException with this message.
        var refused = await Assert.ThrowsAsync<BusinessException>(() => Engine.FinishAssignTaskAsync(task.Id, "", "", null));
        Assert.Equal("请选择流转节点！", refused.Message);
        // After the refusal the task is still unfinished and no branch was started, so the same
        // task can be finished again.
        Assert.False(task.IsFinished);
        Assert.Empty(await NodeTasksAsync(instance, flow, "C"));

        // With C chosen, only C gets a node task, and the linked B is left untouched.
        await Engine.FinishAssignTaskAsync(task.Id, "", "", Node(flow, "C").Id);
        Assert.Single(await NodeTasksAsync(instance, flow, "C"));
        Assert.Empty(await NodeTasksAsync(instance, flow, "B"));
    }

    [Fact]
    public async Task A_join_needing_all_parents_waits_for_both_while_one_needing_any_goes_at_the_first()
    {
        using var _ = SignIn(await UserAsync("甲"));
        foreach (var inFlow in new[] { InFlowMethod.AllPassRequired, InFlowMethod.AnyPassRequired })
        {
            var flow = await FlowAsync("S>A S>B A>J B>J J>E", N("A"), N("B"), N("J", inFlow: inFlow));
            var instance = await StartAsync(flow);
            await Engine.FinishAssignTaskAsync((await OpenTasksAsync(instance, flow, "A")).Single().Id, "", "", null);
            // After A alone, J has a node task only in the AnyPassRequired case.
            Assert.Equal(inFlow == InFlowMethod.AnyPassRequired, (await NodeTasksAsync(instance, flow, "J")).Count == 1);
            await Engine.FinishAssignTaskAsync((await OpenTasksAsync(instance, flow, "B")).Single().Id, "", "", null);
            // After B also finishes, J has been reached in both modes; with Any it may already
            // hold more than one task, so only non-empty is checked.
            Assert.NotEmpty(await NodeTasksAsync(instance, flow, "J"));
        }
    }

    [Fact]
    public async Task A_join_counts_a_parent_not_reached_yet_as_unfinished()
    {
        using var _ = SignIn(await UserAsync("甲"));
        foreach (var inFlow in new[] { InFlowMethod.AllPassRequired, InFlowMethod.AnyPassRequired })
        {
            // C is J's parent through B, so at start it has not been reached yet.
            var flow = await FlowAsync("S>A S>B B>C A>J C>J J>E", N("A"), N("B"), N("C"), N("J", inFlow: inFlow));
            var instance = await StartAsync(flow);
            // In both modes the join reports its parents unfinished at start, because neither A
            // nor the unreached C is finished.
            Assert.False(await GetRequiredService<WorkFlowManager>().CheckParentNodeFinish(instance.Id, Node(flow, "J").Id));
            // The remaining steps check only the AllPassRequired case.
            if (inFlow == InFlowMethod.AnyPassRequired) continue;
            foreach (var code in new[] { "A", "B" })
            {
                await Engine.FinishAssignTaskAsync((await OpenTasksAsync(instance, flow, code)).Single().Id, "", "", null);
            }
            // A and B are finished, but C has only just been reached and is still open, so J
            // waits.
            Assert.Empty(await NodeTasksAsync(instance, flow, "J"));
            await Engine.FinishAssignTaskAsync((await OpenTasksAsync(instance, flow, "C")).Single().Id, "", "", null);
            // Once C finishes, J is reached exactly once.
            Assert.Single(await NodeTasksAsync(instance, flow, "J"));
        }
    }

    [Fact]
    public async Task Go_back_returns_the_flow_to_its_initiator_as_a_draft_and_go_to_jumps_past_a_node()
    {
        var initiator = await UserAsync("发起人");
        using var _ = SignIn(initiator);
        var flow = await FlowAsync("S>A A>B B>C C>E", N("A"), N("B"), N("C"));
        var instance = await StartAsync(flow);

        var first = (await OpenTasksAsync(instance, flow, "A")).Single();
        // A second user gets a task on A, so going back must close more than the one task it is
        // called on.
        await Engine.AddTaskAsync(first.Id, new SysOperator { Users = { [await UserAsync("乙")] = "" } }, AssignTaskType.Normal, "");
        // Going back closes every open task on A, sets A's node task to Finished and turns the
        // instance into a Draft. It then gives the initiator a new task on the start node, of type
        // AssignToUser.
        await Engine.GoBackModifyAsync(first.Id, "请修改");
        Assert.Empty(await OpenTasksAsync(instance, flow, "A"));
        Assert.Equal(WorkFlowInstanceStatus.Draft, instance.WorkFlowInstanceStatus);
        var draft = (await OpenTasksAsync(instance, flow, "S")).Single();
        Assert.Equal((initiator, AssignTaskType.AssignToUser), (draft.OwnerId, draft.AssignTaskType));
        Assert.Equal(WorkFlowNodeStatus.Finished, (await NodeTasksAsync(instance, flow, "A")).Single().WorkFlowNodeStatus);

        // Finishing the draft resubmits the flow: the instance returns to Processing and A is
        // reached a second time, hence two node tasks on A.
        await Engine.FinishAssignTaskAsync(draft.Id, "", "", null);
        Assert.Equal(WorkFlowInstanceStatus.Processing, instance.WorkFlowInstanceStatus);
        var again = (await OpenTasksAsync(instance, flow, "A")).Single();
        Assert.Equal(2, (await NodeTasksAsync(instance, flow, "A")).Count);

        // A Circulate task for the initiator sits beside the main task on A.
        await Engine.AddTaskAsync(again.Id, new SysOperator { Users = { [initiator] = "" } }, AssignTaskType.Circulate, "");
        var read = (await OpenTasksAsync(instance, flow, "A")).Single(t => t.Id != again.Id);
        await Engine.FinishAssignTaskAsync(read.Id, "", "已阅", null);
        // Jumps from A straight to C. B gets no node task, C gets one open task, and a route from
        // A to C is recorded.
        await Engine.GoToNodeAsync(again.Id, Node(flow, "C").Id, "跳过B");
        // The circulate task finished before the jump keeps its Normal finish type; the jump does
        // not overwrite it as forced.
        Assert.Equal(TaskFinishType.Normal, read.TaskFinishType);
        Assert.Empty(await NodeTasksAsync(instance, flow, "B"));
        Assert.Single(await OpenTasksAsync(instance, flow, "C"));
        var routes = await GetRequiredService<IRepository<WorkFlowRoute, Guid>>().GetListAsync(r => r.WorkFlowInstanceId == instance.Id);
        Assert.Contains(routes, r => r.CurrentWorkFlowNodeId == Node(flow, "A").Id && r.NextWorkFlowNodeId == Node(flow, "C").Id);
    }

    [Fact]
    public async Task Freeze_unfreeze_and_close_change_the_status_and_refuse_where_they_must()
    {
        using var _ = SignIn(await UserAsync("甲"));
        var flow = await FlowAsync("S>A A>E", N("A"));
        var instance = await StartAsync(flow);
        // Takes engine methods as method groups of shape (instance id, remark) and checks that
        // each one throws a BusinessException with the expected message.
        async Task Refused(Func<Guid, string, Task> action, string message) =>
            Assert.Equal(message, (await Assert.ThrowsAsync<BusinessException>(() => action(instance.Id, ""))).Message);

        // A Processing instance cannot be unfrozen.
        await Refused(Engine.UnfreezeInstanceAsync, "流程未冻结！");
        await Engine.FreezeInstanceAsync(instance.Id, "");
        Assert.Equal(WorkFlowInstanceStatus.Frozen, instance.WorkFlowInstanceStatus);
        await Refused(Engine.FreezeInstanceAsync, "流程已冻结！");
        // While frozen, the instance can be neither frozen again nor closed.
        await Refused(Engine.CloseInstanceAsync, "流程已冻结！");
        await Engine.UnfreezeInstanceAsync(instance.Id, "");
        Assert.Equal(WorkFlowInstanceStatus.Processing, instance.WorkFlowInstanceStatus);
        await Engine.CloseInstanceAsync(instance.Id, "");
        Assert.Equal(WorkFlowInstanceStatus.Close, instance.WorkFlowInstanceStatus);
        // Once closed, all three actions are refused with the closed message.
        await Refused(Engine.FreezeInstanceAsync, "流程已关闭！");
        await Refused(Engine.UnfreezeInstanceAsync, "流程已关闭！");
        await Refused(Engine.CloseInstanceAsync, "流程已关闭！");

        // A flow linking S straight to E finishes during start-up, so all three actions then
        // refuse with the finished message.
        var finished = await StartAsync(await FlowAsync("S>E"));
        Assert.Equal(WorkFlowInstanceStatus.Finish, finished.WorkFlowInstanceStatus);
        foreach (var action in new Func<Guid, string, Task>[] { Engine.FreezeInstanceAsync, Engine.UnfreezeInstanceAsync, Engine.CloseInstanceAsync })
        {
            Assert.Equal("流程已完成！", (await Assert.ThrowsAsync<BusinessException>(() => action(finished.Id, ""))).Message);
        }
    }

    [Fact]
    public async Task Start_up_finishes_the_automation_node_which_routes_on_and_the_workers_pass_finishes_the_auto_executed_one()
    {
        using var _ = SignIn(await UserAsync("甲"));
        // A's user task blocks the route, so the automation node after it is not reached and the
        // instance stays Processing.
        var routed = await StartAsync(await FlowAsync("S>A A>Auto Auto>E", N("A"), N("Auto", WorkFlowNodeType.AutomationTask)));
        Assert.Equal(WorkFlowInstanceStatus.Processing, routed.WorkFlowInstanceStatus);
        // No link leaves S here. Start-up is still expected to finish Auto and leave W
        // AutoExecuted, waiting for the background worker.
        var flow = await FlowAsync("Auto>W W>E", N("Auto", WorkFlowNodeType.AutomationTask), N("W", WorkFlowNodeType.AutomationTask));
        var instance = await StartAsync(flow);
        Assert.Equal(WorkFlowNodeStatus.Finished, (await NodeTasksAsync(instance, flow, "Auto")).Single().WorkFlowNodeStatus);
        var waiting = (await NodeTasksAsync(instance, flow, "W")).Single();
        Assert.Equal(WorkFlowNodeStatus.AutoExecuted, waiting.WorkFlowNodeStatus);

        var worker = GetRequiredService<AutoNodeWorker>();
        // Reads the worker's non-public Timer through reflection so that one pass can be run at
        // once, without waiting for the timer period.
        var timer = (AbpAsyncTimer)typeof(AsyncPeriodicBackgroundWorkerBase)
            .GetProperty("Timer", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(worker)!;
        // Runs one pass of the worker directly, which should finish W and then the instance.
        await timer.Elapsed(timer);

        // Checks the node task object loaded before the pass, so it relies on the worker updating
        // that same entity.
        Assert.Equal(WorkFlowNodeStatus.Finished, waiting.WorkFlowNodeStatus);
        Assert.Equal(WorkFlowInstanceStatus.Finish, instance.WorkFlowInstanceStatus);
    }
}
