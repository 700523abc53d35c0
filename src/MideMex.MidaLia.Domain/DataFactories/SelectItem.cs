using MideMex.MidaLia.SystemDictionaries.DataFactories;
using MideMex.MidaLia.SystemDictionaries.DataSourceDefinitions;

namespace MideMex.MidaLia.DataFactories;

/// <summary>
/// 选择项
/// </summary>
public class SelectItem
{
    /// <summary>
    /// 表达式（列或公式）
    /// </summary>
    public required ExpressionDataBase Expression { get; set; }

    /// <summary>
    /// 字段类型
    /// </summary>
    public TableFieldType TableFieldType { get; set; }

    /// <summary>
    /// 别名
    /// </summary>
    public required string Alias { get; set; }

    /// <summary>
    /// 聚合方式（为空时不聚合）
    /// </summary>
    public AggregateType? Aggregate { get; set; }

    /// <summary>
    /// 深拷贝
    /// </summary>
    public SelectItem Clone()
    {
        // Only Expression is cloned, so editing the copy's expression leaves this item as it was;
        // the other members are copied as they are.
        return new SelectItem { Expression = Expression.Clone(), TableFieldType = TableFieldType, Alias = Alias, Aggregate = Aggregate };
    }
}
