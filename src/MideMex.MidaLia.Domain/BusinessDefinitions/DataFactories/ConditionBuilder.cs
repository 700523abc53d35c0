/*
 * Turns filter conditions into a SQL-style boolean expression string, and turns join definitions
 * into equality join expressions. BuildConditions sorts the conditions by SortNo and builds each
 * one through BuildSingleCondition. It wraps each condition in its own brackets and joins it to
 * the next with AND or OR. BuildSingleCondition builds each operand according to how it is
 * sourced, and takes its operator from GetOperator. Field names and literal values are formatted
 * through the injected FieldFormatter, which is the only state the class holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Volo.Abp.Domain.Services;
using MideMex.MidaLia.BusinessDatas;
using MideMex.MidaLia.BusinessDefinitions.WorkFlows;
using MideMex.MidaLia.DataFactories;
using MideMex.MidaLia.SystemDictionaries.JoinConditions;
using MideMex.MidaLia.SystemDictionaries.PageDefinitions;

namespace MideMex.MidaLia.BusinessDefinitions.DataFactories;

public class ConditionBuilder : DomainService
{
    private readonly FieldFormatter _fieldFormatter;

    public ConditionBuilder(FieldFormatter fieldFormatter)
    {
        _fieldFormatter = fieldFormatter;
    }

    /// <summary>
    /// 条件组装
    /// </summary>
    public string BuildConditions(List<FilterCondition> conditions)
    {
        // A null or empty list yields an empty string rather than an exception.
        if (conditions == null || conditions.Count == 0)
            return string.Empty;

        // The sort works on a copy, so the caller's list order is left unchanged, and OrderBy is
        // stable, so conditions with the same SortNo keep their list order.
        var ordered = conditions.OrderBy(c => c.SortNo).ToList();
        var sb = new StringBuilder();

        for (var i = 0; i < ordered.Count; i++)
        {
            var c = ordered[i];

            // 左括号
            if (!string.IsNullOrEmpty(c.LeftBracket))
                sb.Append(c.LeftBracket);

            // 构建单个条件表达式
            sb.Append(BuildSingleCondition(c));

            // 右括号
            if (!string.IsNullOrEmpty(c.RightBracket))
                sb.Append(c.RightBracket);

            // 连接词（不是最后一个条件时添加）
            if (i < ordered.Count - 1)
            {
                // The link word is read from the current condition and joins it to the next one,
                // so the last condition's LinkCondition is never used. Any value other than And
                // produces OR. For example, a(And), b(Or), c(And) gives "a AND b OR c".
                sb.Append(c.LinkCondition == LinkCondition.And ? " AND " : " OR ");
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// 构建单个条件表达式
    /// </summary>
    private string BuildSingleCondition(FilterCondition condition)
    {
        // 处理左侧字段/值
        string leftPart;
        // The left operand comes from Key: Field is escaped as a column name, Value is formatted
        // as a literal of TableFieldType, and ParameterConfiguration and SystemParameter are
        // inserted verbatim. Any other method throws NotSupportedException.
        switch (condition.LeftConditionMethod)
        {
            case JoinConditionMethod.Field:
                leftPart = _fieldFormatter.EscapeFieldName(condition.Key);
                break;
            case JoinConditionMethod.Value:
                leftPart = _fieldFormatter.FormatValue(condition.Key, condition.TableFieldType);
                break;
            case JoinConditionMethod.ParameterConfiguration:
                leftPart = condition.Key;
                break;
            case JoinConditionMethod.SystemParameter:
                leftPart = condition.Key;
                break;
            default:
                throw new NotSupportedException($"Unsupported join condition method: {condition.LeftConditionMethod}");
        }

        // 处理右侧字段/值
        string rightPart;
        // The right operand is built the same way from Value, but driven by JoinConditionMethod.
        // This switch still runs for Null/NotNull, so an unsupported method throws even though its
        // result would be replaced by NULL afterwards.
        switch (condition.JoinConditionMethod)
        {
            case JoinConditionMethod.Field:
                rightPart = _fieldFormatter.EscapeFieldName(condition.Value);
                break;
            case JoinConditionMethod.Value:
                // For In/NotIn with literal values, Value is split on commas, and each piece is
                // trimmed and formatted separately. For example, "1, 2,3" becomes "(f(1), f(2),
                // f(3))", where f is FormatValue.
                rightPart = condition.JudgmentMethod is SystemDictionaries.WorkFlows.JudgmentMethod.In or SystemDictionaries.WorkFlows.JudgmentMethod.NotIn
                    ? $"({string.Join(", ", condition.Value.Split(',').Select(v => _fieldFormatter.FormatValue(v.Trim(), condition.TableFieldType)))})"
                    : _fieldFormatter.FormatValue(condition.Value, condition.TableFieldType);
                break;
            case JoinConditionMethod.ParameterConfiguration:
                rightPart = condition.Value;
                break;
            case JoinConditionMethod.SystemParameter:
                rightPart = condition.Value;
                break;
            default:
                throw new NotSupportedException($"Unsupported join condition method: {condition.JoinConditionMethod}");
        }

        // 为空/不为空 右侧为 NULL
        if (condition.JudgmentMethod is SystemDictionaries.WorkFlows.JudgmentMethod.Null or SystemDictionaries.WorkFlows.JudgmentMethod.NotNull)
            rightPart = "NULL";

        // 获取运算符
        var operatorStr = GetOperator(condition.JudgmentMethod, condition.Value);

        // Operands and operator are joined with single spaces. GreaterThan gives "left > right",
        // and Null gives "left IS NULL".
        return $"{leftPart} {operatorStr} {rightPart}";
    }

    /// <summary>
    /// 从 DataJoinCondition 构建连接条件表达式
    /// </summary>
    public string BuildJoinCondition(DataJoinCondition condition)
    {
        // 如果是用户自定义条件，直接使用 Formula
        if (condition.IsCustomCondition)
            return condition.Formula;

        // Non-custom joins are always an equality of the two escaped field names. Custom
        // conditions return Formula unchanged.
        var leftExpr = _fieldFormatter.EscapeFieldName(condition.LeftField);
        var rightExpr = _fieldFormatter.EscapeFieldName(condition.RightField);

        return $"{leftExpr} = {rightExpr}";
    }

    /// <summary>
    /// 获取运算符
    /// </summary>
    private string GetOperator(SystemDictionaries.WorkFlows.JudgmentMethod method, string value)
    {
        // Null and NotNull map to IS and IS NOT, which pair with the NULL right operand set in
        // BuildSingleCondition. Any unmapped method throws NotSupportedException.
        return method switch
        {
            SystemDictionaries.WorkFlows.JudgmentMethod.Equal => "=",
            SystemDictionaries.WorkFlows.JudgmentMethod.NotEqualTo => "<>",
            SystemDictionaries.WorkFlows.JudgmentMethod.GreaterThan => ">",
            SystemDictionaries.WorkFlows.JudgmentMethod.LessThan => "<",
            SystemDictionaries.WorkFlows.JudgmentMethod.GreaterThanOrEqual => ">=",
            SystemDictionaries.WorkFlows.JudgmentMethod.LessThanOrEqual => "<=",
            SystemDictionaries.WorkFlows.JudgmentMethod.Like => "LIKE",
            SystemDictionaries.WorkFlows.JudgmentMethod.NotLike => "NOT LIKE",
            SystemDictionaries.WorkFlows.JudgmentMethod.In => "IN",
            SystemDictionaries.WorkFlows.JudgmentMethod.NotIn => "NOT IN",
            SystemDictionaries.WorkFlows.JudgmentMethod.Null => "IS",
            SystemDictionaries.WorkFlows.JudgmentMethod.NotNull => "IS NOT",
            _ => throw new NotSupportedException($"Unsupported judgment method: {method}")
        };
    }
}
