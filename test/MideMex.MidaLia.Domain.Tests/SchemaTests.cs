/*
 * Checks how page and table definitions become MySQL-family database tables and views, and how
 * later changes are applied to them. Most tests build a page with a main table, a sub table and a
 * related customer table through PageFixture and publish it. They then read the real columns back
 * from information_schema through Columns and compare them with the stored DataTableDefinition
 * records. PageSchemaManager.AnalysisPageSchema turns a page into table definitions,
 * DataTableSchemaManager.CompareTables turns one of them into a pending operation or null, and
 * ISchemaOperationFactory applies such operations directly. The view test follows the same path
 * for a data factory, from node definitions to a database view and its stored definition.
 */
using MideMex.MidaLia.BusinessDefinitions.Authorizations;
using MideMex.MidaLia.BusinessDefinitions.DataFactories;
using MideMex.MidaLia.BusinessDefinitions.PageDefinitions;
using MideMex.MidaLia.BusinessDefinitions.DataSources.DataTable;
using MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages;
using MideMex.MidaLia.BusinessOperations.SchemaOperations;
using MideMex.MidaLia.DataFactories;
using MideMex.MidaLia.SystemDictionaries.BusinessFactories;
using MideMex.MidaLia.SystemDictionaries.Controls;
using MideMex.MidaLia.SystemDictionaries.DataFactories;
using MideMex.MidaLia.SystemDictionaries.DataSourceDefinitions;
using Volo.Abp.Domain.Repositories;
using Xunit;

namespace MideMex.MidaLia;

public class SchemaTests : MidaLiaTestBase
{
    /// <summary>Column name -> "type nullable default key" from information_schema.</summary>
    private async Task<Dictionary<string, string>> Columns(string table) => (await PageFixture.QueryAsync(Application.ServiceProvider,
            "SELECT COLUMN_NAME, CONCAT_WS(' ', COLUMN_TYPE, IS_NULLABLE, IFNULL(COLUMN_DEFAULT, '-'), COLUMN_KEY) FROM information_schema.COLUMNS " +
            $"WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = '{table}'"))
        .ToDictionary(r => (string)r[0]!, r => ((string)r[1]!).Trim());

