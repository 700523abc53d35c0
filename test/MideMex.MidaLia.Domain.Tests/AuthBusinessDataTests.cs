/*
 * Tests that build queries and commands with AuthBusinessDataManager and DynamicDataTool, run them
 * through IDynamicDataRepository, and check the results against raw SQL. Every test starts with
 * SetupAsync, which sets the shared fixture F. Auth(), MainAsync and InsertAsync all read F, so
 * they only work after that call. Tests that write rows first switch CurrentUser to _user, because
 * the builders stamp the creator, modifier and deleter columns from the current user. Seeding and
 * read-back go through Sql, so the database state is checked without going through the builders.
 */
using MideMex.MidaLia.AuthBusinessDatas;
using MideMex.MidaLia.Authorizations;
using MideMex.MidaLia.BusinessDatas;
using MideMex.MidaLia.BusinessDefinitions.Authorizations;
using MideMex.MidaLia.BusinessDefinitions.DataSources.DataTable;
using MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages;
using MideMex.MidaLia.BusinessOperations.DynamicDates;
using MideMex.MidaLia.DataFactories;
using MideMex.MidaLia.SystemDictionaries.Authorizations;
using MideMex.MidaLia.SystemDictionaries.BusinessDatas;
using MideMex.MidaLia.SystemDictionaries.DataSourceDefinitions;
using MideMex.MidaLia.SystemDictionaries.JoinConditions;
using MideMex.MidaLia.SystemDictionaries.WorkFlows;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Users;
using Xunit;

namespace MideMex.MidaLia;

/// <summary>AuthBusinessDataManager's builders and DynamicDataTool run through IDynamicDataRepository on MariaDB.</summary>
public class AuthBusinessDataTests : MidaLiaTestBase
{
    /// <summary>
    /// Stays null until SetupAsync runs, so any helper called before it would fail on F.
    /// </summary>
    private PageFixture F = null!;
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own user id; the audit
    /// columns are compared against it.
    /// </summary>
    private readonly Guid _user = Guid.NewGuid();
    private AuthBusinessDataManager Builder => GetRequiredService<AuthBusinessDataManager>();
    private IDynamicDataRepository Data => GetRequiredService<IDynamicDataRepository>();

    /// <summary>
    /// Builds a fresh page fixture: the pages, views, controls and the main and customer tables the
    /// tests query.
    /// </summary>
    private async Task SetupAsync() => F = await PageFixture.CreateAsync(Application.ServiceProvider);

    /// <summary>The main view and the customer view editable (or as given); every control editable except Price (hidden).</summary>
    private AuthorizationDefinition Auth(AuthorizationControlType view = AuthorizationControlType.Edit,
        AuthorizationControlType customer = AuthorizationControlType.Edit) => new()
    {
        Name = "订单", AuthorizationScopeTitle = "订单",
        AuthViewControls = [new AuthViewControl
        {
            // Every control the fixture registered goes under this one main-view entry, so a
            // control check by id finds it here.
            ControlObjectId = F.MainView.Id, ControlOperateType = view,
            AuthDataControls = F.Controls.Values.Select(a => new AuthControl
            {
                ControlObjectId = a.Id,
                ControlOperateType = a.Code == "Price" ? AuthorizationControlType.Hidden : a.Code == "Customer" ? customer : AuthorizationControlType.Edit
            }).ToList()
        }]
    };

    /// <summary>
    /// Loads the table definition and the main view's data controls, which the insert and update
    /// builders need along with the view.
    /// </summary>
    private async Task<(DataTableDefinition Table, List<DataControl> Controls)> MainAsync() =>
        (await GetRequiredService<IRepository<DataTableDefinition, Guid>>().GetAsync(F.MainView.DataTableDefinitionId),
            await GetRequiredService<IRepository<DataControl, Guid>>().GetListAsync(a => a.ViewControlId == F.MainView.Id));

    /// <summary>
    /// The Id is set before the given pairs, so a pair keyed "Id" would replace the generated one.
    /// </summary>
    private async Task<Guid> InsertAsync(params (string Key, object? Value)[] values)
    {
        var (table, controls) = await MainAsync();
        var data = new DynamicData { ["Id"] = Guid.NewGuid() };
        foreach (var (key, value) in values) data[key] = value;
        // Built with a fully editable Auth(); the insert must affect exactly one row.
        Assert.Equal(1, await Data.InsertData(await Builder.BuildDataInsert(data, F.MainView, table, controls, Auth()), Guid.Empty));
        return data.GetId()!.Value;
    }

