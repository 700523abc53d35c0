/*
 * Writes business rows into the table that a data table definition describes. BatchInsertAsync
 * loads the definition and keeps the fields that occur in the incoming rows. It then opens a
 * connection to the definition's data source and sends all rows in one parameterized multi-row
 * INSERT. InsertAsync wraps a single row in a list and reuses that path.
 */
using MideMex.MidaLia.BusinessDatas;
using MideMex.MidaLia.BusinessDefinitions.DataSources.DataTable;
using MideMex.MidaLia.DataFactories;
using MideMex.MidaLia.SystemBase.Data;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories;

namespace MideMex.MidaLia.BusinessOperations.BusinessDatas;

/// <summary>
/// 动态数据仓储：按数据表定义（表代码、数据源、字段类型）把业务数据写入数据库
/// </summary>
public class DynamicRepository(
    IRepository<DataTableDefinition, Guid> dataTableRepository,
    DataSourceConnectionProvider connectionProvider) : IDynamicRepository, ITransientDependency
{
    /// <summary>
    /// 批量新增：一条 INSERT 写入全部行，列为表中任一行出现过的字段，值按字段类型转换
    /// </summary>
    public async Task BatchInsertAsync(Guid dataTableId, List<DynamicData> dataList)
    {
        var table = await dataTableRepository.GetAsync(dataTableId);
        // The column set is every defined field whose code is a key in at least one row, kept in
        // the definition's field order. Row keys that match no field code are dropped, and every
        // row is written with the same columns.
        var fields = table.DataTableFields.Where(f => dataList.Any(d => d.ContainsKey(f.Code))).ToList();
        await using var connection = await connectionProvider.OpenAsync(table.DataSourceId);
        await using var command = connection.CreateCommand();
        // The parameters are added lazily, only when string.Join enumerates rows while CommandText
        // is built. The name encodes row i and column j, so the third field of the second row
        // becomes @p1_2. Each value is converted by the field's TableFieldType before it is bound.
        var rows = dataList.Select((data, i) => "(" + string.Join(", ", fields.Select((field, j) =>
            command.Parameters.AddWithValue($"@p{i}_{j}", data.GetObjectValue(field.Code, field.TableFieldType)).ParameterName)) + ")");
        // Table and column codes are wrapped in MySQL backticks, and the row tuples follow VALUES
        // separated by commas.
        command.CommandText = $"INSERT INTO `{table.Code}` ({string.Join(", ", fields.Select(f => $"`{f.Code}`"))}) VALUES {string.Join(", ", rows)}";
        await command.ExecuteNonQueryAsync();
    }

    /// <summary>
    /// 新增一行
    /// </summary>
    public Task InsertAsync(Guid dataTableId, DynamicData dynamicData) => BatchInsertAsync(dataTableId, [dynamicData]);

    public Task<List<DynamicData>> GetDynamicDataAsync(Guid dataTableId, List<string> fields, List<FilterCondition> filterConditions,
        List<SortingItem>? sorting, int skipCount, int maxResultCount) => throw NotCalled(nameof(GetDynamicDataAsync));

    public Task<long> GetDynamicDataCountAsync(Guid dataTableId, List<FilterCondition> filterConditions) =>
        throw NotCalled(nameof(GetDynamicDataCountAsync));

    public Task<DynamicData> GetDynamicDataByIdAsync(Guid dataTableId, List<string> fields, Guid id) =>
        throw NotCalled(nameof(GetDynamicDataByIdAsync));

    public Task UpdateAsync(Guid dataTableId, DynamicData dynamicData) => throw NotCalled(nameof(UpdateAsync));

    public Task DeleteAsync(Guid dataTableId, Guid id) => throw NotCalled(nameof(DeleteAsync));

    public Task BatchUpdateAsync(Guid dataTableId, List<DynamicData> dataList) => throw NotCalled(nameof(BatchUpdateAsync));

    public Task BatchDeleteAsync(Guid dataTableId, List<Guid> ids) => throw NotCalled(nameof(BatchDeleteAsync));

    public Task<List<DynamicData>> GetAllDynamicDataAsync(BusinessDataQueryable queryable, List<SortingItem> sorts, int skipCount,
        int maxResultCount) => throw NotCalled(nameof(GetAllDynamicDataAsync));

    public Task<DynamicData> GetDynamicDataAsync(BusinessDataQueryable queryable, List<SortingItem> sorts, int skipCount,
        int maxResultCount) => throw NotCalled(nameof(GetDynamicDataAsync));

    public Task<Guid?> GetFieldKeyForDataAsync(Guid dataTableId, DataTableField field, object value) =>
        throw NotCalled(nameof(GetFieldKeyForDataAsync));

    public Task<List<DynamicData>> GetAllDynamicData(DataQuery dataFactoryQuery) => throw NotCalled(nameof(GetAllDynamicData));

    private static NotSupportedException NotCalled(string member) => new($"{member} is not called by this domain layer");
}
