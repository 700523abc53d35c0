/*
 * Turns the records of a page's authorized view tree into an Excel workbook and reads an edited
 * copy back as change-marked records. Export and template building share AnalysisView, which walks
 * the root view and its sub views recursively. It writes a nested header in which each sub view
 * sits one row lower and to the right of its parent, and records each field's column in a
 * ViewStructure. WriteDataRowAsync then writes records under that header and merges a parent's
 * cells down over its child rows. Import rebuilds the same column map from the definitions, reads
 * the hidden backup sheet and the visible sheet by following the merged ranges, and
 * CompareAndMarkData diffs the two by Id into Insert, Update, None and Delete records.
 */
using ClosedXML.Excel;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System;
using Tea.Utils;
using Volo.Abp.Domain.Services;
using MideMex.MidaLia.BusinessDatas;
using MideMex.MidaLia.BusinessDefinitions.Authorizations;
using MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages;
using MideMex.MidaLia.SystemDictionaries.Controls;
using Volo.Abp.Domain.Repositories;

namespace MideMex.MidaLia.AuthBusinessDatas
{
    /*
     * 授权管理 - 导入和导出数据管理器
     */
    public class AuthImportAndExportDataManger : DomainService
    {
        /// <summary>
        /// Supplies the page whose Title names both the visible worksheet and, with "备份" appended,
        /// the hidden backup sheet.
        /// </summary>
        private readonly IReadOnlyRepository<PageDefinition, Guid> _pageDefinitionRepository;
        /// <summary>
        /// Queried by page id to find the root view, and by parent view id to walk the sub views
        /// that become nested header blocks.
        /// </summary>
        private readonly IReadOnlyRepository<ViewControl, Guid> _viewControlRepository;
        /// <summary>
        /// Queried per view; its rows are filtered by the caller's edit rights before they become
        /// columns.
        /// </summary>
        private readonly IReadOnlyRepository<DataControl, Guid> _dataControlRepository;

        public AuthImportAndExportDataManger(IReadOnlyRepository<PageDefinition, Guid> pageDefinitionRepository,
            IReadOnlyRepository<ViewControl, Guid> viewControlRepository,
            IReadOnlyRepository<DataControl, Guid> dataControlRepository)
        {
            _pageDefinitionRepository = pageDefinitionRepository;
            _viewControlRepository = viewControlRepository;
            _dataControlRepository = dataControlRepository;
        }

        /// <summary>
        /// 导出数据
        /// </summary>
        /// <param name="auth"></param>
        /// <param name="dataList"></param>
        /// <returns></returns>
        public async Task<XLWorkbook> ExportDataAsync(AuthorizationDefinition auth, List<DynamicData> dataList)
        {
            //1. 获取页面定义
            var page = await _pageDefinitionRepository.GetAsync(auth.PageId, true);
            //2. 获取页面视图
            var viewControls = await _viewControlRepository.GetListAsync(a => a.PageDefinitionId == auth.PageId);

            // The header and body are written into one worksheet, and the finished sheet is copied
            // as the hidden backup.
            var workBook = new XLWorkbook();
            var workSheet = workBook.AddWorksheet(page.Title);
            // First throws if the page has no view without a parent that is not a participant
            // view, so export fails before anything is written.
            var mainView = viewControls.First(a => a.ParentViewControlId == null && !a.IsParticipantView);
            // The returned structure's EndRow is the last header row; WriteBodyAsync then advances
            // it row by row as it writes.
            var viewStructure = await this.CreateHeader(workSheet, mainView, auth);
            // The backup is copied after the body is written, so it holds exactly the exported
            // values that import later diffs against.
            await this.WriteBodyAsync(workSheet, dataList, viewStructure);
            // 添加备份用的sheet，原表名称后加“备份”，导入的时候通过备份数据判断是否修改
            // 复制整个sheet并命名为备份
            var backupSheet = workSheet.CopyTo(page.Title + "备份");
            // 隐藏备份工作表
            backupSheet.Hide();
            // Import finds the backup only by the name page title plus "备份", so renaming either
            // sheet breaks ImportDataAsync.
            return workBook;
        }

