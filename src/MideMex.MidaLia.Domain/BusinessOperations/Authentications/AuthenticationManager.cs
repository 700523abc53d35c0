/*
 * Decides whether the current user may open a page guarded by an AuthorizationDefinition.
 * Admin-role users pass at once. For everyone else, the user's role and organization unit ids are
 * checked according to the definition's type. Advance definitions pass when any stored rule
 * matches the user, a role, a department or a descendant department. WorkFlowDefinition
 * definitions pass for the workflow's manager or for a task's executor or owner. Descendant
 * department sets are built from the full organization unit list and cached.
 */
using Microsoft.Extensions.Caching.Distributed;
using Volo.Abp.Identity;
using Volo.Abp.Users;
using MideMex.MidaLia.BusinessDefinitions.StoredProcedures;
using MideMex.MidaLia.BusinessDefinitions.Authorizations;
using MideMex.MidaLia.BusinessDefinitions.WorkFlows;
using MideMex.MidaLia.BusinessOperations.WorkFlowInstances;
using MideMex.MidaLia.SystemDictionaries.Authorizations;

namespace MideMex.MidaLia.BusinessOperations.Authentications;

/// <summary>
/// 权限管理
/// </summary>
public class AuthenticationManager:Volo.Abp.Domain.Services.DomainService
{
    private readonly Volo.Abp.Domain.Repositories.IRepository<Volo.Abp.Identity.OrganizationUnit, System.Guid> _organizationUnitRepository;
    private readonly Volo.Abp.Caching.IDistributedCache<MideMex.MidaLia.BusinessOperations.Authentications.UserAuthCacheItem> _userAuthCache;
    private readonly Volo.Abp.Caching.IDistributedCache<MideMex.MidaLia.BusinessOperations.Authentications.DepartmentTreeCacheItem> _departmentTreeCache;
    private readonly Volo.Abp.Domain.Repositories.IReadOnlyRepository<MideMex.MidaLia.BusinessOperations.Authentications.Authorization, System.Guid> _authorizationRepository;
    private readonly Volo.Abp.Identity.IdentityUserManager _identityUserManager;
    private readonly Volo.Abp.Domain.Repositories.IReadOnlyRepository<MideMex.MidaLia.BusinessDefinitions.Authorizations.AuthorizationDefinition, Guid> _authorizationDefinitionRepository;
    private readonly Volo.Abp.Domain.Repositories.IReadOnlyRepository<MideMex.MidaLia.BusinessOperations.WorkFlowInstances.WorkFlowAssignTask, Guid> _assignTaskRepository;
    private readonly Volo.Abp.Domain.Repositories.IReadOnlyRepository<MideMex.MidaLia.BusinessDefinitions.WorkFlows.WorkFlowDefinition, Guid> _workFlowDefinitionRepository;
    private readonly Volo.Abp.Users.ICurrentUser _currentUser;

    /// <summary>
    /// 构造
    /// </summary>
    public AuthenticationManager(
        Volo.Abp.Domain.Repositories.IRepository<Volo.Abp.Identity.OrganizationUnit, System.Guid> organizationUnitRepository,
        Volo.Abp.Caching.IDistributedCache<MideMex.MidaLia.BusinessOperations.Authentications.UserAuthCacheItem> userAuthCache,
        Volo.Abp.Caching.IDistributedCache<MideMex.MidaLia.BusinessOperations.Authentications.DepartmentTreeCacheItem> departmentTreeCache,
        Volo.Abp.Domain.Repositories.IReadOnlyRepository<MideMex.MidaLia.BusinessOperations.Authentications.Authorization, Guid> authorizationRepository,
        Volo.Abp.Identity.IIdentityUserRepository identityUserRepository,
        Volo.Abp.Identity.IdentityUserManager identityUserManager,
        Volo.Abp.Domain.Repositories.IReadOnlyRepository<AuthorizationDefinition, Guid> authorizationDefinitionRepository,
        Volo.Abp.Domain.Repositories.IReadOnlyRepository<WorkFlowAssignTask, Guid> assignTaskRepository,
        Volo.Abp.Users.ICurrentUser currentUser,
        Volo.Abp.Domain.Repositories.IReadOnlyRepository<WorkFlowDefinition, Guid> workFlowDefinitionRepository)
     {
        _organizationUnitRepository = organizationUnitRepository;
        _userAuthCache = userAuthCache;
        _departmentTreeCache = departmentTreeCache;
        _authorizationRepository = authorizationRepository;
        _identityUserManager = identityUserManager;
        _authorizationDefinitionRepository = authorizationDefinitionRepository;
        _assignTaskRepository = assignTaskRepository;
        _currentUser = currentUser;
        _workFlowDefinitionRepository = workFlowDefinitionRepository;
    }

