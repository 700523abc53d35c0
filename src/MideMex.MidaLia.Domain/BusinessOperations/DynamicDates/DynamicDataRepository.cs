/*
 * Runs DataQuery reads and DataOperation writes against the MySQL connection of a given data
 * source. Each query is rendered to SQL by SqlQueryParser with the MySQL dialect, then passed
 * through ToMySql. Rows are read back with ReadRows. Inserts, updates and deletes all go through
 * ExecuteBatchAsync, which renders each operation with its values bound as parameters and runs
 * them in one transaction. Every public method opens and disposes its own connection.
 */
using MideMex.MidaLia.BusinessDatas;
using MideMex.MidaLia.BusinessDefinitions.DataFactories;
using MideMex.MidaLia.DataFactories;
using MideMex.MidaLia.SystemBase.Data;
using MySqlConnector;
using Volo.Abp.DependencyInjection;

namespace MideMex.MidaLia.BusinessOperations.DynamicDates;

/// <summary>
/// 动态数据仓储：DataQuery 经 SQL 查询解析器按 MySQL 方言写成 SQL，在数据源的连接上执行；
/// 新增、修改的值作为参数传入，修改、删除的条件由解析器写出（修改、删除以来源别名引用列）
/// </summary>
public class DynamicDataRepository(DataSourceConnectionProvider connectionProvider, SqlQueryParser sqlQueryParser, MySqlDialect dialect)
    : IDynamicDataRepository, ITransientDependency
{
    public async Task<DynamicPageResult> GetAllAsync(DataQuery dataFactoryQuery, Guid dataSourceId)
    {
        // The count query is a clone, so the caller's query keeps its paging and ordering. Setting
        // MaxResultCount to 0 means no limit, and clearing ordering leaves only the rows to be
        // counted.
        var countQuery = dataFactoryQuery.Clone();
        countQuery.SkipCount = 0;
        countQuery.MaxResultCount = 0;
        countQuery.OrderByItems = [];
        await using var connection = await connectionProvider.OpenAsync(dataSourceId);
        // The page query runs first, and QueryAsync disposes its reader before the COUNT command
        // is executed on the same connection.
        return new DynamicPageResult
        {
            DataItems = await QueryAsync(connection, Parse(dataFactoryQuery)),
            TotalCount = Convert.ToInt32(await CreateCommand(connection, $"SELECT COUNT(*) FROM ({Parse(countQuery)}) AS {dialect.QuoteIdentifier("t")}").ExecuteScalarAsync())
        };
    }

    public async Task<DynamicData> GetAsync(DataQuery dataFactoryQuery, Guid dataSourceId)
    {
        await using var connection = await connectionProvider.OpenAsync(dataSourceId);
        // The query is limited to one row, and FirstOrDefault yields null when nothing matches.
        return (await QueryAsync(connection, Parse(FirstRow(dataFactoryQuery)))).FirstOrDefault()!;
    }

    public async Task<dynamic> GetObjectAsync(DataQuery dataFactoryQuery, Guid dataSourceId)
    {
        await using var connection = await connectionProvider.OpenAsync(dataSourceId);
        // ExecuteScalarAsync returns the first column of the first row, or null when there are no
        // rows. A database NULL is mapped to null as well.
        var value = await CreateCommand(connection, Parse(FirstRow(dataFactoryQuery))).ExecuteScalarAsync();
        return (value is DBNull ? null : value)!;
    }

    public Task<int> InsertData(DataInsert dataInsert, Guid dataSourceId) => ExecuteBatchAsync([dataInsert], dataSourceId);

    public Task<int> UpdateData(DataUpdate dataUpdate, Guid dataSourceId) => ExecuteBatchAsync([dataUpdate], dataSourceId);

    public Task<int> DeleteData(DataDelete dataDelete, Guid dataSourceId) => ExecuteBatchAsync([dataDelete], dataSourceId);

    /// <summary>
    /// 在一个事务中依次执行
    /// </summary>
    public async Task<int> ExecuteBatchAsync(List<DataOperation> operations, Guid dataSourceId)
    {
        await using var connection = await connectionProvider.OpenAsync(dataSourceId);
        // If any operation throws, CommitAsync is never reached, and disposing the uncommitted
        // transaction rolls back the earlier operations.
        await using var transaction = await connection.BeginTransactionAsync();
        var count = 0;
        foreach (var operation in operations)
        {
            // The command is created before its SQL because Render binds each value as a parameter
            // on this command while it builds the text.
            var command = CreateCommand(connection, "");
            command.Transaction = transaction;
            command.CommandText = DataSourceConnectionProvider.ToMySql(Render(command, operation));
            // The result is the total of affected rows across all operations.
            count += await command.ExecuteNonQueryAsync();
        }
        await transaction.CommitAsync();
        return count;
    }

    private string Parse(DataQuery query) => DataSourceConnectionProvider.ToMySql(sqlQueryParser.Parse(query, dialect));

    private static DataQuery FirstRow(DataQuery query)
    {
        var first = query.Clone();
        first.MaxResultCount = 1;
        return first;
    }

    /// <summary>
    /// 新增：INSERT INTO 表 (列) VALUES (参数)；修改：UPDATE 表 AS 别名 SET 别名.列 = 参数 WHERE 条件；删除：DELETE 别名 FROM 表 AS 别名 WHERE 条件
    /// </summary>
    private string Render(MySqlCommand command, DataOperation operation)
    {
        // This binds a value as a parameter on the command and returns its placeholder for the SQL
        // text.
        string Value(ValueExpression value) => DataSourceConnectionProvider.AddParameter(command, value.Value);
        var source = operation.FromSource;
        if (operation is DataInsert insert)
        {
            // An insert uses the bare table name without an alias. Column order and parameter
            // order both follow insert.Values.
            return $"INSERT INTO {dialect.QuoteIdentifier(source.Name)} ({string.Join(", ", insert.Values.Select(a => dialect.QuoteIdentifier(a.ColumnName)))}) " +
                   $"VALUES ({string.Join(", ", insert.Values.Select(a => Value(a.Value)))})";
        }
        // Any operation that is not an insert or update is cast to DataDelete, so another subclass
        // would throw InvalidCastException here.
        var conditions = operation is DataUpdate update ? update.WhereConditions : ((DataDelete)operation).WhereConditions;
        var table = $"{dialect.QuoteIdentifier(source.Name)} AS {dialect.QuoteIdentifier(source.Alias)}";
        // The conditions are joined with AND and resolved against this single source. An empty
        // list produces no WHERE clause, so the statement applies to every row of the table.
        var where = conditions.Count == 0 ? "" : " WHERE " + string.Join(" AND ", conditions.Select(a => sqlQueryParser.ParseExpression(a, dialect, [source])));
        if (operation is DataUpdate dataUpdate)
        {
            // SET columns are qualified with the alias because the table is aliased in the UPDATE.
            var sets = string.Join(", ", dataUpdate.SetValues.Select(a =>
                $"{dialect.QuoteIdentifier(source.Alias)}.{dialect.QuoteIdentifier(a.ColumnName)} = {Value(a.Value)}"));
            return $"UPDATE {table} SET {sets}{where}";
        }
        // This is MySQL multi-table DELETE syntax, which names the alias to delete from before
        // FROM.
        return $"DELETE {dialect.QuoteIdentifier(source.Alias)} FROM {table}{where}";
    }

    private static MySqlCommand CreateCommand(MySqlConnection connection, string sql) => new(sql, connection);

    private static async Task<List<DynamicData>> QueryAsync(MySqlConnection connection, string sql)
    {
        await using var reader = await CreateCommand(connection, sql).ExecuteReaderAsync();
        return DataSourceConnectionProvider.ReadRows(reader);
    }
}
