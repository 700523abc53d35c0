/*
 * Turns a stored print template, whose sheets are Luckysheet JSON, into a ClosedXML workbook
 * filled from a DynamicData record. TemplateParsingAsync loads the PrintDefinition, deserializes
 * its sheet list and adds one worksheet per sheet. Each sheet first gets row heights, column
 * widths and borders from its config, and then its rows are written cell by cell with style,
 * merge, value and an optional QR picture. A row whose field cells name something other than
 * data.ViewCode repeats once per item of that sub-list. Pixel sizes become points and character
 * widths through the factors 1.33 and 7.5, and the QR sizing uses the same factors in reverse.
 */
using System.Collections.Generic;
using System.IO;
using ClosedXML.Excel;
using ClosedXML.Excel.Drawings;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Services;
using MideMex.MidaLia.BusinessBase.QrCodes;
using MideMex.MidaLia.BusinessDatas;
using MideMex.MidaLia.BusinessDefinitions.PrintDefinitions;

namespace MideMex.MidaLia.BusinessOperations.PrintManagers;

public class PrintManager : DomainService
{
    private readonly IRepository<PrintDefinition, Guid> _printDefinitionRepository;
    private readonly QrCoreManager _qrCoreManager;
           // 边框样式映射（匹配Luckysheet样式名与ClosedXML样式）
        private readonly Dictionary<string, XLBorderStyleValues> _borderStyleMap = new(StringComparer.OrdinalIgnoreCase)
        {
            {"thin", XLBorderStyleValues.Thin},
            {"medium", XLBorderStyleValues.Medium},
            {"thick", XLBorderStyleValues.Thick},
            {"dashed", XLBorderStyleValues.Dashed},
            {"dotted", XLBorderStyleValues.Dotted},
            {"double", XLBorderStyleValues.Double},
            {"none", XLBorderStyleValues.None},
            {"1", XLBorderStyleValues.Thin}, {"2", XLBorderStyleValues.Hair}, {"3", XLBorderStyleValues.Dotted}, {"4", XLBorderStyleValues.Dashed}, {"5", XLBorderStyleValues.DashDot}, {"6", XLBorderStyleValues.DashDotDot}, {"7", XLBorderStyleValues.Double}, {"8", XLBorderStyleValues.Medium}, {"9", XLBorderStyleValues.MediumDashed}, {"10", XLBorderStyleValues.MediumDashDot}, {"11", XLBorderStyleValues.MediumDashDotDot}, {"12", XLBorderStyleValues.SlantDashDot}, {"13", XLBorderStyleValues.Thick}
        };


    public PrintManager(IRepository<PrintDefinition, Guid> printDefinitionRepository, QrCoreManager qrCoreManager)
    {
        _printDefinitionRepository = printDefinitionRepository;
        _qrCoreManager = qrCoreManager;
    }

    public async Task<XLWorkbook> TemplateParsingAsync(Guid templateId, DynamicData data)
    {
        var template = await _printDefinitionRepository.GetAsync(templateId);
        var workBook = new XLWorkbook();
        // SheetDefinitions holds a JSON string, and LuckysheetJson.Settings supplies the
        // serializer settings used to map it onto SheetDefinition objects.
        var sheetList = JsonConvert.DeserializeObject<List<SheetDefinition>>(template.SheetDefinitions, LuckysheetJson.Settings);
        foreach (var sheet in sheetList)
        {
            var worksheet = workBook.Worksheets.Add(sheet.Name);
            await WorksheetParsingAsync(worksheet, sheet, data);
        }

        return workBook;
    }
    