        /// <summary>
        /// Builds the same header and hidden backup as ExportDataAsync but writes no rows, so every
        /// row a user fills in has no backup counterpart and imports as Insert.
        /// </summary>
        public async Task<XLWorkbook> ExportTemplateAsync(AuthorizationDefinition auth)
        {
            //1. 获取页面定义
            var page = await _pageDefinitionRepository.GetAsync(auth.PageId, true);
            //2. 获取页面视图
            var viewControls = await _viewControlRepository.GetListAsync(a => a.PageDefinitionId == auth.PageId);

            var workBook = new XLWorkbook();
            var workSheet = workBook.AddWorksheet(page.Title);
            // With no root view, mainView is null and the ViewStructure constructor inside
            // CreateHeader fails on control.Id.
            var mainView = viewControls.FirstOrDefault(a => a.ParentViewControlId == null && !a.IsParticipantView);
            await this.CreateHeader(workSheet, mainView, auth);

            // 添加备份用的sheet，原表名称后加“备份”，导入的时候通过备份数据判断是否修改
            // 复制整个sheet并命名为备份
            var backupSheet = workSheet.CopyTo(page.Title + "备份");
            // 隐藏备份工作表
            backupSheet.Hide();
            return workBook;
        }
        /// <summary>
        /// 导入数据
        /// </summary>
        /// <param name="auth"></param>
        /// <param name="workbook"></param>
        /// <returns></returns>
        public async Task<List<DynamicData>> ImportDataAsync(AuthorizationDefinition auth, XLWorkbook workbook)
        {
            //获取页面定义和主视图
            var page = await _pageDefinitionRepository.GetAsync(auth.PageId, true);
            // The view tree is re-read at import time; changed views or edit rights shift the
            // columns away from those in the file.
            var viewControls = await _viewControlRepository.GetListAsync(a => a.PageDefinitionId == auth.PageId);
            var mainView = viewControls.FirstOrDefault(a => a.ParentViewControlId == null && !a.IsParticipantView);

            // 获取备份sheet和原始sheet
            var backupSheet = workbook.Worksheet(page.Title + "备份");
            // Each structure starts at row 1, column 1, as during export, so ParseHeaderStructure
            // reproduces the exported column numbers.
            var bakStructure = new ViewStructure(mainView);
            // The structure's EndRow becomes the deepest header row, so data is read from the next
            // row to the last used row of the sheet.
            await this.ParseHeaderStructure(backupSheet, bakStructure, auth);
            var originalData = await this.ReadDataAsync(backupSheet, bakStructure, bakStructure.EndRow + 1, backupSheet.LastRowUsed().RowNumber());
            var dataSheet = workbook.Worksheet(page.Title);
            var dataStructure = new ViewStructure(mainView);
            // ParseHeaderStructure takes its layout from the definitions and edit rights, not from
            // cell content, so this structure also describes the visible sheet's columns.
            await this.ParseHeaderStructure(backupSheet, dataStructure, auth);
            var importedData = await this.ReadDataAsync(dataSheet, dataStructure, dataStructure.EndRow + 1, dataSheet.LastRowUsed().RowNumber());

            // 比较并标记数据状态
            var result = this.CompareAndMarkData(originalData, importedData);
            // The list holds the imported records in sheet order, each marked Insert, Update or
            // None, followed by Id-only Delete records for backup rows whose Id no longer appears.
            return result;
        }

        /// <summary>
        /// 比较并标记数据状态（完整比较实现）
        /// </summary>
        /// <param name="originalData"></param>
        /// <param name="importedData"></param>
        /// <returns></returns>
        private List<DynamicData> CompareAndMarkData(List<DynamicData> originalData, List<DynamicData> importedData)
        {
            // Filled in two passes: first one entry per imported record, then the deletions.
            var markedData = new List<DynamicData>();

            // 创建原始数据的字典，以ID为键
            var originalDict = originalData.ToDictionary(d =>
            {
                // A record without an Id gets a random GUID key so that several id-less originals
                // don't collide; two originals with the same Id make ToDictionary throw.
                var id = d.GetId();
                return id?.ToString() ?? Guid.NewGuid().ToString();
            }, d => d);

            // 比较每条导入的数据
            foreach (var importedItem in importedData)
            {
                var id = importedItem.GetId();
                var idStr = id?.ToString();

                // An empty Id or an Id that is not in the backup both mean a new record; a random
                // key can never equal a real imported Id.
                if (string.IsNullOrEmpty(idStr) || !originalDict.ContainsKey(idStr))
                {
                    // 新增的数据
                    importedItem.SetDataStatus(DataStatus.Insert);
                    // Children of a new record are all marked Insert, whatever Ids they carry.
                    this.ProcessSubTablesForInsert(importedItem);
                    markedData.Add(importedItem);
                }
                else
                {
                    // 存在的数据，检查是否有修改
                    var originalItem = originalDict[idStr];
                    // Returns null when nothing differs; otherwise returns a new record holding
                    // only the Id and the changed fields.
                    var modifiedData = this.CreateModifiedData(originalItem, importedItem);

                    if (modifiedData != null)
                    {
                        // 数据有修改
                        modifiedData.SetDataStatus(DataStatus.Update);
                        // An Update record carries no unchanged plain fields, so later code must
                        // treat missing keys as "keep as is".
                        markedData.Add(modifiedData);
                    }
                    else
                    {
                        // 数据无修改
                        importedItem.SetDataStatus(DataStatus.None);
                        // An unchanged record keeps all of its imported values.
                        markedData.Add(importedItem);
                    }
                }
            }

            // 检查被删除的数据
            foreach (var originalItem in originalData)
            {
                var id = originalItem.GetId();
                var idStr = id?.ToString();

                // Each original is checked against every imported record, so the cost grows with
                // the product of the two counts; id-less backup rows are never reported as
                // deleted.
                if (!string.IsNullOrEmpty(idStr) && !importedData.Any(i =>
                {
                    var iId = i.GetId();
                    return iId?.ToString() == idStr;
                }))
                {
                    // 被删除的数据
                    var deletedItem = new DynamicData();
                    // A Delete record carries only the Id and the status.
                    deletedItem.SetValue("Id", originalItem.GetId());
                    deletedItem.SetDataStatus(DataStatus.Delete);
                    markedData.Add(deletedItem);
                }
            }

            return markedData;
        }

