/*
 * MySQL counterpart of MsSqlDialect with the same mapping shape. Identifiers use backticks, string
 * aggregation is GROUP_CONCAT, full joins are rejected, and string literals also escape
 * backslashes.
 */
using System;
using System.Globalization;
using Volo.Abp.DependencyInjection;
using MideMex.MidaLia.SystemDictionaries.DataFactories;

namespace MideMex.MidaLia.BusinessDefinitions.DataFactories;

public class MySqlDialect : ISqlDialect, ITransientDependency
{
    public string Name => "MySQL";

    public string QuoteIdentifier(string identifier)
    {
        // Backticks inside the name are doubled, so a`b becomes `a``b`. A null identifier yields
        // an empty pair of backticks.
        return $"`{identifier?.Replace("`", "``")}`";
    }

    /// <summary>
    /// MySQL's GROUP_CONCAT separates values with a comma by default.
    /// </summary>
    public string GetAggregateFunctionName(AggregateType aggregateType)
    {
        return aggregateType switch
        {
            AggregateType.计数 => "COUNT",
            AggregateType.求和 => "SUM",
            AggregateType.平均 => "AVG",
            AggregateType.最小 => "MIN",
            AggregateType.最大 => "MAX",
            AggregateType.连接成字符 => "GROUP_CONCAT",
            _ => throw new NotSupportedException($"Unsupported aggregate type: {aggregateType}")
        };
    }

    /// <summary>
    /// A full join throws instead of producing a keyword, so any plan containing one fails under
    /// this dialect.
    /// </summary>
    public string GetJoinTypeName(JoinType joinType)
    {
        return joinType switch
        {
            JoinType.内部联接 => "INNER JOIN",
            JoinType.左侧联接 => "LEFT JOIN",
            JoinType.右侧联接 => "RIGHT JOIN",
            JoinType.完全联接 => throw new NotSupportedException("MySQL does not support full joins"),
            _ => throw new NotSupportedException($"Unsupported join type: {joinType}")
        };
    }

    public string FormatValue(object value)
    {
        if (value == null)
            return "NULL";

        // MySQL treats backslash as an escape character in string literals by default, so
        // backslashes are doubled along with single quotes: a\b'c becomes 'a\\b''c'.
        if (value is string strValue)
            return $"'{strValue.Replace("\\", "\\\\").Replace("'", "''")}'";

        if (value is bool boolValue)
            return boolValue ? "1" : "0";

        // This format drops fractional seconds.
        if (value is DateTime dateValue)
            return $"'{dateValue:yyyy-MM-dd HH:mm:ss}'";

        if (value is decimal decimalValue)
            return decimalValue.ToString(CultureInfo.InvariantCulture);

        return Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    public string GetOperator(string op)
    {
        // Matches case-insensitively as in MsSqlDialect: != becomes <>, and unknown operators
        // throw.
        return op.ToUpper() switch
        {
            "AND" => "AND",
            "OR" => "OR",
            "=" => "=",
            "!=" => "<>",
            ">" => ">",
            "<" => "<",
            ">=" => ">=",
            "<=" => "<=",
            "LIKE" => "LIKE",
            _ => throw new NotSupportedException($"Unsupported operator: {op}")
        };
    }
} 