    [Fact]
    public async Task PageDefinitionEvent_creates_the_tables_definitions_and_authorization_and_adds_a_new_field_as_column()
    {
        // The fixture gives the table codes, the main and sub views, and a Controls map keyed by
        // field code that later steps change and write back.
        var f = await PageFixture.CreateAsync(Application.ServiceProvider);

        var main = await Columns(f.MainTable);
        // Id has no default, shown as "-", and is the primary key; for other columns the key is
        // empty, and Columns trims the trailing space this leaves.
        Assert.Equal("char(36) NO - PRI", main["Id"]);
        Assert.Equal("tinyint(1) YES 0", main["IsDeleted"]);
        Assert.Equal(["varchar(50) YES NULL", "bigint(20) YES NULL", "decimal(18,2) YES NULL", "datetime YES NULL", "tinyint(1) YES NULL",
            "char(36) YES NULL"], new[] { "Name", "Qty", "Price", "Day", "Done", "Customer" }.Select(c => main[c]));
        // The 14 columns are the 8 system fields plus the 6 controls of the main view, the same
        // count the analysis test expects.
        Assert.Equal(14, main.Count);
        // The sub table gets an OrderId column of the same char(36) type as the main table's Id.
        Assert.Equal("char(36) YES NULL", (await Columns(f.SubTable))["OrderId"]);
        Assert.Contains("CustName", (await Columns(f.CustomerTable)).Keys);
        var tables = GetRequiredService<IRepository<DataTableDefinition, Guid>>();
        Assert.Equal(f.MainView.DataTableDefinitionId, (await tables.GetAsync(t => t.Code == f.MainTable)).Id);
        var auths = GetRequiredService<IRepository<AuthorizationDefinition, Guid>>();
        // The page's system authorization is expected to cover exactly two view controls.
        Assert.Equal(2, (await auths.GetAsync(a => a.PageId == f.Page.Id && a.IsSystemAuthorization)).AuthViewControls.Count);

        await f.AddControl(f.MainView, "备注", "Remark", ControlType.TextArea, TableFieldType.String);
        // This control points at the existing CreationTime system field, so publishing must not
        // add a second field with that code.
        await f.AddControl(f.MainView, "称重时间", "dtWeighed", ControlType.DateTimePicker, TableFieldType.DateTime, setup: c => c.DataFieldCode = "CreationTime");
        await f.PublishAsync();

        Assert.Equal("text YES NULL", (await Columns(f.MainTable))["Remark"]);
        Assert.Contains((await tables.GetAsync(t => t.Code == f.MainTable)).DataTableFields, a => a.Code == "Remark");
        Assert.Single((await tables.GetAsync(t => t.Code == f.MainTable)).DataTableFields, a => a.Code == "CreationTime");
        // Publishing again still leaves one authorization for the page.
        Assert.Single(await auths.GetListAsync(a => a.PageId == f.Page.Id));

        // a type change and a move are kept in the stored definition, so the next publish alters nothing
        var qty = f.Controls["Qty"];
        (qty.TableFieldType, qty.FirstLength, qty.SecondLength, qty.SortNo) = (TableFieldType.Decimal, 10, 2, 99);
        await GetRequiredService<IRepository<DataControl, Guid>>().UpdateAsync(qty);
        await f.PublishAsync();
        Assert.Equal("decimal(10,2) YES NULL", (await Columns(f.MainTable))["Qty"]);
        // Null from CompareTables means the freshly analysed main table matches the database, so
        // the new type and the new sort order leave no pending change.
        Assert.Null(await GetRequiredService<DataTableSchemaManager>().CompareTables((await GetRequiredService<PageSchemaManager>().AnalysisPageSchema(f.Page.Id))[0]));
        Assert.Equal(TableFieldType.Decimal, (await tables.GetAsync(t => t.Code == f.MainTable)).DataTableFields.Single(a => a.Code == "Qty").TableFieldType);

        // a removed control drops its column and its stored field, so a further publish still works
        await GetRequiredService<IRepository<DataControl, Guid>>().DeleteAsync(f.Controls["Done"]);
        await f.PublishAsync();
        await f.PublishAsync();
        Assert.DoesNotContain("Done", (await Columns(f.MainTable)).Keys);
        Assert.DoesNotContain((await tables.GetAsync(t => t.Code == f.MainTable)).DataTableFields, a => a.Code == "Done");
    }

    [Fact]
    public async Task TableOperation_maps_types_and_literal_defaults_then_alters_and_drops()
    {
        var factory = GetRequiredService<ISchemaOperationFactory>();
        // The random eight-character suffix gives each run its own table name.
        var code = "t_" + Guid.NewGuid().ToString("N")[..8];
        // Only Id is not nullable, and every field is an Add operation unless op says otherwise.
        FieldOperation Field(string name, TableFieldType type, int? length = null, string? value = null, SchemaOperationType op = SchemaOperationType.Add)
            => new() { Code = name, TableFieldType = type, Length = length, DefaultValue = value, IsNullable = name != "Id", SchemaOperationType = op };
        await factory.TableOperation(new TableOperation
        {
            Code = code, SchemaOperationType = SchemaOperationType.Add,
            FieldOperations = [Field("Id", TableFieldType.Guid), Field("Flag", TableFieldType.Bool, value: "true"), Field("Amount", TableFieldType.Decimal),
                Field("Note", TableFieldType.String), Field("Qty", TableFieldType.Number, value: "GETCURRENTUSERID()"),
                Field("Code", TableFieldType.String, 20, "A'1")]
        }, Guid.Empty);
        // Only Id is inserted, so the other columns take their defaults.
        await PageFixture.QueryAsync(Application.ServiceProvider, $"INSERT INTO `{code}` (Id) VALUES ('{Guid.NewGuid()}')");

        var row = (await PageFixture.QueryAsync(Application.ServiceProvider, $"SELECT Flag, Code, Qty FROM `{code}`")).Single();
        // "true" is stored as a true flag and the quote in A'1 survives as a literal, while the
        // function-like default of Qty leaves that column null.
        Assert.Equal([true, "A'1", null], row);
        // A decimal with no length becomes decimal(18,6), and a string with no length becomes
        // text.
        Assert.Equal("decimal(18,6)", (await Columns(code))["Amount"].Split(' ')[0]);
        Assert.Equal("text", (await Columns(code))["Note"].Split(' ')[0]);

        // One Alter operation combines a length change, a removal and a new field on the existing
        // table.
        await factory.TableOperation(new TableOperation
        {
            Code = code, SchemaOperationType = SchemaOperationType.Alter,
            FieldOperations = [Field("Code", TableFieldType.String, 40, op: SchemaOperationType.Alter), Field("Note", TableFieldType.String, op: SchemaOperationType.Remove),
                Field("Day", TableFieldType.DateTime)]
        }, Guid.Empty);
        var columns = await Columns(code);
        Assert.Equal("varchar(40) YES NULL", columns["Code"]);
        Assert.Equal("datetime YES NULL", columns["Day"]);
        Assert.DoesNotContain("Note", columns.Keys);

        // Once the table is removed, information_schema lists no columns for it.
        await factory.TableOperation(new TableOperation { Code = code, SchemaOperationType = SchemaOperationType.Remove }, Guid.Empty);
        Assert.Empty(await Columns(code));
    }