    private async Task WorksheetParsingAsync(IXLWorksheet workSheet, SheetDefinition sheetDefinition,
        DynamicData data)
    {
        // 应用行列尺寸和边框
        ApplyDimensions(workSheet, sheetDefinition.Config);
        // rowIndex is the 0-based output row, and it drifts ahead of i whenever a row repeats.
        // Example: if template row 1 repeats for three items, row 0 writes output 0, row 1 writes
        // outputs 1, 2 and 3, and row 2 writes output 4.
        int rowIndex = 0;
        for (var i = 0; i < sheetDefinition.Data.Count; i++)
        {
            var row = sheetDefinition.Data[i];

            // 提取当前行所有字段类型的Cell
            var fieldCells = row
                .Where(cell => cell != null && cell.PrintDataType == Print.PrintDataType.field)
                .ToList();
            // 判断是否存在不属于data.ViewCode的字段
            if (fieldCells.Any(a => a.FieldId.Split(".")[0] != data.ViewCode))
            {
             // 获取第一个不属于data.ViewCode的字段的前缀
                var prefix = fieldCells
                    .FirstOrDefault(a => a.FieldId.Split(".")[0] != data.ViewCode).FieldId.Split(".")[0];
                // Only the prefix of the first field outside ViewCode is used, so the whole row is
                // filled from that one sub-list. Each cell's key is the last dot-separated segment
                // of its FieldId, looked up in the sub-item. Example: with ViewCode "order",
                // "lines.qty" selects the list "lines", and qty is read from each line item.
                var subDataList = data.GetValue<List<DynamicData>>(prefix);
                foreach (var subData in subDataList)
                {
                    // Arguments run left to right, so the source is the row just written (1-based
                    // rowIndex + 1) before the pre-increment. For each item after the first, that
                    // row is copied into a new row beneath it with its styles and merges, and
                    // rowIndex then points at the copy.
                    if (subDataList.IndexOf(subData) > 0) CopyRowAndInsert(workSheet, rowIndex + 1, ++rowIndex + 1);
                    WriteRowData(workSheet, subData, row, rowIndex);
                }
            }
            else
            {
                // Rows with no field cells, or whose field cells all start with ViewCode, are
                // written once from the top-level data.
                WriteRowData(workSheet, data, row, rowIndex);
            }
            rowIndex++;
        }
    }

    /// <summary>
    /// Writes one template row into output row rowIdx (0-based), with template column j going to
    /// Excel column j + 1. Null entries leave their Excel cells untouched.
    /// </summary>
    private void WriteRowData(IXLWorksheet workSheet, DynamicData data, List<Cell> row, int rowIdx)
    {
        for (var j = 0; j < row.Count; j++)
        {
            var cell = row[j];
            if (cell == null) continue;


            // 获取Luckysheet坐标并转换为ClosedXML坐标
            var xlCell = workSheet.Cell(rowIdx + 1, j + 1);


            ApplyCellStyle(xlCell, cell);
            // The merge is anchored on the output row, so a repeated row is merged again at each
            // copy's position. This runs before the QR step, which reads the merged size.
            ApplyMerges(workSheet, cell.MergeCell, rowIdx);
            if (cell.PrintDataType == Print.PrintDataType.field)
            {
                // A field cell takes its value from data, while a non-field cell writes its
                // literal Value only when it is non-empty.
                xlCell.Value = GetFieldValue(cell.FieldId.Split(".").Last(), data);
            }
            else if (!string.IsNullOrEmpty(cell.Value))
            {
                xlCell.Value = cell.Value;
            }

            // The text just written, whether field or literal, is encoded into the picture first.
            // Only then is the cell cleared, so the image stands alone.
            if (cell.CellType?.Format == "QRCode")
            {
                InsertQrCode(xlCell);
                xlCell.Value = "";
            }
        }
    }

    /// <summary>
    /// Encodes the cell's current text through QrCoreManager and adds the result as a free-floating
    /// picture scaled to fit the cell or its merged area, placed at the cell. It must run after the
    /// value is set and merges are applied, because both the encoded text and the fit size are read
    /// from the cell.
    /// </summary>
    public void InsertQrCode(IXLCell cell)
    {
        using var stream = new MemoryStream(_qrCoreManager.GenerateQrCodeBytes(cell.Value.ToString(), 20));
        var picture = cell.Worksheet.AddPicture(stream)
            .WithPlacement(XLPicturePlacement.FreeFloating);
        picture.Scale(GetOptimalScale(cell, picture), false);
        picture.MoveTo(cell);
    }
    
