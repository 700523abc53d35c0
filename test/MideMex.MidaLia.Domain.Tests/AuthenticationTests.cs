/*
 * Tests AuthenticationManager.CheckPageUserAuth for advanced and workflow authorization
 * definitions. Users and organization units are stored through the Identity repositories, and
 * grants are Authorization rows tied to a definition. Each check runs with CurrentUser switched to
 * one user and set of roles, and the department checks also read and write a cached tree of child
 * departments.
 */
using MideMex.MidaLia.BusinessDefinitions.Authorizations;
using MideMex.MidaLia.BusinessDefinitions.WorkFlows;
using MideMex.MidaLia.BusinessOperations.Authentications;
using MideMex.MidaLia.BusinessOperations.WorkFlowInstances;
using MideMex.MidaLia.SystemDictionaries.Authorizations;
using Volo.Abp.Caching;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Identity;
using Volo.Abp.Users;
using Xunit;

namespace MideMex.MidaLia;

public class AuthenticationTests : MidaLiaTestBase
{
    /// <summary>
    /// The random six-character suffix keeps user names apart between calls. setUp runs before the
    /// insert, so the units and roles it adds are saved with the user.
    /// </summary>
    private async Task<Guid> UserAsync(Action<IdentityUser>? setUp = null)
    {
        var user = new IdentityUser(Guid.NewGuid(), "u" + Guid.NewGuid().ToString("N")[..6], "u@midalia.test");
        setUp?.Invoke(user);
        await GetRequiredService<IIdentityUserRepository>().InsertAsync(user);
        return user.Id;
    }

    /// <summary>
    /// The code is also the display name; child codes extend the parent's code by a dotted segment.
    /// </summary>
    private async Task<Guid> UnitAsync(string code, Guid? parentId = null) =>
        (await GetRequiredService<IOrganizationUnitRepository>().InsertAsync(new OrganizationUnit(Guid.NewGuid(), code, code, parentId))).Id;

    private async Task<bool> CheckAsync(Guid userId, AuthorizationDefinition definition, params string[] roles)
    {
        // The change is undone when the scope ends, so each check sees only the user and role
        // names passed here.
        using (GetRequiredService<CurrentUser>().Change(userId, "user", null, roles))
        {
            return await GetRequiredService<AuthenticationManager>().CheckPageUserAuth(definition);
        }
    }

    /// <summary>
    /// The scope defaults to the empty Guid; workflow definitions pass a node id as the scope,
    /// together with the workflow id.
    /// </summary>
    private Task<AuthorizationDefinition> DefinitionAsync(AuthorizationType type, Guid scope = default, Guid? workFlowId = null) =>
        GetRequiredService<IRepository<AuthorizationDefinition, Guid>>().InsertAsync(new AuthorizationDefinition
        {
            Name = "权限", AuthorizationScopeTitle = "页面", AuthorizationType = type, AuthorizationScope = scope, WorkFlowId = workFlowId
        });

    [Fact]
    public async Task Advanced_authorization_passes_admins_named_users_users_of_granted_departments_and_their_children_and_granted_roles()
    {
        var department = await UnitAsync("00001");
        var child = await UnitAsync("00001.00001", department);
        var grandChild = await UnitAsync("00001.00001.00001", child);
        var other = await UnitAsync("00002");
        var role = Guid.NewGuid();
        var definition = await DefinitionAsync(AuthorizationType.Advance);
        var named = await UserAsync();
        var grants = GetRequiredService<IRepository<Authorization, Guid>>();
        // Three grants on one definition: a named user, a department and a role id that exists
        // only as a grant.
        foreach (var (type, scopeId) in new[] { (AuthorizationScopeType.User, named), (AuthorizationScopeType.Department, department), (AuthorizationScopeType.Role, role) })
        {
            await grants.InsertAsync(new Authorization { AuthorizationDefinitionId = definition.Id, AuthorizationScopeType = type, AuthorizationScopeId = scopeId });
        }

        // A user who is not stored anywhere passes only because of the Admin role name.
        Assert.True(await CheckAsync(Guid.NewGuid(), definition, "Admin"));
        Assert.True(await CheckAsync(named, definition));
        Assert.True(await CheckAsync(await UserAsync(u => u.AddOrganizationUnit(department)), definition));
        // A unit two levels below the granted department still passes, so grants reach all
        // descendants.
        Assert.True(await CheckAsync(await UserAsync(u => u.AddOrganizationUnit(grandChild)), definition));
        // The role grant alone is enough, even though the user's unit is not granted.
        Assert.True(await CheckAsync(await UserAsync(u => { u.AddOrganizationUnit(other); u.AddRole(role); }), definition));
        Assert.False(await CheckAsync(await UserAsync(u => { u.AddOrganizationUnit(other); u.AddRole(Guid.NewGuid()); }), definition));
        // the child tree of the granted department is cached
        var cached = await GetRequiredService<IDistributedCache<DepartmentTreeCacheItem>>().GetAsync($"DepartmentTree_{department}");
        // The cached tree holds the granted department's descendants, not the department itself;
        // order is ignored.
        Assert.Equal(new[] { child, grandChild }.Order(), cached!.ChildDepartmentIds.Order());
    }