    [Fact]
    public async Task AnalysisPageSchema_gives_main_and_sub_tables_with_control_fields_and_skips_shared_views_and_related_children()
    {
        var f = await PageFixture.CreateAsync(Application.ServiceProvider, false);
        var manager = GetRequiredService<PageSchemaManager>();

        // The main table comes first and the sub table second, and the related customer table is
        // not part of the result.
        var tables = await manager.AnalysisPageSchema(f.Page.Id);

        Assert.Equal([f.MainTable, f.SubTable], tables.Select(t => t.Code));
        var main = tables[0];
        Assert.Equal(f.MainView.DataTableDefinitionId, main.Id);
        var price = main.DataTableFields.Single(a => a.Code == "Price");
        // A control field takes its id from the control's DataFieldId and keeps the decimal's 18,2
        // lengths.
        Assert.Equal((f.Controls["Price"].DataFieldId, 18, 2, false), (price.Id, price.FirstLength, price.SecondLength, price.IsSystemField));
        Assert.Equal(8 + 6, main.DataTableFields.Count); // system fields and the main view's controls, not the related object's child
        // Id is the only field marked unique.
        Assert.Equal(["Id"], main.DataTableFields.Where(a => a.IsUniqueValue).Select(a => a.Code));

        // A shared sub view is expected to be left out, and a main view that is not a business
        // entity to get only its control fields, without the system fields.
        f.SubView.IsDataSharedView = true;
        f.MainView.IsBusinessEntity = false;
        var views = GetRequiredService<IRepository<ViewControl, Guid>>();
        await views.UpdateAsync(f.SubView);
        await views.UpdateAsync(f.MainView);
        var plain = Assert.Single(await manager.AnalysisPageSchema(f.Page.Id));
        // The control fields keep the order they have in the main view.
        Assert.Equal(["Name", "Qty", "Price", "Day", "Done", "Customer"], plain.DataTableFields.Select(a => a.Code));
    }

    [Fact]
    public async Task CompareTables_adds_a_new_table_alters_only_changed_or_new_fields_and_gives_null_without_change()
    {
        var f = await PageFixture.CreateAsync(Application.ServiceProvider, false);
        var pages = GetRequiredService<PageSchemaManager>();
        var manager = GetRequiredService<DataTableSchemaManager>();
        // Right after the fixture is built, the analysed main table matches the database, so there
        // is no operation.
        Assert.Null(await manager.CompareTables((await pages.AnalysisPageSchema(f.Page.Id))[0]));

        f.Controls["Name"].FirstLength = 80;
        await GetRequiredService<IRepository<DataControl, Guid>>().UpdateAsync(f.Controls["Name"]);
        await f.AddControl(f.MainView, "备注", "Remark", ControlType.TextArea, TableFieldType.String);
        // A longer Name and a new Remark control together give one Alter operation on the existing
        // table.
        var alter = await manager.CompareTables((await pages.AnalysisPageSchema(f.Page.Id))[0]);

        Assert.Equal(SchemaOperationType.Alter, alter!.SchemaOperationType);
        // The new field is expected before the changed one.
        Assert.Equal(["Remark Add", "Name Alter"], alter.FieldOperations.Select(a => $"{a.Code} {a.SchemaOperationType}"));
        Assert.Equal(80, alter.FieldOperations[1].Length);

        var table = new DataTableDefinition { Title = "新表", Code = "n_" + f.Suffix, IsBusinessTable = true, DataTableFields = [] };
        // InitBusinessFields fills in the 8 system fields, the same count the fixture's main table
        // has.
        table.InitBusinessFields();
        // A table that is not yet in the database gives an Add operation that covers every field.
        var add = await manager.CompareTables(table);
        Assert.Equal(SchemaOperationType.Add, add!.SchemaOperationType);
        Assert.Equal(8, add.FieldOperations.Count);
        Assert.Equal(["Id"], add.FieldOperations.Where(a => !a.IsNullable).Select(a => a.Code));
    }

