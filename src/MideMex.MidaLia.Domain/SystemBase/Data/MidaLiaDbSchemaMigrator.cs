/*
 * Creates the database named in the current default connection string if it does not exist. It
 * connects to the server with no database selected and creates no tables.
 */
using MySqlConnector;
using Volo.Abp.DependencyInjection;

namespace MideMex.MidaLia.SystemBase.Data;

/// <summary>
/// 数据库迁移：确保当前租户（或主机）的数据库存在，业务表由页面设计生成
/// </summary>
public class MidaLiaDbSchemaMigrator(DataSourceConnectionProvider connectionProvider) : IMidaLiaDbSchemaMigrator, ITransientDependency
{
    public async Task MigrateAsync()
    {
        var builder = new MySqlConnectionStringBuilder(await connectionProvider.GetDefaultConnectionStringAsync());
        var database = builder.Database;
        builder.Database = "";
        await using var connection = new MySqlConnection(builder.ConnectionString);
        await connection.OpenAsync();
        // Backticks in the name are doubled, so the quoted identifier stays one name.
        await using var command = new MySqlCommand($"CREATE DATABASE IF NOT EXISTS `{database.Replace("`", "``")}`", connection);
        await command.ExecuteNonQueryAsync();
    }
}
