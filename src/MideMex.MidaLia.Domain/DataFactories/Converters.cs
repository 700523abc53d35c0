/*
 * Turns configured select fields, filter rows and join conditions into DataQuery expression nodes.
 * Filter rows are first flattened into a token list of brackets, conditions and AND/OR links. A
 * recursive-descent parser then builds a tree with OR at the lowest precedence. Join conditions
 * become a left-nested AND chain. Literal values are converted by field type through
 * DynamicValueConverter.
 */
using System.Collections.Generic;
using System.Linq;
using MideMex.MidaLia.BusinessDatas;
using MideMex.MidaLia.BusinessDefinitions.WorkFlows;
using MideMex.MidaLia.SystemDictionaries.JoinConditions;
using MideMex.MidaLia.SystemDictionaries.PageDefinitions;
using MideMex.MidaLia.SystemDictionaries.WorkFlows;

namespace MideMex.MidaLia.DataFactories;

/// <summary>
/// 选择字段转换为选择项
/// </summary>
public static class SelectFieldConverter
{
    /// <summary>
    /// 以字段代码为列名和别名
    /// </summary>
    public static SelectItem ConvertToSelectItem(SelectField selectField)
    {
        // The column carries no table alias, and the field code serves as both the column name and
        // the output alias.
        return new SelectItem
        {
            Expression = new ColumnExpression { ColumnName = selectField.Code },
            TableFieldType = selectField.TableFieldType,
            Alias = selectField.Code
        };
    }
}

/// <summary>
/// 筛选条件转换为表达式树
/// </summary>
public static class FilterConditionConverter
{
    /// <summary>
    /// 按序号排列的带括号、连接条件的筛选行转换为一棵表达式树：
    /// 括号决定分组，"并且"先于"或者"结合（与 SQL 相同）；每行为 键 判断方式 值 的二元表达式
    /// </summary>
    public static ExpressionDataBase ConvertToExpressionTree(this List<FilterCondition> filterConditions)
    {
        // The tokens are boxed '(' and ')' chars, FilterCondition rows and JudgmentMethod.And or
        // Or links.
        var tokens = new List<object>();
        var depth = 0;
        // OrderBy is stable, so rows with equal SortNo keep their input order.
        var ordered = filterConditions.OrderBy(a => a.SortNo).ToList();
        for (var i = 0; i < ordered.Count; i++)
        {
            var condition = ordered[i];
            // Only '(' characters count, so a LeftBracket of "((" opens two groups.
            foreach (var _ in (condition.LeftBracket ?? "").Where(c => c == '('))
            {
                tokens.Add('(');
                depth++;
            }
            tokens.Add(condition);
            // A ')' is kept only while a group is open. With depth 1 and a RightBracket of "))",
            // one closer is added and the other is dropped.
            foreach (var _ in (condition.RightBracket ?? "").Where(c => c == ')' && depth > 0))
            {
                tokens.Add(')');
                depth--;
            }
            // A row's LinkCondition joins it to the next row, so the last row's link is ignored.
            // Any value other than Or is treated as And.
            if (i < ordered.Count - 1)
            {
                tokens.Add(condition.LinkCondition == LinkCondition.Or ? JudgmentMethod.Or : JudgmentMethod.And);
            }
        }
        var position = 0;
        // Parsing starts at the Or level, so A and B or C becomes Or(And(A, B), C). An empty list
        // leaves no tokens, and ParsePrimary then throws ArgumentOutOfRangeException at tokens[0].
        return ParseLink(tokens, ref position, JudgmentMethod.Or);
    }

    private static ExpressionDataBase ParseLink(List<object> tokens, ref int position, JudgmentMethod link)
    {
        // The Or level parses And-level operands, and the And level parses primaries. The loop
        // nests to the left, so A or B or C becomes Or(Or(A, B), C).
        var left = link == JudgmentMethod.Or ? ParseLink(tokens, ref position, JudgmentMethod.And) : ParsePrimary(tokens, ref position);
        while (position < tokens.Count && tokens[position] is JudgmentMethod method && method == link)
        {
            position++;
            var right = link == JudgmentMethod.Or ? ParseLink(tokens, ref position, JudgmentMethod.And) : ParsePrimary(tokens, ref position);
            left = new BinaryExpression { Left = left, Operator = link, Right = right };
        }
        return left;
    }

