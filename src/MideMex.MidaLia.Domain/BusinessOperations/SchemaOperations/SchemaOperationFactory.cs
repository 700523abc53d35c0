/*
 * Turns table and view change requests into MySQL DDL and runs each statement on the connection of
 * the given data source. TableOperation builds CREATE, DROP or ALTER TABLE from the field
 * operations, with Column and ColumnType writing each column definition. ViewOperation parses the
 * stored query through the parser and dialect and rewrites SQL Server syntax before CREATE OR
 * REPLACE VIEW. Each statement opens its own connection through DataSourceConnectionProvider and
 * runs as a single command.
 */
using MideMex.MidaLia.BusinessDatas;
using MideMex.MidaLia.BusinessDefinitions.DataFactories;
using MideMex.MidaLia.Conditions;
using MideMex.MidaLia.DataFactories;
using MideMex.MidaLia.SystemBase.Data;
using MideMex.MidaLia.SystemDictionaries.BusinessFactories;
using MideMex.MidaLia.SystemDictionaries.DataSourceDefinitions;
using MySqlConnector;
using Volo.Abp.DependencyInjection;

namespace MideMex.MidaLia.BusinessOperations.SchemaOperations;

/// <summary>
/// 表与视图结构操作（MariaDB/MySQL）：按字段操作建表、改表、删表；按查询建视图
/// </summary>
public class SchemaOperationFactory(DataSourceConnectionProvider connectionProvider, MySqlDialect dialect, ISqlQueryParser queryParser)
    : ISchemaOperationFactory, ITransientDependency
{
    /// <summary>
    /// Builds at most one statement per call. Add turns every field into a column definition,
    /// whatever the field's own operation type. Remove ignores the fields. None, View and
    /// ViewModify yield null, so nothing runs.
    /// </summary>
    public async Task TableOperation(TableOperation tableOperation, Guid dataSourceId)
    {
        var table = dialect.QuoteIdentifier(tableOperation.Code);
        var fields = tableOperation.FieldOperations;
        // Example for Alter with field A (Add) and field B (Remove): ALTER TABLE t ADD COLUMN A
        // ..., DROP COLUMN B, with names quoted by the dialect. Fields marked None or Alter both
        // become MODIFY COLUMN.
        var sql = tableOperation.SchemaOperationType switch
        {
            SchemaOperationType.Add => $"CREATE TABLE {table} ({string.Join(", ", fields.Select(Column))})",
            SchemaOperationType.Remove => $"DROP TABLE IF EXISTS {table}",
            SchemaOperationType.Alter => $"ALTER TABLE {table} " + string.Join(", ", fields.Select(f =>
                f.SchemaOperationType switch
                {
                    SchemaOperationType.Add => "ADD COLUMN " + Column(f),
                    SchemaOperationType.Remove => "DROP COLUMN " + dialect.QuoteIdentifier(f.Code),
                    _ => "MODIFY COLUMN " + Column(f)
                })),
            _ => null
        };
        if (sql != null)
        {
            await ExecuteAsync(sql, dataSourceId);
        }
    }

    /// <summary>
    /// 视图：创建或替换为查询的结果（View、ViewModify），Remove 删除
    /// </summary>
    public async Task ViewOperation(ViewOperation viewOperation, Guid dataSourceId)
    {
        var view = dialect.QuoteIdentifier(viewOperation.Code);
        // Any type other than Remove, including None and Add, creates or replaces the view. The
        // query text is parsed for the dialect first, and then ISNULL and VARCHAR(MAX) are
        // rewritten by ToMySql.
        await ExecuteAsync(viewOperation.SchemaOperationType == SchemaOperationType.Remove
            ? $"DROP VIEW IF EXISTS {view}"
            : $"CREATE OR REPLACE VIEW {view} AS {DataSourceConnectionProvider.ToMySql(queryParser.Parse(viewOperation.DataQuery, dialect))}", dataSourceId);
    }

    public Task<List<string>> GetAllViews(string name, Guid dataSourceId)
        => throw new NotSupportedException("GetAllViews is not called by this domain layer");

    public Task<List<string>> GetAllTables(string name, Guid dataSourceId)
        => throw new NotSupportedException("GetAllTables is not called by this domain layer");

    public Task<List<string>> GetAllProcedures(string name, Guid dataSourceId)
        => throw new NotSupportedException("GetAllProcedures is not called by this domain layer");

    public Task<List<FieldOperation>> GetViewFields(string name, Guid dataSourceId)
        => throw new NotSupportedException("GetViewFields is not called by this domain layer");

    public Task<List<FieldOperation>> GetTableFields(string name, Guid dataSourceId)
        => throw new NotSupportedException("GetTableFields is not called by this domain layer");

    public Task<List<DefinitionParameter>> GetProcedureParameters(string name, Guid dataSourceId)
        => throw new NotSupportedException("GetProcedureParameters is not called by this domain layer");

    /// <summary>
    /// 列定义：类型、可空、默认值（能按字段类型转换的默认值才写入库），主键 Id
    /// </summary>
    private string Column(FieldOperation field)
    {
        // Example: Code Qty, Decimal, Length 10, ScaleLength 2, IsNullable false gives the quoted
        // name followed by DECIMAL(10, 2) NOT NULL.
        var column = $"{dialect.QuoteIdentifier(field.Code)} {ColumnType(field)} {(field.IsNullable ? "NULL" : "NOT NULL")}";
        if (!string.IsNullOrEmpty(field.DefaultValue))
        {
            object? value;
            // The default text is converted to the CLR type of the field type. A FormatException
            // drops the DEFAULT clause instead of failing the statement; other exceptions still
            // propagate.
            try { value = DynamicValueConverter.To(field.DefaultValue, DynamicValueConverter.ClrType(field.TableFieldType)); }
            catch (FormatException) { value = null; }
            if (value != null)
            {
                // A Guid is written as its string form to match the CHAR(36) column. Other values
                // are formatted by the dialect as they are.
                column += " DEFAULT " + dialect.FormatValue(value is Guid ? value.ToString()! : value);
            }
        }
        // PRIMARY KEY is added only when the code is exactly Id (case-sensitive) and the field
        // itself is marked Add. An Id field modified later, or one marked None inside a table Add,
        // gets no key clause.
        return field.Code == "Id" && field.SchemaOperationType == SchemaOperationType.Add ? column + " PRIMARY KEY" : column;
    }

    /// <summary>
    /// Only a Length greater than zero sizes the type. For example, String with Length 50 gives
    /// VARCHAR(50) and Length 0 gives TEXT. Decimal with Length 0 falls back to DECIMAL(18, 6), and
    /// a null ScaleLength counts as 0. Number is BIGINT whatever its Length.
    /// </summary>
    private static string ColumnType(FieldOperation field) => field.TableFieldType switch
    {
        TableFieldType.Guid => "CHAR(36)",
        TableFieldType.Bool => "TINYINT(1)",
        TableFieldType.DateTime => "DATETIME",
        TableFieldType.Number => "BIGINT",
        TableFieldType.Decimal => field.Length > 0 ? $"DECIMAL({field.Length}, {field.ScaleLength ?? 0})" : "DECIMAL(18, 6)",
        _ => field.Length > 0 ? $"VARCHAR({field.Length})" : "TEXT"
    };

    /// <summary>
    /// Opens and disposes a connection per statement, so no transaction spans two calls.
    /// </summary>
    private async Task ExecuteAsync(string sql, Guid dataSourceId)
    {
        await using var connection = await connectionProvider.OpenAsync(dataSourceId);
        await using var command = new MySqlCommand(sql, connection);
        await command.ExecuteNonQueryAsync();
    }
}
