/*
 * Converts query-building choices into PostgreSQL text: double-quoted identifiers, aggregate
 * function names, join keywords, literal values and operators. Each mapping method is a switch
 * that throws NotSupportedException for any value it does not list, so an unknown input raises an
 * error instead of producing a SQL fragment.
 */
using System;
using System.Globalization;
using Volo.Abp.DependencyInjection;
using MideMex.MidaLia.SystemDictionaries.DataFactories;

namespace MideMex.MidaLia.BusinessDefinitions.DataFactories
{
    /// <summary>
    /// PostgreSQL SQL方言实现
    /// </summary>
    public class PgSqlDialect : ISqlDialect, ITransientDependency
    {
        /// <summary>
        /// 方言名称
        /// </summary>
        public string Name => "PostgreSQL";

        /// <summary>
        /// 引用标识符
        /// </summary>
        public string QuoteIdentifier(string identifier)
        {
            // Double quotes keep the name's case in PostgreSQL; for example, Order becomes
            // "Order".
            return $"\"{identifier}\"";
        }

        /// <summary>
        /// 获取聚合函数名称
        /// </summary>
        public string GetAggregateFunctionName(AggregateType aggregateType)
        {
            // STRING_AGG is the only listed function here that needs a separator argument in
            // PostgreSQL.
            return aggregateType switch
            {
                AggregateType.计数 => "COUNT",
                AggregateType.求和 => "SUM",
                AggregateType.平均 => "AVG",
                AggregateType.最小 => "MIN",
                AggregateType.最大 => "MAX",
                AggregateType.连接成字符 => "STRING_AGG",
                _ => throw new NotSupportedException($"Unsupported aggregate type: {aggregateType}")
            };
        }

        /// <summary>
        /// 获取连接类型名称
        /// </summary>
        public string GetJoinTypeName(JoinType joinType)
        {
            // Each of the four join types maps to its ANSI keyword pair.
            return joinType switch
            {
                JoinType.内部联接 => "INNER JOIN",
                JoinType.左侧联接 => "LEFT JOIN",
                JoinType.右侧联接 => "RIGHT JOIN",
                JoinType.完全联接 => "FULL JOIN",
                _ => throw new NotSupportedException($"Unsupported join type: {joinType}")
            };
        }

        /// <summary>
        /// 格式化值（防止SQL注入）
        /// </summary>
        public string FormatValue(object value)
        {
            // A null value becomes the unquoted keyword NULL.
            if (value == null)
                return "NULL";

            // Embedded single quotes are doubled; for example, O'Brien becomes 'O''Brien'.
            if (value is string strValue)
            {
                // 转义单引号防止SQL注入
                return $"'{strValue.Replace("'", "''")}'";
            }

            if (value is bool boolValue)
            {
                return boolValue ? "TRUE" : "FALSE";
            }

            // The value is rendered to whole seconds inside quotes, so fractional seconds are
            // dropped.
            if (value is DateTime dateValue)
            {
                return $"'{dateValue:yyyy-MM-dd HH:mm:ss}'";
            }

            // Invariant culture keeps a dot as the decimal separator; for example, 1.5m gives 1.5
            // in any locale.
            if (value is decimal decimalValue)
            {
                return decimalValue.ToString(CultureInfo.InvariantCulture);
            }

            // 默认返回字符串表示
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 获取运算符
        /// </summary>
        public string GetOperator(string op)
        {
            // Upper-casing first makes the match case-insensitive, so "like" yields LIKE. The
            // operator "!=" is rewritten to <>.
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
}
