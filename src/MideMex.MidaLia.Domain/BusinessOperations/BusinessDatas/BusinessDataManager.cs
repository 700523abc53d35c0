/*
 * Reads and writes business records whose table, columns, joins and filters come from page, view
 * and data-control definitions stored in repositories. Reads build a BusinessDataQueryable and
 * hand it to IBusinessDataRepository to fetch one record, a list or a count, or to evaluate an SQL
 * expression. Some queryables come from ViewControlManager.GetBusinessDataQueryable and others are
 * put together here from a data control and its table definition. GetAsync loads the root view's
 * record of a page and then attaches the rows of each non-shared child view under that child's
 * code. ViewSaveAsync maps incoming data, then inserts, updates and deletes in that order, and
 * deletes on business tables become soft-delete updates.
 */
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Services;
using MideMex.MidaLia.BusinessDatas;
using MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages;
using MideMex.MidaLia.SystemDictionaries.DataSourceDefinitions;

namespace MideMex.MidaLia.BusinessOperations.BusinessDatas
{
    /// <summary>
    /// 业务数据操作管理类
    /// </summary>
    public class BusinessDataManager : DomainService
    {
        /// <summary>
        /// Runs every built queryable and every insert, update and delete command; the other
        /// repositories only load the definitions needed to build those calls.
        /// </summary>
        private readonly IBusinessDataRepository _businessDataRepository;
        private readonly IRepository<ViewControl, Guid> _viewControlRepository;
        private readonly IRepository<DataControl, Guid> _dataControlRepository;
        private readonly IRepository<BusinessDefinitions.DataSources.DataTable.DataTableDefinition, Guid> _dataTableDefinitionRepository;
        private readonly IRepository<BusinessDefinitions.DataSources.DataTable.DataTableField, Guid> _dataTableFieldRepository;
        private readonly IRepository<JoinCondition, Guid> _joinConditionRepository;
        /// <summary>
        /// Turns a view id plus filters into a queryable, supplies the title-to-column map for
        /// expressions and maps incoming dynamic data to entity lists for saving.
        /// </summary>
        private readonly ViewControlManager _viewControlManager;
        /// <summary>
        /// Supplies the user id written to CreatorId on insert and to DeleterId on soft delete.
        /// </summary>
        private readonly Volo.Abp.Users.ICurrentUser _currentUser;
        public BusinessDataManager(IBusinessDataRepository businessDataRepository,
            IRepository<ViewControl, Guid> viewControlRepository,
            IRepository<BusinessDefinitions.DataSources.DataTable.DataTableDefinition, Guid> dataTableDefinitionRepository,
            IRepository<JoinCondition, Guid> joinConditionRepository,
            Volo.Abp.Users.ICurrentUser currentUser,
            IRepository<DataControl, Guid> dataControlRepository,
            IRepository<BusinessDefinitions.DataSources.DataTable.DataTableField, Guid> dataTableFieldRepository,
            ViewControlManager viewControlManager)
        {
            _businessDataRepository = businessDataRepository;
            _viewControlRepository = viewControlRepository;
            _dataTableDefinitionRepository = dataTableDefinitionRepository;
            _joinConditionRepository = joinConditionRepository;
            _currentUser = currentUser;
            _dataControlRepository = dataControlRepository;
            _dataTableFieldRepository = dataTableFieldRepository;
            _viewControlManager = viewControlManager;
        }

        /// <summary>
        /// 根据PageId和BusinessId获取业务数据
        /// </summary>
        /// <param name="pageId"></param>
        /// <param name="businessId"></param>
        public async Task<DynamicData?> GetAsync(Guid pageId, Guid businessId)
        {
            // The page's root view is the one with no parent view; ABP's GetAsync with a predicate
            // fails when no view matches.
            var view = await _viewControlRepository.GetAsync(a => a.PageDefinitionId == pageId && a.ParentViewControlId == null);
            // With no extra filters, the root record is picked by businessId alone.
            var filters = new List<FilterCondition>();
            var queryable = await _viewControlManager.GetBusinessDataQueryable(view.Id, filters);
            var dynamicData = _businessDataRepository.Get(queryable, businessId);
            // Child view lists are only attached when the main record exists; a missing record is
            // returned as null without further queries.
            if (dynamicData != null)
            {
                await LoadSubViewDataAsync(dynamicData, view.Id);
            }
            return dynamicData;
        }

