/*
 * Exercises the print helpers. PrintManager builds an Excel workbook from a stored Luckysheet
 * template filled with nested DynamicData. QrCoreManager renders QR codes as PNG, PdfHelperManager
 * converts workbooks to PDF, and GeneratorManager writes WebP thumbnails. The built workbook is
 * saved to a temporary file and reopened with ClosedXML, and the file tests work in a temporary
 * directory that a finally block deletes.
 */
using ClosedXML.Excel;
using ClosedXML.Excel.Drawings;
using MideMex.MidaLia.BusinessBase.ImageHelper;
using MideMex.MidaLia.BusinessBase.PdfHelper;
using MideMex.MidaLia.BusinessBase.QrCodes;
using MideMex.MidaLia.BusinessDatas;
using MideMex.MidaLia.BusinessDefinitions.PrintDefinitions;
using MideMex.MidaLia.BusinessOperations.PrintManagers;
using Newtonsoft.Json;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Png;
using SixLabors.ImageSharp.Formats.Webp;
using SixLabors.ImageSharp.PixelFormats;
using Volo.Abp.Domain.Repositories;
using Xunit;
using Image = SixLabors.ImageSharp.Image;

namespace MideMex.MidaLia;

public class PrintTests : MidaLiaTestBase
{
    // A Luckysheet sheet as the print designer saves it: a merged red-on-yellow title, order fields, an item line
    // of sub-view fields, a merged footer with the total and a QR-code cell; border-all over the item table.
    private const string Sheet = """
    [{"name":"销售单","index":"s1","order":0,"status":1,"zoomRatio":0.5,"celldata":[],
      "config":{"merge":{"0_0":{"r":0,"c":0,"rs":1,"cs":4},"4_0":{"r":4,"c":0,"rs":1,"cs":2}},
        "rowlen":{"0":40,"4":80},"columnlen":{"0":120,"3":90},
        "borderInfo":[{"rangeType":"range","borderType":"border-all","style":"8","color":"#0000ff","range":[{"row":[2,3],"column":[0,2]}]}]},
      "data":[
        [{"v":"销售单","m":"销售单","ct":{"fa":"General","t":"g"},"bl":1,"fs":16,"ff":"宋体","fc":"#ff0000","bg":"#ffff00","ht":0,"vt":0,"mc":{"r":0,"c":0,"rs":1,"cs":4},"PrintDataType":"text"},
         {"mc":{"r":0,"c":0}},{"mc":{"r":0,"c":0}},{"mc":{"r":0,"c":0}}],
        [{"v":"单号","PrintDataType":"text"},{"v":"Order.Code","PrintDataType":"field","FieldId":"Order.Code"},
         {"v":"日期","ht":2,"PrintDataType":"text"},{"ct":{"fa":"yyyy-mm-dd","t":"d"},"PrintDataType":"field","FieldId":"Order.Date"}],
        [{"v":"品名","ht":0},{"v":"数量","ht":0},{"v":"单价","ht":0},null],
        [{"PrintDataType":"field","FieldId":"Items.Name"},{"PrintDataType":"field","FieldId":"Items.Qty"},
         {"ct":{"fa":"0.00","t":"n"},"PrintDataType":"field","FieldId":"Items.Price"},null],
        [{"v":"合计","mc":{"r":4,"c":0,"rs":1,"cs":2},"PrintDataType":"text"},{"mc":{"r":4,"c":0}},
         {"ct":{"fa":"0.00","t":"n"},"PrintDataType":"field","FieldId":"Order.Total"},
         {"ct":{"fa":"QRCode","t":"s"},"PrintDataType":"field","FieldId":"Order.Code"}]
      ]}]
    """;

    /// <summary>
    /// One sub-row, keyed by the part after the dot in the template's "Items.*" field ids.
    /// </summary>
    private static DynamicData Item(string name, int qty, decimal price) => new() { ["Name"] = name, ["Qty"] = qty, ["Price"] = price };

