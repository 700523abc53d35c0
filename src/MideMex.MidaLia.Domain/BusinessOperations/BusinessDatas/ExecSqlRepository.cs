/*
 * Runs stored procedures over a fresh connection built from the default connection string.
 * CallCommand writes a CALL whose arguments follow SortNo order. Input values are bound as
 * converted parameters, and output arguments become session variables named @out_ plus the
 * parameter code. ExecQueryStoredProcedure loads the procedure's result into a DataTable.
 * ExecStoredProcedure instead reads the output variables back with a SELECT on the same
 * connection.
 */
using System.Data;
using MideMex.MidaLia.BusinessDatas;
using MideMex.MidaLia.BusinessOperations.StoredProcedures;
using MideMex.MidaLia.SystemBase.Data;
using MySqlConnector;

namespace MideMex.MidaLia.BusinessOperations.BusinessDatas;

/// <summary>
/// 存储过程执行（默认连接）：参数按 SortNo 顺序依次传入 CALL，输出参数经会话变量取回
/// </summary>
public class ExecSqlRepository(DataSourceConnectionProvider connectionProvider) : IExecSqlRepository
{
    /// <summary>
    /// 执行存储过程并返回其结果集
    /// </summary>
    public async Task<DataTable> ExecQueryStoredProcedure(string storedProcedureName, List<ParameterEto> parameters)
    {
        await using var connection = await OpenAsync();
        await using var reader = await CallCommand(connection, storedProcedureName, parameters).ExecuteReaderAsync();
        var table = new DataTable();
        table.Load(reader);
        return table;
    }

    /// <summary>
    /// 执行存储过程，返回输出参数的值（键为参数代码）
    /// </summary>
    public async Task<Dictionary<string, object>> ExecStoredProcedure(string storedProcedureName, List<ParameterEto> parameters)
    {
        await using var connection = await OpenAsync();
        // The output variables live in the MySQL session, so they must be read on this same
        // connection before it is disposed.
        await CallCommand(connection, storedProcedureName, parameters).ExecuteNonQueryAsync();
        var outputs = parameters.Where(p => p.IsOutPut).ToList();
        // When no parameter is marked as output, the second query is skipped and an empty
        // dictionary is returned.
        if (outputs.Count == 0)
        {
            return new Dictionary<string, object>();
        }
        // This returns a single row whose columns follow the order of outputs, for example SELECT
        // @out_A, @out_B, so column index i matches outputs[i].
        await using var reader = await new MySqlCommand($"SELECT {string.Join(", ", outputs.Select(p => $"@out_{p.Code}"))}", connection).ExecuteReaderAsync();
        await reader.ReadAsync();
        // Each value is converted to the CLR type of the parameter's DataType. ToDictionary throws
        // if two output parameters share a Code.
        return outputs.Select((p, i) => (p, i))
            .ToDictionary(a => a.p.Code, a => DynamicValueConverter.To(reader.GetValue(a.i), DynamicValueConverter.ClrType(a.p.DataType))!);
    }

    private async Task<MySqlConnection> OpenAsync()
    {
        // MySqlConnector rejects unknown @names unless AllowUserVariables is set, and the @out_
        // session variables used in CALL and SELECT are not command parameters.
        var builder = new MySqlConnectionStringBuilder(await connectionProvider.GetDefaultConnectionStringAsync()) { AllowUserVariables = true };
        var connection = new MySqlConnection(builder.ConnectionString);
        await connection.OpenAsync();
        return connection;
    }

    private static MySqlCommand CallCommand(MySqlConnection connection, string storedProcedureName, List<ParameterEto> parameters)
    {
        var command = connection.CreateCommand();
        // The index i counts positions after sorting, output slots included. Sorted [input,
        // output, input] therefore renders as @p0, @out_X, @p2.
        var arguments = parameters.OrderBy(p => p.SortNo).Select((p, i) => p.IsOutPut
            ? $"@out_{p.Code}"
            : command.Parameters.AddWithValue($"@p{i}", DynamicValueConverter.To(p.Value, DynamicValueConverter.ClrType(p.DataType))).ParameterName);
        command.CommandText = $"CALL `{storedProcedureName}`({string.Join(", ", arguments)})";
        return command;
    }
}
