using MideMex.MidaLia.BusinessDatas;
using MideMex.MidaLia.BusinessDefinitions.DataFactories;
using MideMex.MidaLia.DataFactories;
using MideMex.MidaLia.SystemBase.Data;
using MideMex.MidaLia.SystemDictionaries.BusinessDatas;
using MySqlConnector;
using Volo.Abp.DependencyInjection;

namespace MideMex.MidaLia.BusinessOperations.BusinessDatas;

/// <summary>
/// 业务数据仓储：在当前租户的默认连接上同步查询、写入业务表。
/// 查询字段以控件代码为别名，关联表以 主表.MainTableKey = 关联表.Id 左联接；
/// 筛选条件转换为表达式树后由 SQL 查询解析器写出，键可为 &lt;视图&gt;.&lt;控件&gt; 标题路径（关联字段为 &lt;视图_关联控件&gt;.&lt;控件&gt;）或 SQL 文本
/// </summary>
public class BusinessDataRepository(DataSourceConnectionProvider connectionProvider, MySqlDialect dialect, SqlQueryParser sqlQueryParser)
    : IBusinessDataRepository, ITransientDependency
{
    private const string IdKey = "Id";
    private const string DataStatusKey = "DataStatus";

    public List<DynamicData> GetList(BusinessDataQueryable dataQueryable, List<SortingItem> sorting, int skipCount, int maxResultCount)
    {
        var command = new MySqlCommand();
        // FromWhere adds its parameters to this command while the text is built, so this same
        // command object must be the one executed.
        command.CommandText = $"SELECT {SelectList(dataQueryable)} {FromWhere(command, dataQueryable, dataQueryable.TableCode, null)}" +
                              $"{OrderBy(dataQueryable, sorting)} LIMIT {skipCount}, {maxResultCount}";
        return Query(command);
    }

    public DynamicData Get(BusinessDataQueryable dataQueryable, Guid id)
    {
        var command = new MySqlCommand();
        command.CommandText = $"SELECT {SelectList(dataQueryable)} {FromWhere(command, dataQueryable, dataQueryable.TableCode, id)} LIMIT 1";
        // FirstOrDefault yields null when no row matches the id or filters, despite the non-null
        // annotation.
        return Query(command).FirstOrDefault()!;
    }

    public DynamicData GetForKeyValue(string table, List<string> fields, string key, string value)
    {
        var command = new MySqlCommand();
        // Table, field and key names are only identifier-quoted; just the value is sent as a
        // parameter.
        command.CommandText = $"SELECT {string.Join(", ", fields.Select(Quote))} FROM {Quote(table)} WHERE {Quote(key)} = {Parameter(command, value)} LIMIT 1";
        return Query(command).FirstOrDefault()!;
    }

    public int UpdateScanData(string table, DynamicData data)
    {
        return Update([data], table);
    }

    public int Insert(List<DynamicData> dataTable, string tableCode)
    {
        return Execute(dataTable.Select(data =>
        {
            var command = new MySqlCommand();
            var columns = Columns(data).ToList();
            command.CommandText = $"INSERT INTO {Quote(tableCode)} ({string.Join(", ", columns.Select(a => Quote(a.Key)))}) " +
                                  $"VALUES ({string.Join(", ", columns.Select(a => Parameter(command, a.Value)))})";
            return command;
        }));
    }

    public int Update(List<DynamicData> dataTable, string tableCode)
    {
        return Execute(dataTable.Select(data =>
        {
            var command = new MySqlCommand();
            // Id is moved from SET into WHERE, and Columns drops DataStatus, so each row needs at
            // least one other key to form a SET list.
            var sets = Columns(data).Where(a => a.Key != IdKey).Select(a => $"{Quote(a.Key)} = {Parameter(command, a.Value)}").ToList();
            command.CommandText = $"UPDATE {Quote(tableCode)} SET {string.Join(", ", sets)} WHERE {Quote(IdKey)} = {Parameter(command, data.GetId())}";
            return command;
        }));
    }

    public int Delete(string tableName, List<Guid> businessIds)
    {
        // An empty IN () list is not valid SQL, so no connection is opened and 0 is returned.
        if (businessIds.Count == 0)
        {
            return 0;
        }
        var command = new MySqlCommand();
        command.CommandText = $"DELETE FROM {Quote(tableName)} WHERE {Quote(IdKey)} IN ({string.Join(", ", businessIds.Select(a => Parameter(command, a)))})";
        return Execute([command]);
    }

    public long GetCount(BusinessDataQueryable dataQueryable)
    {
        var command = new MySqlCommand();
        command.CommandText = $"SELECT COUNT(*) {FromWhere(command, dataQueryable, dataQueryable.TableCode, null)}";
        return Convert.ToInt64(Scalar(command));
    }

    public T CalcBySQL<T>(BusinessDataQueryable dataQueryable, string expression, string table, Guid id, List<object?>? values = null)
    {
        var command = new MySqlCommand();
        // Caller values are added before FromWhere adds its own, so they come first in the
        // parameter list that the expression refers to.
        values?.ForEach(a => Parameter(command, a));
        command.CommandText = $"SELECT {expression} {FromWhere(command, dataQueryable, table, id)} LIMIT 1";
        // A SQL NULL, or a converted value that is not a T, returns default(T).
        return DynamicValueConverter.To(Scalar(command), typeof(T)) is T value ? value : default!;
    }

    private string Quote(string identifier) => dialect.QuoteIdentifier(identifier);

    private string Column(string alias, string code) => $"{Quote(alias)}.{Quote(code)}";

    /// <summary>
    /// 主表与关联表的字段及其列
    /// </summary>
    private IEnumerable<(BusinessDataField Field, string Alias, string TitlePath)> Fields(BusinessDataQueryable queryable)
    {
        // Main-table paths are <View>.<Control>. In a join's view title every ">.<" becomes "_",
        // so view "<Order>.<Customer>" with control "Name" gives "<Order_Customer>.<Name>".
        return queryable.BusinessDataFields
            .Select(a => (a, queryable.TableAlias, $"<{queryable.ViewTitle}>.<{a.ControlTitle}>"))
            .Concat(queryable.JoinTables.SelectMany(j => j.BusinessDataFields.Select(a =>
                (a, j.TableAlias, $"{j.ViewTitle.Replace(">.<", "_")}.<{a.ControlTitle}>"))));
    }

    private string SelectList(BusinessDataQueryable queryable)
    {
        return string.Join(", ", Fields(queryable).Where(a => a.Field.IsSelect).Select(a => $"{Column(a.Alias, a.Field.ControlCode)} AS {Quote(a.Field.ControlAlias)}"));
    }

    /// <summary>
    /// FROM 主表 LEFT JOIN 关联表 WHERE 筛选条件（给出 id 时并且 主表.Id = id）
    /// </summary>
    private string FromWhere(MySqlCommand command, BusinessDataQueryable queryable, string table, Guid? id)
    {
        var sql = $"FROM {Quote(table)} AS {Quote(queryable.TableAlias)}" + string.Concat(queryable.JoinTables.Select(j =>
            $" LEFT JOIN {Quote(j.TableCode)} AS {Quote(j.TableAlias)} ON {Column(queryable.TableAlias, j.MainTableKey)} = {Column(j.TableAlias, IdKey)}"));
        var conditions = new List<string>();
        if (queryable.FilterConditions is { Count: > 0 } filters)
        {
            var source = new TableSource
            {
                Name = table, Alias = queryable.TableAlias,
                FieldMaps = Fields(queryable).GroupBy(a => a.TitlePath).ToDictionary(a => a.Key, a => $"{a.First().Alias}.{a.First().Field.ControlCode}")
            };
            conditions.Add(sqlQueryParser.ParseExpression(filters.ConvertToExpressionTree(), dialect, [source]));
        }
        if (id != null)
        {
            conditions.Add($"{Column(queryable.TableAlias, IdKey)} = {Parameter(command, id)}");
        }
        return conditions.Count == 0 ? sql : $"{sql} WHERE {string.Join(" AND ", conditions)}";
    }

    /// <summary>
    /// 按序号排序；排序代码为查询别名时按其列，否则为主表的列
    /// </summary>
    private string OrderBy(BusinessDataQueryable queryable, List<SortingItem> sorting)
    {
        var fields = Fields(queryable).Where(a => a.Field.IsSelect).ToList();
        // Items run in SortNo order, and any sort type other than DESC sorts ascending. A code
        // that matches no selected alias is used as a main-table column name.
        var items = sorting.OrderBy(a => a.SortNo).Select(s =>
            (fields.FirstOrDefault(a => a.Field.ControlAlias == s.Code) is { Field: not null } field ? Column(field.Alias, field.Field.ControlCode) : Column(queryable.TableAlias, s.Code)) +
            (s.SortType == SortType.DESC ? " DESC" : " ASC")).ToList();
        // The leading space is needed because this text is appended directly after the FROM/WHERE
        // text.
        return items.Count == 0 ? "" : " ORDER BY " + string.Join(", ", items);
    }

    /// <summary>
    /// 写入的列：除数据状态外的所有键
    /// </summary>
    private static IEnumerable<KeyValuePair<string, object?>> Columns(DynamicData data) => data.Where(a => a.Key != DataStatusKey);

    private static string Parameter(MySqlCommand command, object? value) => DataSourceConnectionProvider.AddParameter(command, value);

    private MySqlConnection Open()
    {
        // This blocks on the asynchronous lookup so the public methods stay synchronous. Each call
        // opens and closes its own connection.
        var connection = new MySqlConnection(connectionProvider.GetConnectionStringAsync(Guid.Empty).GetAwaiter().GetResult());
        connection.Open();
        return connection;
    }

    private List<DynamicData> Query(MySqlCommand command)
    {
        using var connection = Open();
        command.Connection = connection;
        command.CommandText = DataSourceConnectionProvider.ToMySql(command.CommandText);
        using var reader = command.ExecuteReader();
        return DataSourceConnectionProvider.ReadRows(reader);
    }

    private object? Scalar(MySqlCommand command)
    {
        using var connection = Open();
        command.Connection = connection;
        command.CommandText = DataSourceConnectionProvider.ToMySql(command.CommandText);
        var value = command.ExecuteScalar();
        // ExecuteScalar returns DBNull for SQL NULL. This maps it to null, the same as when no row
        // is returned.
        return value is DBNull ? null : value;
    }

    private int Execute(IEnumerable<MySqlCommand> commands)
    {
        using var connection = Open();
        var count = 0;
        // Commands are built lazily as they are enumerated and run one at a time without a
        // transaction, so a failure leaves earlier rows written. The result is the sum of affected
        // rows.
        foreach (var command in commands)
        {
            command.Connection = connection;
            count += command.ExecuteNonQuery();
        }
        return count;
    }
}