    /// <summary>
    /// Runs SQL directly and returns each row as an object array; the tests use it both to seed
    /// tables and to read them back.
    /// </summary>
    private Task<List<object?[]>> Sql(string sql) => PageFixture.QueryAsync(Application.ServiceProvider, sql);

    [Fact]
    public async Task BuildViewDataQuery_reads_the_readable_fields_with_the_related_title_filtered_sorted_and_paged()
    {
        await SetupAsync();
        // Keeps the tester as current user until the end of the test, so builder-made rows carry
        // _user as creator.
        using var _ = GetRequiredService<CurrentUser>().Change(_user, "tester");
        var customer = Guid.NewGuid();
        await Sql($"INSERT INTO {F.CustomerTable} (Id, CustName, IsDeleted) VALUES ('{customer}', 'ACME', 0)");
        // Price is Hidden in Auth(), so the 9 given here is not written.
        await InsertAsync(("Name", "A"), ("Qty", 1), ("Price", 9m));
        await InsertAsync(("Name", "B"), ("Qty", 2));
        await InsertAsync(("Name", "C"), ("Qty", 3), ("Customer", customer));
        var gone = await InsertAsync(("Name", "D"), ("Qty", 4));
        // Soft-deleted by hand, so the query must leave out IsDeleted rows: of Qty 2, 3 and 4 only
        // B and C count.
        await Sql($"UPDATE {F.MainTable} SET IsDeleted = 1 WHERE Id = '{gone}'");
        // The key uses the view-field placeholder form that the table source's FieldMaps turns
        // into main.Qty; the value is text, and the field type marks it as a number.
        var filter = new FilterCondition
        {
            Key = "<订单>.<数量>", JudgmentMethod = JudgmentMethod.GreaterThanOrEqual, Value = "2", TableFieldType = TableFieldType.Number,
            JoinConditionMethod = JoinConditionMethod.FilterCondition, LeftConditionMethod = JoinConditionMethod.ProcessNodeCondition
        };

        // Sorted by Qty descending, skipping 0 and taking 1, so the single row returned is C (Qty
        // 3), the highest live row.
        var query = await Builder.BuildViewDataQuery(F.MainView.Id, [filter],
            [new SortingItem { Code = "Qty", SortType = SortType.DESC, SortNo = 1 }], 0, 1, Auth());
        var result = await Data.GetAllAsync(query, Guid.Empty);

        Assert.Equal(2, result.TotalCount);
        var row = Assert.Single(result.DataItems);
        // Qty comes back as a long, and CustomerName holds the joined customer's CustName.
        Assert.Equal(("C", 3L, "ACME"), (row["Name"], row["Qty"], row["CustomerName"]));
        // A hidden control is not selected at all, not even as null.
        Assert.False(row.ContainsKey("Price"));
        // With no filter there are 3 live rows; skipping 1 and taking 10 leaves 2, which shows the
        // fourth argument is a row offset, not a page number.
        var rest = await Data.GetAllAsync(await Builder.BuildViewDataQuery(F.MainView.Id, [], [], 1, 10, Auth()), Guid.Empty);
        Assert.Equal((3, 2), (rest.TotalCount, rest.DataItems.Count));
    }