    [Fact]
    public async Task TemplateParsing_fills_fields_repeats_the_sub_view_line_and_keeps_styles_merges_borders_sizes_and_the_qr_code()
    {
        var template = await GetRequiredService<IRepository<PrintDefinition, Guid>>().InsertAsync(
            new PrintDefinition { PageId = Guid.NewGuid(), Title = "销售单", SheetDefinitions = Sheet });
        // zoomRatio must survive deserialization with the LuckysheetJson settings.
        Assert.Equal(0.5, JsonConvert.DeserializeObject<List<SheetDefinition>>(Sheet, LuckysheetJson.Settings)![0].zoomRatio);
        // ViewCode "Order" matches the "Order." prefix of the header field ids, and the Items list
        // supplies one row for each repeated item line.
        var order = new DynamicData
        {
            ViewCode = "Order", ["Code"] = "SO-001", ["Date"] = new DateTime(2024, 5, 6), ["Total"] = 41.5m,
            ["Items"] = new List<DynamicData> { Item("螺丝", 10, 1.5m), Item("螺母", 20, 0.8m), Item("垫片", 5, 1m) }
        };

        // The built workbook is saved and reopened from disk, so the assertions see what a written
        // file holds.
        using var built = await GetRequiredService<PrintManager>().TemplateParsingAsync(template.Id, order);
        var file = Path.Combine(Path.GetTempPath(), $"print-{Guid.NewGuid():N}.xlsx");
        built.SaveAs(file);
        using var book = new XLWorkbook(file);
        File.Delete(file);
        var ws = book.Worksheet("销售单");

        var title = ws.Cell("A1");
        Assert.Equal("销售单", title.GetText());
        // Merge "0_0" starts at zero-based row 0, column 0 and spans 4 columns, which gives A1:D1.
        Assert.Equal("A1:D1", ws.MergedRanges.First(m => m.FirstCell().Address.RowNumber == 1).RangeAddress.ToString());
        Assert.True(title.Style.Font.Bold);
        Assert.Equal(16, title.Style.Font.FontSize);
        Assert.Equal("宋体", title.Style.Font.FontName);
        Assert.Equal(XLColor.FromArgb(255, 0, 0), title.Style.Font.FontColor);
        Assert.Equal(XLColor.FromArgb(255, 255, 0), title.Style.Fill.BackgroundColor);
        // Horizontal and vertical alignment 0 come out as center, and C2's horizontal alignment 2
        // comes out as right.
        Assert.Equal(XLAlignmentHorizontalValues.Center, title.Style.Alignment.Horizontal);
        Assert.Equal(XLAlignmentVerticalValues.Center, title.Style.Alignment.Vertical);
        Assert.Equal(XLAlignmentHorizontalValues.Right, ws.Cell("C2").Style.Alignment.Horizontal);

        Assert.Equal("SO-001", ws.Cell("B2").GetText());
        // D2 has no v in the template; its value comes from Order.Date and its number format from
        // ct.fa.
        Assert.Equal(new DateTime(2024, 5, 6), ws.Cell("D2").GetDateTime());
        Assert.Equal("yyyy-mm-dd", ws.Cell("D2").Style.NumberFormat.Format);

        // the item line once per sub-row, the footer right below the last one
        Assert.Equal(["螺丝", "螺母", "垫片", "合计"], Enumerable.Range(4, 4).Select(r => ws.Cell(r, 1).GetText()));
        Assert.Equal([10d, 20d, 5d], Enumerable.Range(4, 3).Select(r => ws.Cell(r, 2).GetDouble()));
        Assert.Equal(0.8, ws.Cell("C5").GetDouble());
        Assert.All(Enumerable.Range(4, 3), r => Assert.Equal("0.00", ws.Cell(r, 3).Style.NumberFormat.Format));
        // The template footer sat on zero-based row 4 (sheet row 5). Two extra item rows push it
        // to row 7, so the total lands in C7 and the footer merge moves from A5:B5 to A7:B7.
        Assert.Equal(41.5, ws.Cell("C7").GetDouble());
        Assert.Contains(ws.MergedRanges, m => m.RangeAddress.ToString() == "A7:B7");
        // Only the title and footer merges exist, so the repeated item rows are not merged.
        Assert.Equal(2, ws.MergedRanges.Count);

        // border-all, style 8 (medium), blue: outside and inside lines of the header and every item row
        foreach (var cell in ws.Range("A3:C6").Cells())
        {
            // The border range, template rows 2–3 and columns 0–2 (A3:C4), grows with the item
            // rows to A3:C6.
            Assert.Equal(XLBorderStyleValues.Medium, cell.Style.Border.TopBorder);
            Assert.Equal(XLBorderStyleValues.Medium, cell.Style.Border.RightBorder);
            Assert.Equal(XLColor.FromArgb(0, 0, 255), cell.Style.Border.BottomBorderColor);
        }
        // A2 lies above the bordered range and keeps no bottom border.
        Assert.Equal(XLBorderStyleValues.None, ws.Cell("A2").Style.Border.BottomBorder);

        // Column widths of 120 and 90 pixels come out as 16 and 12, that is pixels divided by 7.5.
        Assert.Equal(16, ws.Column(1).Width);
        Assert.Equal(12, ws.Column(4).Width);
        Assert.Equal(30.08, ws.Row(1).Height);
        // Row heights of 40 and 80 map to these point values, and the 80 belongs to the footer,
        // which now sits on row 7.
        Assert.Equal(60.15, ws.Row(7).Height);

        // the QR cell: a PNG picture on D7 holding the code, the cell itself emptied
        var picture = Assert.Single(ws.Pictures);
        // The cell formatted "QRCode" becomes a picture anchored at the footer's new position.
        Assert.Equal("D7", picture.TopLeftCell.Address.ToString());
        Assert.Equal(XLPictureFormat.Png, picture.Format);
        Assert.True(ws.Cell("D7").IsEmpty());
    }