        /// <summary>
        /// 处理插入数据的子表状态
        /// </summary>
        /// <param name="data"></param>
        private void ProcessSubTablesForInsert(DynamicData data)
        {
            // A sub table is any value that is a List<DynamicData>, which is how ReadDataAsync
            // attaches child rows under the sub view code; ToList snapshots the keys before
            // recursing.
            var subTableKeys = data.Keys.Where(k => data[k] is List<DynamicData>).ToList();

            foreach (var subKey in subTableKeys)
            {
                var subList = data[subKey] as List<DynamicData>;
                if (subList != null)
                {
                    foreach (var subItem in subList)
                    {
                        subItem.SetDataStatus(DataStatus.Insert);
                        // Recurses so that grandchildren of a new record are also marked Insert.
                        this.ProcessSubTablesForInsert(subItem);
                    }
                }
            }
        }

        /// <summary>
        /// 创建修改后的数据对象
        /// </summary>
        /// <param name="original"></param>
        /// <param name="modified"></param>
        /// <returns></returns>
        private DynamicData CreateModifiedData(DynamicData original, DynamicData modified)
        {
            // The diff is built on a fresh object, so the imported record itself is left unmarked.
            var modifiedData = new DynamicData();
            var hasModification = false;

            // 设置ID
            modifiedData.SetValue("Id", original.GetId());

            // 比较所有字段
            var allKeys = modified.Keys.Union(original.Keys).Distinct();

            // Example: original {Id:A, Name:"x", Qty:1} and imported {Id:A, Name:"y", Qty:1} yield
            // {Id:A, Name:"y"}; Qty is dropped because it is equal.
            foreach (var key in allKeys)
            {
                // Id is already copied from the original, and DataStatus must not count as a data
                // change.
                if (key == "Id" || key == "DataStatus") continue; // 跳过Id和DataStatus字段

                // A key present on only one side compares against null, so a field that appears or
                // disappears counts as changed unless its value is null.
                var originalValue = original.ContainsKey(key) ? original[key] : null;
                var modifiedValue = modified.ContainsKey(key) ? modified[key] : null;

                // 处理子表（List<DynamicData>）
                if (originalValue is List<DynamicData> || modifiedValue is List<DynamicData>)
                {
                    // A missing side becomes an empty list, so a sub table that was added as a
                    // whole compares as all Insert and one that was removed compares as all
                    // Delete.
                    originalValue ??= new List<DynamicData>();
                    modifiedValue ??= new List<DynamicData>();

                    var originalSubList = originalValue as List<DynamicData> ?? new List<DynamicData>();
                    var modifiedSubList = modifiedValue as List<DynamicData> ?? new List<DynamicData>();

                    // Recurses with the same rules, so child rows get Insert, Update, None and
                    // Delete marks of their own.
                    var processedSubList = this.CompareAndMarkData(originalSubList, modifiedSubList);

                    // 只有当子表有变化时才保留
                    if (processedSubList.Any(d => d.GetDataStatus() != DataStatus.None))
                    {
                        // The whole processed list is stored, including None entries, but only
                        // when at least one child changed.
                        modifiedData[key] = processedSubList;
                        hasModification = true;
                    }
                }
                else
                {
                    // 比较普通字段值
                    if (!object.Equals(originalValue, modifiedValue))
                    {
                        // object.Equals on boxed values needs the same runtime type, so a decimal
                        // 1 and a double 1 count as different.
                        modifiedData[key] = modifiedValue;
                        hasModification = true;
                    }
                }
            }

            // Null tells CompareAndMarkData that the record is unchanged.
            return hasModification ? modifiedData : null;
        }