    [Fact]
    public async Task CreateOrUpdateView_makes_a_view_with_its_rows_and_definition_a_field_change_alters_it_and_DeleteView_drops_the_definition()
    {
        var f = await PageFixture.CreateAsync(Application.ServiceProvider);
        await PageFixture.QueryAsync(Application.ServiceProvider, $"INSERT INTO `{f.MainTable}` (Id, Name, Qty) VALUES (UUID(), 'A', 2), (UUID(), 'B', 3)");
        // Node builds a data node with a fresh id so a map can link it, and takes each select
        // field's type from the fixture control with the same code.
        DataNode Node(DataNodeType type, string? table, params string[] fields)
        {
            var node = new DataNode { Title = "节点", Code = type.ToString(), MainTableCode = table, DataNodeType = type,
                SelectFields = fields.Select(a => new SelectField { Title = a, Code = a, TableFieldType = f.Controls[a].TableFieldType }).ToList() };
            node.SetGuidForId(Guid.NewGuid());
            return node;
        }
        var (source, output) = (Node(DataNodeType.DataSource, f.MainTable, "Name", "Qty"), Node(DataNodeType.OutResult, null, "Name"));
        // The single map sends rows from the source node, which reads the main table, to the
        // output node, whose select fields become the view's columns.
        var factory = new DataFactory { Title = "视图", Code = "v_" + f.Suffix, DataNodes = [source, output], DataNodeMaps = [new() { FromNode = source.Id, ToNode = output.Id }] };
        var manager = GetRequiredService<DataFactoryManager>();
        var tables = GetRequiredService<IRepository<DataTableDefinition, Guid>>();
        var select = $"SELECT * FROM `{factory.Code}` ORDER BY 1";

        await manager.CreateOrUpdateView(factory);
        // ORDER BY 1 sorts on the first column, so the rows compare in a fixed order.
        Assert.Equal([["A"], ["B"]], await PageFixture.QueryAsync(Application.ServiceProvider, select));
        // The view also gets a stored table definition that is flagged as a data view.
        Assert.True((await tables.GetAsync(t => t.Code == factory.Code)).IsDataView);

        output.SelectFields.Add(new SelectField { Title = "数量", Code = "Qty", TableFieldType = TableFieldType.Number });
        await manager.CreateOrUpdateView(factory);
        // Running CreateOrUpdateView again after Qty is added redefines the existing view, and Qty
        // comes back as a long.
        Assert.Equal([["A", 2L], ["B", 3L]], await PageFixture.QueryAsync(Application.ServiceProvider, select));
        Assert.Equal(["Name", "Qty"], (await tables.GetAsync(t => t.Code == factory.Code)).DataTableFields.Select(a => a.Code));
        Assert.True(await manager.ViewExistsAsync(factory.Code));

        await manager.DeleteView(factory.Code, Guid.Empty);
        // ViewExistsAsync reports false here, although the next line still reads two rows from the
        // database view.
        Assert.False(await manager.ViewExistsAsync(factory.Code));
        Assert.Equal(2, (await PageFixture.QueryAsync(Application.ServiceProvider, select)).Count); // the metadata only, as DeleteView says
        // Only the Remove view operation drops the view from the database itself.
        await GetRequiredService<ISchemaOperationFactory>().ViewOperation(new ViewOperation { Code = factory.Code, SchemaOperationType = SchemaOperationType.Remove }, Guid.Empty);
        Assert.Empty(await PageFixture.QueryAsync(Application.ServiceProvider, $"SELECT 1 FROM information_schema.VIEWS WHERE TABLE_NAME = '{factory.Code}'"));
    }
}