        /// <summary>
        /// 加载分视图数据
        /// </summary>
        /// <param name="mainData"></param>
        /// <param name="viewId"></param>
        /// <returns></returns>
        private async Task LoadSubViewDataAsync(DynamicData mainData, Guid viewId)
        {
            // Views flagged IsDataSharedView are skipped here, so they get no list of their own
            // under the main record.
            var subViews = await _viewControlRepository.GetListAsync(a => a.ParentViewControlId == viewId && !a.IsDataSharedView);
            if (subViews.Any())
            {
                foreach (var subView in subViews)
                {
                    // Two filters are sent. The first compares the child's foreign key, written as
                    // the placeholder <Title>.<ForeignKeyTitle>, with the main record's id; for a
                    // child titled "Lines" whose foreign key title is "Order" the key becomes
                    // "<Lines>.<Order>". The second keeps rows where ISNULL(code.IsDeleted,0) = 0,
                    // so a NULL flag counts as not deleted. SortNo 1 and 999 put the key filter
                    // first and the deletion filter last, and paging from 0 with int.MaxValue
                    // returns every matching row.
                    var subViewDataList = await GetViewAsync(subView.Id, new List<FilterCondition>
                    {
                        new FilterCondition
                        {
                            FilterId = viewId,
                            JoinConditionMethod = SystemDictionaries.JoinConditions.JoinConditionMethod.FilterCondition,
                            LeftBracket = "",
                            TableFieldType = SystemDictionaries.DataSourceDefinitions.TableFieldType.Guid,
                            Key = $"<{subView.Title}>.<{subView.AssociateForeignKeyTitle}>",
                            JudgmentMethod = SystemDictionaries.WorkFlows.JudgmentMethod.Equal,
                            Value = mainData.GetId().ToString(),
                            RightBracket = "",
                            LinkCondition = SystemDictionaries.PageDefinitions.LinkCondition.And,
                            SortNo = 1,
                            LeftConditionMethod = SystemDictionaries.JoinConditions.JoinConditionMethod.ProcessNodeCondition,
                        },
                        new FilterCondition
                        {
                            FilterId = viewId,
                            JoinConditionMethod = SystemDictionaries.JoinConditions.JoinConditionMethod.FilterCondition,
                            LeftBracket = "",
                            Key = $"ISNULL({subView.Code}.IsDeleted,0)",
                            JudgmentMethod = SystemDictionaries.WorkFlows.JudgmentMethod.Equal,
                            Value = "0",
                            RightBracket = null,
                            LinkCondition = SystemDictionaries.PageDefinitions.LinkCondition.And,
                            SortNo = 999,
                            LeftConditionMethod = SystemDictionaries.JoinConditions.JoinConditionMethod.ProcessNodeCondition,
                        }
                    }, new List<SortingItem>(), 0, int.MaxValue);//分视图的关联键暂限定为id
                    // The child rows are stored under the child view's Code. GetViewAsync does not
                    // load further child views, so only one level below the root is filled in.
                    mainData.SetValue<List<DynamicData>>(subView.Code, subViewDataList);
                }
            }
        }

        /// <summary>
        /// 根据数据控件ID和业务数据ID获取业务数据，只有当数据控件属于主视图时有效
        /// </summary>
        /// <param name="dataControlId">主视图数据控件ID</param>
        /// <param name="businessId"></param>
        /// <returns>业务数据ID</returns>
        public async Task<Guid> GetFieldDataAsync(Guid dataControlId, Guid businessId)
        {
            // Builds a one-column query over the table behind the control's own view, with no
            // joins and no filters, so it only reads a column of that view's table.
            var dataControl = await _dataControlRepository.GetAsync(dataControlId);
            var viewControl = await _viewControlRepository.GetAsync(dataControl.ViewControlId);
            var dataTableDefinition = await _dataTableDefinitionRepository.GetAsync(viewControl.DataTableDefinitionId);
            // First throws when the control's DataFieldId is not among the table's fields.
            var dataTableField = dataTableDefinition.DataTableFields.First(a => a.Id == dataControl.DataFieldId);

            var fields = new List<BusinessDataField>
            {
                new BusinessDataField
                {
                    // The table column Code is read and returned under the control's Code as its
                    // alias, which is the key GetValue uses below.
                    ControlTitle = dataControl.Title,
                    ControlCode = dataTableField.Code,
                    ControlAlias = dataControl.Code,
                    IsSelect = true,
                    TableFieldType = dataTableField.TableFieldType
                },
            };
            var queryable = new BusinessDataQueryable
            {
                ViewTitle = viewControl.Title,
                TableCode = dataTableDefinition.Code,
                TableAlias = viewControl.Code,
                BusinessDataFields = fields,
                JoinTables = new List<JoinTable>()
            };
            var dynamicData = _businessDataRepository.Get(queryable, businessId);
            // Returns Guid.Empty when no record matches businessId.
            return dynamicData?.GetValue<Guid>(dataControl.Code) ?? Guid.Empty;
        }

