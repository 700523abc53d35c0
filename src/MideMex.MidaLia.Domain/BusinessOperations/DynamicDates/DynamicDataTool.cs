/*
 * Translates a stored view definition into parts of a query model. Each public method loads the
 * view, the data controls attached to it and its main table definition by view id. BindTableSource
 * returns the main table aliased by the view code, with field maps from ViewControlManager.
 * BindJoin adds one left join for each top-level related-object control. BindViewQuery combines
 * the source and joins into a DataQuery with default paging and a soft-delete filter for business
 * tables.
 */
using MideMex.MidaLia.BusinessDatas;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories;
using MideMex.MidaLia.BusinessDefinitions.DataSources.DataTable;
using MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages;
using MideMex.MidaLia.DataFactories;
using MideMex.MidaLia.SystemDictionaries.Controls;
using MideMex.MidaLia.SystemDictionaries.DataFactories;
using MideMex.MidaLia.SystemDictionaries.DataSourceDefinitions;
using MideMex.MidaLia.SystemDictionaries.WorkFlows;

namespace MideMex.MidaLia.BusinessOperations.DynamicDates;

/// <summary>
/// 动态数据工具
/// </summary>
public class DynamicDataTool : ITransientDependency
{
    #region
    private readonly IReadOnlyRepository<ViewControl, Guid> _viewControlRepository;
    private readonly IReadOnlyRepository<DataControl, Guid> _dataControlRepository;
    private readonly IReadOnlyRepository<DataTableDefinition, Guid> _dataTableDefinitionRepository;
    private readonly ViewControlManager _viewControlManager;

    public DynamicDataTool
    (
        IReadOnlyRepository<ViewControl, Guid> viewControlRepository,
        IReadOnlyRepository<DataControl, Guid> dataControlRepository,
        IReadOnlyRepository<DataTableDefinition, Guid> dataTableDefinitionRepository
        ,ViewControlManager viewControlManager
    )
    {
        _viewControlRepository = viewControlRepository;
        _dataControlRepository = dataControlRepository;
        _dataTableDefinitionRepository = dataTableDefinitionRepository;
        _viewControlManager = viewControlManager;
    }
    #endregion

    /// <summary>
    /// 绑定视图数据源
    /// </summary>
    /// <param name="viewId"></param>
    /// <returns></returns>
    public async Task<TableSource> BindTableSource(Guid viewId)
    {
        // ABP's GetAsync throws when the view or its table definition does not exist, so an
        // unknown id fails rather than yielding an empty source.
        var view = await _viewControlRepository.GetAsync(viewId);
        var allDataControls = await _dataControlRepository.GetListAsync(a => a.ViewControlId == view.Id);
        var dataTableDefinition = await _dataTableDefinitionRepository.GetAsync(view.DataTableDefinitionId);
        return await BindViewSource(view, allDataControls, dataTableDefinition);
    }

