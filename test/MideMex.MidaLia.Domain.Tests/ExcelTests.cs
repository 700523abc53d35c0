/*
 * Tests Excel template export, data export and import for a page built by PageFixture. Exports
 * write a title row, then main field headers with the sub view's headers after them, hide the Id
 * columns and add a hidden backup sheet. Import compares the edited sheet with that backup and
 * tags each row and sub row as Insert, Update, Delete or None. The authorized manager does the
 * same but leaves out a field its authorization makes read-only. Each workbook is saved and
 * reloaded through Reopen before it is read.
 */
using ClosedXML.Excel;
using MideMex.MidaLia.AuthBusinessDatas;
using MideMex.MidaLia.BusinessDatas;
using MideMex.MidaLia.BusinessDefinitions.Authorizations;
using MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages;
using MideMex.MidaLia.BusinessOperations.ImportAndExportDatas;
using MideMex.MidaLia.SystemDictionaries.Authorizations;
using MideMex.MidaLia.SystemDictionaries.Controls;
using MideMex.MidaLia.SystemDictionaries.DataSourceDefinitions;
using Volo.Abp.Domain.Repositories;
using Xunit;

namespace MideMex.MidaLia;

public class ExcelTests : MidaLiaTestBase
{
    // columns: A Id, B 名称, C 数量, D 单价, E 日期, F 完成, G 客户, H 客户名称 | I 明细 Id, J 订单Id, K 品名
    private static readonly Guid A = Guid.NewGuid(), B = Guid.NewGuid(), C = Guid.NewGuid(), D = Guid.NewGuid();
    /// <summary>
    /// Static, so every call to Orders gives the same ids, and the assertions find rows by them.
    /// </summary>
    private static readonly Guid A1 = Guid.NewGuid(), A2 = Guid.NewGuid(), B1 = Guid.NewGuid(), D1 = Guid.NewGuid();

    /// <summary>
    /// Quantity also sets the March 2024 day and Done (true above 1), so each order's cells differ
    /// in a known way. Items go under "sub", the key the import's results also use for sub rows.
    /// </summary>
    private static DynamicData Order(Guid id, string name, int qty, params DynamicData[] items) => new()
    {
        ["Id"] = id, ["Name"] = name, ["Qty"] = qty, ["Price"] = 2.5m, ["Day"] = new DateTime(2024, 3, qty),
        ["Done"] = qty > 1, ["CustomerName"] = "客户" + name, ["sub"] = items.ToList()
    };

    private static DynamicData Item(Guid id, Guid orderId, string item) => new() { ["Id"] = id, ["OrderId"] = orderId, ["Item"] = item };

    // A with two items, B with one, C with none, D with one
    private static List<DynamicData> Orders() =>
    [
        Order(A, "甲", 1, Item(A1, A, "螺丝"), Item(A2, A, "螺母")), Order(B, "乙", 2, Item(B1, B, "垫片")),
        Order(C, "丙", 3), Order(D, "丁", 4, Item(D1, D, "弹簧"))
    ];

    /// <summary>
    /// Saving and loading again makes the assertions see what was written to the file, not the
    /// workbook's in-memory state.
    /// </summary>
    private static XLWorkbook Reopen(XLWorkbook book)
    {
        var stream = new MemoryStream();
        book.SaveAs(stream);
        return new XLWorkbook(stream);
    }

    /// <summary>
    /// Reads columns A to K as displayed text, so numbers, dates and booleans compare as strings
    /// such as "3/1/2024" and "FALSE".
    /// </summary>
    private static string[] Row(IXLWorksheet ws, int row) => Enumerable.Range(1, 11).Select(c => ws.Cell(row, c).GetFormattedString()).ToArray();

    /// <summary>
    /// Fails unless exactly one result row has this id.
    /// </summary>
    private static DynamicData Single(List<DynamicData> rows, Guid id) => Assert.Single(rows, r => r.GetId() == id);

