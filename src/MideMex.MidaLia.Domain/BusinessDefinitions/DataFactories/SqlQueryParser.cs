using System.Collections;
using System.Text;
using MideMex.MidaLia.DataFactories;
using MideMex.MidaLia.SystemDictionaries.WorkFlows;

namespace MideMex.MidaLia.BusinessDefinitions.DataFactories;

/// <summary>
/// SQL查询解析器：按方言把 DataQuery 写成 SQL（合并查询为 UNION ALL，分页按各方言语法，0 为不限）
/// </summary>
public class SqlQueryParser(IEnumerable<ISqlDialect> dialects) : ISqlQueryParser
{
    /// <summary>
    /// 按方言名称解析（为空时为 MySQL，数据层运行于 MariaDB）
    /// </summary>
    public string Parse(DataQuery query, string dialectName = null)
    {
        // The dialect name must match a registered dialect's Name exactly ("MSSQL", "MySQL",
        // "PostgreSQL"). Otherwise First throws InvalidOperationException.
        return Parse(query, dialects.First(a => a.Name == (dialectName ?? "MySQL")));
    }

    public string Parse(DataQuery query, ISqlDialect dialect)
    {
        // The FROM source and every join table are listed so that formula placeholders can resolve
        // against any table in the query.
        var sources = query.Joins.Select(a => a.Table).Prepend(query.FromSource).ToList();
        string Text(ExpressionDataBase expression) => ParseExpression(expression, dialect, sources);

        var sql = new StringBuilder(query.Distinct ? "SELECT DISTINCT " : "SELECT ");
        // Aliases are always quoted. With no select items the query selects *.
        sql.Append(query.SelectItems.Count == 0 ? "*" : string.Join(", ", query.SelectItems.Select(a => $"{Aggregate(a, Text(a.Expression), dialect)} AS {dialect.QuoteIdentifier(a.Alias)}")));
        sql.Append(" FROM ").Append(Source(query.FromSource, dialect));
        foreach (var join in query.Joins)
        {
            // A join without a condition becomes ON 1 = 1, which returns every combination of
            // rows.
            sql.Append($" {dialect.GetJoinTypeName(join.Type)} {Source(join.Table, dialect)} ON {(join.Condition == null ? "1 = 1" : Text(join.Condition))}");
        }
        if (query.WhereConditions.Count > 0)
        {
            sql.Append(" WHERE ").Append(string.Join(" AND ", query.WhereConditions.Select(Text)));
        }
        if (query.GroupByItems.Count > 0)
        {
            sql.Append(" GROUP BY ").Append(string.Join(", ", query.GroupByItems.Select(a => Text(a.Expression))));
        }
        foreach (var combined in query.CombinedQueries)
        {
            var text = Parse(combined, dialect);
            // A branch with its own ORDER BY or paging is wrapped in parentheses so those clauses
            // bind to that branch. The ORDER BY and paging that follow apply to the whole union.
            sql.Append(" UNION ALL ").Append(combined.OrderByItems.Count > 0 || combined.SkipCount > 0 || combined.MaxResultCount > 0 ? $"({text})" : text);
        }
        if (query.OrderByItems.Count > 0)
        {
            sql.Append(" ORDER BY ").Append(string.Join(", ", query.OrderByItems.Select(a => $"{Text(a.Expression)} {a.Direction}")));
        }
        return sql.Append(Paging(query, dialect)).ToString();
    }