    /// <summary>
    /// 绑定Join
    /// </summary>
    /// <param name="viewId"></param>
    /// <returns></returns>
    public async Task<List<JoinClause>> BindJoin(Guid viewId)
    {
        var joinData = new List<JoinClause>();
        var view = await _viewControlRepository.GetAsync(viewId);
        var allDataControls = await _dataControlRepository.GetListAsync(a => a.ViewControlId == view.Id);
        var dataTableDefinition = await _dataTableDefinitionRepository.GetAsync(view.DataTableDefinitionId);
        // Only related-object controls without a parent control produce joins. Distinct ids are
        // ordered by Guid so that the join order is the same on every call.
        foreach (var joinControlId in allDataControls.Where(a => a != null && a.ControlType == ControlType.RelatedObject && !a.ParentDataControlId.HasValue).Select(a => a.Id).Distinct().OrderBy(a => a))
        {
            var joinControl = allDataControls.FirstOrDefault(a => a.Id == joinControlId);
            if (joinControl == null) continue;
            // First throws if the control's DataFieldId is not a field of the view's main table.
            var dataField = dataTableDefinition.DataTableFields.First(a => a.Id == joinControl.DataFieldId);
            // If no table matches the control's data source, the control is skipped and produces
            // no join.
            var joinTable = await _dataTableDefinitionRepository.FindAsync(joinControl.DataSourceId.GetValueOrDefault());
            if (joinTable == null) continue;
            // The alias joins the control code and the table code, so control "Customer" on table
            // "Crm" becomes "Customer_Crm". Two controls pointing at the same table therefore
            // still get distinct aliases.
            var aliasCode = joinControl.Code + "_" + joinTable.Code;
            var join = new JoinClause()
            {
                Type = JoinType.左侧联接,

                Table = new TableSource()
                {
                    Name = joinTable.Code,
                    Alias = aliasCode
                },
            };
            // For business tables the IsDeleted = false check sits in the join condition, not in
            // WHERE. Deleted related rows then come back as empty columns and do not remove main
            // rows from the left join.
            if (joinTable.IsBusinessTable)
            {
                join.Condition = new BinaryExpression()
                {
                    Left = new BinaryExpression()
                    {
                        Left = new ColumnExpression()
                        {
                            TableAlias = view.Code,
                            ColumnName = dataField.Code
                        },
                        Right = new ColumnExpression()
                        {
                            TableAlias = aliasCode,
                            ColumnName = "Id",
                        },
                        Operator = JudgmentMethod.Equal,
                    },
                    Operator = JudgmentMethod.And,
                    Right = new BinaryExpression()
                    {
                        Left = new ColumnExpression()
                        {
                            TableAlias = aliasCode,
                            ColumnName = "IsDeleted",
                        },
                        Right = new ValueExpression(false, TableFieldType.Bool),
                        Operator = JudgmentMethod.Equal,
                    }
                };
            }
            else
            {
                // Non-business tables are matched only on the main field equalling the joined
                // table's Id column.
                join.Condition = new BinaryExpression()
                {
                    Left = new ColumnExpression()
                    {
                        TableAlias = view.Code,
                        ColumnName = dataField.Code
                    },
                    Right = new ColumnExpression()
                    {
                        TableAlias = aliasCode,
                        ColumnName = "Id",
                    },
                    Operator = JudgmentMethod.Equal,
                };
            }
            joinData.Add(join);
        }
        return joinData;
    }

    /// <summary>
    /// 绑定视图查询
    /// </summary>
    /// <param name="viewId"></param>
    /// <returns></returns>
    public async Task<DataQuery> BindViewQuery(Guid viewId)
    {
        var view = await _viewControlRepository.GetAsync(viewId);
        var allDataControls = await _dataControlRepository.GetListAsync(a => a.ViewControlId == view.Id);
        var dataTableDefinition = await _dataTableDefinitionRepository.GetAsync(view.DataTableDefinitionId);
        // Calling BindJoin loads the view, its controls and its table a second time by the same
        // id. Paging starts at the first 20 rows.
        var dataQuery = new DataQuery()
        {
            QueryType = QueryType.Normal,
            SelectItems = [],
            FromSource = await BindViewSource(view, allDataControls, dataTableDefinition),
            Joins = await BindJoin(viewId),
            WhereConditions = [],
            GroupByItems = [],
            CombinedQueries = [],
            OrderByItems = [],
            SkipCount = 0,
            MaxResultCount = 20,
            Distinct = false
        };
        // Soft-deleted rows of a business main table are filtered in WHERE using the view code as
        // alias. This matches the alias that BindViewSource gives the FROM source.
        if(dataTableDefinition.IsBusinessTable)
        {
            dataQuery.WhereConditions.Add(new BinaryExpression()
            {
                Left = new ColumnExpression()
                {
                    TableAlias = view.Code,
                    ColumnName = "IsDeleted",
                },
                Right = new ValueExpression(false, TableFieldType.Bool),
                Operator = JudgmentMethod.Equal,
            });
        }
        return dataQuery;
    }

    #region 私有方法
    /// <summary>
    /// 绑定视图数据源
    /// </summary>
    /// <param name="viewControl"></param>
    /// <param name="allDataControls"></param>
    /// <param name="dataTableDefinition"></param>
    /// <returns></returns>
    private async Task<TableSource> BindViewSource(ViewControl viewControl, 
        IEnumerable<DataControl> allDataControls, DataTableDefinition dataTableDefinition)
    {
        //视图字段
        var viewFields = await _viewControlManager.GetViewTitleMap(viewControl.Id);
        // The alias is the view code, which the join and where conditions use as TableAlias. The
        // table name comes from the table definition's code.
        return new TableSource()
        {
            Name = dataTableDefinition.Code,
            Alias = viewControl.Code,
            FieldMaps = viewFields
        };
    }
    #endregion
}
