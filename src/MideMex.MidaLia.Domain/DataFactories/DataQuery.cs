/*
 * Holds a query as a syntax tree of select items, source, joins, conditions, grouping, union
 * parts, ordering and paging, which SQL renderers walk. Clone deep-copies every nested list and
 * expression. This lets callers change paging or ordering on a copy, as the repository's count and
 * first-row queries do, without touching the original. CloneToSubSelect wraps the whole query as a
 * derived table, so outer clauses can apply to its result.
 */
using System.Collections.Generic;
using System.Linq;
using MideMex.MidaLia.SystemDictionaries.DataFactories;

namespace MideMex.MidaLia.DataFactories;

/// <summary>
/// 数据查询（查询语法树）：选择项、来源、联接、条件、分组、合并查询、排序与分页
/// </summary>
public class DataQuery
{
    /// <summary>
    /// 查询类型
    /// </summary>
    public QueryType QueryType { get; set; }

    /// <summary>
    /// 选择项
    /// </summary>
    public List<SelectItem> SelectItems { get; set; } = new();

    /// <summary>
    /// 来源（表或子查询）
    /// </summary>
    public TableSource FromSource { get; set; } = null!;

    /// <summary>
    /// 联接
    /// </summary>
    public List<JoinClause> Joins { get; set; } = new();

    /// <summary>
    /// 条件（各项之间为并且）
    /// </summary>
    public List<ExpressionDataBase> WhereConditions { get; set; } = new();

    /// <summary>
    /// 分组项
    /// </summary>
    public List<GroupByItem> GroupByItems { get; set; } = new();

    /// <summary>
    /// 排序项
    /// </summary>
    public List<OrderByItem> OrderByItems { get; set; } = new();

    /// <summary>
    /// 合并查询（UNION ALL）
    /// </summary>
    public List<DataQuery> CombinedQueries { get; set; } = new();

    /// <summary>
    /// 跳过行数
    /// </summary>
    public int SkipCount { get; set; }

    /// <summary>
    /// 最多返回行数（0 为不限）
    /// </summary>
    public int MaxResultCount { get; set; }

    /// <summary>
    /// 是否去重
    /// </summary>
    public bool Distinct { get; set; }

    /// <summary>
    /// 数据源名称
    /// </summary>
    public string? DataSourceName { get; set; }

    /// <summary>
    /// 深拷贝
    /// </summary>
    public DataQuery Clone()
    {
        // A null FromSource stays null. Group and order items have no Clone of their own, so they
        // are rebuilt around cloned expressions, and every expression is copied through its
        // abstract Clone.
        return new DataQuery
        {
            QueryType = QueryType,
            SelectItems = SelectItems.Select(a => a.Clone()).ToList(),
            FromSource = FromSource?.Clone()!,
            Joins = Joins.Select(a => a.Clone()).ToList(),
            WhereConditions = WhereConditions.Select(a => a.Clone()).ToList(),
            GroupByItems = GroupByItems.Select(a => new GroupByItem { Expression = a.Expression.Clone() }).ToList(),
            OrderByItems = OrderByItems.Select(a => new OrderByItem { Expression = a.Expression.Clone(), Direction = a.Direction }).ToList(),
            CombinedQueries = CombinedQueries.Select(a => a.Clone()).ToList(),
            SkipCount = SkipCount,
            MaxResultCount = MaxResultCount,
            Distinct = Distinct,
            DataSourceName = DataSourceName
        };
    }

    /// <summary>
    /// 包装为子查询：SELECT 别名.各选择项别名 FROM (本查询) 别名
    /// </summary>
    public DataQuery CloneToSubSelect()
    {
        // The outer query reuses the inner source's Name and Alias, with the full clone as its
        // subquery. Each select item becomes alias.itemAlias, so an item aliased Total under alias
        // t is selected as t.Total AS Total. Joins, conditions, ordering, paging, Distinct and
        // Aggregate stay inside the subquery and are not carried to the outer level.
        return new DataQuery
        {
            QueryType = QueryType.Normal,
            FromSource = new TableSource { Name = FromSource.Name, Alias = FromSource.Alias, SubQuery = Clone() },
            SelectItems = SelectItems.Select(a => new SelectItem
            {
                Expression = new ColumnExpression { TableAlias = FromSource.Alias, ColumnName = a.Alias },
                TableFieldType = a.TableFieldType,
                Alias = a.Alias
            }).ToList(),
            DataSourceName = DataSourceName
        };
    }
}
