/*
 * Builds field lists and query descriptions for the views of a page. Each view is bound to one
 * data table and owns data controls that point at that table's fields. GetViewFields does the
 * shared work: it joins top-level controls to their fields, adds fields reached through
 * related-object controls, and then adds table fields that no top-level control covers.
 * GetViewTitleMap, GetViewStruct and GetPageStruct expose that list. GetBusinessDataQueryable
 * describes the same view as a main table with selected columns, join tables and filters, and
 * MapToDynamicEntityList copies incoming records through the view's controls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Services;
using MideMex.MidaLia.BusinessDatas;
using MideMex.MidaLia.BusinessDefinitions.DataSources.DataTable;
using MideMex.MidaLia.SystemDictionaries.Controls;
using MideMex.MidaLia.SystemDictionaries.DataSourceDefinitions;
using MideMex.MidaLia.SystemDictionaries.JoinConditions;
using MideMex.MidaLia.SystemDictionaries.PageDefinitions;
using MideMex.MidaLia.SystemDictionaries.WorkFlows;
namespace MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages
{
    public class ViewControlManager : DomainService
    {
        /// <summary>
        /// Every repository comes from the constructor; the read-only page repository is used only
        /// by AnalysisTable.
        /// </summary>
        private readonly IRepository<ViewControl, Guid> _viewControlRepository;
        private readonly IRepository<DataControl, Guid> _dataControlRepository;
        private readonly IRepository<DataTableDefinition, Guid> _dataTableDefinitionRepository;
        private readonly IRepository<DataTableField, Guid> _dataTableFieldRepository;
        private readonly IReadOnlyRepository<PageDefinition, Guid> _pageDefinitionRepository;
        public ViewControlManager(IRepository<ViewControl, Guid> viewControlRepository, IRepository<DataControl, Guid> dataControlRepository, IRepository<DataTableDefinition, Guid> dataTableDefinitionRepository, IRepository<DataTableField, Guid> dataTableFieldRepository, IReadOnlyRepository<PageDefinition, Guid> pageDefinitionRepository)
        {
            _viewControlRepository = viewControlRepository;
            _dataControlRepository = dataControlRepository;
            _dataTableDefinitionRepository = dataTableDefinitionRepository;
            _dataTableFieldRepository = dataTableFieldRepository;
            _pageDefinitionRepository = pageDefinitionRepository;
        }
        public async Task<Dictionary<string, string>>GetViewTitleMap(Guid viewId)
        {
            // Keys are full titles such as "<Order>.<Amount>" and values are codes such as
            // "O.Amount". ToDictionary throws if two fields share a full title, e.g. two top-level
            // controls with the same title in one view.
            return (await GetViewFields(viewId)).OrderByDescending(a => a.ViewFieldFullTitle).ToDictionary(a => a.ViewFieldFullTitle, a => a.ViewFieldCode);
        }
        public async Task<List<ViewStructEto>>GetPageStruct(Guid pageId)
        {
            // Views are read once, ordered by SortNo and materialised, then each is expanded
            // through GetViewStruct. That call reloads the view and its fields, and the result
            // keeps the SortNo order.
            return (await _viewControlRepository.GetQueryableAsync()).Where(a => a.PageDefinitionId == pageId).OrderBy(a => a.SortNo).ToList().Select(a => GetViewStruct(a.Id).Result).ToList();
        }
        public async Task<ViewStructEto> GetViewStruct(Guid viewId)
        {
            // GetAsync throws when no view has this id rather than returning null.
            var view = await _viewControlRepository.GetAsync(viewId);
            return new ViewStructEto()
            {
                ViewTitle = view.Title,
                ViewFields = await GetViewFields(view.Id),
            };
        }
        private async Task<List<ViewFieldEto>> GetViewFields(Guid viewId)
        {
            var view = await _viewControlRepository.GetAsync(viewId);
            var dataTable = await _dataTableDefinitionRepository.GetAsync(view.DataTableDefinitionId);
            var dataControls = await _dataControlRepository.GetQueryableAsync();
            var dataFields = await _dataTableFieldRepository.GetQueryableAsync();
            // Field ids bound by top-level controls; used below to decide which table fields still
            // need adding.
            var dataFieldIds = (from a in dataControls where a.ViewControlId.Equals(view.Id) && a.ParentDataControlId == null select a.DataFieldId).ToList();
            // Loads every control of the view, child controls included, so each related object's
            // children can be picked by ParentDataControlId in memory.
            var selDataControls = await _dataControlRepository.GetListAsync(a => a.ViewControlId == view.Id);
            // The inner join drops top-level controls whose DataFieldId matches no field.
            // ViewFieldCode uses the column code but SelectFieldCode uses the control code. For
            // example, view "Order" with code "O" and control "Amount" with code "amt" on column
            // "Amount" gives "<Order>.<Amount>", "O.Amount" and "O.amt".
            List<ViewFieldEto> viewFields = dataControls.Where(a => a.ViewControlId.Equals(view.Id) && a.ParentDataControlId == null).Join(dataFields, a => a.DataFieldId, b => b.Id, (a, b) => new ViewFieldEto
            {
                ViewFieldTitle = a.Title,
                ViewFieldFullTitle = $"<{view.Title}>.<{a.Title}>",
                TableFieldType = b.TableFieldType,
                ViewFieldCode = $"{view.Code}.{b.Code}",
                SelectFieldCode = $"{view.Code}.{a.Code}"
            }).ToList();
            // For each top-level related-object control, the joined table is the one named by
            // DataSourceId. A null DataSourceId becomes Guid.Empty, and GetAsync throws when no
            // table has that id.
            foreach (var openDataControl in dataControls.Where(a => a.ViewControlId.Equals(view.Id) && a.ControlType == ControlType.RelatedObject && a.ParentDataControlId == null))
            {
                var joinDataTable = await _dataTableDefinitionRepository.GetAsync(openDataControl.DataSourceId.GetValueOrDefault());
                // Children are kept only when their field belongs to the joined table, so the
                // FirstOrDefault lookups below find a field.
                var relatedDataControls = selDataControls.Where(a => a.ParentDataControlId == openDataControl.Id && joinDataTable.DataTableFields.Any(b => b.Id == a.DataFieldId)).ToList();
                // The joined table is aliased "<controlCode>_<tableCode>", the same alias
                // GetBusinessDataQueryable gives the join. For example, control "cust" on table
                // "Customer" gives "cust_Customer.Name".
                viewFields.AddRange(relatedDataControls.Select(a => new ViewFieldEto
                {
                    ViewFieldTitle = "<" + a.Title + ">",
                    ViewFieldFullTitle = $"<{view.Title}_{openDataControl.Title}>.<{a.Title}>",
                    ViewFieldCode = $"{openDataControl.Code}_{joinDataTable.Code}.{joinDataTable.DataTableFields.FirstOrDefault(b => b.Id == a.DataFieldId).Code}",
                    TableFieldType = joinDataTable.DataTableFields.FirstOrDefault(b => b.Id == a.DataFieldId).TableFieldType,
                    SelectFieldCode = $"{openDataControl.Code}_{joinDataTable.Code}.{joinDataTable.DataTableFields.FirstOrDefault(b => b.Id == a.DataFieldId).Code}"
                }));
            }
            var dataTableDefinition = await _dataTableDefinitionRepository.FirstOrDefaultAsync(a => a.Id == view.DataTableDefinitionId);
            if (dataTableDefinition != null)
            {
                foreach (var field in dataTableDefinition.DataTableFields)
                {
                    // All is true on an empty list, so a view with no top-level controls lists
                    // every table field, each with the view code as prefix and identical view and
                    // select codes.
                    if (dataFieldIds.All(a => a != field.Id))
                    {
                        viewFields.Add(new ViewFieldEto
                        {
                            ViewFieldTitle = field.Title,
                            ViewFieldFullTitle = $"<{view.Title}>.<{field.Title}>",
                            TableFieldType = field.TableFieldType,
                            ViewFieldCode = $"{view.Code}.{field.Code}",
                            SelectFieldCode = $"{view.Code}.{field.Code}",
                        });
                    }
                }
            }
            return viewFields;
        }
        /// <summary>
        /// The filter list is kept as given, not copied, and may have a condition appended. A null
        /// list fails at the IsDeleted check when the table is a business table with that column.
        /// </summary>
        public async Task<BusinessDataQueryable> GetBusinessDataQueryable(Guid viewId, List<FilterCondition> filter)
        {
            var view = await _viewControlRepository.GetAsync(viewId);
            var dataControls = await _dataControlRepository.GetListAsync(a => a.ViewControlId == view.Id);
            var dataTable = await _dataTableDefinitionRepository.GetAsync(view.DataTableDefinitionId);
            BusinessDataQueryable dataQueryable = new BusinessDataQueryable()
            {
                ViewTitle = view.Title,
                TableCode = dataTable.Code,
                TableAlias = view.Code.IsNullOrEmpty() ? dataTable.Code : view.Code,
                BusinessDataFields = new List<BusinessDataField>(),
                JoinTables = new List<JoinTable>(),
                FilterConditions = filter
            };
            if (dataTable.IsBusinessTable)
            {
                // The FilterId check adds this condition at most once per view, so calling again
                // with the same list does not duplicate it. ISNULL makes a null IsDeleted count as
                // 0, so such rows pass.
                if (dataTable.DataTableFields.Any(a => a.Code == "IsDeleted") && dataQueryable.FilterConditions.All(a => a.FilterId != view.Id))
                {
                    dataQueryable.FilterConditions.Add(new FilterCondition
                    {
                        FilterId = view.Id,
                        JoinConditionMethod = JoinConditionMethod.FilterCondition,
                        LeftBracket = "",
                        Key = $"ISNULL({dataQueryable.TableAlias}.{nameof(DefaultTableField.IsDeleted)},0)",
                        JudgmentMethod = JudgmentMethod.Equal,
                        Value = "0",
                        RightBracket = null,
                        LinkCondition = LinkCondition.And,
                        SortNo = 999,
                        LeftConditionMethod = JoinConditionMethod.ProcessNodeCondition
                    });
                }
            }
            // Top-level controls with a field id become selected columns: ControlCode is the
            // column and ControlAlias is the control code. Controls whose field is not in the main
            // table are skipped.
            foreach (var dataControl in dataControls.Where(a => !a.ParentDataControlId.HasValue && a.DataFieldId != Guid.Empty))
            {
                var dataField = dataTable.DataTableFields.FirstOrDefault(a => a.Id == dataControl.DataFieldId);
                if (dataField != null)
                    dataQueryable.BusinessDataFields.Add(new BusinessDataField
                    {
                        ControlTitle = dataControl.Title,
                        ControlCode = dataField.Code,
                        ControlAlias = dataControl.Code,
                        IsSelect = true,
                        TableFieldType = dataField.TableFieldType
                    });
            }
            // Each top-level related-object control becomes a join on the main-table column it is
            // bound to.
            foreach (var openDataControl in dataControls.Where(a => a is not null && a.ControlType == ControlType.RelatedObject && !a.ParentDataControlId.HasValue))
            {
                // First throws InvalidOperationException if the control's field is not in the main
                // table; that column code becomes MainTableKey.
                var dataField = dataTable.DataTableFields.First(a => a.Id == openDataControl.DataFieldId);
                var joinDataTable = await _dataTableDefinitionRepository.FirstOrDefaultAsync(a => a.Id == openDataControl.DataSourceId.GetValueOrDefault());
                // A missing joined table leaves this control out of the joins instead of throwing.
                if (joinDataTable is not null)
                {
                    var relatedDataControls = dataControls.Where(a => a.ParentDataControlId == openDataControl.Id && joinDataTable.DataTableFields.Any(b => b.Id == a.DataFieldId)).ToList();
                    dataQueryable.JoinTables.Add(new JoinTable
                    {
                        ViewTitle = $"<{view.Title}>.<{openDataControl.Title}>",
                        TableCode = joinDataTable.Code,
                        TableAlias = openDataControl.Code + "_" + joinDataTable.Code,
                        MainTableKey = dataField.Code,
                        BusinessDataFields = relatedDataControls.Select(a =>
                        {
                            // Never null here, because the children were filtered to fields of the
                            // joined table.
                            var relatedDataField = joinDataTable.DataTableFields.FirstOrDefault(b => b.Id == a.DataFieldId);
                            return new BusinessDataField
                            {
                                ControlTitle = a.Title,
                                ControlCode = relatedDataField.Code,
                                ControlAlias = a.Code,
                                IsSelect = true,
                                TableFieldType = relatedDataField.TableFieldType
                            };
                        }).ToList()
                    });
                }
            }
            // System fields bound to no control of the view are still selected, aliased by their
            // own column code. Child controls count here too, unlike the top-level-only check in
            // GetViewFields.
            foreach (var dataTableField in dataTable.DataTableFields.Where(a => a.IsSystemField))
            {
                if (dataControls.FirstOrDefault(a => a.DataFieldId == dataTableField.Id) == null)
                {
                    dataQueryable.BusinessDataFields.Add(new BusinessDataField
                    {
                        ControlTitle = dataTableField.Title,
                        ControlCode = dataTableField.Code,
                        ControlAlias = dataTableField.Code,
                        IsSelect = true,
                        TableFieldType = dataTableField.TableFieldType
                    });
                }
            }
            return dataQueryable;
        }
        /// <summary>
        /// View, table and controls are loaded once and shared by every record. The output has the
        /// same length and order as the input.
        /// </summary>
        public async Task<List<DynamicData>> MapToDynamicEntityList(Guid viewId, List<DynamicData> dynamicDataDtoList)
        {
            var view = await _viewControlRepository.GetAsync(viewId);
            var dataTable = await _dataTableDefinitionRepository.GetAsync(view.DataTableDefinitionId);
            var dataControls = await _dataControlRepository.GetListAsync(a => a.ViewControlId == view.Id);
            var dynamicData = new List<DynamicData>();
            foreach (var dynamicDataDto in dynamicDataDtoList)
                dynamicData.Add(await MapToDynamicEntity(view, dataControls, dataTable, dynamicDataDto));
            return dynamicData;
        }
        /// <summary>
        /// Status and Id are copied first. Then, for each table field, the first control bound to
        /// it decides how SetDynamicData reads the value, keyed by column code and control code.
        /// Fields with no control are not set, and a second control on the same field is ignored.
        /// </summary>
        public async Task<DynamicData> MapToDynamicEntity(ViewControl view, List<DataControl> dataControls, DataTableDefinition dataTable, DynamicData dynamicDataDto)
        {
            var data = new DynamicData();
            data.SetDataStatus(dynamicDataDto.GetDataStatus());
            data.SetValue("Id", dynamicDataDto.GetId());
            foreach (var dataTableField in dataTable.DataTableFields)
            {
                var dataControl = dataControls.FirstOrDefault(a => a.DataFieldId == dataTableField.Id);
                if (dataControl != null)
                {
                    data.SetDynamicData(dataControl.ControlType, dataTableField.Code, dataControl.Code, dynamicDataDto);
                }
            }
            return data;
        }
        /// <summary>
        /// Acts only on views that do not share data. Its DataTableDefinitionId is looked up with
        /// FindAsync, which returns null instead of throwing.
        /// </summary>
        public async Task AnalysisTable(Guid viewId)
        {
            var view = await _viewControlRepository.GetAsync(viewId);
            // GetAsync throws if the view's page does not exist; the page supplies AppModuleId
            // below.
            var page = await _pageDefinitionRepository.GetAsync(view.PageDefinitionId);
            var dataControls = await _dataControlRepository.GetListAsync(a => a.ViewControlId == view.Id);
            if (!view.IsDataSharedView)
            {
                var dataTable = await _dataTableDefinitionRepository.FindAsync(view.DataTableDefinitionId);
                if (dataTable == null)
                {
                    // The definition is built from the view's title, DataTableCode, module, data
                    // source and SortNo, flagged as a business table and not a workflow table or
                    // data view, and starts with no fields.
                    var table = new DataTableDefinition
                    {
                        Title = view.Title,
                        Code = view.DataTableCode,
                        IsDataView = false,
                        IsBusinessTable = true,
                        IsWorkFlowTable = false,
                        DataTableModuleId = view.DataModuleId,
                        DataTableFields = new List<DataTableField>(),
                        SortNo = view.SortNo,
                        IsImport = false,
                        DataSourceId = view.DataSourceId,
                        DataModuleId = view.DataModuleId,
                        AppModuleId = page.AppModuleId,
                    };
                }
            }
        }
    }
}
