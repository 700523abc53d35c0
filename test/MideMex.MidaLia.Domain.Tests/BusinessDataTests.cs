/*
 * Checks BusinessDataManager and ViewControlManager against real rows. Each test builds a fresh
 * PageFixture with main, sub and customer views. It inserts rows through ViewSaveAsync by way of
 * AddAsync, sometimes changes them with raw SQL to bypass the managers, then checks reads,
 * filters, expressions and mappings. SetupAsync must run first in every test, since F is null
 * until it does. Row builds the DynamicData rows the save path takes, Filter builds
 * FilterCondition rows for view queries, and Sql reads stored columns back to confirm what the
 * managers wrote.
 */
using System.Text.Json;
using MideMex.MidaLia.BusinessDatas;
using MideMex.MidaLia.BusinessDefinitions.DataSources.DataTable;
using MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages;
using MideMex.MidaLia.BusinessOperations.BusinessDatas;
using MideMex.MidaLia.SystemDictionaries.BusinessDatas;
using MideMex.MidaLia.SystemDictionaries.DataSourceDefinitions;
using MideMex.MidaLia.SystemDictionaries.JoinConditions;
using MideMex.MidaLia.SystemDictionaries.PageDefinitions;
using MideMex.MidaLia.SystemDictionaries.WorkFlows;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Users;
using Xunit;

namespace MideMex.MidaLia;

/// <summary>BusinessDataManager and ViewControlManager on the fixture's order page, rows in MariaDB.</summary>
public class BusinessDataTests : MidaLiaTestBase
{
    /// <summary>
    /// Assigned by SetupAsync; null! only silences the nullable warning, so reading a member of F
    /// before SetupAsync throws.
    /// </summary>
    private PageFixture F = null!;
    /// <summary>
    /// Resolved from the container on each access rather than held in a field.
    /// </summary>
    private BusinessDataManager Manager => GetRequiredService<BusinessDataManager>();

    private async Task SetupAsync() => F = await PageFixture.CreateAsync(Application.ServiceProvider);

    /// <summary>Saves one new row through the view (keys are control codes) and gives its id.</summary>
    private async Task<Guid> AddAsync(ViewControl view, params (string Key, object? Value)[] values)
    {
        // The id is made here rather than by the manager, so the test can use the row (as a
        // foreign key or in SQL) right after saving it.
        var id = Guid.NewGuid();
        await Manager.ViewSaveAsync(view.Id, [Row(DataStatus.Insert, id, values)]);
        return id;
    }

    private static DynamicData Row(DataStatus status, Guid id, params (string Key, object? Value)[] values)
    {
        // Id is written first, so a value keyed "Id" in values would overwrite it.
        var row = new DynamicData { ["Id"] = id };
        foreach (var (key, value) in values) row[key] = value;
        row.SetDataStatus(status);
        return row;
    }

    /// <summary>
    /// Runs raw SQL on the database the fixture writes to; each row comes back as an object array
    /// in column order, so tests can read stored columns and make changes, such as setting
    /// IsDeleted, that bypass the managers.
    /// </summary>
    private Task<List<object?[]>> Sql(string sql) => PageFixture.QueryAsync(Application.ServiceProvider, sql);

    /// <summary>
    /// The defaults give a String condition linked with And at SortNo 1; a condition's link joins
    /// it to the next one by SortNo, which the bracketed query below relies on.
    /// </summary>
    private static FilterCondition Filter(string key, JudgmentMethod method, string value, TableFieldType type = TableFieldType.String,
        string? left = null, string? right = null, LinkCondition link = LinkCondition.And, int sortNo = 1) => new()
    {
        Key = key, JudgmentMethod = method, Value = value, TableFieldType = type, LeftBracket = left, RightBracket = right,
        LinkCondition = link, SortNo = sortNo, JoinConditionMethod = JoinConditionMethod.FilterCondition,
        LeftConditionMethod = JoinConditionMethod.ProcessNodeCondition
    };