    [Fact]
    public async Task Department_check_uses_the_cached_tree_and_a_definition_without_grants_passes_no_user()
    {
        var department = await UnitAsync("00003");
        var definition = await DefinitionAsync(AuthorizationType.Advance);
        await GetRequiredService<IRepository<Authorization, Guid>>().InsertAsync(new Authorization
        {
            AuthorizationDefinitionId = definition.Id, AuthorizationScopeType = AuthorizationScopeType.Department, AuthorizationScopeId = department
        });
        var cachedMember = Guid.NewGuid();
        // The cache is filled before the real child exists and holds a made-up child id, so later
        // results show whether the check reads the cache.
        await GetRequiredService<IDistributedCache<DepartmentTreeCacheItem>>().SetAsync($"DepartmentTree_{department}",
            new DepartmentTreeCacheItem { DepartmentId = department, ChildDepartmentIds = [cachedMember] });
        var laterChild = await UnitAsync("00003.00001", department);

        // Passes only because the cached tree lists this unit; the database has no such child.
        Assert.True(await CheckAsync(await UserAsync(u => u.AddOrganizationUnit(cachedMember)), definition));
        // Created after the tree was cached, so the check does not see it and refuses.
        Assert.False(await CheckAsync(await UserAsync(u => u.AddOrganizationUnit(laterChild)), definition));

        // A definition with no grants refuses even a member of a department.
        Assert.False(await CheckAsync(await UserAsync(u => u.AddOrganizationUnit(department)), await DefinitionAsync(AuthorizationType.Advance)));
    }

    [Fact]
    public async Task WorkFlow_definition_authorization_passes_the_manager_and_the_owners_and_executors_of_the_node_tasks()
    {
        var manager = await UserAsync();
        var workFlow = await GetRequiredService<IRepository<WorkFlowDefinition, Guid>>().InsertAsync(new WorkFlowDefinition
        {
            Title = "审批", PageDefinitionId = Guid.NewGuid(), ViewControlId = Guid.NewGuid(), TitleFormula = "", ManagerId = manager
        });
        var node = Guid.NewGuid();
        var owner = await UserAsync();
        var executor = await UserAsync();
        var ownerOfOtherNode = await UserAsync();
        var tasks = GetRequiredService<IRepository<WorkFlowAssignTask, Guid>>();
        // One task on the granted node has an owner and an executor; a task on another node has
        // only an owner.
        foreach (var (nodeId, ownerId, executorId) in new[] { (node, owner, (Guid?)executor), (Guid.NewGuid(), ownerOfOtherNode, null) })
        {
            await tasks.InsertAsync(new WorkFlowAssignTask
            {
                WorkFlowInstanceId = Guid.NewGuid(), WorkFlowNodeTaskId = Guid.NewGuid(), WorkFlowNodeId = nodeId, BusinessDataId = Guid.NewGuid(),
                BusinessPageId = Guid.NewGuid(), BusinessViewId = Guid.NewGuid(), OwnerId = ownerId, Owner = "o", ExecutorId = executorId,
                TaskStartTime = DateTime.Now
            });
        }
        // The definition's scope is the node id, and it is linked to the workflow whose manager is
        // set above.
        var definition = await DefinitionAsync(AuthorizationType.WorkFlowDefinition, node, workFlow.Id);

        Assert.True(await CheckAsync(manager, definition));
        Assert.True(await CheckAsync(owner, definition));
        Assert.True(await CheckAsync(executor, definition));
        // Owning a task on a different node gives no right.
        Assert.False(await CheckAsync(ownerOfOtherNode, definition));
    }
}