    /// <summary>
    /// 检查页面权限
    /// </summary>
    /// <param name="authDefinition"></param>
    /// <returns></returns>
    public async Task<bool> CheckPageUserAuth(MideMex.MidaLia.BusinessDefinitions.Authorizations.AuthorizationDefinition authDefinition)
    {
        // Admins return before any repository access, so they never trigger the user lookup or the
        // rule queries below.
        if (await CheckUserAdmin()) { return true; } //如果是管理员 则直接返回成功

        var user = await _identityUserManager.GetByIdAsync(_currentUser.GetId());
        // Built fresh on each call from the user's organization unit and role memberships, then
        // handed to each rule check.
        var userAuthData = new UserAuthCacheItem()
        {
            UserId = user.Id,
            DepartmentIds = user.OrganizationUnits.Select(a => a.OrganizationUnitId).ToList(),
            RoleIds = user.Roles.Select(a => a.RoleId).ToList()
        };

        switch (authDefinition.AuthorizationType)
        {
            case AuthorizationType.Advance:
                // Loads every rule attached to this definition. A single matching rule is enough,
                // so the rules act as alternatives.
                var authorizations = await _authorizationRepository.GetListAsync(a => a.AuthorizationDefinitionId == authDefinition.Id); 

                // A definition with no rules denies everyone except admins.
                if (!authorizations.Any()) { return false; }

                foreach (var auth in authorizations)
                {
                    var isAuthorized = await CheckSingleAuthorization(auth, userAuthData);
                    // Stops at the first matching rule, so later rules, including any with an
                    // unsupported scope type, are not evaluated.
                    if (isAuthorized) { return isAuthorized; }
                }

                break;

            case AuthorizationType.WorkFlowDefinition:
                // Tasks are matched by comparing each task's WorkFlowNodeId with the definition's
                // AuthorizationScope.
                var tasks = await _assignTaskRepository.GetListAsync(a=>a.WorkFlowNodeId == authDefinition.AuthorizationScope); //模块路径当成节点Id
                // WorkFlowId must be set for this type. A null value throws on .Value, and a
                // missing workflow makes GetAsync throw instead of returning false.
                var workflow = await _workFlowDefinitionRepository.GetAsync(authDefinition.WorkFlowId!.Value); 
                // Grants access to the workflow's manager and to the executor or owner of any task
                // on that node. The task list is loaded even when the manager check alone would
                // pass.
                return workflow.ManagerId == _currentUser.GetId() || tasks.Any(a=> a.ExecutorId==_currentUser.GetId() || a.OwnerId == _currentUser.GetId());
                
        }

        // Any authorization type other than the two handled cases denies access.
        return false;
    }

    /// <summary>
    /// 检查是否管理员
    /// </summary>
    /// <returns></returns>
    private async Task<bool> CheckUserAdmin()
    {
        // Checks the role name against the roles carried by the current user. Nothing is awaited,
        // so the task completes synchronously.
        return _currentUser.IsInRole("Admin");
    }