        /// <summary>
        /// 对视图中字段进行计算求值
        /// </summary>
        /// <param name="pageId">页面Id</param>
        /// <param name="businessId">业务id</param>
        /// <param name="expression">计算表达式</param>
        /// <returns>结果值</returns>
        public async Task<string> GetValueForExpression(Guid pageId, Guid businessId, string expression)
        {
            // FirstAsync takes the first root view of the page rather than requiring a single
            // match.
            var view = await _viewControlRepository.FirstAsync(a => a.PageDefinitionId == pageId && a.ParentViewControlId == null);
            var viewId = view.Id;
            // The map pairs field titles used in the expression text with the column expressions
            // they stand for in the generated query.
            var maps = await _viewControlManager.GetViewTitleMap(viewId);
            var table = await _dataTableDefinitionRepository.GetAsync(view.DataTableDefinitionId);
            // Each title is replaced by its column cast to VARCHAR(MAX), so every referenced field
            // is compared or joined as text and the result can be read as a string. Replacements
            // run one after another on the output of the previous one, so if one title is part of
            // a longer title, the order of the map changes the result.
            expression = maps.Aggregate(expression, (current, map) => current.Replace(map.Key, "CAST(" + map.Value + " AS VARCHAR(MAX))"));

            var queryable = await _viewControlManager.GetBusinessDataQueryable(viewId, new List<FilterCondition>());
            // The root table's code and businessId tell the repository which row to evaluate the
            // expression against.
            return _businessDataRepository.CalcBySQL<string>(queryable, expression, table.Code, businessId);
        }

        /// <summary>
        /// Works like GetValueForExpression but reads a boolean, keeps each column's own type and
        /// lets the caller pass values on to the repository along with the expression.
        /// </summary>
        public async Task<bool> CalcBySQLAsync(Guid pageId, Guid businessId, string expression, List<object?>? values = null)
        {
            var view = await _viewControlRepository.FirstAsync(a => a.PageDefinitionId == pageId && a.ParentViewControlId == null);
            var viewId = view.Id;
            var maps = await _viewControlManager.GetViewTitleMap(viewId);
            var table = await _dataTableDefinitionRepository.GetAsync(view.DataTableDefinitionId);
            // Titles are replaced with the bare column expressions, so numeric and date
            // comparisons keep their native types.
            expression = maps.Aggregate(expression, (current, map) => current.Replace(map.Key, map.Value));

            var queryable = await _viewControlManager.GetBusinessDataQueryable(viewId, new List<FilterCondition>());
            return _businessDataRepository.CalcBySQL<bool>(queryable, expression, table.Code, businessId, values);
        }

        /// <summary>
        /// 获取视图的数据列表
        /// </summary>
        /// <param name="viewId"></param>
        /// <param name="filters"></param>
        /// <returns></returns>
        public async Task<List<DynamicData>> GetViewAsync(Guid viewId, List<FilterCondition> filters, List<SortingItem> sorting, int skipCount, int maxResultCount)
        {
            // Filters are folded into the view's queryable, then the repository applies sorting,
            // skipCount and maxResultCount; child views are not loaded for these rows.
            var queryable = await _viewControlManager.GetBusinessDataQueryable(viewId, filters);
            return _businessDataRepository.GetList(queryable, sorting, skipCount, maxResultCount);
        }

