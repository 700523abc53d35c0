using MideMex.MidaLia.SystemDictionaries.DataSourceDefinitions;
using MideMex.MidaLia.SystemDictionaries.WorkFlows;

namespace MideMex.MidaLia.DataFactories;

/// <summary>
/// 表达式树节点
/// </summary>
public abstract class ExpressionDataBase
{
    /// <summary>
    /// 深拷贝
    /// </summary>
    public abstract ExpressionDataBase Clone();
}

/// <summary>
/// 列：别名.列名（别名为空时只有列名）
/// </summary>
public class ColumnExpression : ExpressionDataBase
{
    /// <summary>
    /// 表别名
    /// </summary>
    public string? TableAlias { get; set; }

    /// <summary>
    /// 列名
    /// </summary>
    public required string ColumnName { get; set; }

    public override ExpressionDataBase Clone() => new ColumnExpression { TableAlias = TableAlias, ColumnName = ColumnName };
}

/// <summary>
/// 值：按字段类型格式化的字面值（null 为 NULL；In/NotIn 的值为列表）
/// </summary>
public class ValueExpression : ExpressionDataBase
{
    /// <summary>
    /// No check ties Value to TableFieldType; callers supply an already converted value.
    /// </summary>
    public ValueExpression(object? value, TableFieldType tableFieldType)
    {
        Value = value;
        TableFieldType = tableFieldType;
    }

    /// <summary>
    /// 值
    /// </summary>
    public object? Value { get; set; }

    /// <summary>
    /// 字段类型
    /// </summary>
    public TableFieldType TableFieldType { get; set; }

    /// <summary>
    /// The Value object is passed by reference, so a list value (In/NotIn) is shared between the
    /// copy and the original.
    /// </summary>
    public override ExpressionDataBase Clone() => new ValueExpression(Value, TableFieldType);
}

/// <summary>
/// 二元运算：比较（JudgmentMethod 的比较运算）或逻辑运算（And / Or）
/// </summary>
public class BinaryExpression : ExpressionDataBase
{
    /// <summary>
    /// 左侧
    /// </summary>
    public required ExpressionDataBase Left { get; set; }

    /// <summary>
    /// 运算符
    /// </summary>
    public JudgmentMethod Operator { get; set; }

    /// <summary>
    /// 右侧
    /// </summary>
    public required ExpressionDataBase Right { get; set; }

    /// <summary>
    /// Left and Right are required, so the recursion never meets null children.
    /// </summary>
    public override ExpressionDataBase Clone() => new BinaryExpression { Left = Left.Clone(), Operator = Operator, Right = Right.Clone() };
}

/// <summary>
/// 公式：原样写入的 SQL 文本，其中的 &lt;视图&gt;.&lt;字段&gt; 占位由 TableSource.FieldMaps 替换
/// </summary>
public class FormulaExpression : ExpressionDataBase
{
    /// <summary>
    /// 公式文本
    /// </summary>
    public required string Formula { get; set; }

    public override ExpressionDataBase Clone() => new FormulaExpression { Formula = Formula };
}
