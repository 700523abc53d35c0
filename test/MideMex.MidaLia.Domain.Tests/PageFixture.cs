using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using MideMex.MidaLia.BusinessDefinitions.DataSources.DataTable;
using MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages;
using MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages.Events;
using MideMex.MidaLia.SystemBase.Data;
using MideMex.MidaLia.SystemDictionaries.Controls;
using MideMex.MidaLia.SystemDictionaries.DataSourceDefinitions;
using MideMex.MidaLia.SystemDictionaries.PageDefinitions;
using MySqlConnector;
using Volo.Abp.Data;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.EventBus.Distributed;

namespace MideMex.MidaLia;

/// <summary>
/// A stored test page, table codes unique per call. Customer page: view "客户" (alias "cust", table c_xxx) with CustName.
/// Order page: main view "订单" (alias "main", table o_xxx) with Name (text), Qty (int), Price (decimal 18,2), Day (date),
/// Done (bool) and the related object Customer (Guid column, joined to the customer table, child control CustomerName);
/// sub-view "明细" (alias "sub", table d_xxx) with OrderId (its foreign key to the main row, title "订单Id") and Item.
/// Control codes equal their field codes. Every view is a business entity (system fields Id, IsDeleted, ...).
/// </summary>
public class PageFixture
{
    public required IServiceProvider Services { get; init; }
    /// <summary>
    /// Eight hex characters from a new Guid keep page titles and table codes apart between fixtures
    /// sharing one database.
    /// </summary>
    public string Suffix { get; } = Guid.NewGuid().ToString("N")[..8];
    public PageDefinition Page { get; private set; } = null!;
    public PageDefinition CustomerPage { get; private set; } = null!;
    public ViewControl MainView { get; private set; } = null!;
    public ViewControl SubView { get; private set; } = null!;
    public ViewControl CustomerView { get; private set; } = null!;
    /// <summary>Data controls by code: Name, Qty, Price, Day, Done, Customer, CustomerName, OrderId, Item, CustName.</summary>
    public Dictionary<string, DataControl> Controls { get; } = [];
    /// <summary>
    /// AddView always sets DataTableCode, so the null-forgiving operator holds for these views.
    /// </summary>
    public string MainTable => MainView.DataTableCode!;
    public string SubTable => SubView.DataTableCode!;
    public string CustomerTable => CustomerView.DataTableCode!;

    /// <summary>Stores both pages; with <paramref name="createTables"/> their tables are made in MariaDB by publishing
    /// <see cref="PageDefinitionEvent"/> (which also stores the table definitions), else only the definitions are stored.</summary>
    public static async Task<PageFixture> CreateAsync(IServiceProvider services, bool createTables = true)
    {
        // The customer page comes first because the order page's Customer control needs the
        // customer table definition id and the CustName field id.
        var f = new PageFixture { Services = services };
        f.CustomerPage = await f.AddPage("客户");
        f.CustomerView = await f.AddView(f.CustomerPage, "客户", "cust", $"c_{f.Suffix}", null);
        await f.AddControl(f.CustomerView, "客户名称", "CustName", ControlType.Text, TableFieldType.String, 50);
        f.Page = await f.AddPage("订单");
        f.MainView = await f.AddView(f.Page, "订单", "main", $"o_{f.Suffix}", null);
        await f.AddControl(f.MainView, "名称", "Name", ControlType.Text, TableFieldType.String, 50);
        await f.AddControl(f.MainView, "数量", "Qty", ControlType.Int, TableFieldType.Number);
        await f.AddControl(f.MainView, "单价", "Price", ControlType.NumberInput, TableFieldType.Decimal, 18, 2);
        await f.AddControl(f.MainView, "日期", "Day", ControlType.DateTimePicker, TableFieldType.DateTime);
        await f.AddControl(f.MainView, "完成", "Done", ControlType.Switch, TableFieldType.Bool);
        // The related object points at the customer table definition and shows CustName as its
        // title.
        var customer = await f.AddControl(f.MainView, "客户", "Customer", ControlType.RelatedObject, TableFieldType.Guid,
            setup: c => { c.DataSourceId = f.CustomerView.DataTableDefinitionId; c.TitleField = "CustName"; });
        // stored as JSON, as a database gives it back (GetDisplayFields reads a JsonElement)
        customer.SetProperty("displayField", JsonSerializer.SerializeToElement(new[] { new DisplayField { Code = "CustName", Title = "客户名称" } }));
        // This child control takes its table and field from the customer table, so the order table
        // gets no column for it.
        await f.AddControl(f.MainView, "客户名称", "CustomerName", ControlType.Text, TableFieldType.String, 50, setup: c =>
        {
            c.ParentDataControlId = customer.Id;
            c.DataTableId = f.CustomerView.DataTableDefinitionId;
            c.DataFieldId = f.Controls["CustName"].DataFieldId;
            c.DataTableCode = f.CustomerTable;
            c.DataFieldCode = "CustName";
        });
        // The sub view's parent is the main view, and AddView gives it SortNo 1.
        f.SubView = await f.AddView(f.Page, "明细", "sub", $"d_{f.Suffix}", f.MainView.Id);
        var fk = await f.AddControl(f.SubView, "订单Id", "OrderId", ControlType.Reference, TableFieldType.Guid, setup: c => c.IsHide = true);
        f.SubView.AssociateForeignKey = fk.DataFieldId;
        f.SubView.AssociateForeignKeyCode = fk.DataFieldCode;
        f.SubView.AssociateForeignKeyTitle = fk.Title;
        // The view was stored before its foreign key control existed, so it is updated once the
        // key fields are set.
        await services.GetRequiredService<IRepository<ViewControl, Guid>>().UpdateAsync(f.SubView, true);
        await f.AddControl(f.SubView, "品名", "Item", ControlType.Text, TableFieldType.String, 50);
        foreach (var page in new[] { f.CustomerPage, f.Page })
        {
            if (createTables)
            {
                // Publishing creates the tables and stores the table definitions. The continue
                // skips the insert below, which would store them a second time.
                await f.PublishAsync(page.Id);
                continue;
            }
            // Without real tables, only the definitions the schema analysis derives are stored.
            foreach (var table in await services.GetRequiredService<PageSchemaManager>().AnalysisPageSchema(page.Id))
                await services.GetRequiredService<IRepository<DataTableDefinition, Guid>>().InsertAsync(table, true);
        }
        return f;
    }

