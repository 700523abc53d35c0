using System;
using System.Collections.Generic;
using MideMex.MidaLia.BusinessDefinitions.WorkFlows;
using MideMex.MidaLia.SystemDictionaries.DataFactories;
using MideMex.MidaLia.SystemDictionaries.DataSourceDefinitions;

namespace MideMex.MidaLia.DataFactories;

/// <summary>
/// 数据节点的选择字段
/// </summary>
public class SelectField
{
    /// <summary>
    /// 字段标题
    /// </summary>
    public required string Title { get; set; }

    /// <summary>
    /// 字段代码（列名与别名）
    /// </summary>
    public required string Code { get; set; }

    /// <summary>
    /// 字段类型
    /// </summary>
    public TableFieldType TableFieldType { get; set; }

    /// <summary>
    /// 字段分组（分组、聚合、计算）
    /// </summary>
    public SelectFieldGroup SelectFieldGroup { get; set; }

    /// <summary>
    /// 聚合方式
    /// </summary>
    public AggregateType? AggregateType { get; set; }
}

/// <summary>
/// 联接节点的一个联接
/// </summary>
public class JoinData
{
    /// <summary>
    /// 被联接的父节点
    /// </summary>
    public Guid ParentNodeId { get; set; }

    /// <summary>
    /// 联接方式
    /// </summary>
    public JoinType JoinType { get; set; }

    /// <summary>
    /// 联接条件
    /// </summary>
    public List<DataJoinCondition> JoinConditions { get; set; } = new();
}

/// <summary>
/// 合并节点的一个合并来源
/// </summary>
public class MergeData
{
    /// <summary>
    /// 合并的父节点
    /// </summary>
    public Guid ParentNodeId { get; set; }

    /// <summary>
    /// 该来源的选择字段
    /// </summary>
    public List<SelectField> SelectFields { get; set; } = new();
}

/// <summary>
/// 数据工厂的 SQL 结构
/// </summary>
public class SqlStructure
{
}