    [Fact]
    public async Task Builders_insert_update_soft_delete_and_delete_rows_read_back_from_MariaDB()
    {
        await SetupAsync();
        using var _ = GetRequiredService<CurrentUser>().Change(_user, "tester");
        var (table, controls) = await MainAsync();
        // Qty goes in as the text "7" and reads back as 7, so the insert converts values by field
        // type; the hidden Price stays null.
        var id = await InsertAsync(("Name", "A"), ("Qty", "7"), ("Price", 9m));
        // The fixture is fresh, so the inserted row is the only one in the table.
        Assert.Equal([id, "A", 7L, null, _user, false], (await Sql($"SELECT Id, Name, Qty, Price, CreatorId, IsDeleted FROM {F.MainTable}"))[0]);

        var changed = new DynamicData { ["Id"] = id, ["Name"] = "B", ["Qty"] = 8L };
        // The update builder stamps LastModifierId and LastModificationTime from the current user,
        // besides writing Name and Qty.
        await Data.UpdateData(await Builder.BuildDataUpdate(changed, F.MainView, table, controls, Auth()), Guid.Empty);
        var row = (await Sql($"SELECT Name, Qty, LastModifierId, LastModificationTime FROM {F.MainTable} WHERE Id = '{id}'"))[0];
        Assert.Equal(("B", 8L, _user), (row[0], row[1], row[2]));
        Assert.NotNull(row[3]);

        // the view's rows through DynamicDataTool's query: one row, one value of a title formula
        var viewQuery = await GetRequiredService<DynamicDataTool>().BindViewQuery(F.MainView.Id);
        // The placeholders are replaced through the view's field maps, so Name B and Qty 8 give
        // "B#8".
        viewQuery.SelectItems.Add(new SelectItem { Expression = new FormulaExpression { Formula = "CONCAT(<订单>.<名称>, '#', ISNULL(<订单>.<数量>, 0))" }, Alias = "Title" });
        Assert.Equal("B#8", (await Data.GetAsync(viewQuery, Guid.Empty))["Title"]);
        // GetObjectAsync gives the same value as a scalar.
        Assert.Equal("B#8", await Data.GetObjectAsync(viewQuery, Guid.Empty));

        // A soft delete is sent as an update: it sets IsDeleted and DeleterId, and the view query
        // then counts no rows.
        await Data.UpdateData(await Builder.BuildDataSoftDelete(changed, F.MainView, table, Auth()), Guid.Empty);
        Assert.Equal([true, _user], (await Sql($"SELECT IsDeleted, DeleterId FROM {F.MainTable} WHERE Id = '{id}'"))[0]);
        Assert.Equal(0, (await Data.GetAllAsync(await Builder.BuildViewDataQuery(F.MainView.Id, [], [], 0, 10, Auth()), Guid.Empty)).TotalCount);

        var other = new DynamicData { ["Id"] = Guid.NewGuid(), ["Name"] = "C" };
        // Each command in the batch affects one row, so the batch returns 2.
        Assert.Equal(2, await Data.ExecuteBatchAsync([
            await Builder.BuildDataDelete(changed, F.MainView, table, Auth()),
            await Builder.BuildDataInsert(other, F.MainView, table, controls, Auth())], Guid.Empty));
        // Only the new row is left, so the hard delete also removes a row that is already
        // soft-deleted.
        Assert.Equal([other.GetId(), "C"], Assert.Single(await Sql($"SELECT Id, Name FROM {F.MainTable}")));
    }

    [Fact]
    public async Task Update_and_delete_builders_refuse_a_row_without_an_id()
    {
        await SetupAsync();
        var (table, controls) = await MainAsync();
        // The row has no Id, so each builder must refuse it before it builds anything.
        var row = new DynamicData { ["Name"] = "B" };

        await Assert.ThrowsAsync<ArgumentException>(() => Builder.BuildDataUpdate(row, F.MainView, table, controls, Auth()));
        await Assert.ThrowsAsync<ArgumentException>(() => Builder.BuildDataSoftDelete(row, F.MainView, table, Auth()));
        await Assert.ThrowsAsync<ArgumentException>(() => Builder.BuildDataDelete(row, F.MainView, table, Auth()));
    }

    [Fact]
    public async Task Open_window_and_drop_down_queries_list_the_related_table()
    {
        await SetupAsync();
        // Two ACME rows, one Beta and one soft-deleted Gone: 3 live rows for the window query.
        await Sql($"INSERT INTO {F.CustomerTable} (Id, CustName, IsDeleted) VALUES ('{Guid.NewGuid()}', 'ACME', 0), ('{Guid.NewGuid()}', 'ACME', 0), ('{Guid.NewGuid()}', 'Beta', 0), ('{Guid.NewGuid()}', 'Gone', 1)");
        var control = F.Controls["Customer"].Id;
        List<SortingItem> desc = [new SortingItem { Code = "CustName", SortType = SortType.DESC, SortNo = 1 }];

        // Sorted by CustName descending and taking 2 gives Beta, then ACME.
        var window = await Data.GetAllAsync(await Builder.BuildOpenWindowsDataQuery(control, [], desc, 0, 2, Auth()), Guid.Empty);
        Assert.Equal(3, window.TotalCount);
        // The window query returns only the related table's CustName column.
        Assert.Equal(["CustName"], window.DataItems.SelectMany(a => a.Keys).Distinct());
        Assert.Equal(["Beta", "ACME"], window.DataItems.Select(a => a["CustName"]));

        var dropDown = await Data.GetAllAsync(await Builder.BuildDropDownDataQuery(control, [], desc, 0, 10, Auth()), Guid.Empty);
        // The three live rows are ACME, ACME and Beta, yet only two values come back, keyed by the
        // control code; repeated names appear once.
        Assert.Equal(["Beta", "ACME"], dropDown.DataItems.Select(a => a["Customer"]));
    }