        /// <summary>
        /// 将Luckysheet的行列索引转换为ClosedXML索引
        /// </summary>
        /// <param name="luckysheetIndex">Luckysheet的从0开始的索引</param>
        /// <param name="isRow">是否行索引（默认为true）</param>
        /// <returns>ClosedXML的从1开始的索引</returns>
        /// <exception cref="ArgumentOutOfRangeException">当索引超出Excel限制时</exception>
        public int ToClosedXmlIndex(int luckysheetIndex, bool isRow = true)
        {
            const int MaxExcelRows = 1048576;   // Excel最大行数（1-based）
            const int MaxExcelColumns = 16384;   // Excel最大列数（1-based） 

            // Example: Luckysheet row 0 becomes ClosedXML row 1. Row 1048576 becomes 1048577,
            // which exceeds the row limit and throws.
            var index = luckysheetIndex + 1;

            if (isRow && index > MaxExcelRows)
            {
                throw new ArgumentOutOfRangeException(nameof(luckysheetIndex), "行索引超出Excel限制");
            }

            if (!isRow && index > MaxExcelColumns)
            {
                throw new ArgumentOutOfRangeException(nameof(luckysheetIndex), "列索引超出Excel限制");
            }

            return index;
        }

        /// <summary>
        /// 将Luckysheet的行高转换为ClosedXML的行高
        /// </summary>
        /// <param name="luckysheetPxHeight">Luckysheet中的行高（像素）</param>
        /// <returns>ClosedXML中的行高（磅）</returns>
        public double ConvertRowHeight(int luckysheetPxHeight)
        {
            // 1磅 ≈ 1.333333像素（在96 DPI下）
            return Math.Round(luckysheetPxHeight / 1.33, 2);
        }

