/*
 * Turns a page definition's view tree into an Excel worksheet, and reads edited worksheets back as
 * change-marked dynamic data. Export lays out a nested header with AnalysisView, one column block
 * per view, with each sub view placed to the right and one row lower. It then writes records below
 * the header with WriteDataRowAsync and keeps a hidden copy of the finished sheet as the baseline.
 * Import rebuilds the same column map with ParseHeaderStructure, reads the baseline and the
 * visible sheet with ReadDataAsync, and diffs them with CompareAndMarkData into Insert, Update,
 * None and Delete entries. Header and write steps move the row and column bounds of the
 * ViewStructure they are given, so each sheet needs its own structure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using ClosedXML.Excel;

using Tea.Utils;

using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Services;

using MideMex.MidaLia.BusinessDatas;
using MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages;
using MideMex.MidaLia.SystemDictionaries.Controls;

namespace MideMex.MidaLia.BusinessOperations.ImportAndExportDatas
{
	/// <summary>
	/// Holds the repositories for pages, views and fields that both the export and the import paths
	/// query; nothing else is kept between calls.
	/// </summary>
	public class ImportAndExportDataManger : DomainService
	{
		private readonly IRepository<BusinessDefinitions.PageDefinitions.Pages.PageDefinition, Guid> _pageDefinitionRepository;
		private readonly IRepository<ViewControl, Guid> _viewControlRepository;
		private readonly IRepository<DataControl, Guid> _dataControlRepository;
		public ImportAndExportDataManger(
			  IRepository<BusinessDefinitions.PageDefinitions.Pages.PageDefinition, Guid> pageDefinitionRepository
			  , IRepository<ViewControl, Guid> viewControlRepository
			  , IRepository<DataControl, Guid> dataControlRepository
		   )
		{
			_pageDefinitionRepository = pageDefinitionRepository;
			_viewControlRepository = viewControlRepository;
			_dataControlRepository = dataControlRepository;
		}

		/// <summary>
		/// Tracks the block of cells one view occupies. StartRow and StartCell locate the view
		/// title, EndRow and EndCell grow as fields, sub views and data rows are added, and
		/// FieldPairs maps a column number to the field shown in that column.
		/// </summary>
		public class ViewStructure
		{
			public int StartRow { get; set; } = 1;
			public int StartCell { get; set; } = 1;
			public int EndRow { get; set; } = 2;//默认从1层开始，2层结束算
			public int EndCell { get; set; } = 1;
			public int Level = 1;//默认主视图是第一级
			//字段集合
			public Dictionary<int, DataControl> FieldPairs { get; set; } = new Dictionary<int, DataControl>();
			//子视图集合
			public List<ViewStructure> SubViewStructures { get; set; } = new List<ViewStructure>();
			//目前视图信息
			public ViewStructure(ViewControl control)
			{
				ViewId = control.Id;
				ViewTitle = control.Title;
				ViewCode = control.Code;
			}
			public Guid ViewId { get; set; }
			public string ViewTitle { get; set; }
			public string ViewCode { get; set; }
			/// <summary>
			/// 添加主键
			/// </summary>
			public void AddPrimaryKey(Guid viewId)
			{
				// Runs while EndCell still equals StartCell, so the key takes the leftmost column
				// of the block; a second call on the same structure makes Dictionary.Add throw for
				// the duplicate column.
				this.FieldPairs.Add(EndCell, new DataControl
				{
					ViewControlId = viewId,
					Title = "Id",
					Code = "Id",
					SortNo = 0,
					ControlType = ControlType.PrimaryKey,
					IsHide = true
				});
			}
			/// <summary>
			/// 填充子视图
			/// </summary>
			/// <param name="control"></param>
			/// <returns></returns>
			public ViewStructure CopyNext(ViewControl control)
			{
				// The sub view starts one row below the parent's title row and one column after
				// the parent's last used column. Example: a main view with Id in column 1 and
				// fields in 2 and 3 yields a sub view at row 2, column 4, whose header ends on row
				// 3.
				var scope = new ViewStructure(control)
				{
					StartRow = StartRow + 1,
					StartCell = EndCell + 1,
					EndRow = EndRow + 1,
					EndCell = EndCell + 1
				}; ;
				SubViewStructures.Add(scope);
				return scope;
			}
		}


		/// <summary>
		/// 数据导出
		/// </summary>
		/// <param name="pageId"></param>
		/// <param name="dataList"></param>
		/// <returns></returns>
		public async Task<XLWorkbook> ExportDataAsync(Guid pageId, List<DynamicData> dataList)
		{
			var page = await _pageDefinitionRepository.GetAsync(pageId);
			var views = await _viewControlRepository.GetListAsync(a => a.PageDefinitionId == pageId);

			var workBook = new XLWorkbook();
			var workSheet = workBook.AddWorksheet(page.Title);
			var theMain = views.FirstOrDefault(a => a.ParentViewControlId == null && a.IsParticipantView == false);

			// The header is built first because WriteBodyAsync starts writing below the EndRow
			// that the header leaves in mainViewScope.
			var mainViewScope = await CreateHeader(workSheet, theMain);

			//数据行填充
			await WriteBodyAsync(workSheet, dataList, mainViewScope);

			// The copy is taken after the body is written, so the hidden sheet holds the records
			// exactly as exported, and ImportDataAsync reads it as the original data to diff edits
			// against.
			var backupSheet = workSheet.CopyTo(page.Title + "备份");
			backupSheet.Hide();//隐藏备份表
			return workBook;
		}
		/// <summary>
		/// 模板导出
		/// </summary>
		/// <param name="pageId"></param>
		/// <returns></returns>
		public async Task<XLWorkbook> ExportTemplateAsync(Guid pageId)
		{
			var page = await _pageDefinitionRepository.GetAsync(pageId);
			var views = await _viewControlRepository.GetListAsync(a => a.PageDefinitionId == pageId);

			var workBook = new XLWorkbook();
			var workSheet = workBook.AddWorksheet(page.Title);
			var theMain = views.FirstOrDefault(a => a.ParentViewControlId == null && a.IsParticipantView == false);

			//主视图列创建
			await CreateHeader(workSheet, theMain);

			// This copy holds only the header, so on import every filled row of the visible sheet
			// finds no match and is marked Insert.
			var backupSheet = workSheet.CopyTo(page.Title + "备份");
			backupSheet.Hide();//隐藏备份表
			return workBook;
		}

		/// <summary>
		/// 数据导入
		/// </summary>
		/// <param name="pageId"></param>
		/// <param name="workbook"></param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException"></exception>
		public async Task<List<DynamicData>> ImportDataAsync(Guid pageId, XLWorkbook workbook)
		{
			var page = await _pageDefinitionRepository.GetAsync(pageId);
			var views = await _viewControlRepository.GetListAsync(a => a.PageDefinitionId == pageId);
			var mainView = views.FirstOrDefault(a => a.ParentViewControlId == null && a.IsParticipantView == false);

			// The hidden baseline is read first; its rows become the original side of the
			// comparison.
			var backupSheet = workbook.Worksheet(page.Title + "备份");
			// Each sheet gets a fresh structure because ParseHeaderStructure adds the primary key
			// and fields to the structure it receives, and Dictionary.Add would throw on columns
			// that are already filled.
			var backupViewStructure = new ViewStructure(mainView);
			await ParseHeaderStructure(backupSheet, backupViewStructure);
			// Data starts one row under the header. For a main view with one sub view the header
			// ends on row 3, so reading covers row 4 through the last used row.
			var originalData = await ReadDataAsync(backupSheet, backupViewStructure, backupViewStructure.EndRow + 1, backupSheet.LastRowUsed().RowNumber());

			var dataSheet = workbook.Worksheet(page.Title);
			var dataViewStructure = new ViewStructure(mainView);
			await ParseHeaderStructure(backupSheet, dataViewStructure);
			var importedData = await ReadDataAsync(dataSheet, dataViewStructure, dataViewStructure.EndRow + 1, dataSheet.LastRowUsed().RowNumber());
			return CompareAndMarkData(originalData, importedData)
				?? throw new ArgumentNullException("CompareAndMarkData(originalData, importedData)");
		}

		/// <summary>
		/// 比较并且标记变更数据
		/// </summary>
		/// <param name="originalData"></param>
		/// <param name="importedData"></param>
		/// <returns></returns>
		private List<DynamicData> CompareAndMarkData(List<DynamicData> originalData, List<DynamicData> importedData)
		{
			var result = new List<DynamicData>();
			// Originals without an Id are keyed by a new random Guid string, so no imported row
			// can match them; two originals sharing one Id make ToDictionary throw.
			var originalDict = originalData.ToDictionary(d => d.GetId()?.ToString() ?? Guid.NewGuid().ToString(), d => d);

			foreach (var importedItem in importedData)
			{
				var id = importedItem.GetId()?.ToString();
				// A row with no Id, or with an Id absent from the baseline, counts as new, and
				// every nested sub-table record under it is marked Insert as well.
				if (string.IsNullOrEmpty(id) || !originalDict.ContainsKey(id))
				{
					// 新增数据
					importedItem.SetDataStatus(DataStatus.Insert);
					ProcessSubTablesForInsert(importedItem);
					result.Add(importedItem);
					continue;
				}

				var originalItem = originalDict[id];
				// Returns null when nothing differs; otherwise returns a sparse record holding the
				// Id plus only the changed keys, which replaces the full imported row in the
				// result.
				var modifiedItem = CreateModifiedData(originalItem, importedItem);

				if (modifiedItem != null)
				{
					// 修改过的数据 
					modifiedItem.SetDataStatus(DataStatus.Update);
					result.Add(modifiedItem);
				}
				else
				{
					// 没有实质性修改的数据 
					importedItem.SetDataStatus(DataStatus.None);
					result.Add(importedItem);
				}
			}

			// 查找删除的数据
			foreach (var originalItem in originalData)
			{
				// This second pass adds Delete stubs for baseline rows whose Id no longer appears
				// in the import; originals without an Id are skipped here.
				var id = originalItem.GetId()?.ToString();
				if (string.IsNullOrEmpty(id)) continue;

				// Scans the whole import once for every original row.
				var existsInImport = importedData.Any(i => i.GetId()?.ToString() == id);
				if (!existsInImport)
				{
					// 删除数据：只保留Id和DataStatus为Deleted 
					var deletedItem = new DynamicData();
					deletedItem.SetValue("Id", originalItem.GetId());
					deletedItem.SetDataStatus(DataStatus.Delete);
					result.Add(deletedItem);
				}
			}

			return result;
		}
		/// <summary>
		/// 处理子表的新增状态
		/// </summary>
		/// <param name="data"></param>
		private void ProcessSubTablesForInsert(DynamicData data)
		{
			// Recurses into each value that is a list of records, so a new parent marks its whole
			// subtree Insert, at any depth.
			foreach (var key in data.Keys.ToList())
			{
				if (data[key] is List<DynamicData> subTable)
				{
					foreach (var subItem in subTable)
					{
						subItem.SetDataStatus(DataStatus.Insert);
						// 递归处理更深层次的子表
						ProcessSubTablesForInsert(subItem);
					}
				}
			}
		}
		/// <summary>
		/// 创建修改后的数据 
		/// </summary>
		/// <param name="original"></param>
		/// <param name="modified"></param>
		/// <returns></returns>
		private DynamicData? CreateModifiedData(DynamicData original, DynamicData modified)
		{
			// The result starts with only the original Id; changed keys are added as they are
			// found.
			var result = new DynamicData();
			bool hasChanges = false;

			// 保留Id 
			result.SetValue("Id", original.GetId());

			// 比较所有非子表属性 
			foreach (var key in modified.Keys.Union(original.Keys).Distinct())
			{
				// Id is already copied and DataStatus is set by the caller, so neither key counts
				// as a change.
				if (key == "Id" || key == "DataStatus")
					continue;

				// A key missing on one side compares as null, so a key present only in the import
				// with a non-null value counts as a change.
				var originalValue = original.ContainsKey(key) ? original[key] : null;
				var modifiedValue = modified.ContainsKey(key) ? modified[key] : null;

				// 处理子表 
				if (originalValue is List<DynamicData> || modifiedValue is List<DynamicData>)
				{
					originalValue ??= new List<DynamicData>();
					modifiedValue ??= new List<DynamicData>();

					var originalSubs = originalValue as List<DynamicData> ?? new List<DynamicData>();
					var modifiedSubs = modifiedValue as List<DynamicData> ?? new List<DynamicData>();

					// Sub tables are diffed recursively under the same rules as the top level. The
					// list is kept only if some child is Insert, Update or Delete, and when it is
					// kept it also contains the unchanged children marked None.
					var processedSubs = CompareAndMarkData(originalSubs, modifiedSubs);
					if (processedSubs.Any(d => d.GetDataStatus() != DataStatus.None))
					{
						result[key] = processedSubs;
						hasChanges = true;
					}
				}
				// 处理普通属性 
				else if (!object.Equals(originalValue, modifiedValue))
				{
					// Plain values are compared with object.Equals on the boxed values, so a text
					// "5" and a number 5 are treated as different.
					result[key] = modifiedValue;
					hasChanges = true;
				}
			}

			return hasChanges ? result : null;
		}
		/// <summary>
		/// 读取数据
		/// </summary>
		/// <param name="worksheet"></param>
		/// <param name="viewStructure"></param>
		/// <param name="dataStartRow"></param>
		/// <param name="dataEndRow"></param>
		/// <returns></returns>
		private async Task<List<DynamicData>> ReadDataAsync(IXLWorksheet worksheet, ViewStructure viewStructure, int dataStartRow, int dataEndRow)
		{
			var dataList = new List<DynamicData>();
			int rowNum = dataStartRow;
			// Each pass reads one record starting at rowNum, then jumps past the rows that the
			// record's merged cells span.
			while (rowNum <= dataEndRow)
			{
				var row = worksheet.Row(rowNum);
				if (row.IsEmpty()) { rowNum++; continue; }
				// A structure with only its primary key column has no fields to read, so its rows
				// are passed over.
				if (viewStructure.FieldPairs.Count < 2) { rowNum++; continue; }
				//跳过主键列
				var cellStartIndex = viewStructure.FieldPairs.Min(a => a.Key) + 1;
				var cellEndIndex = viewStructure.FieldPairs.Max(a => a.Key);
				//检查当前行是否全部为空
				bool isEmptyRow = row.Cells(cellStartIndex, cellEndIndex).All(a => a.IsEmpty());
				if (isEmptyRow) { rowNum++; continue; }

				// By default a record spans one row. Rows inside a merged Id cell, other than its
				// first row, are skipped by the check that follows.
				var mergeRow = rowNum;

				//判断是否是合并行，如果是不是开始，则跳过
				if (row.Cell(viewStructure.StartCell).IsMerged() && row.Cell(viewStructure.StartCell).MergedRange().FirstRow().RowNumber() != rowNum) { rowNum++; continue; };

				var data = new DynamicData() { ViewCode = viewStructure.ViewCode };

				// Every mapped column, including the Id column, is stored under its field Code.
				foreach (var pair in viewStructure.FieldPairs) data[pair.Value.Code] = GetCellValue(row, pair);
				// The record's last row is read from the first field column after StartCell, which
				// export merged down over the sub rows. Example: a main record merged over rows 4
				// to 5 gives mergeRow 5.
				dataList.Add(data);

				//获取开始行的下一行
				if (row.Cell(viewStructure.StartCell + 1).IsMerged()) mergeRow = row.Cell(viewStructure.StartCell + 1).MergedRange().LastRow().RowNumber();
				foreach (var subViewStructure in viewStructure.SubViewStructures)
				{
					// Sub view records are read only within the parent's rows, rowNum to mergeRow,
					// and are attached under the sub view's ViewCode when any exist. Example: rows
					// 4 and 5 give two sub records.
					var result = await ReadDataAsync(worksheet, subViewStructure, rowNum, mergeRow);
					if (result.Any())
						dataList.Last().SetValue(subViewStructure.ViewCode, result);
				}
				//数据开始行，数据结束行
				rowNum = mergeRow;
				// The next pass starts after the merged span, for example at row 6.
				rowNum++;
			}

			return dataList;
		}

		/// <summary>
		/// 获取单元格数据，根据控件类型转换
		/// </summary>
		/// <param name="row"></param>
		/// <param name="fieldPair"></param>
		/// <returns></returns>
		private object? GetCellValue(IXLRow row, KeyValuePair<int, DataControl> fieldPair)
		{
			var index = fieldPair.Key;
			// An empty cell returns null before the switch for every control type, so an empty
			// Switch cell gives null rather than 0.
			var value = row.Cell(index).Value;

			if (row.Cell(index).IsEmpty()) return null;
			switch (fieldPair.Value.ControlType)
			{
				case ControlType.PrimaryKey:
				case ControlType.PageSeries:
				case ControlType.Definition:
				// Id-like types expect Guid text, and the Guid constructor throws on anything
				// else.
				case ControlType.Reference: return new Guid(value.ToString());
				case ControlType.Int: return value.ToSafeInt();
				case ControlType.NumberInput:
					// A numeric cell returns its double. Text is parsed as a decimal and rounded
					// to 8 places, so "1.123456789" becomes 1.12345679.
					if (value.IsNumber)
					{
						try { return value.GetNumber(); }
						catch
						{
							if (decimal.TryParse(value.ToString(), out var num)) return Math.Round(num, 8);
							return null;
						}
					}
					if (value.IsText && decimal.TryParse(value.GetText(), out var d)) return Math.Round(d, 8);
					return null;
				// Accepts a native date, a parsable date string, or a number read as an OLE
				// Automation date serial.
				case ControlType.DateTimePicker://时间类型
					if (value.IsDateTime) return value.GetDateTime();
					else if (value.IsText) { if (DateTime.TryParse(value.GetText(), out var DateTimeValue)) return DateTimeValue; }
					else if (value.IsNumber) return DateTime.FromOADate(value.GetNumber());
					return null;
				// Boolean and numeric cells go through ToSafeInt. Text counts as on only for true,
				// 1, yes or 是 after lowercasing; any other text or cell type gives 0.
				case ControlType.Switch:
					//导出模板，选择是否，此处改成1 和0了
					if (value.IsBoolean || value.IsNumber) return value.ToSafeInt();
					if (value.IsText)
					{
						var strValue = value.GetText().ToLower();
						if (strValue == "true" || strValue == "1" || strValue == "yes" || strValue == "是") return 1;
					}
					return 0;
				// All other types keep the cell's text form.
				default: return value.ToString();
			}
		}

		/// <summary>
		/// 解析表头结构
		/// </summary>
		/// <param name="worksheet"></param>
		/// <param name="viewStructure"></param>
		/// <returns></returns>
		private async Task ParseHeaderStructure(IXLWorksheet worksheet, ViewStructure viewStructure)
		{
			//当前视图
			var view = await _viewControlRepository.GetAsync(viewStructure.ViewId);
			//当前视图的字段
			var dataControls = await _dataControlRepository.GetListAsync(a => a.ViewControlId == view.Id);
			//添加主键
			viewStructure.AddPrimaryKey(view.Id);
			//添加数据标题，建立字段和列索引关系
			foreach (var item in dataControls.OrderBy(a => a.SortNo))
			{
				// Uses the same column order as AnalysisView: Id first, then fields by SortNo,
				// then sub views by SortNo. No cells are written, and data is located by the
				// page's current definitions, not by header text, so fields changed since export
				// shift the mapping.
				viewStructure.EndCell++;
				viewStructure.FieldPairs.Add(viewStructure.EndCell, item);
			}

			//获取过滤后的子视图
			var subViews = await _viewControlRepository.GetListAsync(a => a.ParentViewControlId == view.Id && a.IsParticipantView == false && a.IsDataSharedView == false);
			// Uses the same child filter as export so that the sub view blocks line up with the
			// exported columns.
			if (subViews.Any())
			{
				foreach (var subView in subViews.OrderBy(a => a.SortNo))
				{
					//填充子视图
					var structureSubView = viewStructure.CopyNext(subView);
					await ParseHeaderStructure(worksheet, structureSubView);
					// The parent block widens to end where this sub view ends, so the next sub
					// view starts after it.
					viewStructure.EndCell = structureSubView.EndCell;
				}
				//结束行取子视图的最大结束行
				viewStructure.EndRow = viewStructure.SubViewStructures.Max(a => a.EndRow);
			}
		}

		/// <summary>
		/// 查找列索引
		/// </summary>
		/// <param name="worksheet"></param>
		/// <param name="headerRow"></param>
		/// <param name="columnTitle"></param>
		/// <returns></returns>
		private int FindColumnIndex(IXLWorksheet worksheet, int headerRow, string columnTitle)
		{
			// Scans only the used cells of the header row for an exact text match and returns the
			// 1-based column number, or -1 when no cell matches.
			foreach (var cell in worksheet.Row(headerRow).CellsUsed())
				if (cell.Value.ToString() == columnTitle) return cell.Address.ColumnNumber;
			//未找到该列
			return -1;
		}

		/// <summary>
		/// 填充EXCEL文件主体 
		/// </summary>
		/// <param name="worksheet"></param>
		/// <param name="dataList"></param>
		/// <param name="viewStructure"></param>
		/// <returns></returns>
		private async Task WriteBodyAsync(IXLWorksheet worksheet, List<DynamicData> dataList, ViewStructure viewStructure)
		{
			// An empty list writes no rows and no body styling; the header keeps its own styling.
			if (!dataList.Any()) return;
			//开始行,业务数据开始行=视图结束行+1
			var startRow = viewStructure.EndRow + 1;
			//填充数据
			foreach (var data in dataList) await WriteDataRowAsync(worksheet, data, viewStructure);

			//设置居中，设置细线边框
			var allRange = worksheet.Range(startRow, 1, viewStructure.EndRow, viewStructure.EndCell);
			// The styled range runs from the first data row to the final EndRow, which
			// WriteDataRowAsync has pushed past the last record, and across columns 1 to EndCell.
			allRange.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
			allRange.Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;
			allRange.Style.Border.TopBorder = XLBorderStyleValues.Thin;
			allRange.Style.Border.BottomBorder = XLBorderStyleValues.Thin;
			allRange.Style.Border.LeftBorder = XLBorderStyleValues.Thin;
			allRange.Style.Border.RightBorder = XLBorderStyleValues.Thin;
			allRange.Style.Border.DiagonalBorder = XLBorderStyleValues.Thin;
			allRange.Style.Border.OutsideBorder = XLBorderStyleValues.Thin;
			allRange.Style.Border.InsideBorder = XLBorderStyleValues.Thin;
		}
		/// <summary>
		/// 填充数据行
		/// </summary>
		/// <param name="worksheet"></param>
		/// <param name="data"></param>
		/// <param name="viewStructure"></param>
		/// <returns></returns>
		private async Task WriteDataRowAsync(IXLWorksheet worksheet, DynamicData data, ViewStructure viewStructure)
		{
			//业务数据行自动向下
			viewStructure.EndRow = viewStructure.EndRow + 1;
			//数据合并起始行
			viewStructure.StartRow = viewStructure.EndRow;

			//开始赋值
			foreach (var item in viewStructure.FieldPairs)
			{
				// Every mapped column, including the hidden Id column, is filled from data under
				// the field's Code.
				var value = XLCellValue.FromObject(data[item.Value.Code]);
				worksheet.Cell(viewStructure.EndRow, item.Key).Value = value;
			}

			//开始填充子视图
			foreach (var structureSubView in viewStructure.SubViewStructures)
			{
				// Setting the sub view's EndRow one above the parent's row makes its first record
				// land on the parent's row. Example: parent on row 4, two sub items go to rows 4
				// and 5, the parent's EndRow then becomes 5, and each parent field column is
				// merged over rows 4 to 5. A sub view with no records stays at row 3, so the
				// parent keeps a single row.
				structureSubView.EndRow = viewStructure.EndRow - 1;
				//填充子视图数据
				if (data[structureSubView.ViewCode] is List<DynamicData> subData) foreach (var item in subData) await WriteDataRowAsync(worksheet, item, structureSubView);
			}

			//填充子视图后，再判断当前视图是否填充的值最多，如果太少的话，需要自动加行来补足需要，在赋值数据行
			if (viewStructure.SubViewStructures.Any()) viewStructure.EndRow = Math.Max(viewStructure.EndRow, viewStructure.SubViewStructures.Max(a => a.EndRow));

			//多行合并，需要合并列，合并所有行，
			if (viewStructure.StartRow < viewStructure.EndRow) foreach (var field in viewStructure.FieldPairs) worksheet.Range(viewStructure.StartRow, field.Key, viewStructure.EndRow, field.Key).Merge();
		}

		/// <summary>
		/// 递归填充标题 
		/// </summary>
		/// <param name="worksheet"></param>
		/// <param name="viewControl"></param>
		/// <returns></returns>
		private async Task<ViewStructure> CreateHeader(IXLWorksheet worksheet, ViewControl viewControl)
		{
			// The header is laid out from a fresh structure at row 1, column 1. Freezing EndRow
			// rows keeps every header row visible, for example 3 rows for a main view with one sub
			// level.
			var viewScope = await AnalysisView(worksheet, viewControl, new ViewStructure(viewControl));
			//标题冻结多少行 
			worksheet.SheetView.FreezeRows(viewScope.EndRow);
			//标头样式
			var allRange = worksheet.Range(viewScope.StartRow, viewScope.StartCell, viewScope.EndRow, viewScope.EndCell);
			// Styling covers the whole header rectangle, including all sub view blocks.
			allRange.Style.Fill.PatternType = XLFillPatternValues.Solid;
			allRange.Style.Fill.BackgroundColor = XLColor.BlueBell;
			allRange.Style.Alignment.WrapText = true;
			allRange.Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;
			allRange.Style.Alignment.Vertical = XLAlignmentVerticalValues.Center;
			allRange.Style.Border.TopBorder = XLBorderStyleValues.Thick;
			allRange.Style.Border.BottomBorder = XLBorderStyleValues.Thick;
			allRange.Style.Border.LeftBorder = XLBorderStyleValues.Thick;
			allRange.Style.Border.RightBorder = XLBorderStyleValues.Thick;
			allRange.Style.Border.DiagonalBorder = XLBorderStyleValues.Thick;
			allRange.Style.Border.OutsideBorder = XLBorderStyleValues.Thick;
			allRange.Style.Border.InsideBorder = XLBorderStyleValues.Thick;
			allRange.Style.Font.SetFontSize(12);
			allRange.Style.Font.SetBold();
			return viewScope;
		}
		/// <summary>
		/// 解析视图 
		/// </summary>
		/// <param name="worksheet"></param>
		/// <param name="viewControl"></param>
		/// <param name="currentViewScope"></param>
		private async Task<ViewStructure> AnalysisView(IXLWorksheet worksheet, ViewControl viewControl, ViewStructure currentViewScope)
		{
			//赋值表头名称
			worksheet.Row(currentViewScope.StartRow).Cell(currentViewScope.StartCell).Value = viewControl.Title;

			//当前视图字段
			var dataControls = await _dataControlRepository.GetListAsync(a => a.ViewControlId == viewControl.Id);

			//增加mainid ，映射关系
			worksheet.Row(currentViewScope.StartRow + 1).Cell(currentViewScope.StartCell).Value = "Id";
			// The "Id" title sits in the field-title row, and the key column is hidden.
			currentViewScope.AddPrimaryKey(viewControl.Id);
			worksheet.Column(currentViewScope.EndCell).Hide();
			// Each field takes the next column, with width (Title.Length + 2) * 2, so a
			// 4-character title gives 12.
			foreach (var item in dataControls.OrderBy(a => a.SortNo!))
			{
				currentViewScope.EndCell++;
				worksheet.Row(currentViewScope.StartRow + 1).Cell(currentViewScope.EndCell).Value = item.Title;
				worksheet.Column(currentViewScope.EndCell).Width = (item.Title.Length + 2) * 2;
				currentViewScope.FieldPairs.Add(currentViewScope.EndCell, item);
				if (item.IsHide == true) worksheet.Column(currentViewScope.EndCell).Hide();
			}

			//查询子视图
			var subViews = await _viewControlRepository.GetListAsync(a => a.ParentViewControlId == viewControl.Id && a.IsParticipantView == false && a.IsDataSharedView == false);
			// After the children are built, the parent's EndRow takes the deepest child's EndRow,
			// and every child is set to it so that shallower sibling blocks reach the same bottom
			// row. Level becomes one more than the highest child level.
			if (subViews.Any())
			{
				foreach (var subView in subViews.OrderBy(a => a.SortNo))
				{
					//第3个视图，的起始结束行列，确定下3级内的子视图范围，
					var subViewScope = currentViewScope.CopyNext(subView);
					//生成表头
					await AnalysisView(worksheet, subView, subViewScope);
					//修改END列
					currentViewScope.EndCell = subViewScope.EndCell;
				}
				//多级视图Excel生成完之后，获取最高层级的END行，
				currentViewScope.EndRow = currentViewScope.SubViewStructures.Max(a => a.EndRow);

				//修改相同级父视图层级的结束行一致
				foreach (var item in currentViewScope.SubViewStructures) item.EndRow = currentViewScope.EndRow;
				//修改视图层级
				currentViewScope.Level = currentViewScope.SubViewStructures.Max(a => a.Level) + 1;
			}

			//给单独行合并
			if (currentViewScope.EndRow - currentViewScope.StartRow > 1)
			{
				//如果有下级视图才需要合并，
				//2层视图的数据源列，需要合并下行，验证了可行性
				for (int i = 0; i < dataControls.Count + 1; i++)
					//从第1列开始
					Merge(worksheet, currentViewScope.StartRow + 1, currentViewScope.StartCell + i, currentViewScope.EndRow, currentViewScope.StartCell + i);
			}

			//合并相同的视图---处理行合并
			Merge(worksheet, currentViewScope.StartRow, currentViewScope.StartCell, currentViewScope.StartRow, currentViewScope.EndCell);
			// When sub views make the header deeper than two rows, the Id column and each of this
			// view's own field columns (dataControls.Count + 1 columns) are merged down to EndRow.
			// The title row is merged across StartCell to EndCell.
			return currentViewScope;
		}

		/// <summary>
		/// 行列合并
		/// </summary>
		/// <param name="worksheet">EXCEL文件</param>
		/// <param name="startRow">合并的开始行</param>
		/// <param name="startCell">合并的开始列</param>
		/// <param name="endRow">合并的结束行 </param>
		/// <param name="endCell">合并的结束列</param>
		/// <param name="backgroundColor"></param>
		/// <returns></returns>
		private IXLRange Merge(IXLWorksheet worksheet, int startRow, int startCell, int endRow, int endCell, XLColor? backgroundColor = null)
		{
			// Merges the inclusive rectangle from (startRow, startCell) to (endRow, endCell) and
			// returns the range.
			return worksheet.Range(startRow, startCell, endRow, endCell).Merge();
		}
	}
}