        /// <summary>
        /// 读取页面数据
        /// </summary>
        /// <param name="worksheet"></param>
        /// <param name="viewStructure"></param>
        /// <returns></returns>
        private async Task<List<DynamicData>> ReadDataAsync(IXLWorksheet worksheet, ViewStructure viewStructure, int dataStartRow, int dataEndRow)
        {
            // Reads rows dataStartRow..dataEndRow inclusive for one view and recurses into sub
            // views within each record's merged row span.
            var dataList = new List<DynamicData>();
            //数据结构中，Level最高的视图表示主表
            //Level层级从下往上递增
            var rowNum = dataStartRow;
            // Rows are visited in order; a record's span is skipped in one jump once its sub
            // tables have been read.
            while (rowNum <= dataEndRow)
            {
                var row = worksheet.Row(rowNum);
                //过滤不需要解析的数据行
                if (row.IsEmpty() || viewStructure.FieldPairs.Count < 2)
                {
                    // A view whose FieldPairs hold only the Id column yields no records at all.
                    rowNum++;
                    continue;
                }

                //如果数据的开始列都是空值,表示该行数据全是子表数据
                if (row.Cells(viewStructure.FieldPairs.Min(a => a.Key) + 1,viewStructure.FieldPairs.Max(a=>a.Key)).All(a=>a.IsEmpty()))
                {
                    // The range checked runs from the column after the lowest key (the Id column)
                    // to the highest key, so a row that has only an Id and no field values for
                    // this view is skipped too.
                    rowNum++;
                    continue;
                }

                //主表数据开始行
                //主表区相对于子表，合并范围更大
                var mergeRow = rowNum;
                // A record starts on a row whose Id cell is not merged, or on the first row of its
                // merged range; the later rows of that range fall through to rowNum++ below.
                if (!row.Cell(viewStructure.StartCell).IsMerged() || row.Cell(viewStructure.StartCell).MergedRange()!.FirstRow().RowNumber() == rowNum)
                {
                    // Every field is read, including the Id under the key "Id", keyed by the
                    // control code.
                    var data = new DynamicData { ViewCode = viewStructure.ViewCode };
                    foreach (var fieldPair in viewStructure.FieldPairs)
                    {
                        data[fieldPair.Value.Code] = this.GetCellValue(row, fieldPair);
                    }
                    dataList.Add(data);

                    //如果有子表数据，需要递归读取子表数据
                    if (row.Cell(viewStructure.StartCell + 1).IsMerged())
                    {
                        // The first field column's merged range gives the record's last row,
                        // because WriteDataRowAsync merges every field column over the same span.
                        mergeRow = row.Cell(viewStructure.StartCell + 1).MergedRange().LastRow().RowNumber();
                    }
                    foreach (var subViewStructure in viewStructure.SubViewStructures)
                    {
                        // Sub views are read only within this record's rows, which keeps child
                        // rows attached to the right parent.
                        var subData = await this.ReadDataAsync(worksheet, subViewStructure, rowNum, mergeRow);
                        if (subData.Any())
                        {
                            // Sub tables are attached under the sub view's code only when they
                            // contain rows, so a record with no children has no such key.
                            dataList.Last().SetValue(subViewStructure.ViewCode, subData);
                        }
                    }
                    //更新下行数据
                    rowNum = mergeRow;
                }
                // Example: a record merged over rows 4..5 with two child rows sets mergeRow to 5,
                // reads the children from rows 4..5, and the next iteration starts at row 6.
                rowNum++;
            }
            return dataList;
        }
        /// <summary>
        /// 获取单元格数据并转换指定类型
        /// </summary>
        /// <param name="row"></param>
        /// <param name="fieldPair"></param>
        /// <returns></returns>
        private object GetCellValue(IXLRow row, KeyValuePair<int, DataControl> fieldPair)
        {
            // Key is the 1-based worksheet column that was recorded when the header was built.
            var cellAddress = fieldPair.Key; // 从1开始

            // 直接通过行地址获取单元格
            var cellValue = row.Cell(cellAddress).Value;