    /// <summary>Publishes the page's <see cref="PageDefinitionEvent"/> on the distributed bus (the order page by default).</summary>
    public Task PublishAsync(Guid? pageId = null) => Services.GetRequiredService<IDistributedEventBus>()
        .PublishAsync(new PageDefinitionEvent { PageId = pageId ?? Page.Id });

    /// <summary>Adds and stores a data control of a view (a new field of its table, unless it is a related object's child).</summary>
    public async Task<DataControl> AddControl(ViewControl view, string title, string code, ControlType controlType,
        TableFieldType fieldType, int length = 0, int scale = 0, Action<DataControl>? setup = null)
    {
        // Each control gets a new field id. SortNo follows the order in which controls are added.
        var control = new DataControl
        {
            Title = title, Code = code, ViewControlId = view.Id, DataTableId = view.DataTableDefinitionId,
            DataTableCode = view.DataTableCode, DataFieldId = Guid.NewGuid(), DataFieldCode = code, ControlType = controlType,
            TableFieldType = fieldType, FirstLength = length, SecondLength = scale, SortNo = Controls.Count, IsHide = false,
            IsDisplayed = true, IsEdit = true
        };
        // The setup runs before the insert, so what it overrides is what gets stored.
        setup?.Invoke(control);
        // Keyed by code: adding a second control with the same code replaces the entry.
        Controls[code] = await Services.GetRequiredService<IRepository<DataControl, Guid>>().InsertAsync(control, true);
        return control;
    }

    /// <summary>Runs a query on the default connection (e.g. on information_schema) and gives its rows.</summary>
    public static async Task<List<object?[]>> QueryAsync(IServiceProvider services, string sql)
    {
        await using var connection = await services.GetRequiredService<DataSourceConnectionProvider>().OpenAsync(Guid.Empty);
        await using var reader = await new MySqlCommand(sql, connection).ExecuteReaderAsync();
        var rows = new List<object?[]>();
        while (await reader.ReadAsync())
        {
            var row = new object?[reader.FieldCount];
            reader.GetValues(row!);
            // DBNull becomes null so callers can compare with null.
            rows.Add(row.Select(v => v is DBNull ? null : v).ToArray());
        }
        return rows;
    }

    /// <summary>
    /// The suffix keeps page titles unique per fixture.
    /// </summary>
    private Task<PageDefinition> AddPage(string title) => Services.GetRequiredService<IRepository<PageDefinition, Guid>>()
        .InsertAsync(new PageDefinition { Title = $"{title}{Suffix}", LayoutType = default, ModuleName = "Test" }, true);

    /// <summary>
    /// Each view gets a new table definition id, which its controls copy into DataTableId. A view
    /// with no parent has SortNo 0.
    /// </summary>
    private Task<ViewControl> AddView(PageDefinition page, string title, string code, string table, Guid? parentId) =>
        Services.GetRequiredService<IRepository<ViewControl, Guid>>().InsertAsync(new ViewControl
        {
            Title = title, Code = code, DataTableCode = table, DataTableDefinitionId = Guid.NewGuid(), SortNo = parentId == null ? 0 : 1,
            PageDefinitionId = page.Id, ParentViewControlId = parentId, IsHide = false, IsEdit = true, IsBusinessEntity = true
        }, true);
}
