/*
 * Checks FunctionManager's function catalog, the values and quoted text forms of its system
 * functions for a signed-in user, and how it finds a unit's root organization by following parent
 * ids. Each test inserts its own organization units and users into the repositories of a fresh
 * application provided by the base class, and reads the current user through CurrentUser.
 */
using System.Globalization;
using MideMex.MidaLia.BusinessDefinitions.Functions;
using MideMex.MidaLia.Functions;
using Volo.Abp;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Identity;
using Volo.Abp.Users;
using Xunit;

namespace MideMex.MidaLia;

public class FunctionTests : MidaLiaTestBase
{
    private FunctionManager Manager => GetRequiredService<FunctionManager>();

    [Fact]
    public void GetFunctions_lists_all_or_only_those_of_a_type()
    {
        // A null type returns the whole catalog, and a type narrows it to that type's functions.
        var all = Manager.GetFunctions(null);
        var system = Manager.GetFunctions(FunctionType.SystemFunction);

        Assert.Equal(33, all.Count);
        // Every FunctionType value must occur at least once among the 33 functions.
        Assert.Equal(Enum.GetValues<FunctionType>().Length, all.Select(f => f.FunctionType).Distinct().Count());
        // Assert.Equal compares sequences in order, so the system functions must come back in
        // exactly this order.
        Assert.Equal(["GETSYSTEMDATE", "GETCURRENTUSERID", "GETCURRENTUSERNAME", "GETCURRENTUSERROOTORG", "GETCURRENTUSERORG"],
            system.Select(f => f.FunctionName));
    }

    [Fact]
    public async Task System_function_values_come_from_the_signed_in_user_and_are_formatted_by_type()
    {
        var units = GetRequiredService<IOrganizationUnitRepository>();
        var root = await units.InsertAsync(new OrganizationUnit(Guid.NewGuid(), "集团", "00001"));
        // The department's parent is the root, so the root organization is one step up from the
        // user's own unit.
        var department = await units.InsertAsync(new OrganizationUnit(Guid.NewGuid(), "研发部", "00001.00001", root.Id));
        var user = new IdentityUser(Guid.NewGuid(), "zhang", "zhang@midalia.test");
        // The user belongs only to the department, so GETCURRENTUSERORG must be the department and
        // GETCURRENTUSERROOTORG must climb to the root.
        user.AddOrganizationUnit(department.Id);
        var userId = (await GetRequiredService<IIdentityUserRepository>().InsertAsync(user)).Id;
        // Change makes this user current only inside the using block; after it no user is signed
        // in, which the checks after the block rely on.
        using (GetRequiredService<CurrentUser>().Change(userId, "zhang", "张三"))
        {
            var data = Manager.GetSystemFunctionData();
            Assert.Equal(userId, data["GETCURRENTUSERID"]);
            Assert.Equal("张三", data["GETCURRENTUSERNAME"]);
            // The date is checked against local DateTime.Now within a one-minute window.
            Assert.InRange((DateTime)data["GETSYSTEMDATE"], DateTime.Now.AddMinutes(-1), DateTime.Now);
            Assert.Equal((department.Id, root.Id), (data["GETCURRENTUSERORG"], data["GETCURRENTUSERROOTORG"]));

            // The text forms wrap values in single quotes, as in '张三', so the parse format escapes
            // the quotes around the date pattern.
            var text = Manager.GetSystemFunctionDataToString();
            Assert.Equal($"'{userId}'", text["GETCURRENTUSERID"]);
            Assert.Equal("'张三'", text["GETCURRENTUSERNAME"]);
            Assert.Equal($"'{root.Id}'", text["GETCURRENTUSERROOTORG"]);
            var date = DateTime.ParseExact(text["GETSYSTEMDATE"], "\\'yyyy-MM-dd HH:mm:ss.fff\\'", CultureInfo.InvariantCulture);
            Assert.InRange(date, DateTime.Now.AddMinutes(-1), DateTime.Now);
        }

        // With no user signed in, the user id is null and the text conversion throws, while an
        // unknown function name yields a plain object rather than null.
        Assert.Null(Manager.GetFunctionValue("GETCURRENTUSERID"));
        Assert.Throws<UserFriendlyException>(() => Manager.GetSystemFunctionDataToString());
        Assert.Equal(typeof(object), Manager.GetFunctionValue("UNKNOWN").GetType());
    }

    [Fact]
    public async Task GetRootOrganization_climbs_the_parents_to_the_root()
    {
        var units = GetRequiredService<IOrganizationUnitRepository>();
        var root = await units.InsertAsync(new OrganizationUnit(Guid.NewGuid(), "集团", "00001"));
        var company = await units.InsertAsync(new OrganizationUnit(Guid.NewGuid(), "公司", "00001.00001", root.Id));
        var department = await units.InsertAsync(new OrganizationUnit(Guid.NewGuid(), "研发部", "00001.00001.00001", company.Id));

        // Assert.Same requires the very instance that was inserted, whether the climb starts two
        // levels down or at the root itself.
        Assert.Same(root, await Manager.GetRootOrganizationAsync(department));
        Assert.Same(root, await Manager.GetRootOrganizationAsync(root));
        // A unit whose parent id matches no stored unit makes the climb throw
        // EntityNotFoundException.
        await Assert.ThrowsAsync<EntityNotFoundException>(() =>
            Manager.GetRootOrganizationAsync(new OrganizationUnit(Guid.NewGuid(), "孤儿", "9", Guid.NewGuid())));
    }
}