            // An empty cell yields null for every control type, Switch included.
            if (!row.Cell(cellAddress).IsEmpty())
            {
                switch (fieldPair.Value.ControlType)
                {
                    case ControlType.Text:
                    case ControlType.TextArea:
                    case ControlType.RichText:
                    case ControlType.TreeSelect:
                        // Any cell value, including numbers and dates, is taken as its text form.
                        return cellValue.ToString() ?? string.Empty;

                    case ControlType.Select:
                        // 选择类型：返回整数值
                        return cellValue.ToSafeInt();

                    // A native number comes back as an unrounded double from GetNumber, while
                    // numeric text comes back as a decimal rounded to 8 places (for example
                    // "1.123456789" gives 1.12345679), so the same value can differ in type.
                    case ControlType.NumberInput:
                        // 数字类型：尝试解析为decimal，失败则返回null
                        if (cellValue.IsNumber)
                        {
                            try
                            {
                                return cellValue.GetNumber();
                            }
                            catch
                            {
                                // 如果GetNumber()失败，尝试其他转换方式
                                if (decimal.TryParse(cellValue.ToString(), out var numberValue))
                                {
                                    return Math.Round(numberValue, 8);
                                }
                                return null;
                            }
                        }
                        else if (cellValue.IsText && decimal.TryParse(cellValue.GetText(), out var textNumber))
                        {
                            return Math.Round(textNumber, 8);
                        }
                        return null;

                    case ControlType.DateTimePicker:
                        // 日期时间类型：支持多种日期格式
                        if (cellValue.IsDateTime)
                        {
                            // Tried in order: a native date, then text parsed with
                            // DateTime.TryParse under the current culture, then a number taken as
                            // an OLE Automation date serial.
                            return cellValue.GetDateTime();
                        }
                        else if (cellValue.IsText && DateTime.TryParse(cellValue.GetText(), out var dateTextValue))
                        {
                            return dateTextValue;
                        }
                        else if (cellValue.IsNumber)
                        {
                            // 支持Excel日期序列号
                            return DateTime.FromOADate(cellValue.GetNumber());
                        }
                        return null;

                    case ControlType.Switch:
                        // 开关类型：支持多种布尔值表示
                        if (cellValue.IsBoolean)
                        {
                            // A native boolean goes through ToSafeInt like a number.
                            return cellValue.ToSafeInt();
                        }
                        else if (cellValue.IsText)
                        {
                            var textLower = cellValue.GetText().ToLower();
                            // Only these four texts, compared after ToLower, give 1; any other
                            // text, such as "false" or "no", gives 0.
                            if (textLower == "true" || textLower == "1" || textLower == "yes" || textLower == "是")
                            {
                                return 1;
                            }
                            return 0;
                        }
                        else if (cellValue.IsNumber)
                        {
                            return cellValue.ToSafeInt();
                        }
                        // Any other non-empty value kind gives 0.
                        return 0;

                    // Guid.Parse throws on text that isn't a GUID, and nothing catches it here, so
                    // one bad cell aborts the whole import.
                    case ControlType.UserSelect:
                    case ControlType.DepartmentSelect:
                    case ControlType.BusinessSelect:
                        // 业务唯一编码选择框，返回GUID类型
                        return Guid.Parse(cellValue.ToString());

                    // A blank Id cell has already returned null above, which CompareAndMarkData
                    // treats as a new record.
                    case ControlType.PrimaryKey:
                        // 主键特殊处理：返回GUID类型
                        return Guid.Parse(cellValue.ToString());

                    // Control types without a case fall back to the cell's text.
                    default:
                        // 未知类型：返回字符串
                        return cellValue.ToString();
                }
            }

            return null; // 单元格未找到或为空
        }
        /// <summary>
        /// 解析表头结构，递归处理多层级结构
        /// </summary>
        private async Task ParseHeaderStructure(IXLWorksheet worksheet, ViewStructure viewStructure, AuthorizationDefinition auth)
        {
            //1. 根据ViewControlId获取分配到当前区域的视图控件
            var view = await this._viewControlRepository.GetAsync(viewStructure.ViewId);
            //2. 根据ViewControlId获取视图中包含的数据控件（按SortNo排序）
            var dataControls = await this._dataControlRepository.GetListAsync(a => a.ViewControlId == view.Id);
            // Uses the same edit-rights filter as AnalysisView; this filter and the SortNo order
            // must match export, or fields land in the wrong columns.
            dataControls = dataControls.Where(a => auth.IsDataControlEditAuth(a.Id)).ToList();
            // 添加主键字段
            viewStructure.AddPrimaryKey(view.Id);
            //4. 处理数据控件,记录解析到的字段的列序和对应的控件，后续根据列序号和控件类型进行数据读取
            foreach (var dataControl in dataControls.OrderBy(a => a.SortNo))
            {
                // Columns follow the Id column one by one, exactly as AnalysisView assigned them.
                viewStructure.EndCell++;
                viewStructure.FieldPairs.Add(viewStructure.EndCell, dataControl);
            }

            //5.获取子视图控件，按SortNo排序
            var subViewControls = await this._viewControlRepository.GetListAsync(a => a.ParentViewControlId == view.Id && !a.IsParticipantView && !a.IsDataSharedView);

            // 处理子视图
            if (subViewControls.Any())
            {
                // Sub views use the same filter and order as AnalysisView, and each one starts
                // right after the columns used so far.
                foreach (var subViewControl in subViewControls.OrderBy(a => a.SortNo))
                {
                    // CopyNext places the child one row lower and one column right of the parent's
                    // current EndCell, and registers it in SubViewStructures.
                    var subViewStructure = viewStructure.CopyNext(subViewControl);
                    await this.ParseHeaderStructure(worksheet, subViewStructure, auth);
                    //列的合并范围和主表相同
                    viewStructure.EndCell = subViewStructure.EndCell;
                }
                // The deepest sub view's EndRow marks the last header row, so ReadDataAsync starts
                // data one row below it.
                viewStructure.EndRow = viewStructure.SubViewStructures.Max(a => a.EndRow);
            }
        }