    [Fact]
    public async Task GetAsync_gives_the_main_row_with_its_related_title_and_its_live_sub_view_rows()
    {
        await SetupAsync();
        var customer = await AddAsync(F.CustomerView, ("CustName", "ACME"));
        var order = await AddAsync(F.MainView, ("Name", "A"), ("Qty", 2L), ("Customer", customer));
        var other = await AddAsync(F.MainView, ("Name", "B"));
        await AddAsync(F.SubView, ("OrderId", order), ("Item", "a"));
        await AddAsync(F.SubView, ("OrderId", order), ("Item", "b"));
        await AddAsync(F.SubView, ("OrderId", other), ("Item", "c"));
        // Soft-deletes item b directly in the table, so GetAsync must drop it by IsDeleted; item c
        // is left out for a different reason, as it belongs to the other order.
        await Sql($"UPDATE {F.SubTable} SET IsDeleted = 1 WHERE Item = 'b'");

        // Reads the page for one main id: the main view's row, with the sub view's rows under the
        // key "sub".
        var data = await Manager.GetAsync(F.Page.Id, order);

        Assert.Equal("A", data!["Name"]);
        Assert.Equal(2L, data["Qty"]);
        // The test never writes CustomerName; it comes from the customer row that the Customer
        // field points at.
        Assert.Equal("ACME", data["CustomerName"]);
        Assert.Equal(["a"], data.GetValue<List<DynamicData>>("sub").Select(a => a["Item"]));
        // An id with no row gives null, not an exception.
        Assert.Null(await Manager.GetAsync(F.Page.Id, Guid.NewGuid()));
    }

    [Fact]
    public async Task ViewSaveAsync_inserts_with_creator_updates_and_soft_deletes_business_rows()
    {
        await SetupAsync();
        var user = Guid.NewGuid();
        // Change swaps the current user until the using scope ends, so every save below runs as
        // this user and the creator and deleter columns can be compared with it.
        using var _ = GetRequiredService<CurrentUser>().Change(user, "tester");
        var first = await AddAsync(F.MainView, ("Name", "A"), ("Qty", 1L), ("Done", true));
        var second = await AddAsync(F.MainView, ("Name", "B"));
        var stored = await Sql($"SELECT CreatorId, CreationTime, Done FROM {F.MainTable} WHERE Id = '{first}'");
        Assert.Equal(user, stored[0][0]);
        Assert.NotNull(stored[0][1]);
        Assert.Equal(true, stored[0][2]);

        // Qty is sent as the string "5" and read back as the number 5, so the update converts
        // values to the column type; the delete row carries only its id and the Delete status.
        await Manager.ViewSaveAsync(F.MainView.Id,
            [Row(DataStatus.Update, first, ("Name", "A2"), ("Qty", "5")), Row(DataStatus.Delete, second)]);

        Assert.Equal([first, "A2", 5L], (await Sql($"SELECT Id, Name, Qty FROM {F.MainTable} WHERE Id = '{first}'"))[0]);
        // Assert.Single shows the deleted row still exists: on a business table, Delete only sets
        // IsDeleted along with the deleting user and time.
        var deleted = Assert.Single(await Sql($"SELECT IsDeleted, DeleterId, DeletionTime FROM {F.MainTable} WHERE Id = '{second}'"));
        Assert.Equal((true, user), (deleted[0], deleted[1]));
        Assert.NotNull(deleted[2]);
    }

    [Fact]
    public async Task DeleteAsync_physically_deletes_the_rows_of_a_non_business_table()
    {
        await SetupAsync();
        var id = await AddAsync(F.MainView, ("Name", "A"));
        var tables = GetRequiredService<IRepository<DataTableDefinition, Guid>>();
        var table = await tables.GetAsync(F.MainView.DataTableDefinitionId);
        // With IsBusinessTable cleared, DeleteAsync removes rows outright instead of soft-deleting
        // them.
        table.IsBusinessTable = false;
        await tables.UpdateAsync(table);

        // DeleteAsync returns the number of rows removed, one here.
        Assert.Equal(1, await Manager.DeleteAsync(F.MainView.Id, [id]));

        Assert.Empty(await Sql($"SELECT Id FROM {F.MainTable}"));
    }

