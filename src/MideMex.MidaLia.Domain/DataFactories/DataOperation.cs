using System.Collections.Generic;

namespace MideMex.MidaLia.DataFactories;

/// <summary>
/// 数据操作（新增、修改、删除）
/// </summary>
public abstract class DataOperation
{
    /// <summary>
    /// 操作的表
    /// </summary>
    public required TableSource FromSource { get; set; }
}

/// <summary>
/// 新增
/// </summary>
public class DataInsert : DataOperation
{
    /// <summary>
    /// 列与值
    /// </summary>
    public List<ColumnValuePair> Values { get; set; } = new();
}

/// <summary>
/// 修改
/// </summary>
public class DataUpdate : DataOperation
{
    /// <summary>
    /// 修改的列与值
    /// </summary>
    public List<ColumnValuePair> SetValues { get; set; } = new();

    /// <summary>
    /// 条件（各项之间为并且）
    /// </summary>
    public List<ExpressionDataBase> WhereConditions { get; set; } = new();
}

/// <summary>
/// 删除
/// </summary>
public class DataDelete : DataOperation
{
    /// <summary>
    /// 条件（各项之间为并且）
    /// </summary>
    public List<ExpressionDataBase> WhereConditions { get; set; } = new();
}

/// <summary>
/// 列与值
/// </summary>
public class ColumnValuePair
{
    /// <summary>
    /// 列名
    /// </summary>
    public required string ColumnName { get; set; }

    /// <summary>
    /// 值
    /// </summary>
    public required ValueExpression Value { get; set; }
}