    [Fact]
    public void GenerateQrCodeBytes_gives_a_png_of_the_modules_and_quiet_zone_at_the_asked_scale()
    {
        // The 10 is the number of pixels per module.
        var bytes = GetRequiredService<QrCoreManager>().GenerateQrCodeBytes("SO-001", 10);

        Assert.Equal(PngFormat.Instance, Image.DetectFormat(bytes));
        using var image = Image.Load<Rgba32>(bytes);
        Assert.Equal((21 + 2 * 4) * 10, image.Width); // version 1: 21 modules, 4 quiet modules each side
        Assert.Equal(image.Width, image.Height);
        // Pixel 40 equals 4 quiet modules × 10 pixels, so (40, 40) is the first dark module of the
        // finder pattern.
        Assert.Equal(new Rgba32(0, 0, 0), image[40, 40]); // top-left finder pattern, just inside the quiet zone
    }

    [Fact]
    public void GeneratePdf_converts_each_sheet_to_one_page_and_throws_when_the_pdf_cannot_be_written()
    {
        var dir = Directory.CreateTempSubdirectory("pdf-").FullName;
        try
        {
            using (var book = new XLWorkbook())
            {
                var tall = book.AddWorksheet("长表");
                // Without fitting, 300 rows would span several pages, so the page count of 2 below
                // shows each sheet became one page.
                for (var r = 1; r <= 300; r++) tall.Cell(r, 1).Value = $"第{r}行";
                book.AddWorksheet("短表").Cell("A1").Value = "一行";
                book.SaveAs(Path.Combine(dir, "in.xlsx"));
            }

            var manager = GetRequiredService<PdfHelperManager>();
            manager.GeneratePdf(Path.Combine(dir, "in.xlsx"), Path.Combine(dir, "out.pdf"));

            var pdf = File.ReadAllText(Path.Combine(dir, "out.pdf"), System.Text.Encoding.Latin1);
            Assert.StartsWith("%PDF-", pdf);
            // The \b stops the pattern from also counting the /Type /Pages tree node.
            Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(pdf, @"/Type\s*/Page\b").Count);
            // Writing into the directory "none", which does not exist, must raise an
            // IOException-derived error.
            Assert.ThrowsAny<IOException>(() => manager.GeneratePdf(Path.Combine(dir, "in.xlsx"), Path.Combine(dir, "none", "out.pdf")));
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void GenerateThumbnail_writes_a_webp_whose_longer_side_is_max_size_and_throws_for_a_missing_source()
    {
        var dir = Directory.CreateTempSubdirectory("thumb-").FullName;
        try
        {
            var source = Path.Combine(dir, "in.png");
            // The source is 300 × 500, taller than wide.
            using (var image = new Image<Rgba32>(300, 500, new Rgba32(200, 30, 30))) image.SaveAsPng(source);
            var manager = GetRequiredService<GeneratorManager>();

            manager.GenerateThumbnail(source, Path.Combine(dir, "out.webp"), 100);

            Assert.Equal(WebpFormat.Instance, Image.DetectFormat(Path.Combine(dir, "out.webp")));
            var info = Image.Identify(Path.Combine(dir, "out.webp"));
            // The longer side, 500, scales to 100 by a factor of 0.2, so the width of 300 becomes
            // 60.
            Assert.Equal((60, 100), (info.Width, info.Height));
            // A missing source file throws FileNotFoundException.
            Assert.Throws<FileNotFoundException>(() => manager.GenerateThumbnail(Path.Combine(dir, "none.png"), Path.Combine(dir, "x.webp"), 100));
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }
}