        /// <summary>
        /// Returns the column number of the first used cell in headerRow whose text equals
        /// columnTitle exactly, or -1 if there is none.
        /// </summary>
        private int FindColumnIndex(IXLWorksheet worksheet, int headerRow, string columnTitle)
        {
            var headerRowCells = worksheet.Row(headerRow).CellsUsed();
            foreach (var cell in headerRowCells)
            {
                if (cell.Value.ToString() == columnTitle)
                {
                    return cell.Address.ColumnNumber;
                }
            }
            return -1; // 表示未找到
        }
        /// <summary>
        /// 写入页面数据
        /// </summary>
        /// <param name="worksheet"></param>
        /// <param name="dataList"></param>
        /// <param name="viewStructure"></param>
        /// <returns></returns>
        private async Task WriteBodyAsync(IXLWorksheet worksheet, List<DynamicData> dataList, ViewStructure viewStructure)
        {
            // With no records nothing is written and no data styling is applied.
            if (!dataList.Any())
            {
                return;
            }
            // Captured before WriteDataRowAsync advances EndRow, so it marks the first data row.
            var startRow = viewStructure.EndRow + 1;
            //1. 遍历所有数据行

            foreach (var a in dataList)
            {
                // Each top-level record is written on the row after the previous record's full
                // span, because the shared structure carries EndRow forward.
                await this.WriteDataRowAsync(worksheet, a, viewStructure);
            }

            //合并单元格后，单元格内数据居中，垂直居中
            var dataArea = worksheet.Range(startRow, 1, viewStructure.EndRow, viewStructure.EndCell);
            dataArea.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
            dataArea.Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;
            dataArea.Style.Border.TopBorder = XLBorderStyleValues.Thin;
            dataArea.Style.Border.BottomBorder = XLBorderStyleValues.Thin;
            dataArea.Style.Border.LeftBorder = XLBorderStyleValues.Thin;
            dataArea.Style.Border.RightBorder = XLBorderStyleValues.Thin;
            dataArea.Style.Border.DiagonalBorder = XLBorderStyleValues.Thin;
            dataArea.Style.Border.OutsideBorder = XLBorderStyleValues.Thin;
            dataArea.Style.Border.InsideBorder = XLBorderStyleValues.Thin;
        }
        /// <summary>
        /// 写入数据行（包括子表数据）
        /// </summary>
        private async Task WriteDataRowAsync(IXLWorksheet worksheet, DynamicData data, ViewStructure viewStructure)
        {
            //更新行数，基础区域行数
            viewStructure.EndRow++;
            // StartRow is reused as the first row of the current record; once writing starts, it
            // no longer holds the header's start row.
            viewStructure.StartRow = viewStructure.EndRow;
            // 写入字段数据
            foreach (var fieldPair in viewStructure.FieldPairs)
            {
                var cellValue = data[fieldPair.Value.Code];
                // FromObject turns the stored value into a cell value; the Id goes into the hidden
                // column as well.
                worksheet.Cell(viewStructure.EndRow, fieldPair.Key).Value = XLCellValue.FromObject(cellValue);
            }

            // 处理子表数据,把子表数据，写到当前数据下，然后使用视图合并单元格
            if (viewStructure.SubViewStructures.Any())
            {
                foreach (var subView in viewStructure.SubViewStructures)
                {
                    // Setting EndRow to one less than the parent's row makes the child's own
                    // EndRow++ land on the parent's row, so sub tables start beside their parent,
                    // each in its own columns.
                    subView.EndRow = viewStructure.EndRow - 1;
                    // A missing key or a value that isn't a list gives null, and that sub view
                    // writes nothing for this record.
                    var subDataList = data[subView.ViewCode] as List<DynamicData>;
                    if (subDataList != null && subDataList.Any())
                    {
                        // 子表每行数据
                        foreach (var subData in subDataList)
                        {
                            // Recursion lets grandchildren push the child's EndRow further down in
                            // the same way.
                            await this.WriteDataRowAsync(worksheet, subData, subView);
                        }
                    }
                }
            }

            //数据结束更新
            if (viewStructure.SubViewStructures.Any())
            {
                // Example: parent on row 4 with two children written on rows 4 and 5 gives EndRow
                // max(4,5) = 5, so the next record starts on row 6.
                viewStructure.EndRow = Math.Max(viewStructure.EndRow, viewStructure.SubViewStructures.Max(a => a.EndRow));
            }
            //合并所有列
            if (viewStructure.StartRow < viewStructure.EndRow)
            {
                foreach (var fieldPair in viewStructure.FieldPairs)
                {
                    // Every field column of this view, the Id included, is merged over the
                    // record's rows; ReadDataAsync relies on these merges to find record spans.
                    worksheet.Range(viewStructure.StartRow, fieldPair.Key, viewStructure.EndRow, fieldPair.Key).Merge();
                }
            }
        }
        /// <summary>
        /// 创建页面表头
        /// </summary>
        /// <param name="worksheet"></param>
        /// <param name="viewControl"></param>
        private async Task<ViewStructure> CreateHeader(IXLWorksheet worksheet, 
            ViewControl viewControl,
            AuthorizationDefinition auth)
        {
            // AnalysisView writes the header cells and returns the layout with the final EndRow
            // and EndCell of the whole tree.
            var viewStructure = await this.AnalysisView(worksheet, viewControl, new ViewStructure(viewControl), auth);
            var headerArea = worksheet.Range(viewStructure.StartRow, viewStructure.StartCell, viewStructure.EndRow, viewStructure.EndCell);
            // Freezes all header rows, however deep the view nesting goes.
            worksheet.SheetView.FreezeRows(viewStructure.EndRow);
            headerArea.Style.Fill.PatternType = XLFillPatternValues.Solid;
            headerArea.Style.Fill.BackgroundColor = XLColor.BlueBell;
            headerArea.Style.Alignment.WrapText = true;
            //单元格内数据居中，垂直居中
            headerArea.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
            headerArea.Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;
            headerArea.Style.Border.TopBorder = XLBorderStyleValues.Thick;
            headerArea.Style.Border.BottomBorder = XLBorderStyleValues.Thick;
            headerArea.Style.Border.LeftBorder = XLBorderStyleValues.Thick;
            headerArea.Style.Border.RightBorder = XLBorderStyleValues.Thick;
            headerArea.Style.Border.DiagonalBorder = XLBorderStyleValues.Thick;
            headerArea.Style.Border.OutsideBorder = XLBorderStyleValues.Thick;
            headerArea.Style.Border.InsideBorder = XLBorderStyleValues.Thick;
            headerArea.Style.Font.SetFontSize(12);
            headerArea.Style.Font.Bold = true;

            // The caller keeps this structure, because WriteBodyAsync continues from its EndRow.
            return viewStructure;
        }
        /// <summary>
        /// 解析视图并写入表头
        /// </summary>
        /// <param name="worksheet"></param>
        /// <param name="viewControl"></param>
        /// <param name="currentViewScope"></param>
        /// <returns></returns>
        private async Task<ViewStructure> AnalysisView(IXLWorksheet worksheet, ViewControl viewControl, 
            ViewStructure currentViewScope,
            AuthorizationDefinition auth)
        {
            //1. 将视图标题写入列
            worksheet.Row(currentViewScope.StartRow).Cell(currentViewScope.StartCell).Value = viewControl.Title;

            //2. 获取视图数据控件
            var dataControls = await this._dataControlRepository.GetListAsync(a => a.ViewControlId == viewControl.Id);
            //3. 处理编辑权限，只导出有编辑权限的字段, 在代码里处理权限，可以在菜单权限更改过权限后，下载的模板也会随之变化。
            dataControls = dataControls.Where(a => auth.IsDataControlEditAuth(a.Id)).ToList();
            //添加主键ID，如果主键id的导出数据为空，表示新增数据
            //由于代码里处理编辑权限，ID如果不是硬编码，当修改权限中DataControl的编辑权限列表时，也会影响ID字段是否被导出，影响后续导入导出数据结构解析判断
            worksheet.Row(currentViewScope.StartRow + 1).Cell(currentViewScope.StartCell).Value = "Id";
            // EndCell equals StartCell at this point (1 for the root, and the same column for sub
            // views made by CopyNext), so the Id sits in the view's first column.
            currentViewScope.AddPrimaryKey(viewControl.Id);
            //隐藏主键列
            worksheet.Column(currentViewScope.EndCell).Hide();
            //4.加载控件数据到Excel 
            foreach (var dataControl in dataControls.OrderBy(a => a.SortNo))
            {
                // Each permitted control takes the next column, in SortNo order, with its title on
                // the row below the view title.
                currentViewScope.EndCell++;
                worksheet.Row(currentViewScope.StartRow + 1).Cell(currentViewScope.EndCell).Value = dataControl.Title;
                // The width grows with the title length, for example a 2-character title gives
                // (2+2)*2 = 8.
                worksheet.Column(currentViewScope.EndCell).Width = (dataControl.Title.Length + 2) * 2;
                currentViewScope.FieldPairs.Add(currentViewScope.EndCell, dataControl);
                // Hidden controls keep their column and are still read back on import.
                if (dataControl.IsHide)
                {
                    worksheet.Column(currentViewScope.EndCell).Hide();
                }
            }
            //5.获取子视图控件，按SortNo排序
            var subViewControls = await this._viewControlRepository.GetListAsync(a => a.ParentViewControlId == viewControl.Id && !a.IsParticipantView && !a.IsDataSharedView);

            // 处理子视图
            if (subViewControls.Any())
            {
                // Sub views are laid out left to right in SortNo order, each starting after the
                // previous one's last column.
                foreach (var subViewControl in subViewControls.OrderBy(a => a.SortNo))
                {
                    // Example: a root with Id in column 1 and two fields ends at column 3, so its
                    // child starts at row 2, column 4, with its field titles on row 3.
                    var subViewScope = currentViewScope.CopyNext(subViewControl);
                    await this.AnalysisView(worksheet, subViewControl, subViewScope, auth);
                    //列的合并范围和主表相同
                    currentViewScope.EndCell = subViewScope.EndCell;
                }

                // 计算归并后的实际行数
                currentViewScope.EndRow = currentViewScope.SubViewStructures.Max(a => a.EndRow);

                //所有的子区域的底部区域相同，对齐
                foreach (var structure in currentViewScope.SubViewStructures)
                {
                    // All sibling sub views are given the same bottom row; their own vertical
                    // merges were already done inside their recursive calls.
                    structure.EndRow = currentViewScope.EndRow;
                    //应用最终归并后的行数
                }
                // 设置子区域的层级
                currentViewScope.Level = currentViewScope.SubViewStructures.Max(a => a.Level) + 1;
            }
            //合并垂直方向的单元格（主方向方向的归并，有些业务需求，一个主数据对应多个子数据，或者每个子数据对应多条子数据）
            if (currentViewScope.EndRow - currentViewScope.StartRow > 1)
            {
                // When sub views add header rows, the Id and field title cells of this view are
                // merged down to the last header row (dataControls.Count + 1 columns from
                // StartCell); after that the view title is merged across StartCell..EndCell, which
                // includes all sub view columns.
                for (var i = 0; i < dataControls.Count + 1; i++)
                {
                    // 合并垂直方向的单元格
                    this.Merge(worksheet, currentViewScope.StartRow + 1, currentViewScope.StartCell + i, currentViewScope.EndRow, currentViewScope.StartCell + i);
                }
            }

            //合并水平方向的单元格（子视图根据包含数据控件或则子视图表头区域的总列数进行归并）
            this.Merge(worksheet, currentViewScope.StartRow, currentViewScope.StartCell, currentViewScope.StartRow, currentViewScope.EndCell);

            return currentViewScope;
        }
        /// <summary>
        /// 合并单元格
        /// </summary>
        /// <param name="worksheet">工作表</param>
        /// <param name="startRow">起始行</param>
        /// <param name="startCell">起始列</param>
        /// <param name="endRow">终止行，小于等于startRow则不合并</param>
        /// <param name="endCell">终止列，小于等于startCell则不合并</param>
        /// <returns></returns>
        private IXLRange Merge(IXLWorksheet worksheet, int startRow, int startCell, int endRow, int endCell, XLColor? backgroundColor = null)
        {
            // Merges the rectangle given by both corners and returns the merged range.
            var range = worksheet.Range(startRow, startCell, endRow, endCell);
            return range.Merge();
        }

