/*
 * Turns field names, table names, literal values and select-list entries into SQL Server style
 * text. Identifiers are bracketed only when they hold characters outside ASCII letters, digits and
 * underscore, and values are quoted or converted according to TableFieldType. SqlGenerationService
 * uses it when building node queries.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Volo.Abp.Domain.Services;
using MideMex.MidaLia.DataFactories;
using MideMex.MidaLia.SystemDictionaries.DataFactories;
using MideMex.MidaLia.SystemDictionaries.DataSourceDefinitions;

namespace MideMex.MidaLia.BusinessDefinitions.DataFactories;

public class FieldFormatter : DomainService
{
    /// <summary>
    /// 格式化字段名，处理特殊字符和关键字
    /// </summary>
    public string EscapeFieldName(string fieldName)
    {
        // Null or empty names come back unchanged. Otherwise any character other than an ASCII
        // letter, digit or underscore triggers bracketing, so order date becomes [order date], a]b
        // becomes [a]]b], and Name is returned as is.
        if (string.IsNullOrEmpty(fieldName))
            return fieldName;

        // 如果字段名包含特殊字符或空格，使用方括号包围
        if (Regex.IsMatch(fieldName, @"[^a-zA-Z0-9_]") || fieldName.Contains(" "))
        {
            // 处理字段名中的方括号
            return $"[{fieldName.Replace("]", "]]")}]";
        }

        return fieldName;
    }

    /// <summary>
    /// 格式化表名，处理特殊字符和关键字
    /// </summary>
    public string EscapeTableName(string tableName)
    {
        // Same rule as for field names: only unusual characters, not reserved words, cause
        // bracketing.
        if (string.IsNullOrEmpty(tableName))
            return tableName;

        // 如果表名包含特殊字符或空格，使用方括号包围
        if (Regex.IsMatch(tableName, @"[^a-zA-Z0-9_]") || tableName.Contains(" "))
        {
            // 处理表名中的方括号
            return $"[{tableName.Replace("]", "]]")}]";
        }

        return tableName;
    }

    /// <summary>
    /// 格式化值，根据值类型添加适当的引号和转义
    /// </summary>
    public string FormatValue(string value, TableFieldType fieldType)
    {
        switch (fieldType)
        {
            case TableFieldType.String:
                // Empty text gives '' here, whereas the 选择 case turns empty text into NULL.
                return $"'{value.Replace("'", "''")}'";

            case TableFieldType.选择:
                return value.IsNullOrEmpty() ? "NULL" : $"'{value.Replace("'", "''")}'";

            case TableFieldType.DateTime:
                if (value.IsNullOrEmpty())
                    return "NULL";
                // DateTime.TryParse uses the current culture. A parsed value is rewritten without
                // fractional seconds, and anything else is quoted as given.
                if (DateTime.TryParse(value, out DateTime dateValue))
                    return $"'{dateValue:yyyy-MM-dd HH:mm:ss}'";
                return $"'{value.Replace("'", "''")}'";

            case TableFieldType.Bool:
                if (value.IsNullOrEmpty())
                    return "NULL";
                if (bool.TryParse(value, out bool boolValue))
                    return boolValue ? "1" : "0";
                // Reached only when bool.TryParse fails, so text such as yes or 1 yields 0.
                return value.ToLower() == "true" ? "1" : "0";

            case TableFieldType.Number:
            case TableFieldType.Decimal:
                if (value.IsNullOrEmpty())
                    return "NULL";
                // Uses the invariant culture with NumberStyles.Number, so 1,234.50 becomes
                // 1234.50. Non-numeric text falls through to a quoted string.
                if (decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal numValue))
                    return numValue.ToString(CultureInfo.InvariantCulture);
                return $"'{value.Replace("'", "''")}'";

            default:
                return $"'{value.Replace("'", "''")}'";
        }
    }

    /// <summary>
    /// 格式化选择字段
    /// </summary>
    public string FormatSelectField(SelectField field)
    {
        // Calculated fields are checked first, so their Title is emitted raw as the expression
        // even when AggregateType is set: a+b gives a+b AS [a+b].
        if (field.SelectFieldGroup == SelectFieldGroup.计算字段)
        {
            return $"{field.Title} AS {EscapeFieldName(field.Title)}";
        }

        if (field.AggregateType.HasValue)
        {
            var function = GetAggregateFunction(field.AggregateType.Value);
            // STRING_AGG gets a comma separator argument, so Name gives STRING_AGG(Name, ',') AS
            // Name, while SUM on Amount gives SUM(Amount) AS Amount.
            return $"{function}({EscapeFieldName(field.Title)}{(function == "STRING_AGG" ? ", ','" : "")}) AS {EscapeFieldName(field.Title)}";
        }

        return EscapeFieldName(field.Title);
    }

    /// <summary>
    /// Any AggregateType value outside the six mapped ones throws NotSupportedException.
    /// </summary>
    private string GetAggregateFunction(AggregateType aggregateType)
    {
        return aggregateType switch
        {
            AggregateType.计数 => "COUNT",
            AggregateType.求和 => "SUM",
            AggregateType.平均 => "AVG",
            AggregateType.最小 => "MIN",
            AggregateType.最大 => "MAX",
            AggregateType.连接成字符 => "STRING_AGG", // 或其他数据库特定的字符串聚合函数
            _ => throw new NotSupportedException($"Unsupported aggregate type: {aggregateType}")
        };
    }
}