        /// <summary>
        /// 将Luckysheet的列宽转换为ClosedXML的列宽
        /// </summary>
        /// <param name="luckysheetPxWidth">Luckysheet中的列宽（像素）</param>
        /// <returns>ClosedXML中的列宽（字符单位）</returns>
        public int ConvertColumnWidth(int luckysheetPxWidth)
        {
            // 假设平均每个字符宽度为7.5像素
            return (int)Math.Round(luckysheetPxWidth / 7.5, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// 应用行列尺寸和边框到ClosedXML的工作表
        /// </summary>
        /// <param name="worksheet">ClosedXML工作表对象</param>
        /// <param name="sheetConfig">Luckysheet配置对象，包含行高、列宽和边框信息</param>
        public void ApplyDimensions(IXLWorksheet worksheet, SheetConfig sheetConfig)
        {
            // 1. 应用行高
            if (sheetConfig.RowHeights != null)
            {
                // Keys are 0-based Luckysheet row indexes and values are pixel heights. Example:
                // 40 px becomes 40 / 1.33 = 30.08 points after rounding to two places.
                foreach (var rowHeight in sheetConfig.RowHeights)
                {
                    var excelRowIndex = ToClosedXmlIndex(rowHeight.Key, isRow: true);
                    var convertedHeight = ConvertRowHeight(rowHeight.Value);

                    worksheet.Row(excelRowIndex).Height = convertedHeight;
                }
            }

            // 2. 应用列宽
            if (sheetConfig.ColumnWidths != null)
            {
                // Width example: 52 px / 7.5 = 6.93, which rounds to 7 characters. Each sized
                // column also gets Calibri as its font, which a cell's own FontFamily later
                // overrides in ApplyCellStyle.
                foreach (var colWidth in sheetConfig.ColumnWidths)
                {
                    var excelColIndex = ToClosedXmlIndex(colWidth.Key, isRow: false);
                    var convertedWidth = ConvertColumnWidth(colWidth.Value);

                    var column = worksheet.Column(excelColIndex);
                    column.Width = convertedWidth;
                    column.Style.Font.FontName = "Calibri";
                }
            }

            // 3. 应用边框
            if (sheetConfig.Borders != null)
            {
                foreach (var borderInfo in sheetConfig.Borders)
                {
                    // Each border entry has its own try. An exception from one entry is printed to
                    // the console and skipped, and the later entries are still applied.
                    try
                    {
                        ApplySingleBorderInfo(worksheet, borderInfo);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"Error applying border: {ex.Message}");
                    }
                }
            }
        }

 
    /// <summary>
    /// Turns the cell's width and height back into pixels with the same 7.5 and 1.33 factors,
    /// summing over a merged range. It returns the smaller ratio so the whole picture fits without
    /// distortion. Example: a 10-character by 30-point cell is 75 by 39.9 px, so a 150 by 150 px
    /// image scales by min(0.5, 0.266) = 0.266.
    /// </summary>
    private double GetOptimalScale(IXLCell cell, IXLPicture picture)
    {
        // 直接计算缩放比例
        var cellWidth = cell.WorksheetColumn().Width * 7.5; // 列宽转像素
        var cellHeight = cell.WorksheetRow().Height * 1.33; // 行高转像素

        if (cell.IsMerged())
        {
            cellWidth = cell.MergedRange().Columns().Sum(c => c.WorksheetColumn().Width) * 7.5;
            cellHeight = cell.MergedRange().Rows().Sum(r => r.WorksheetRow().Height) * 1.33;
        }

        return Math.Min(
            cellWidth / picture.OriginalWidth,
            cellHeight / picture.OriginalHeight);
    }


     /// <summary>
     /// Only properties that are set get applied, so missing template settings keep whatever the
     /// column already supplies. Alignment codes: horizontal 0 is center, 1 left and 2 right;
     /// vertical 0 is center, 1 top and 2 bottom; other codes are ignored. Bold is turned on only
     /// for the value 1 and is never cleared.
     /// </summary>
     private void ApplyCellStyle(IXLCell xlCell, Cell? cell)
    {
        if (cell == null)
        {
            return;
        }

        if (!cell.FontFamily.IsNullOrEmpty())
        {
            xlCell.Style.Font.SetFontName(cell.FontFamily);
        }
        if (!cell.FontColor.IsNullOrEmpty())
        {
            xlCell.Style.Font.SetFontColor(ParseColor(cell.FontColor!));
        }
        // 设置字号
        if (!cell.FontSize.IsNullOrEmpty())
        {
            xlCell.Style.Font.SetFontSize(double.Parse(cell.FontSize));
        }
        // 设置粗体
        if (cell.Bold == 1)
        {
            xlCell.Style.Font.SetBold(true);
        }
        // 设置数字格式
        if (cell.CellType != null)
        {
            ApplyCellType(xlCell, cell.CellType);
        }

        //设置背景色
        if (!cell.BgColor.IsNullOrEmpty())
        {
            xlCell.Style.Fill.SetBackgroundColor(ParseColor(cell.BgColor!));
        }

        // 设置水平对齐
        if (!cell.HorizontalType.IsNullOrEmpty())
        {
            switch (cell.HorizontalType)
            {
                case "0":
                    xlCell.Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Center);
                    break;
                case "1":
                    xlCell.Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Left);
                    break;
                case "2":
                    xlCell.Style.Alignment.SetHorizontal(XLAlignmentHorizontalValues.Right);
                    break;
            }
        }

