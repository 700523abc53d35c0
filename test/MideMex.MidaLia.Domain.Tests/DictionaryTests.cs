/*
 * Checks that the dictionary manager exposes shared enums as dictionaries. The repetition enum
 * keeps its title, namespace and single item. The menu type, fetched by code, has two items valued
 * 0 and 1. Fetching each listed code by itself gives back the same title.
 */
using MideMex.MidaLia.BusinessBase.SysDictioneries;
using MideMex.MidaLia.SystemDictionaries.ScheduleCalendars;
using Xunit;

namespace MideMex.MidaLia;

public class DictionaryTests : MidaLiaTestBase
{
    [Fact]
    public void The_shared_enums_are_dictionaries_titled_by_their_descriptions()
    {
        var manager = GetRequiredService<SysDictioneryManager>();

        var list = manager.GetList();
        var repetitive = Assert.Single(list, d => d.Code == nameof(RepetitiveMethod));
        Assert.Equal(("重复方式", ".SystemDictionaries.ScheduleCalendars"), (repetitive.Title, repetitive.NameSpace));
        // Assert.Single fails here if the enum ever gains a second member.
        var item = Assert.Single(repetitive.SysDictionaryItems);
        Assert.Equal(("不重复", "NoRepetitive", 0), (item.ItemTitle, item.ItemCode, item.ItemValue));

        var menu = manager.Get("BusinessMenuType");
        Assert.Equal(["PDA页面", "MES页面"], menu.SysDictionaryItems.Select(i => i.ItemTitle));
        Assert.Equal([0, 1], menu.SysDictionaryItems.Select(i => i.ItemValue));
        Assert.All(list, d => Assert.Equal(d.Title, manager.Get(d.Code).Title));
    }
}