    [Fact]
    public async Task GetViewAsync_filters_by_title_paths_with_brackets_and_links_sorts_pages_and_counts()
    {
        await SetupAsync();
        var customer = await AddAsync(F.CustomerView, ("CustName", "ACME"));
        await AddAsync(F.MainView, ("Name", "A"), ("Qty", 1L), ("Customer", customer));
        await AddAsync(F.MainView, ("Name", "B"), ("Qty", 2L), ("Customer", customer));
        await AddAsync(F.MainView, ("Name", "C"), ("Qty", 3L));
        await AddAsync(F.MainView, ("Name", "D"), ("Qty", 4L));
        // D is kept out of every query below only by the soft-delete filter, though it would
        // otherwise match Qty >= 3 and the In and Null counts.
        await Sql($"UPDATE {F.MainTable} SET IsDeleted = 1 WHERE Name = 'D'");

        // (Qty = 1 OR Qty >= 3) AND Name <> 'A': the brackets bind before AND; D is soft-deleted
        var bracketed = await Manager.GetViewAsync(F.MainView.Id,
        [
            Filter("<订单>.<数量>", JudgmentMethod.Equal, "1", TableFieldType.Number, left: "(", link: LinkCondition.Or, sortNo: 1),
            Filter("<订单>.<数量>", JudgmentMethod.GreaterThanOrEqual, "3", TableFieldType.Number, right: ")", sortNo: 2),
            Filter("<订单>.<名称>", JudgmentMethod.NotEqualTo, "A", sortNo: 3)
        ], [], 0, 10);
        // Trace: A has Qty 1 but fails Name <> 'A', B has Qty 2 and fails the bracket, C passes
        // both, and D is deleted.
        Assert.Equal(["C"], bracketed.Select(a => a["Name"]));

        // a related field's title path, a value written as SQL, sorted by Qty descending, second page of one
        var page = await Manager.GetViewAsync(F.MainView.Id, [Filter("<订单_客户>.<客户名称>", JudgmentMethod.CharacterEquals, "'ACME'")],
            [new SortingItem { Code = "Qty", SortType = SortType.DESC, SortNo = 1 }], 1, 1);
        Assert.Equal(["A"], page.Select(a => a["Name"]));

        // Like reaches A and B through their customer's name.
        Assert.Equal(2, await Manager.GetViewCountAsync(F.MainView.Id, [Filter("<订单_客户>.<客户名称>", JudgmentMethod.Like, "AC%")]));
        // In splits "2, 4" into a list: B (2) matches, D (4) is deleted, so the count is 1.
        Assert.Equal(1, await Manager.GetViewCountAsync(F.MainView.Id, [Filter("<订单>.<数量>", JudgmentMethod.In, "2, 4", TableFieldType.Number)]));
        // Null ignores the value: C and D have no customer, and D is deleted, leaving 1.
        Assert.Equal(1, await Manager.GetViewCountAsync(F.MainView.Id, [Filter("<订单>.<客户>", JudgmentMethod.Null, "")]));
    }

    [Fact]
    public async Task GetValueForExpression_and_CalcBySQLAsync_evaluate_an_expression_on_one_row()
    {
        await SetupAsync();
        var customer = await AddAsync(F.CustomerView, ("CustName", "ACME"));
        var a = await AddAsync(F.MainView, ("Name", "A"), ("Qty", 2L), ("Price", 2.5m), ("Customer", customer));
        var b = await AddAsync(F.MainView, ("Name", "B"), ("Qty", 1L));

        // The expression is evaluated on one row of the page, with title paths standing for
        // columns; the Price of 2.5 is rendered as 2.50.
        Assert.Equal("A:ACME:2.50", await Manager.GetValueForExpression(F.Page.Id, a,
            "CONCAT(<订单>.<名称>, ':', <订单_客户>.<客户名称>, ':', <订单>.<单价>)"));
        const string condition = "CASE WHEN ( <订单>.<数量> >= 2 ) And ( <订单_客户>.<客户名称> = 'ACME' ) THEN 1 ELSE 0 END";
        // The CASE yields 1 or 0, which CalcBySQLAsync gives as a bool: row a has Qty 2 and
        // customer ACME, so true; row b has Qty 1 and no customer, so false.
        Assert.True(await Manager.CalcBySQLAsync(F.Page.Id, a, condition));
        Assert.False(await Manager.CalcBySQLAsync(F.Page.Id, b, condition));
    }

    [Fact]
    public async Task Open_window_drop_down_and_field_data_read_the_related_table_without_deleted_rows()
    {
        await SetupAsync();
        var acme = await AddAsync(F.CustomerView, ("CustName", "ACME"));
        var beta = await AddAsync(F.CustomerView, ("CustName", "Beta"));
        await AddAsync(F.CustomerView, ("CustName", "Gone"));
        // Gone is soft-deleted, so each related-table reader below must leave it out.
        await Sql($"UPDATE {F.CustomerTable} SET IsDeleted = 1 WHERE CustName = 'Gone'");
        var order = await AddAsync(F.MainView, ("Name", "A"), ("Customer", beta));
        var control = F.Controls["Customer"].Id;

        // The open window lists the rows of the table the Customer control points at, with their
        // ids; the sort item has no SortType and the names come out ascending.
        var window = await Manager.GetOpenWindowsAsync(control, [], [new SortingItem { Code = "CustName", SortNo = 1 }], 0, 10);
        Assert.Equal([("ACME", acme), ("Beta", beta)], window.Select(r => (r.GetValue<string>("CustName"), r.GetValue<Guid>("Id"))));
        // Display fields are changed on the control object only, without saving; the result still
        // has CustName and the same two live rows.
        F.Controls["Customer"].SetDisplayFields([new DisplayField { Code = "CustName", Title = "客户名称" }]); // set in memory, as a designer does
        Assert.Equal(["ACME", "Beta"], (await Manager.GetOpenWindowsAsync(control, [], [new SortingItem { Code = "CustName", SortNo = 1 }], 0, 10))
            .Select(r => r.GetValue<string>("CustName")));

        // The drop-down gives plain values, here the names sorted descending.
        Assert.Equal(["Beta", "ACME"], await Manager.GetDropDownDataAsync(control, [],
            [new SortingItem { Code = "CustName", SortType = SortType.DESC, SortNo = 1 }], 0, 10));
        // Gives the value the order holds in the Customer field, the beta id.
        Assert.Equal(beta, await Manager.GetFieldDataAsync(control, order));
    }