    /// <summary>
    /// 检查单个授权规则
    /// </summary>
    /// <param name="authorization"></param>
    /// <param name="userAuthData"></param>
    /// <returns></returns>
    private async Task<bool> CheckSingleAuthorization(Authorization authorization,UserAuthCacheItem userAuthData)
    {
        switch (authorization.AuthorizationScopeType)
        {
            case AuthorizationScopeType.User:
                return authorization.AuthorizationScopeId == _currentUser.GetId();

            case AuthorizationScopeType.Department:
                return await CheckDepartmentAuthorization(userAuthData, authorization.AuthorizationScopeId);

            case AuthorizationScopeType.Role:
                return userAuthData.RoleIds.Contains(authorization.AuthorizationScopeId);

            // An unhandled scope type throws instead of denying, and the exception leaves
            // CheckPageUserAuth uncaught.
            default:
                throw new ArgumentOutOfRangeException($"不支持的授权范围类型: {authorization.AuthorizationScopeType}");
        }
    }

    /// <summary>
    /// 检查部门授权
    /// </summary>
    /// <param name="userAuthData"></param>
    /// <param name="targetDepartmentId"></param>
    /// <returns></returns>
    private async Task<bool> CheckDepartmentAuthorization(UserAuthCacheItem userAuthData, Guid targetDepartmentId)
    {
        // 检查直接匹配
        if (userAuthData.DepartmentIds.Contains(targetDepartmentId))
        {
            // A user who belongs directly to the authorized department passes without loading the
            // department tree.
            return true;
        }

        // 检查是否为子部门（需要获取组织架构层级关系）
        var allChildDepartments = await GetAllChildDepartments(targetDepartmentId); //获取该部门所有子部门id

        // The descendant set excludes the target itself, which is why the direct match above is
        // needed. Example: a rule is on D, which has child D1 and grandchild D2. A user who is
        // only in D2 passes.
        return userAuthData.DepartmentIds.Any(userDeptId =>
            allChildDepartments.Contains(userDeptId));
    }

    /// <summary>
    /// 递归获取所有子部门
    /// </summary>
    /// <param name="departmentId"></param>
    /// <returns></returns>
    private async Task<HashSet<Guid>> GetAllChildDepartments(Guid departmentId)
    {
        // One cache entry per root department, so different targets never share a descendant set.
        var cacheKey = $"DepartmentTree_{departmentId}";

        var cacheItem = await _departmentTreeCache.GetAsync(cacheKey);
        if (cacheItem != null)
        {
            // Copies the cached list into a HashSet so the Contains calls made by the caller are
            // constant time.
            return new HashSet<Guid>(cacheItem.ChildDepartmentIds);
        }

        // Loads all organization units once, so the recursive walk below runs in memory instead of
        // querying per level.
        var allDepartments = await _organizationUnitRepository.GetListAsync();
        var childDepartments = new HashSet<Guid>();

        await GetChildDepartmentsRecursive(departmentId, allDepartments, childDepartments);

        var cacheEntry = new DepartmentTreeCacheItem
        {
            DepartmentId = departmentId,
            ChildDepartmentIds = childDepartments.ToList()
        };

        // Entries expire an hour after being written and are not refreshed here, so organization
        // tree changes may take up to an hour to reach department checks.
        await _departmentTreeCache.SetAsync(cacheKey, cacheEntry,
            new DistributedCacheEntryOptions
            {
                AbsoluteExpirationRelativeToNow = TimeSpan.FromHours(1)
            });

        return childDepartments;
    }

    /// <summary>
    /// 递归获取子部门
    /// </summary>
    /// <param name="parentId"></param>
    /// <param name="allDepartments"></param>
    /// <param name="result"></param>
    /// <returns></returns>
    private async Task GetChildDepartmentsRecursive(
        Guid parentId,
        List<OrganizationUnit> allDepartments,
        HashSet<Guid> result)
    {
        // Scans the whole list for direct children of parentId, so each visited department costs
        // one pass over all units.
        var children = allDepartments.Where(d => d.ParentId == parentId).ToList();

        foreach (var child in children)
        {
            result.Add(child.Id);
            // Adds each child before descending into it, so the result holds every descendant at
            // any depth. Recursion depth equals tree depth.
            await GetChildDepartmentsRecursive(child.Id, allDepartments, result);
        }
    }
}