    [Fact]
    public async Task ExportTemplate_writes_main_and_sub_view_headers_hides_the_id_columns_and_a_filled_template_imports_as_new_rows()
    {
        // The page is built without tables; these tests only work with workbooks and row objects.
        var page = await PageFixture.CreateAsync(Application.ServiceProvider, createTables: false);
        var manager = GetRequiredService<ImportAndExportDataManger>();

        using var book = Reopen(await manager.ExportTemplateAsync(page.Page.Id));

        var ws = book.Worksheet(page.Page.Title);
        // Row 1 holds the main view title merged across all eleven columns. Row 2 holds the main
        // field titles and the sub view title. Row 3 holds the sub field titles.
        Assert.Equal(["订单", "", "", "", "", "", "", "", "", "", ""], Row(ws, 1));
        Assert.Equal(["Id", "名称", "数量", "单价", "日期", "完成", "客户", "客户名称", "明细", "", ""], Row(ws, 2));
        Assert.Equal(["Id", "订单Id", "品名"], Row(ws, 3)[8..]);
        // Each main column's header spans rows 2 and 3, while the sub view title spans I2:K2 above
        // its three field headers.
        Assert.Equal("A1:K1 A2:A3 B2:B3 C2:C3 D2:D3 E2:E3 F2:F3 G2:G3 H2:H3 I2:K2", string.Join(" ", ws.MergedRanges.Select(m => m.RangeAddress.ToString()).Order()));
        // The hidden columns are the main Id, the sub Id and OrderId, kept in the sheet but out of
        // sight.
        Assert.Equal([1, 9, 10], Enumerable.Range(1, 11).Where(c => ws.Column(c).IsHidden));
        // The backup sheet is named after the page title plus a fixed suffix, is hidden, and
        // repeats the visible header.
        Assert.Equal(XLWorksheetVisibility.Hidden, book.Worksheet(page.Page.Title + "备份").Visibility);
        Assert.Equal(Row(ws, 2), Row(book.Worksheet(page.Page.Title + "备份"), 2));

        // Row 4 is the first data row below the three header rows. F gets the text for yes, which
        // imports as 1. The value in K creates one sub row.
        ws.Cell("B4").Value = "新单";
        ws.Cell("C4").Value = "7";
        ws.Cell("F4").Value = "是";
        ws.Cell("K4").Value = "新品";
        var rows = await manager.ImportDataAsync(page.Page.Id, book);

        // With the hidden Id cells empty, both the row and its sub row come back as Insert, and Id
        // stays null.
        var row = Assert.Single(rows);
        Assert.Equal(DataStatus.Insert, row.GetDataStatus());
        Assert.Equal(("新单", 7, 1), (row["Name"], row["Qty"], row["Done"]));
        Assert.Null(row["Id"]);
        var item = Assert.Single(row.GetValue<List<DynamicData>>("sub"));
        Assert.Equal(("新品", DataStatus.Insert), (item["Item"], item.GetDataStatus()));
    }

    [Fact]
    public async Task ExportData_writes_each_row_with_its_sub_rows_and_merges_the_main_cells_over_them()
    {
        var page = await PageFixture.CreateAsync(Application.ServiceProvider, createTables: false);

        using var book = Reopen(await GetRequiredService<ImportAndExportDataManger>().ExportDataAsync(page.Page.Id, Orders()));

        var ws = book.Worksheet(page.Page.Title);
        // Order A takes rows 4 and 5 because it has two items; its first item sits on row 4 beside
        // the main cells.
        Assert.Equal([A.ToString(), "甲", "1", "2.5", "3/1/2024", "FALSE", "", "客户甲", A1.ToString(), A.ToString(), "螺丝"], Row(ws, 4));
        // Column K, rows 5 to 8: A's second item, B's item, empty for C (no items), then D's item.
        // An order with at most one item takes one row.
        Assert.Equal(["螺母", "垫片", "", "弹簧"], Enumerable.Range(5, 4).Select(r => ws.Cell(r, 11).GetFormattedString()));
        // A merged range holds its value only in its top cell, so names are read from unmerged
        // cells or from merge tops.
        Assert.Equal(["甲", "乙", "丙", "丁"], Enumerable.Range(4, 5).Where(r => !ws.Cell(r, 2).IsMerged() || ws.Cell(r, 2).MergedRange().FirstRow().RowNumber() == r).Select(r => ws.Cell(r, 2).GetText()));
        // Only order A spans two rows, so the data merges are A4:A5 through H4:H5, one per main
        // column; the sub columns are not merged.
        Assert.Equal(Enumerable.Range(1, 8).Select(c => ws.Range(4, c, 5, c).RangeAddress.ToString()),
            ws.MergedRanges.Where(m => m.FirstRow().RowNumber() > 3).Select(m => m.RangeAddress.ToString()).Order());
        // Three header rows plus A's two rows and one each for B, C and D end at row 8.
        Assert.Equal(8, ws.LastRowUsed()!.RowNumber());
        var backup = book.Worksheet(page.Page.Title + "备份");
        Assert.Equal(XLWorksheetVisibility.Hidden, backup.Visibility);
        // The backup copies data rows too; row 7 is order C.
        Assert.Equal(Row(ws, 7), Row(backup, 7));
    }

