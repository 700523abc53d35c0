using System.Collections.Generic;
using MideMex.MidaLia.SystemDictionaries.DataSourceDefinitions;

namespace MideMex.MidaLia.BusinessDatas;

/// <summary>
/// 业务数据查询：主表、查询字段、关联表与筛选条件
/// </summary>
public class BusinessDataQueryable
{
    /// <summary>
    /// 视图标题
    /// </summary>
    public string ViewTitle { get; set; } = null!;

    /// <summary>
    /// 主表代码
    /// </summary>
    public string TableCode { get; set; } = null!;

    /// <summary>
    /// 主表别名
    /// </summary>
    public string TableAlias { get; set; } = null!;

    /// <summary>
    /// 查询字段
    /// </summary>
    public List<BusinessDataField> BusinessDataFields { get; set; } = new();

    /// <summary>
    /// 关联表（以 MainTableKey = 关联表.Id 左联接）
    /// </summary>
    public List<JoinTable> JoinTables { get; set; } = new();

    /// <summary>
    /// 筛选条件
    /// </summary>
    public List<FilterCondition> FilterConditions { get; set; } = new();
}

/// <summary>
/// 业务数据字段
/// </summary>
public class BusinessDataField
{
    /// <summary>
    /// 控件标题
    /// </summary>
    public required string ControlTitle { get; set; }

    /// <summary>
    /// 字段代码（列名）
    /// </summary>
    public required string ControlCode { get; set; }

    /// <summary>
    /// 控件代码（查询结果中的别名）
    /// </summary>
    public required string ControlAlias { get; set; }

    /// <summary>
    /// 是否查询
    /// </summary>
    public bool IsSelect { get; set; }

    /// <summary>
    /// 字段类型
    /// </summary>
    public TableFieldType TableFieldType { get; set; }
}

/// <summary>
/// 关联表
/// </summary>
public class JoinTable
{
    /// <summary>
    /// 视图标题占位 &lt;视图&gt;.&lt;控件&gt;
    /// </summary>
    public required string ViewTitle { get; set; }

    /// <summary>
    /// 表代码
    /// </summary>
    public required string TableCode { get; set; }

    /// <summary>
    /// 表别名
    /// </summary>
    public required string TableAlias { get; set; }

    /// <summary>
    /// 主表中的关联字段
    /// </summary>
    public required string MainTableKey { get; set; }

    /// <summary>
    /// 关联表的查询字段
    /// </summary>
    public List<BusinessDataField> BusinessDataFields { get; set; } = new();
}