        /// <summary>
        /// 获取视图的数量
        /// </summary>
        /// <param name="viewId"></param>
        /// <param name="filters"></param>
        /// <returns></returns>
        public async Task<long> GetViewCountAsync(Guid viewId, List<FilterCondition> filters)
        {
            // Uses the same queryable as GetViewAsync but with no paging, so the count matches the
            // full filtered list.
            var queryable = await _viewControlManager.GetBusinessDataQueryable(viewId, filters);
            return _businessDataRepository.GetCount(queryable);
        }

        /// <summary>
        /// 获取打开窗口列表
        /// </summary>
        /// <param name="dataControlId"></param>
        /// <param name="filters"></param>
        /// <param name="sorting"></param>
        /// <param name="skipCount"></param>
        /// <param name="maxResultCount"></param>
        /// <returns></returns>
        public async Task<List<DynamicData>> GetOpenWindowsAsync(Guid dataControlId, List<FilterCondition> filters, List<SortingItem> sorting, int skipCount, int maxResultCount)
        {
            // The list is read from the control's data source table, not from the table of the
            // view the control sits on.
            var dataControl = await _dataControlRepository.GetAsync(dataControlId);
            var dataField = await _dataTableFieldRepository.GetAsync(dataControl.DataFieldId);
            var dataSourceId = dataControl.DataSourceId ?? Guid.Empty;
            var dataTableDefinition = await _dataTableDefinitionRepository.GetAsync(dataSourceId);
            var queryable = new BusinessDataQueryable();
            queryable.ViewTitle = dataTableDefinition.Title;
            queryable.TableCode = dataTableDefinition.Code;
            // The alias equals the table code, and the soft-delete filter below builds its column
            // reference from this alias.
            queryable.TableAlias = dataTableDefinition.Code;
            // The control's display fields come first and are all selected.
            queryable.BusinessDataFields = dataControl.GetDisplayFields().Select(a => new BusinessDataField
            {
                ControlTitle = a.Title,
                ControlCode = a.Code,
                ControlAlias = a.Code,
                IsSelect = true,
                TableFieldType = a.TableFieldType,
            }).ToList();
            queryable.JoinTables = new List<JoinTable>();
            // The caller's filter list object is used directly, so the deletion filter added below
            // also shows up in that list after the call.
            queryable.FilterConditions = filters;
            // Only business tables get the IsDeleted filter, matching DeleteAsync, which
            // soft-deletes only business tables.
            if (dataTableDefinition.IsBusinessTable)
            {
                queryable.FilterConditions.Add(new FilterCondition
                {
                    FilterId = dataField.Id, //筛选条件的视图ID为空
                    JoinConditionMethod = SystemDictionaries.JoinConditions.JoinConditionMethod.FilterCondition,
                    LeftBracket = "",
                    Key = $"ISNULL({queryable.TableAlias}.IsDeleted,0)",
                    JudgmentMethod = SystemDictionaries.WorkFlows.JudgmentMethod.Equal,
                    Value = "0",
                    RightBracket = null,
                    LinkCondition = SystemDictionaries.PageDefinitions.LinkCondition.And,
                    SortNo = 999,
                    LeftConditionMethod = SystemDictionaries.JoinConditions.JoinConditionMethod.ProcessNodeCondition,
                });
            }
            // Every table column not already among the display fields is added as well, but
            // flagged IsSelect only when it is a system field.
            foreach (var openTableDataTableField in dataTableDefinition.DataTableFields)
            {
                // A column counts as displayed when its Code equals a display field's Code.
                if (dataControl.GetDisplayFields().All(a => a.Code != openTableDataTableField.Code))
                {
                    queryable.BusinessDataFields.Add(new BusinessDataField
                    {
                        ControlTitle = openTableDataTableField.Title,
                        ControlCode = openTableDataTableField.Code,
                        ControlAlias = openTableDataTableField.Code,
                        IsSelect = openTableDataTableField.IsSystemField,
                        TableFieldType = openTableDataTableField.TableFieldType,
                    });
                }
            }
            // Guarantees an Id column so each returned row carries its key, even when neither the
            // display fields nor the table's fields named it.
            if (queryable.BusinessDataFields.All(a => a.ControlCode != "Id"))
            {
                queryable.BusinessDataFields.Add(new BusinessDataField
                {
                    ControlTitle = "Id",
                    ControlCode = "Id",
                    ControlAlias = "Id",
                    IsSelect = true,
                    TableFieldType = TableFieldType.Guid,
                });
            }
            return _businessDataRepository.GetList(queryable, sorting, skipCount, maxResultCount);
        }

