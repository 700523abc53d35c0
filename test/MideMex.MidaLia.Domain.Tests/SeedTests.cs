/*
 * Checks that the seeding run at startup created the control designers, their parameters and two
 * business menus. It also checks that seeding again adds no duplicates, and that seeding for a new
 * tenant gives that tenant its own menus.
 */
using MideMex.MidaLia.BusinessDefinitions.BusinessMenus;
using MideMex.MidaLia.BusinessDefinitions.PageDefinitions.ControlDesigners;
using MideMex.MidaLia.SystemDictionaries.BusinessMenus;
using Volo.Abp.Data;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.MultiTenancy;
using Xunit;

namespace MideMex.MidaLia;

public class SeedTests : MidaLiaTestBase
{
    [Fact]
    public async Task The_start_seeds_control_designers_and_business_menus_once_also_when_seeding_again()
    {
        // The start already ran the seeder (the control designer seeder through its contributor only).
        Assert.Single(GetRequiredService<IEnumerable<IDataSeedContributor>>(), c => c.GetType().Namespace == typeof(ControlDesigner).Namespace);
        // Seeding a second time must leave all the counts below unchanged.
        await GetRequiredService<IDataSeeder>().SeedAsync(new DataSeedContext());

        var designers = await GetRequiredService<IRepository<ControlDesigner, Guid>>().GetListAsync();
        Assert.Equal(["BarChart", "NumberCard", "PieChart", "Table"], designers.Select(d => d.Code).Order());
        var parameters = await GetRequiredService<IRepository<ControlParameter, Guid>>().GetListAsync();
        Assert.Equal(7, parameters.Count);
        // 4 designers plus 7 parameters give 11 ids, so each seeded row has its own non-empty id.
        Assert.Equal(11, designers.Select(d => d.Id).Concat(parameters.Select(p => p.Id)).Where(id => id != Guid.Empty).Distinct().Count());

        var menus = await GetRequiredService<IRepository<BusinessMenu, Guid>>().GetListAsync();
        Assert.Equal([(BusinessMenuType.PdaPage, "Pda页面"), (BusinessMenuType.MesPage, "Mes页面")],
            menus.OrderBy(m => m.SortNo).Select(m => (m.BusinessMenuType, m.Title)));

        // a new tenant gets its own default menus although the host has them
        var tenantId = Guid.NewGuid();
        await GetRequiredService<IDataSeeder>().SeedAsync(new DataSeedContext(tenantId));
        // The count is read while the new tenant is current, so the host's menus are not included.
        using (GetRequiredService<ICurrentTenant>().Change(tenantId))
            Assert.Equal(2, (await GetRequiredService<IRepository<BusinessMenu, Guid>>().GetListAsync()).Count);
    }
}
