/*
 * Resolves and opens MySQL connections for data sources, and supplies helpers for reading rows,
 * adding command parameters and rewriting SQL. An empty data source Id, or a definition marked as
 * the system database, uses the current tenant's default connection string, falling back to the
 * configured Default. Any other definition gets a connection string built from its server, port,
 * database, user and password. OpenAsync returns an opened connection that the caller owns and
 * must dispose.
 */
using System.Data.Common;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Configuration;
using MideMex.MidaLia.BusinessDatas;
using MideMex.MidaLia.BusinessDefinitions.DataSources.DataBase;
using MySqlConnector;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.MultiTenancy;

namespace MideMex.MidaLia.SystemBase.Data;

/// <summary>
/// 数据源连接：系统数据源（及空Id）使用当前租户的默认连接，其他数据源按其定义连接 MariaDB/MySQL
/// </summary>
public class DataSourceConnectionProvider(
    IConfiguration configuration,
    ICurrentTenant currentTenant,
    ITenantStore tenantStore,
    IRepository<DataSourceDefinition, Guid> dataSourceRepository) : ITransientDependency
{
    /// <summary>
    /// 当前租户的默认连接字符串（租户有独立库时用租户的）
    /// </summary>
    public async Task<string> GetDefaultConnectionStringAsync()
    {
        // With no current tenant, the store lookup is skipped. A tenant that is not found, or has
        // no Default string of its own, falls back to the configuration's Default.
        var tenant = currentTenant.Id == null ? null : await tenantStore.FindAsync(currentTenant.Id.Value);
        return tenant?.ConnectionStrings?.Default ?? configuration.GetConnectionString("Default")!;
    }

    public async Task<string> GetConnectionStringAsync(Guid dataSourceId)
    {
        if (dataSourceId == Guid.Empty)
        {
            return await GetDefaultConnectionStringAsync();
        }
        // An unknown Id fails here in the repository rather than falling back to the default
        // connection.
        var dataSource = await dataSourceRepository.GetAsync(dataSourceId);
        if (dataSource.IsSystemDataBase)
        {
            return await GetDefaultConnectionStringAsync();
        }
        return new MySqlConnectionStringBuilder
        {
            Server = dataSource.ServerAddress,
            Port = (uint)dataSource.Port,
            Database = dataSource.DataBaseName,
            UserID = dataSource.UserName,
            Password = dataSource.Password
        }.ConnectionString;
    }

    public async Task<MySqlConnection> OpenAsync(Guid dataSourceId)
    {
        var connection = new MySqlConnection(await GetConnectionStringAsync(dataSourceId));
        await connection.OpenAsync();
        return connection;
    }

    /// <summary>
    /// 读出全部行，列名为键，空值为 null
    /// </summary>
    public static List<DynamicData> ReadRows(DbDataReader reader)
    {
        var rows = new List<DynamicData>();
        while (reader.Read())
        {
            var row = new DynamicData();
            for (var i = 0; i < reader.FieldCount; i++)
            {
                // DBNull values become null, so callers test for null rather than DBNull.
                row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
            }
            rows.Add(row);
        }
        return rows;
    }

    /// <summary>
    /// 值作为命令参数（@p序号）传入，返回参数名
    /// </summary>
    public static string AddParameter(MySqlCommand command, object? value)
    {
        // The name comes from the current parameter count: the first call gives @p0 and the next
        // gives @p1. Names stay unique only while every parameter is added through this method. A
        // null value is sent as DBNull.Value.
        var name = "@p" + command.Parameters.Count;
        command.Parameters.AddWithValue(name, value ?? DBNull.Value);
        return name;
    }

    /// <summary>
    /// 业务代码中写入的 SQL Server 语法改写为 MariaDB 语法
    /// </summary>
    public static string ToMySql(string sql)
    {
        // Example: ISNULL(a, 0) becomes IFNULL(a, 0), and CAST(x AS VARCHAR(MAX)) becomes CAST(x
        // AS CHAR). The word boundary leaves names such as MYISNULL( untouched. Matching ignores
        // case and also applies inside string literals.
        sql = Regex.Replace(sql, @"\bISNULL\s*\(", "IFNULL(", RegexOptions.IgnoreCase);
        return Regex.Replace(sql, @"\bAS\s+VARCHAR\s*\(\s*MAX\s*\)", "AS CHAR", RegexOptions.IgnoreCase);
    }
}
