using MideMex.MidaLia.SystemDictionaries.BusinessDatas;
using MideMex.MidaLia.SystemDictionaries.DataFactories;

namespace MideMex.MidaLia.DataFactories;

/// <summary>
/// 联接
/// </summary>
public class JoinClause
{
    /// <summary>
    /// 联接方式
    /// </summary>
    public JoinType Type { get; set; }

    /// <summary>
    /// 联接的来源
    /// </summary>
    public required TableSource Table { get; set; }

    /// <summary>
    /// 联接条件
    /// </summary>
    public ExpressionDataBase? Condition { get; set; }

    /// <summary>
    /// 深拷贝
    /// </summary>
    public JoinClause Clone() => new() { Type = Type, Table = Table.Clone(), Condition = Condition?.Clone() };
}

/// <summary>
/// 分组项
/// </summary>
public class GroupByItem
{
    /// <summary>
    /// 分组表达式
    /// </summary>
    public required ExpressionDataBase Expression { get; set; }
}

/// <summary>
/// 排序项
/// </summary>
public class OrderByItem
{
    /// <summary>
    /// 排序表达式
    /// </summary>
    public required ExpressionDataBase Expression { get; set; }

    /// <summary>
    /// 排序方式
    /// </summary>
    public SortType Direction { get; set; }
}