    [Fact]
    public async Task ImportData_marks_edited_deleted_added_and_untouched_rows_against_the_backup_sheet_sub_rows_included()
    {
        var page = await PageFixture.CreateAsync(Application.ServiceProvider, createTables: false);
        var manager = GetRequiredService<ImportAndExportDataManger>();
        using var book = Reopen(await manager.ExportDataAsync(page.Page.Id, Orders()));
        var ws = book.Worksheet(page.Page.Title);
        ws.Cell(5, 11).Value = "新螺母"; // A's second item
        ws.Cell(6, 3).Value = 20;       // B's quantity
        // Deleting C's row moves D up to row 7, so row 8 is empty for the new order.
        ws.Row(7).Delete();             // C
        ws.Cell(8, 2).Value = "戊";      // a new order with one new item, below D
        ws.Cell(8, 11).Value = "新品";

        // Rows are matched to the backup by id. Changed cells give Update, a backed-up id missing
        // from the sheet gives Delete, and a row with no id gives Insert.
        var rows = await manager.ImportDataAsync(page.Page.Id, book);

        // Four backed-up orders plus the new one; C comes back as a delete marker rather than
        // being dropped.
        Assert.Equal(5, rows.Count);
        var a = Single(rows, A);
        Assert.Equal(DataStatus.Update, a.GetDataStatus());
        // An updated row carries only its Id, what changed and its status. A changed only in a sub
        // row, so only "sub" is kept besides Id.
        Assert.Equal(["Id", "sub", "DataStatus"], a.Keys);
        var items = a.GetValue<List<DynamicData>>("sub");
        // The sub list keeps the unchanged A1 marked None beside the edited A2.
        Assert.Equal([DataStatus.None, DataStatus.Update], items.Select(i => i.GetDataStatus()));
        Assert.Equal((A2, "新螺母"), (items[1].GetId(), items[1]["Item"]));
        var b = Single(rows, B);
        Assert.Equal((DataStatus.Update, 20), (b.GetDataStatus(), b["Qty"]));
        // Id, Qty and the status: B's one changed field is all that is sent.
        Assert.Equal(3, b.Count);
        // After Id, C holds nothing but its Delete status.
        Assert.Equal([DataStatus.Delete], Single(rows, C).Values.Skip(1));
        Assert.Equal(DataStatus.None, Single(rows, D).GetDataStatus());
        var added = Assert.Single(rows, r => r.GetId() == null);
        Assert.Equal((DataStatus.Insert, "戊"), (added.GetDataStatus(), added["Name"]));
        Assert.Equal(DataStatus.Insert, Assert.Single(added.GetValue<List<DynamicData>>("sub")).GetDataStatus());
    }