        /// <summary>
        /// 获取下拉数据列表
        /// </summary>
        /// <param name="dataControlId"></param>
        /// <param name="filters"></param>
        /// <param name="sorting"></param>
        /// <param name="skipCount"></param>
        /// <param name="maxResultCount"></param>
        /// <returns></returns>
        public async Task<List<string>> GetDropDownDataAsync(Guid dataControlId, List<FilterCondition> filters, List<SortingItem> sorting, int skipCount, int maxResultCount)
        {
            var dataControl = await _dataControlRepository.GetAsync(dataControlId);
            var dataField = await _dataTableFieldRepository.GetAsync(dataControl.DataFieldId);
            var dataSourceId = dataControl.DataSourceId ?? Guid.Empty;
            var dataTableDefinition = await _dataTableDefinitionRepository.GetAsync(dataSourceId);
            // A control without a TitleField yields an empty list, after the control, field and
            // table definitions have already been loaded.
            if (dataControl.TitleField.IsNullOrEmpty())
            {
                return new List<string> ();
            }
            var queryable = new BusinessDataQueryable();
            queryable.ViewTitle = dataTableDefinition.Title;
            queryable.TableCode = dataTableDefinition.Code;
            queryable.TableAlias = dataTableDefinition.Code;
            // Only the title column is requested as a display value; it is read as a string and
            // returned under the control's Code.
            queryable.BusinessDataFields = new List<BusinessDataField>
            {
                new BusinessDataField
                {
                    ControlTitle = dataControl.Title,
                    ControlCode = dataControl.TitleField ??"Id",
                    ControlAlias = dataControl.Code,
                    IsSelect = true,
                    TableFieldType = TableFieldType.String,
                }
            }; //只获取需要展示的字段
            queryable.JoinTables = new List<JoinTable>();
            queryable.FilterConditions = filters;
            if (dataTableDefinition.IsBusinessTable)
            {
                // Same soft-delete filter as in GetOpenWindowsAsync, again appended to the
                // caller's list.
                queryable.FilterConditions.Add(new FilterCondition
                {
                    FilterId = dataField.Id, //筛选条件的视图ID为空
                    JoinConditionMethod = SystemDictionaries.JoinConditions.JoinConditionMethod.FilterCondition,
                    LeftBracket = "",
                    Key = $"ISNULL({queryable.TableAlias}.IsDeleted,0)",
                    JudgmentMethod = SystemDictionaries.WorkFlows.JudgmentMethod.Equal,
                    Value = "0",
                    RightBracket = null,
                    LinkCondition = SystemDictionaries.PageDefinitions.LinkCondition.And,
                    SortNo = 999,
                    LeftConditionMethod = SystemDictionaries.JoinConditions.JoinConditionMethod.ProcessNodeCondition,
                });
            }
            //如果视图中并没有获得Id，则额外添加，
            foreach (var openTableDataTableField in dataTableDefinition.DataTableFields)
            {
                // Same column-completion rule as GetOpenWindowsAsync, still keyed on the control's
                // display fields rather than the single title column.
                if (dataControl.GetDisplayFields().All(a => a.Code != openTableDataTableField.Code))
                {
                    queryable.BusinessDataFields.Add(new BusinessDataField
                    {
                        ControlTitle = openTableDataTableField.Title,
                        ControlCode = openTableDataTableField.Code,
                        ControlAlias = openTableDataTableField.Code,
                        IsSelect = openTableDataTableField.IsSystemField,
                        TableFieldType = openTableDataTableField.TableFieldType,
                    });
                }
            }
            // Adds Id when no field in the list already has that code.
            if (queryable.BusinessDataFields.All(a => a.ControlCode != "Id"))
            {
                queryable.BusinessDataFields.Add(new BusinessDataField
                {
                    ControlTitle = "Id",
                    ControlCode = "Id",
                    ControlAlias = "Id",
                    IsSelect = true,
                    TableFieldType = TableFieldType.Guid,
                });
            }
            // Sorting and paging apply to the full query, so skipCount and maxResultCount page
            // through the titles.
            var dataList = _businessDataRepository.GetList(queryable, sorting, skipCount, maxResultCount);
            // Only the title of each row is returned, in query order; ids and other columns are
            // dropped.
            return dataList.Select(a => a.GetValue<string>(dataControl.Code)).ToList();
        }