        //页面结构体，这样可以方便找到待合并的范围
        public class ViewStructure
        {
            // 用于记录区域范围
            public int StartRow { get; set; } = 1;

            /// <summary>
            /// StartCell and EndCell begin equal, because the Id column is added at EndCell before
            /// any field moves it.
            /// </summary>
            public int StartCell { get; set; } = 1;

            /// <summary>
            /// Two rows by default: the view title on StartRow and the field titles on the row
            /// below.
            /// </summary>
            public int EndRow { get; set; } = 2;

            public int EndCell { get; set; } = 1;
            /// <summary>
            /// 视图在结构体中展示的层级，高层级在左边展示，低层级在右边展示
            /// </summary>
            public int Level = 1;

            // 用于记录表结构
            public Dictionary<int, DataControl> FieldPairs { get; set; } = new Dictionary<int, DataControl>();

            //子视图的结构体集合
            public List<ViewStructure> SubViewStructures { get; set; } = new List<ViewStructure>();


            /// <summary>
            /// Copies id, title and code from the control; passing a null control throws here.
            /// </summary>
            public ViewStructure(ViewControl control)
            {
                this.ViewId = control.Id;
                this.ViewTitle = control.Title;
                this.ViewCode = control.Code;
            }

            public Guid ViewId { get; set; }
            public string ViewTitle { get; set; }
            public string ViewCode { get; set; }