    [Fact]
    public async Task A_user_without_the_right_gets_UnauthorizedAccessException()
    {
        await SetupAsync();
        var (table, _) = await MainAsync();
        var row = new DynamicData { ["Id"] = Guid.NewGuid() };
        // The main view is read-only and the Customer control is hidden; the row has an Id, so no
        // ArgumentException comes first.
        var readOnly = Auth(AuthorizationControlType.ReadOnly, AuthorizationControlType.Hidden);
        var control = F.Controls["Customer"].Id;

        // Deleting needs edit rights on the view, so read-only refuses both kinds of delete.
        await Assert.ThrowsAsync<UnauthorizedAccessException>(() => Builder.BuildDataSoftDelete(row, F.MainView, table, readOnly));
        await Assert.ThrowsAsync<UnauthorizedAccessException>(() => Builder.BuildDataDelete(row, F.MainView, table, readOnly));
        // A hidden Customer control refuses its open-window and drop-down lists.
        await Assert.ThrowsAsync<UnauthorizedAccessException>(() => Builder.BuildOpenWindowsDataQuery(control, [], [], 0, 10, readOnly));
        await Assert.ThrowsAsync<UnauthorizedAccessException>(() => Builder.BuildDropDownDataQuery(control, [], [], 0, 10, readOnly));
    }

    [Fact]
    public async Task DynamicDataTool_binds_the_view_source_and_joins_the_related_table_on_live_rows()
    {
        await SetupAsync();
        var tool = GetRequiredService<DynamicDataTool>();
        var source = await tool.BindTableSource(F.MainView.Id);
        // The main table gets the alias "main", and each view-field placeholder maps to
        // alias.column.
        Assert.Equal((F.MainTable, "main", "main.Qty"), (source.Name, source.Alias, source.FieldMaps["<订单>.<数量>"]));
        var join = Assert.Single(await tool.BindJoin(F.MainView.Id));
        // The one join, for the Customer relation, is aliased "Customer_" plus the related table's
        // name.
        Assert.Equal((F.CustomerTable, $"Customer_{F.CustomerTable}"), (join.Table.Name, join.Table.Alias));

        var live = Guid.NewGuid();
        await Sql($"INSERT INTO {F.CustomerTable} (Id, CustName, IsDeleted) VALUES ('{live}', 'ACME', 0), ('{Guid.NewGuid()}', 'Gone', 1)");
        // Row B points at the soft-deleted customer through a subquery on its name.
        await Sql($"INSERT INTO {F.MainTable} (Id, Name, Customer, IsDeleted) VALUES ('{Guid.NewGuid()}', 'A', '{live}', 0), ('{Guid.NewGuid()}', 'B', (SELECT Id FROM {F.CustomerTable} WHERE CustName = 'Gone'), 0)");
        var query = await tool.BindViewQuery(F.MainView.Id);
        // The placeholder names the joined customer view's name field, so this selects the
        // customer name for each row.
        query.SelectItems.Add(new SelectItem { Expression = new FormulaExpression { Formula = "<订单_客户>.<客户名称>" }, Alias = "Customer" });
        query.OrderByItems.Add(new OrderByItem { Expression = new ColumnExpression { TableAlias = "main", ColumnName = "Name" } });

        // Ordered by Name, A gets ACME. B still appears but gets null, because its customer is
        // deleted and is not joined.
        Assert.Equal(["ACME", null], (await Data.GetAllAsync(query, Guid.Empty)).DataItems.Select(a => a["Customer"]));
    }
}