    [Fact]
    public async Task GetFilterConditions_with_the_views_join_conditions_select_the_sub_rows_of_a_main_row()
    {
        await SetupAsync();
        var order = await AddAsync(F.MainView, ("Name", "A"));
        var other = await AddAsync(F.MainView, ("Name", "B"));
        await AddAsync(F.SubView, ("OrderId", order), ("Item", "a"));
        await AddAsync(F.SubView, ("OrderId", order), ("Item", "b"));
        await AddAsync(F.SubView, ("OrderId", other), ("Item", "a"));
        // A join condition stored for the sub view limits it to Item a; GetFilterConditions
        // combines it with a link to the given main row.
        await GetRequiredService<IRepository<JoinCondition, Guid>>().InsertAsync(new JoinCondition
        {
            JoinConditionType = JoinConditionType.View, JoinConditionId = F.SubView.Id, LeftBracket = "", RightBracket = "",
            Key = "<明细>.<品名>", JudgmentMethod = JudgmentMethod.Equal, Value = "a", LinkCondition = LinkCondition.And, SortNo = 1
        });

        var filters = await Manager.GetFilterConditions(F.SubView.Id, new DynamicData { ["Id"] = order });
        var rows = await Manager.GetViewAsync(F.SubView.Id, filters, [], 0, 10);

        // Only one row passes: b fails the join condition, and the other order's a fails the
        // main-row link.
        Assert.Equal([(order, "a")], rows.Select(r => (r.GetValue<Guid>("OrderId"), r.GetValue<string>("Item"))));
    }

    [Fact]
    public async Task ViewControlManager_maps_titles_structure_queryable_and_received_entities()
    {
        await SetupAsync();
        var views = GetRequiredService<ViewControlManager>();
        // The join alias is the control code, an underscore, then the related table code.
        var join = $"Customer_{F.CustomerTable}";

        var map = await views.GetViewTitleMap(F.MainView.Id);
        // Title paths map to alias.column: main for the view's own table, the join alias for
        // related fields, and audit columns such as CreationTime are mapped too.
        Assert.Equal("main.Name", map["<订单>.<名称>"]);
        Assert.Equal($"{join}.CustName", map["<订单_客户>.<客户名称>"]);
        Assert.Equal("main.CreationTime", map["<订单>.<创建时间>"]);
        // View titles come back in the page's order.
        Assert.Equal(["订单", "明细"], (await views.GetPageStruct(F.Page.Id)).Select(a => a.ViewTitle));
        Assert.Contains((await views.GetViewStruct(F.SubView.Id)).ViewFields!, a => a.ViewFieldFullTitle == "<明细>.<品名>" && a.ViewFieldCode == "sub.Item");

        var queryable = await views.GetBusinessDataQueryable(F.MainView.Id, []);
        var joinTable = Assert.Single(queryable.JoinTables);
        // One join for the Customer field: the related table, its alias, and Customer as its
        // MainTableKey.
        Assert.Equal((F.CustomerTable, join, "Customer"), (joinTable.TableCode, joinTable.TableAlias, joinTable.MainTableKey));
        // With no filters passed, the soft-delete check is the only condition; ISNULL makes a NULL
        // IsDeleted count as 0.
        Assert.Equal("ISNULL(main.IsDeleted,0)", Assert.Single(queryable.FilterConditions).Key);

        // a row as the program receives it: JSON values under control codes
        var received = new DynamicData();
        // Values stay JsonElement here, and MapToDynamicEntityList converts each one by its field
        // type: the string "5" becomes 5L and the date string a DateTime.
        foreach (var (key, value) in JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(
                     """{"Id":"0b5f4c1e-8a51-4c55-9a45-3a4cf1f0f0a1","Qty":"5","Done":true,"Day":"2026-01-02","DataStatus":2}""")!)
            received[key] = value;
        var entity = Assert.Single(await views.MapToDynamicEntityList(F.MainView.Id, [received]));
        // A DataStatus of 2 comes back as Update.
        Assert.Equal(DataStatus.Update, entity.GetDataStatus());
        Assert.Equal((5L, true, new DateTime(2026, 1, 2)), (entity["Qty"], entity["Done"], entity["Day"]));
        // Fields absent from the input are not added to the entity.
        Assert.False(entity.ContainsKey("Name"));
    }
}