    private static ExpressionDataBase ParsePrimary(List<object> tokens, ref int position)
    {
        if (tokens[position] is '(')
        {
            position++;
            var inner = ParseLink(tokens, ref position, JudgmentMethod.Or);
            // A missing ')' is tolerated, so an unclosed '(' groups everything up to the end of
            // the tokens.
            if (position < tokens.Count && tokens[position] is ')')
            {
                position++;
            }
            return inner;
        }
        return Convert((FilterCondition)tokens[position++]);
    }

    private static ExpressionDataBase Convert(FilterCondition condition)
    {
        // The Key becomes a typed literal only when LeftConditionMethod is Value, and otherwise
        // raw formula text. The Value is raw formula text for CharacterEquals or for Field,
        // ParameterConfiguration and SystemParameter join methods, and otherwise a typed literal.
        return new BinaryExpression
        {
            Left = condition.LeftConditionMethod == JoinConditionMethod.Value
                ? new ValueExpression(TypedValue(condition.Key, condition), condition.TableFieldType)
                : new FormulaExpression { Formula = condition.Key },
            Operator = condition.JudgmentMethod,
            Right = condition.JudgmentMethod == JudgmentMethod.CharacterEquals
                    || condition.JoinConditionMethod is JoinConditionMethod.Field or JoinConditionMethod.ParameterConfiguration or JoinConditionMethod.SystemParameter
                ? new FormulaExpression { Formula = condition.Value }
                : new ValueExpression(TypedValue(condition.Value, condition), condition.TableFieldType)
        };
    }

    /// <summary>
    /// 文本值按字段类型转换（In/NotIn 按逗号拆为列表）
    /// </summary>
    private static object? TypedValue(string? text, FilterCondition condition)
    {
        // For In and NotIn, "1, 2,3" becomes three trimmed, converted items. Null text splits to a
        // single empty item.
        var type = DynamicValueConverter.ClrType(condition.TableFieldType);
        return condition.JudgmentMethod is JudgmentMethod.In or JudgmentMethod.NotIn
            ? (text ?? "").Split(',').Select(a => DynamicValueConverter.To(a.Trim(), type)).ToList()
            : DynamicValueConverter.To(text, type);
    }
}

/// <summary>
/// 数据行联接条件转换为表达式
/// </summary>
public static class DataJoinConditionConverter
{
    /// <summary>
    /// 各条件以"并且"相连：自定义条件为公式，否则为 左字段 = 右字段（字段写作 别名.列名 或 列名）；没有条件时为 null
    /// </summary>
    public static ExpressionDataBase? ConvertToExpression(List<DataJoinCondition> joinConditions)
    {
        // The Aggregate is seeded with null, so an empty list returns null and [A, B, C] returns
        // And(And(A, B), C).
        return joinConditions
            .Select(a => a.IsCustomCondition
                ? new FormulaExpression { Formula = a.Formula }
                : (ExpressionDataBase)new BinaryExpression { Left = Column(a.LeftField), Operator = JudgmentMethod.Equal, Right = Column(a.RightField) })
            .Aggregate((ExpressionDataBase?)null, (left, right) => left == null ? right : new BinaryExpression { Left = left, Operator = JudgmentMethod.And, Right = right });
    }

    private static ColumnExpression Column(string field)
    {
        // The split is at the last dot, so "o.Customer.Id" gives alias "o.Customer" and column
        // "Id". A name without a dot gets no alias.
        var dot = field.LastIndexOf('.');
        return dot < 0
            ? new ColumnExpression { ColumnName = field }
            : new ColumnExpression { TableAlias = field[..dot], ColumnName = field[(dot + 1)..] };
    }
}