            /// <summary>
            /// 添加主键ID字段，所有视图都需要
            /// </summary>
            /// <param name="viewId"></param>
            public void AddPrimaryKey(Guid viewId)
            {
                // Dictionary.Add throws if EndCell already holds a field, so this must be called
                // once, before any fields are added.
                FieldPairs.Add(this.EndCell, new DataControl
                {
                    ViewControlId = viewId,
                    Title = "Id",
                    Code = "Id",
                    SortNo = 0,
                    IsHide = true,
                    ControlType = ControlType.PrimaryKey
                });
            }

            /// <summary>
            /// 复制一个新的视图结构体
            /// </summary>
            /// <param name="control"></param>
            /// <returns></returns>
            public ViewStructure CopyNext(ViewControl control)
            {
                // The child's header block starts one row below the parent's title, in the column
                // after the parent's last column, with the child's Id in that column.
                var viewStructure = new ViewStructure(control)
                {
                    StartRow = this.StartRow + 1,
                    StartCell = this.EndCell + 1,
                    EndRow = this.EndRow + 1,
                    EndCell = this.EndCell + 1
                };
                // The parent keeps the child so that later steps can take the maximum EndRow over
                // its sub views and recurse into them.
                this.SubViewStructures.Add(viewStructure);
                return viewStructure;
            }
        }

    }
}
