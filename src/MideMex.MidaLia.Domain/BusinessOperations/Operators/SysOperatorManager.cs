/*
 * Works out which identity users a SysOperator covers. It combines the users it lists directly,
 * the users holding any of its roles, and the members of any of its organization units, including
 * child units. GetSysOperatorUsersAsync first calls the virtual id method and then loads the users
 * by those ids, so an override of the id method also changes the user list.
 */
using System.Collections.Generic;
using Volo.Abp.Identity;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Domain.Services;
using MideMex.MidaLia.Operators;

namespace MideMex.MidaLia.BusinessOperations.Operators;

public class FullSysOperatorManager : SysOperatorManager
{
    public FullSysOperatorManager(IIdentityUserRepository userRepository,
        IOrganizationUnitRepository organizationUnitRepository) : base(userRepository, organizationUnitRepository)
    {
    }

    /// <summary>
    /// The override adds no logic and returns the base result unchanged.
    /// </summary>
    public override async Task<List<Guid>> GetSysOperatorUserIdsAsync(SysOperator sysOperator)
    {
        return await base.GetSysOperatorUserIdsAsync(sysOperator);
    }
}

public class SysOperatorManager : DomainService
{
    protected readonly IIdentityUserRepository UserRepository;
    protected readonly IOrganizationUnitRepository OrganizationUnitRepository;

    public SysOperatorManager(IIdentityUserRepository userRepository,
        IOrganizationUnitRepository organizationUnitRepository)
    {
        UserRepository = userRepository;
        OrganizationUnitRepository = organizationUnitRepository;
    }

    public virtual async Task<List<IdentityUser>> GetSysOperatorUsersAsync(SysOperator sysOperator)
    {
        var ids = await GetSysOperatorUserIdsAsync(sysOperator);
        return await UserRepository.GetListByIdsAsync(ids);
    }

    public virtual async Task<List<Guid>> GetSysOperatorUserIdsAsync(SysOperator sysOperator)
    {
        // Keys of Users, Roles and OrganizationUnits serve as user, role and unit ids. Example:
        // direct users {A}, a role holding {A, B} and a unit holding {C} give {A, B, C}.
        var users = sysOperator.Users.Select(a => a.Key).ToList();
        foreach (var role in sysOperator.Roles)
        {
            var roleUsers = await UserRepository.GetUserIdListByRoleIdAsync(role.Key);
            users = users.Union(roleUsers).ToList();
        }

        foreach (var organizationUnit in sysOperator.OrganizationUnits)
        {
            var organizationEntity = await OrganizationUnitRepository.GetAsync(organizationUnit.Key);
            // Members are looked up by the unit's Code rather than its id, and the unit's children
            // are included.
            var organizationUnitUsers = await UserRepository.GetUsersInOrganizationUnitWithChildrenAsync(organizationEntity.Code);
            users = users.Union(organizationUnitUsers.Select(a => a.Id)).ToList();
        }

        return users.Distinct().ToList();
    }
}