    [Fact]
    public async Task Authorized_export_and_import_leave_out_a_field_without_edit_rights()
    {
        var page = await PageFixture.CreateAsync(Application.ServiceProvider, createTables: false);
        // Builds the page's default authorization, then sets the Price field to read-only.
        await GetRequiredService<AuthorizationManager>().CreateSystemAuthorization(page.Page.Id);
        var auth = await GetRequiredService<IRepository<AuthorizationDefinition, Guid>>().FindAsync(a => a.PageId == page.Page.Id);
        auth!.AuthViewControls.SelectMany(v => v.AuthDataControls)
            .Single(c => c.ControlObjectId == page.Controls["Price"].Id).ControlOperateType = AuthorizationControlType.ReadOnly;
        var manager = GetRequiredService<AuthImportAndExportDataManger>();

        using var template = await manager.ExportTemplateAsync(auth);
        using var book = Reopen(await manager.ExportDataAsync(auth, Orders()));

        var ws = book.Worksheet(page.Page.Title);
        // Price's column is gone, so every later main column moves one place left and the sub view
        // starts at H.
        Assert.Equal(["Id", "名称", "数量", "日期", "完成", "客户", "客户名称", "明细", "", "", ""], Row(ws, 2));
        // The template, built from the same authorization, has the same header.
        Assert.Equal(Row(ws, 2), Row(template.Worksheet(page.Page.Title), 2));
        // Merge tops in column B for rows 4 to 8 are 4 and 4 for A's two rows, then 6, 7 and 8 for
        // B, C and D.
        Assert.Equal([4, 4, 6, 7, 8], Enumerable.Range(4, 5).Select(r => ws.Cell(r, 2).IsMerged() ? ws.Cell(r, 2).MergedRange().FirstRow().RowNumber() : r));
        Assert.Equal(XLWorksheetVisibility.Hidden, book.Worksheet(page.Page.Title + "备份").Visibility);
        ws.Cell(6, 4).Value = new DateTime(2024, 4, 1); // B's date, in the column the price would have had
        ws.Cell(8, 10).Value = "新弹簧";                  // D's item

        var rows = await manager.ImportDataAsync(auth, book);

        // Only B (date) and D (item) changed, so they are Update and the others None, in the
        // exported order.
        Assert.Equal([DataStatus.None, DataStatus.Update, DataStatus.None, DataStatus.Update], rows.Select(r => r.GetDataStatus()));
        Assert.Equal((new DateTime(2024, 4, 1), 3), (Single(rows, B)["Day"], Single(rows, B).Count));
        Assert.Equal("新弹簧", Single(rows, D).GetValue<List<DynamicData>>("sub")[0]["Item"]);
        // Rows come back in the same order as they were exported.
        Assert.Equal(Orders().Select(o => o.GetId()), rows.Select(r => r.GetId()));
        Assert.DoesNotContain(rows, r => r.ContainsKey("Price"));
    }

    [Fact]
    public async Task A_participant_sub_view_which_the_import_leaves_out_is_left_out_of_both_exports()
    {
        var page = await PageFixture.CreateAsync(Application.ServiceProvider, createTables: false);
        // Adds a second sub view under the main view, flagged as a participant view, with one text
        // field.
        var people = await GetRequiredService<IRepository<ViewControl, Guid>>().InsertAsync(new ViewControl
        {
            Title = "参与者", Code = "people", SortNo = 0, PageDefinitionId = page.Page.Id, ParentViewControlId = page.MainView.Id,
            IsParticipantView = true, IsHide = false
        }, true);
        await page.AddControl(people, "参与人", "Person", ControlType.Text, TableFieldType.String, 50);
        await GetRequiredService<AuthorizationManager>().CreateSystemAuthorization(page.Page.Id);
        var auth = await GetRequiredService<IRepository<AuthorizationDefinition, Guid>>().FindAsync(a => a.PageId == page.Page.Id);
        var plain = GetRequiredService<ImportAndExportDataManger>();
        var authorized = GetRequiredService<AuthImportAndExportDataManger>();

        // Runs the same checks for the plain and the authorized manager, each export paired with
        // its own import.
        foreach (var (export, import) in new (Func<Task<XLWorkbook>>, Func<XLWorkbook, Task<List<DynamicData>>>)[]
                 {
                     (() => plain.ExportDataAsync(page.Page.Id, Orders()), b => plain.ImportDataAsync(page.Page.Id, b)),
                     (() => authorized.ExportDataAsync(auth!, Orders()), b => authorized.ImportDataAsync(auth!, b))
                 })
        {
            using var book = Reopen(await export());
            var ws = book.Worksheet(page.Page.Title);
            Assert.Equal(["Id", "订单Id", "品名"], Row(ws, 3)[8..]);
            ws.Cell(8, 11).Value = "新弹簧"; // D's item

            var rows = await import(book);

            // Only D's item edit is seen, and the edited sub row keeps D1's id.
            Assert.Equal([DataStatus.None, DataStatus.None, DataStatus.None, DataStatus.Update], rows.Select(r => r.GetDataStatus()));
            Assert.Equal((D1, "新弹簧"), (Single(rows, D).GetValue<List<DynamicData>>("sub")[0].GetId(), Single(rows, D).GetValue<List<DynamicData>>("sub")[0]["Item"]));
        }
    }
}