        /// <summary>
        /// 通过视图搜集持久化操作列表
        /// </summary>
        /// <param name="viewId">视图Id</param>
        /// <param name="dynamicDataList">动态数据列表</param>
        public async Task ViewSaveAsync(Guid viewId, List<DynamicData> dynamicDataList)
        {
            // ViewControlManager turns the incoming data into entities, each carrying a DataStatus
            // that decides which of the three calls below receives it.
            var entities = await _viewControlManager.MapToDynamicEntityList(viewId, dynamicDataList);
            // Inserts run first, then updates, then deletes; entities with any other status are
            // not written.
            await InsertAsync(viewId, entities.Where(a => a.GetDataStatus() == MideMex.MidaLia.BusinessDatas.DataStatus.Insert).ToList());
            await UpdateAsync(viewId, entities.Where(a => a.GetDataStatus() == MideMex.MidaLia.BusinessDatas.DataStatus.Update).ToList());
            // Deletes need only each entity's Id, which is read as a Guid.
            await DeleteAsync(viewId, entities.Where(a => a.GetDataStatus() == MideMex.MidaLia.BusinessDatas.DataStatus.Delete).Select(a => a.GetValue<Guid>("Id")).ToList());
        }

        /// <summary>
        /// 通过ViewId来修改数据实体
        /// </summary>
        /// <param name="viewId">视图ID</param>
        /// <param name="dynamicEntities">数据实体</param>
        public async Task<int> UpdateAsync(Guid viewId, [NotNull] List<DynamicData> dynamicEntities)
        {
            // An empty list returns 0 before any definition is loaded.
            if (dynamicEntities.Count == 0)
            {
                return 0;
            }
            var view = await _viewControlRepository.GetAsync(viewId);
            var dataTableDefinition = await _dataTableDefinitionRepository.GetAsync(view.DataTableDefinitionId);
            // Writes to the table of the view's own table definition and returns the repository's
            // count.
            return _businessDataRepository.Update(dynamicEntities, dataTableDefinition.Code);
        }

        /// <summary>
        /// 通过ViewId来添加数据实体
        /// </summary>
        /// <param name="viewId">视图ID</param>
        /// <param name="dynamicEntities">数据实体</param>
        public async Task<int> InsertAsync(Guid viewId, [NotNull] List<DynamicData> dynamicEntities)
        {
            // An empty list returns 0 before any definition is loaded.
            if (dynamicEntities.Count == 0)
            {
                return 0;
            }
            var view = await _viewControlRepository.GetAsync(viewId);
            var dataTableDefinition = await _dataTableDefinitionRepository.GetAsync(view.DataTableDefinitionId);
            dynamicEntities.ForEach(dynamicData =>
            {
                {
                    // CreatorId and CreationTime are only set for business tables; CreationTime
                    // uses local time from DateTime.Now.
                    if (dataTableDefinition.IsBusinessTable)//如果数据表是系统维护，才设置人、时间等系统字段
                    {
                        dynamicData.SetValue("CreatorId", _currentUser.Id);
                        dynamicData.SetValue("CreationTime", DateTime.Now);
                    }
                    // Records without a usable Id get a new one from ABP's GuidGenerator; the
                    // value is set on the caller's objects, so the caller can read the new ids
                    // after the call.
                    if (!dynamicData.CheckId())
                    {
                        dynamicData.SetValue("Id", GuidGenerator.Create());
                    }
                }
            });
            // Returns the repository's count for the insert into the view's table.
            return _businessDataRepository.Insert(dynamicEntities, dataTableDefinition.Code);
        }

