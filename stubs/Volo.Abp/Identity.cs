// Stand-in for ABP's Volo.Abp.Identity (users, organization units, their repositories and managers), kept in the
// same in-memory store as every other entity. Only the members this project uses, and what a host or a test needs
// to create users, roles and organization units.
using Volo.Abp.Data;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Services;
using Volo.Abp.EventBus.Local;
using Volo.Abp.Guids;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Users;

namespace Volo.Abp.Identity
{
    public class IdentityUserRole
    {
        public Guid RoleId { get; set; }
    }

    public class IdentityUserOrganizationUnit
    {
        public Guid OrganizationUnitId { get; set; }
    }

    public class IdentityUser : FullAuditedAggregateRoot<Guid>, IMultiTenant
    {
        public Guid? TenantId { get; set; }

        public string UserName { get; set; }

        public string? Name { get; set; }

        public string Email { get; set; }

        public ICollection<IdentityUserRole> Roles { get; } = new List<IdentityUserRole>();

        public ICollection<IdentityUserOrganizationUnit> OrganizationUnits { get; } = new List<IdentityUserOrganizationUnit>();

        public IdentityUser(Guid id, string userName, string email, Guid? tenantId = null)
        {
            Id = id;
            UserName = userName;
            Email = email;
            TenantId = tenantId;
        }

        /// <summary>
        /// A role the user already holds is added again here; ABP's AddRole does nothing then.
        /// </summary>
        public void AddRole(Guid roleId) => Roles.Add(new IdentityUserRole { RoleId = roleId });

        /// <summary>
        /// Likewise a unit the user is already in is added again; ABP's version skips it.
        /// </summary>
        public void AddOrganizationUnit(Guid organizationUnitId) =>
            OrganizationUnits.Add(new IdentityUserOrganizationUnit { OrganizationUnitId = organizationUnitId });
    }

    public class OrganizationUnit : FullAuditedAggregateRoot<Guid>, IMultiTenant
    {
        public Guid? TenantId { get; set; }

        public Guid? ParentId { get; set; }

        /// <summary>Hierarchical code: the parent's code, a dot, then this unit's own part (e.g. "00001.00002").</summary>
        public string Code { get; set; }

        public string DisplayName { get; set; }

        public OrganizationUnit(Guid id, string displayName, string code, Guid? parentId = null, Guid? tenantId = null)
        {
            Id = id;
            DisplayName = displayName;
            Code = code;
            ParentId = parentId;
            TenantId = tenantId;
        }
    }

    public interface IIdentityUserRepository : IRepository<IdentityUser, Guid>
    {
        Task<List<IdentityUser>> GetListByIdsAsync(IEnumerable<Guid> ids, bool includeDetails = false,
            CancellationToken cancellationToken = default);

        Task<List<Guid>> GetUserIdListByRoleIdAsync(Guid roleId, CancellationToken cancellationToken = default);

        Task<List<IdentityUser>> GetUsersInOrganizationUnitWithChildrenAsync(string code,
            CancellationToken cancellationToken = default);
    }

    public interface IOrganizationUnitRepository : IRepository<OrganizationUnit, Guid>
    {
    }

    public class IdentityUserRepository(
        InMemoryStore store, IDataFilter dataFilter, ICurrentTenant currentTenant, ICurrentUser currentUser,
        IGuidGenerator guidGenerator, ILocalEventBus localEventBus, IOrganizationUnitRepository organizationUnitRepository)
        : InMemoryRepository<IdentityUser, Guid>(store, dataFilter, currentTenant, currentUser, guidGenerator, localEventBus),
            IIdentityUserRepository, ITransientDependency
    {
        public Task<List<IdentityUser>> GetListByIdsAsync(IEnumerable<Guid> ids, bool includeDetails = false,
            CancellationToken cancellationToken = default)
        {
            var idList = ids.ToList();
            return GetListAsync(u => idList.Contains(u.Id), includeDetails, cancellationToken);
        }

        public Task<List<Guid>> GetUserIdListByRoleIdAsync(Guid roleId, CancellationToken cancellationToken = default)
        {
            return Task.FromResult(Query().Where(u => u.Roles.Any(r => r.RoleId == roleId)).Select(u => u.Id).ToList());
        }

        public async Task<List<IdentityUser>> GetUsersInOrganizationUnitWithChildrenAsync(string code,
            CancellationToken cancellationToken = default)
        {
            var unitIds = (await organizationUnitRepository.GetListAsync(o => o.Code.StartsWith(code), cancellationToken: cancellationToken))
                .Select(o => o.Id).ToList();
            return Query().Where(u => u.OrganizationUnits.Any(o => unitIds.Contains(o.OrganizationUnitId))).ToList();
        }
    }

    public class OrganizationUnitRepository(
        InMemoryStore store, IDataFilter dataFilter, ICurrentTenant currentTenant, ICurrentUser currentUser,
        IGuidGenerator guidGenerator, ILocalEventBus localEventBus)
        : InMemoryRepository<OrganizationUnit, Guid>(store, dataFilter, currentTenant, currentUser, guidGenerator, localEventBus),
            IOrganizationUnitRepository, ITransientDependency;

    public class IdentityUserManager(IIdentityUserRepository userRepository, IOrganizationUnitRepository organizationUnitRepository)
        : DomainService
    {
        public Task<IdentityUser> GetByIdAsync(Guid userId) => userRepository.GetAsync(userId);

        public Task<List<OrganizationUnit>> GetOrganizationUnitsAsync(IdentityUser user, bool includeDetails = false,
            CancellationToken cancellationToken = default)
        {
            var unitIds = user.OrganizationUnits.Select(o => o.OrganizationUnitId).ToList();
            return organizationUnitRepository.GetListAsync(o => unitIds.Contains(o.Id), includeDetails, cancellationToken);
        }
    }

    public class OrganizationUnitManager : DomainService;
}