        // 设置垂直对齐
        if (!cell.VerticalType.IsNullOrEmpty())
        {
            switch (cell.VerticalType)
            {
                case "0":
                    xlCell.Style.Alignment.SetVertical(XLAlignmentVerticalValues.Center);
                    break;
                case "1":
                    xlCell.Style.Alignment.SetVertical(XLAlignmentVerticalValues.Top);
                    break;
                case "2":
                    xlCell.Style.Alignment.SetVertical(XLAlignmentVerticalValues.Bottom);
                    break;
            }
        }
    }

     /// <summary>
     /// The start row is the output row being written, while the start column comes from
     /// merge.Column. Example: RowSpan 2 and ColumnSpan 3 at Column 1 on row index 4 merge B5:D6. A
     /// zero or negative span, or a null merge, is skipped.
     /// </summary>
     private void ApplyMerges(IXLWorksheet ws, MergeCell merge, int rowIdx)
    {
        if (merge == null || merge.ColumnSpan <= 0 || merge.RowSpan <= 0) return;

        // 转换为基于1的坐标
        int startRow = rowIdx + 1;
        int startCol = merge.Column + 1;
        int endRow = startRow + merge.RowSpan - 1;
        int endCol = startCol + merge.ColumnSpan - 1;

        var mergeArea = ws.Range(startRow, startCol, endRow, endCol);
        // Setting the captured style on the area afterwards applies the first cell's fill, font
        // and borders to every cell in it, replacing whatever the other cells had.
        var firstCellStyle = mergeArea.FirstCell().Style; // 获取合并前首个单元格样式
        mergeArea.Merge();
        mergeArea.Style = firstCellStyle; // 将样式应用到整个合并区域
    }
     
    private void ApplyCellType(IXLCell cell, CellType cellType)
    {
        // 处理数字格式
        if (!string.IsNullOrEmpty(cellType.Format))
        {
            cell.Style.NumberFormat.Format = ConvertNumberFormat(cellType);
        }

        // 处理特殊格式
        HandleSpecialFormats(cell, cellType);
    }

    /// <summary>
    /// The two currency formats get their symbol quoted so Excel reads it as literal text. The
    /// other listed formats, and any unlisted format, pass through unchanged.
    /// </summary>
    private string ConvertNumberFormat(CellType cellType)
    {
        switch (cellType.Format)
        {
            case "yyyy-mm-dd":
                return "yyyy-mm-dd";
            case "m/d/yyyy":
                return "m/d/yyyy";
            case "0.00%":
                return "0.00%";
            case "0%":
                return "0%";
            case "¥#,##0.00":
                return "\"¥\"#,##0.00"; // 带货币符号
            case "$#,##0.00":
                return "\"$\"#,##0.00"; // 带货币符号
            case "@":
                return "@"; // 文本格式
            default:
                return cellType.Format; // 使用原始格式
        }
    }

    /// <summary>
    /// Runs after ConvertNumberFormat and can overwrite it. A format containing "E+" becomes
    /// 0.00E+00, and one starting with "# ?/?" is cut down to exactly that. A Type "s" cell is
    /// forced to "@" last, so that rule wins over the others. This step runs even when Format is
    /// empty, unlike the number-format step.
    /// </summary>
    private void HandleSpecialFormats(IXLCell cell, CellType cellType)
    {
        // 科学计数法特殊处理
        if (cellType.Format.Contains("E+"))
        {
            cell.Style.NumberFormat.Format = "0.00E+00"; // E系列
        }

        if (cellType.Format.StartsWith("# ?/?"))
        {
            cell.Style.NumberFormat.Format = "# ?/?"; // 分数格式
        }

        // 文本类型增强
        if (cellType.Type == "s" && !cellType.Format.StartsWith("@"))
        {
            cell.Style.NumberFormat.Format = "@"; // 强制文本格式
        }
    }

    // 颜色解析辅助方法 (将luckysheet格式 "#ece2d0" 转为ClosedXML可用的 XLColor)
    public static XLColor ParseColor(string hexColor)
    {
        // Strings shorter than 6 characters fall back to white. After the '#' is stripped, 8
        // digits read as AARRGGBB and 6 as RRGGBB with full opacity; RGB is taken from the last
        // six digits. Example: "#ece2d0" gives alpha 255 and RGB 236, 226, 208. Other lengths
        // return white.
        if (string.IsNullOrEmpty(hexColor) || hexColor.Length < 6)
            return XLColor.White;
            
        // 处理可能带 "#" 或 "#AARRGGBB" 的情况
        hexColor = hexColor.TrimStart('#');
        
        // 带alpha通道时解析透明度，否则默认不透明
        byte a = hexColor.Length == 8
            ? byte.Parse(hexColor.Substring(0, 2), System.Globalization.NumberStyles.HexNumber)
            : (byte)255;
        byte r = byte.Parse(hexColor.Substring(hexColor.Length - 6, 2), System.Globalization.NumberStyles.HexNumber);
        byte g = byte.Parse(hexColor.Substring(hexColor.Length - 4, 2), System.Globalization.NumberStyles.HexNumber);
        byte b = byte.Parse(hexColor.Substring(hexColor.Length - 2, 2), System.Globalization.NumberStyles.HexNumber);

        if (hexColor.Length == 6 || hexColor.Length == 8)
        {
            return XLColor.FromArgb(a, r, g, b);
        }
        
        return XLColor.White;
    }
   // 单个边框信息处理（内部方法）
        private void ApplySingleBorderInfo(IXLWorksheet worksheet, BorderInfo borderInfo)
        {
            if (borderInfo.Ranges == null || !borderInfo.Ranges.Any()) return;

            var borderStyle = ConvertBorderStyle(borderInfo.Style);
            // Border colors go through XLColor.FromHtml and default to black, unlike ParseColor,
            // which defaults to white.
            var color = string.IsNullOrEmpty(borderInfo.Color)
                ? XLColor.Black
                : XLColor.FromHtml(borderInfo.Color);

            // Ranges are 0-based inclusive start and end pairs, and an entry without exactly two
            // rows and two columns is skipped. Example: Rows [0, 2] and Columns [1, 1] become
            // B1:B3.
            foreach (var sheetRange in borderInfo.Ranges)
            {
                if (sheetRange.Rows == null || sheetRange.Rows.Count != 2 ||
                    sheetRange.Columns == null || sheetRange.Columns.Count != 2)
                {
                    continue;
                }

                // 解析范围坐标
                int startRow = sheetRange.Rows[0];
                int endRow = sheetRange.Rows[1];
                int startCol = sheetRange.Columns[0];
                int endCol = sheetRange.Columns[1];

                // 定义单元格范围
                var range = worksheet.Range(startRow + 1, startCol + 1, endRow + 1, endCol + 1);

                // 应用边框到范围
                ApplyBorderToRange(range, borderInfo.BorderType, borderStyle, color);
            }
        }

        // 应用边框到指定范围
        private void ApplyBorderToRange(IXLRange range, string borderType,
            XLBorderStyleValues style, XLColor color)
        {
            // The type is lower-cased and any "border-" text removed, so "border-all" and "ALL"
            // both select the all case. A null or unknown type falls to the default, an outside
            // border. Horizontal and vertical set inside lines plus the matching outer edges, and
            // none clears outside and inside lines without touching colors.
            switch (borderType?.ToLower().Replace("border-", ""))
            {
                case "all":
                    range.Style.Border.SetOutsideBorder(style);
                    range.Style.Border.SetInsideBorder(style);
                    range.Style.Border.OutsideBorderColor = color;
                    range.Style.Border.InsideBorderColor = color;
                    break;

                case "outside":
                    range.Style.Border.SetOutsideBorder(style);
                    range.Style.Border.OutsideBorderColor = color;
                    break;

                case "inside":
                    range.Style.Border.SetInsideBorder(style);
                    range.Style.Border.InsideBorderColor = color;
                    break;

                case "top":
                    range.Style.Border.TopBorder = style;
                    range.Style.Border.TopBorderColor = color;
                    break;

                case "bottom":
                    range.Style.Border.BottomBorder = style;
                    range.Style.Border.BottomBorderColor = color;
                    break;

                case "left":
                    range.Style.Border.LeftBorder = style;
                    range.Style.Border.LeftBorderColor = color;
                    break;

                case "right":
                    range.Style.Border.RightBorder = style;
                    range.Style.Border.RightBorderColor = color;
                    break;

                case "horizontal":
                    range.Style.Border.InsideBorder = style;
                    range.Style.Border.InsideBorderColor = color;
                    range.Style.Border.TopBorder = style;
                    range.Style.Border.BottomBorder = style;
                    range.Style.Border.TopBorderColor = color;
                    range.Style.Border.BottomBorderColor = color;
                    break;

                case "vertical":
                    range.Style.Border.InsideBorder = style;
                    range.Style.Border.InsideBorderColor = color;
                    range.Style.Border.LeftBorder = style;
                    range.Style.Border.RightBorder = style;
                    range.Style.Border.LeftBorderColor = color;
                    range.Style.Border.RightBorderColor = color;
                    break;

                case "none":
                    range.Style.Border.SetOutsideBorder(XLBorderStyleValues.None);
                    range.Style.Border.SetInsideBorder(XLBorderStyleValues.None);
                    break;

                default:
                    range.Style.Border.SetOutsideBorder(style);
                    range.Style.Border.OutsideBorderColor = color;
                    break;
            }
        }

        // 边框样式转换方法（匹配Luckysheet样式名）
        private XLBorderStyleValues ConvertBorderStyle(string style)
        {
            if (string.IsNullOrWhiteSpace(style))
                return XLBorderStyleValues.Thin;

            // Lookup ignores case through the map's comparer and accepts both style names and the
            // numeric codes "1" to "13". Blank or unlisted values become Thin.
            return _borderStyleMap.TryGetValue(style.Trim(), out var borderStyle)
                ? borderStyle
                : XLBorderStyleValues.Thin;
        }

    

    /// <summary>
    /// Reads the value through the data indexer. Strings, ints, doubles, DateTimes and bools map
    /// directly, decimals are narrowed to double and TimeSpans become text. Null and all other
    /// types go through XLCellValue.FromObject.
    /// </summary>
    private XLCellValue GetFieldValue(string fieldId, DynamicData data)
    {
        var value = data[fieldId];

        // 按值类型转换
        switch (value)
        {
            case string str: return str;
            case int intVal: return intVal;
            case double doubleVal: return doubleVal;
            case decimal decVal: return (double)decVal;
            case DateTime dateVal: return dateVal;
            case bool boolVal: return boolVal;
            case TimeSpan timeVal: return timeVal.ToString();
            default: return XLCellValue.FromObject(value);
        }
    }

    /// <summary>
    /// Inserts one empty row directly below sourceRowNumber. It fills that row with the source
    /// row's height, the value and style of each used cell, and a copy of each merge that starts on
    /// the source row. The shown caller passes targetRowNumber = sourceRowNumber + 1, which is the
    /// row InsertRowsBelow just created.
    /// </summary>
    private void CopyRowAndInsert(IXLWorksheet worksheet, int sourceRowNumber, int targetRowNumber)
    {
        // 获取源行
        var sourceRow = worksheet.Row(sourceRowNumber);
        // 在目标位置插入新行
        worksheet.Row(sourceRowNumber).InsertRowsBelow(1);
        var insertedRow = worksheet.Row(targetRowNumber);

        // 复制行属性
        insertedRow.Height = sourceRow.Height; // 复制行高

        // 仅复制已使用的单元格
        foreach (var cell in sourceRow.CellsUsed()) // 仅有效数据列
        {
            var newCell = insertedRow.Cell(cell.Address.ColumnNumber);
            newCell.Value = cell.Value;
            newCell.Style = cell.Style;
        }

        // 复制合并单元格
        var mergedRanges = worksheet.MergedRanges
            .Where(m => m.FirstRow().RowNumber() == sourceRowNumber)
            .ToList(); // 避免在遍历时修改集合

        // Each copied merge keeps the source merge's first and last columns and its row count, and
        // starts at the target row.
        foreach (var merge in mergedRanges)
        {
            var newRange = worksheet.Range(
                targetRowNumber,
                merge.FirstColumn().ColumnNumber(),
                targetRowNumber + merge.RowCount() - 1,
                merge.LastColumn().ColumnNumber()
            );
            newRange.Merge();
        }
    }
}