        /// <summary>
        /// 在视图删除记录（主要为搜集到Abp生命周期）
        /// </summary>
        /// <param name="viewId"></param>
        /// <param name="ids"></param>
        /// <returns></returns>
        public async Task<int> DeleteAsync(Guid viewId, List<Guid> ids)
        {
            // An empty id list returns 0 before any definition is loaded.
            if (ids.Count == 0)
            {
                return 0;
            }
            var view = await _viewControlRepository.GetAsync(viewId);
            var dataTableDefinition = await _dataTableDefinitionRepository.GetAsync(view.DataTableDefinitionId);
            // Rows of tables that are not business tables are removed outright by id.
            if (!dataTableDefinition.IsBusinessTable)
            {
               return _businessDataRepository.Delete(dataTableDefinition.Code, ids);//非业务表物理删除
            }
            else 
            {
                // Each id becomes a record holding only Id, DeleterId, IsDeleted = true and
                // DeletionTime in local time, which is then passed to Update instead of Delete.
                var deleteDataList = ids.Select(a =>
                {
                    var dynamicData = new DynamicData();
                    dynamicData.SetValue("Id", a);
                    dynamicData.SetValue("DeleterId", _currentUser.Id);
                    dynamicData.SetValue("IsDeleted", true);
                    dynamicData.SetValue("DeletionTime", DateTime.Now);
                    return dynamicData;
                }).ToList();
                return _businessDataRepository.Update(deleteDataList, dataTableDefinition.Code); //业务表采用软删除
            }
        }

        /// <summary>
        /// 获取父子过滤器
        /// </summary>
        /// <param name="viewId"></param>
        /// <param name="dynamicData"></param>
        /// <returns></returns>
        public async Task<List<FilterCondition>> GetFilterConditions(Guid viewId, DynamicData dynamicData)
        {
            // Builds the filters that restrict a child view to the rows of one parent record,
            // followed by the join conditions stored for that view.
            var view = await _viewControlRepository.GetAsync(viewId);
            // Only join conditions of type View whose JoinConditionId is this view are copied.
            var joinConditions = await _joinConditionRepository.GetListAsync(a => a.JoinConditionType == SystemDictionaries.JoinConditions.JoinConditionType.View && a.JoinConditionId == viewId);
            // The first condition compares the view's foreign key placeholder
            // <Title>.<ForeignKeyTitle> with the parent's Id using CharacterEquals. The Id is
            // wrapped in single quotes, giving a value such as '<id>', and the condition is
            // enclosed in its own brackets.
            var conditions = new List<FilterCondition>
            {
                new FilterCondition
                {
                    FilterId = Guid.Empty,
                    JoinConditionMethod = SystemDictionaries.JoinConditions.JoinConditionMethod.FilterCondition,
                    LeftBracket = "(",
                    Key = $"<{view.Title}>.<{view.AssociateForeignKeyTitle}>",
                    JudgmentMethod = SystemDictionaries.WorkFlows.JudgmentMethod.CharacterEquals,
                    Value = $"'{dynamicData.GetValue<Guid>("Id")}'",
                    RightBracket = ")",
                    LinkCondition = SystemDictionaries.PageDefinitions.LinkCondition.And,
                    SortNo = 999,
                    LeftConditionMethod = SystemDictionaries.JoinConditions.JoinConditionMethod.ProcessNodeCondition,
                }
            };
            // Each stored condition is copied field by field. FilterId is left at its default, and
            // LeftConditionMethod is set to FilterCondition, unlike ProcessNodeCondition on the
            // parent condition.
            foreach (var joinCondition in joinConditions)
            {
                var condition = new FilterCondition
                {
                    JoinConditionMethod = SystemDictionaries.JoinConditions.JoinConditionMethod.FilterCondition,
                    LeftBracket = joinCondition.LeftBracket,
                    Key = joinCondition.Key,
                    JudgmentMethod = joinCondition.JudgmentMethod,
                    Value = joinCondition.Value,
                    RightBracket = joinCondition.RightBracket,
                    LinkCondition = joinCondition.LinkCondition,
                    SortNo = joinCondition.SortNo,
                    LeftConditionMethod = SystemDictionaries.JoinConditions.JoinConditionMethod.FilterCondition
                };
                conditions.Add(condition);
            }
            // The parent condition keeps SortNo 999, while the copied conditions keep their stored
            // SortNo values.
            return conditions;
        }

    }
}