    /// <summary>
    /// 解析表达式；公式中的 &lt;视图&gt;.&lt;字段&gt; 占位按各来源的 FieldMaps 替换为 别名.列名
    /// </summary>
    public string ParseExpression(ExpressionDataBase expression, ISqlDialect dialect, IEnumerable<TableSource> sources)
    {
        string Text(ExpressionDataBase e) => ParseExpression(e, dialect, sources);
        string Column(string? alias, string name) => alias == null ? dialect.QuoteIdentifier(name) : $"{dialect.QuoteIdentifier(alias)}.{dialect.QuoteIdentifier(name)}";
        // A Guid is turned into a string first so that the dialect quotes it; otherwise it would
        // be written unquoted.
        string Value(object? value) => dialect.FormatValue(value is Guid ? value.ToString()! : value!);

        return expression switch
        {
            ColumnExpression column => Column(column.TableAlias, column.ColumnName),
            ValueExpression { Value: IEnumerable list and not string } => string.Join(", ", list.Cast<object?>().Select(Value)),
            ValueExpression value => Value(value.Value),
            FormulaExpression formula => sources.SelectMany(a => a.FieldMaps).OrderByDescending(a => a.Key.Length)
                .Aggregate(formula.Formula, (text, map) => text.Replace(map.Key, string.Join(".", map.Value.Split('.').Select(dialect.QuoteIdentifier)))),
            BinaryExpression binary => binary.Operator switch
            {
                JudgmentMethod.And or JudgmentMethod.Or => $"({Text(binary.Left)} {dialect.GetOperator(binary.Operator.ToString())} {Text(binary.Right)})",
                JudgmentMethod.Null => $"{Text(binary.Left)} IS NULL",
                JudgmentMethod.NotNull => $"{Text(binary.Left)} IS NOT NULL",
                JudgmentMethod.In or JudgmentMethod.NotIn when binary.Right is ValueExpression { Value: ICollection { Count: 0 } } => binary.Operator == JudgmentMethod.In ? "1 = 0" : "1 = 1",
                JudgmentMethod.In => $"{Text(binary.Left)} IN ({Text(binary.Right)})",
                JudgmentMethod.NotIn => $"{Text(binary.Left)} NOT IN ({Text(binary.Right)})",
                JudgmentMethod.NotLike => $"{Text(binary.Left)} NOT LIKE {Text(binary.Right)}",
                _ => $"{Text(binary.Left)} {dialect.GetOperator(Operator(binary.Operator))} {Text(binary.Right)}"
            },
            _ => throw new NotSupportedException($"Unsupported expression: {expression.GetType().Name}")
        };
    }

    private static string Operator(JudgmentMethod method)
    {
        return method switch
        {
            JudgmentMethod.Equal or JudgmentMethod.CharacterEquals => "=",
            JudgmentMethod.NotEqualTo => "!=",
            JudgmentMethod.GreaterThan => ">",
            JudgmentMethod.LessThan => "<",
            JudgmentMethod.GreaterThanOrEqual => ">=",
            JudgmentMethod.LessThanOrEqual => "<=",
            _ => "LIKE"
        };
    }

    private static string Aggregate(SelectItem item, string text, ISqlDialect dialect)
    {
        if (item.Aggregate == null)
        {
            return text;
        }
        var function = dialect.GetAggregateFunctionName(item.Aggregate.Value);
        // Only STRING_AGG gets the ',' separator; other functions take the expression alone.
        return function == "STRING_AGG" ? $"STRING_AGG({text}, ',')" : $"{function}({text})";
    }

    private string Source(TableSource source, ISqlDialect dialect)
    {
        // A subquery is rendered recursively with the same dialect and is always given an alias.
        return $"{(source.SubQuery == null ? dialect.QuoteIdentifier(source.Name) : $"({Parse(source.SubQuery, dialect)})")} AS {dialect.QuoteIdentifier(source.Alias)}";
    }

    private static string Paging(DataQuery query, ISqlDialect dialect)
    {
        // Zero or less in both counts means no paging at all.
        if (query.SkipCount <= 0 && query.MaxResultCount <= 0)
        {
            return "";
        }
        return dialect switch
        {
            MsSqlDialect => (query.OrderByItems.Count == 0 ? " ORDER BY (SELECT NULL)" : "") + $" OFFSET {query.SkipCount} ROWS"
                            + (query.MaxResultCount > 0 ? $" FETCH NEXT {query.MaxResultCount} ROWS ONLY" : ""),
            PgSqlDialect => (query.MaxResultCount > 0 ? $" LIMIT {query.MaxResultCount}" : "") + (query.SkipCount > 0 ? $" OFFSET {query.SkipCount}" : ""),
            _ => $" LIMIT {(query.MaxResultCount > 0 ? query.MaxResultCount : ulong.MaxValue)}" + (query.SkipCount > 0 ? $" OFFSET {query.SkipCount}" : "")
        };
    }
}
