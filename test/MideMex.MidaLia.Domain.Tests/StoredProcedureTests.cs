/*
 * Checks two ways of calling a database stored procedure. StoreProcedureExecutor runs a stored
 * StoredProcedure definition by its id, taking values from a dictionary.
 * IExecSqlRepository.ExecStoredProcedure runs a procedure by name with typed parameters and
 * returns its output values. Each test first creates its own table and a procedure that inserts a
 * row, sums the quantities into one output and builds a note into another, then checks the written
 * rows or the returned outputs.
 */
using MideMex.MidaLia.BusinessDefinitions.StoredProcedures;
using MideMex.MidaLia.BusinessOperations.BusinessDatas;
using MideMex.MidaLia.BusinessOperations.StoredProcedures;
using MideMex.MidaLia.Conditions;
using MideMex.MidaLia.SystemBase.Data;
using MideMex.MidaLia.SystemDictionaries.DataSourceDefinitions;
using MySqlConnector;
using Volo.Abp.Domain.Repositories;
using Xunit;

namespace MideMex.MidaLia;

public class StoredProcedureTests : MidaLiaTestBase
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own table and procedure
    /// names.
    /// </summary>
    private readonly string _suffix = Guid.NewGuid().ToString("N")[..8];

    private string Table => $"sp_rows_{_suffix}";

    private string Procedure => $"sp_write_{_suffix}";

    /// <summary>Creates a table and a procedure (pId, pName, pQty, OUT pTotal, OUT pNote) that writes a row into it.</summary>
    private async Task CreateProcedureAsync()
    {
        await using var connection = await GetRequiredService<DataSourceConnectionProvider>().OpenAsync(Guid.Empty);
        await new MySqlCommand($"CREATE TABLE `{Table}` (Id CHAR(36) PRIMARY KEY, Name VARCHAR(50), Qty BIGINT)", connection).ExecuteNonQueryAsync();
        // The procedure declares its parameters in the order pId, pName, pQty, pTotal, pNote,
        // which the SortNo values 1 to 5 in the tests follow.
        await new MySqlCommand($"""
            CREATE PROCEDURE `{Procedure}`(IN pId CHAR(36), IN pName VARCHAR(50), IN pQty BIGINT, OUT pTotal BIGINT, OUT pNote VARCHAR(50))
            BEGIN
              INSERT INTO `{Table}` VALUES (pId, pName, pQty);
              SELECT SUM(Qty) INTO pTotal FROM `{Table}`;
              SET pNote = CONCAT('saved ', pName);
            END
            """, connection).ExecuteNonQueryAsync();
    }

    private static DefinitionParameter Parameter(string code, TableFieldType type, int sortNo, bool isOutPut = false) =>
        new() { Title = code, Code = code, ParameterType = type, SortNo = sortNo, IsOutPut = isOutPut };

    private async Task<List<object?[]>> RowsAsync()
    {
        await using var connection = await GetRequiredService<DataSourceConnectionProvider>().OpenAsync(Guid.Empty);
        // Ordering by Name fixes which row is which in the asserts.
        await using var reader = await new MySqlCommand($"SELECT Id, Name, Qty FROM `{Table}` ORDER BY Name", connection).ExecuteReaderAsync();
        var rows = new List<object?[]>();
        while (await reader.ReadAsync())
        {
            // Qty is read as null when the column is NULL, so a row written without a quantity
            // compares equal to null.
            rows.Add([reader.GetValue(0), reader.GetValue(1), reader.IsDBNull(2) ? null : reader.GetValue(2)]);
        }
        return rows;
    }

    [Fact]
    public async Task ExecuteAsync_calls_the_procedure_with_its_parameters_in_SortNo_order_and_the_row_is_written()
    {
        await CreateProcedureAsync();
        var id = Guid.NewGuid();
        // listed out of order: SortNo decides the position in the call
        var procedure = await GetRequiredService<IRepository<StoredProcedure, Guid>>().InsertAsync(new StoredProcedure
        {
            Title = "写入", Name = Procedure,
            Parameters =
            [
                Parameter("pTotal", TableFieldType.Number, 4, true), Parameter("pQty", TableFieldType.Number, 3),
                Parameter("pId", TableFieldType.Guid, 1), Parameter("pNote", TableFieldType.String, 5, true),
                Parameter("pName", TableFieldType.String, 2)
            ]
        });

        // The quantity is passed as the string "12" and comes back as 12L, so the value is
        // converted to the parameter's type.
        await GetRequiredService<StoreProcedureExecutor>().ExecuteAsync(procedure.Id,
            new Dictionary<string, object> { ["pId"] = id, ["pName"] = "螺丝", ["pQty"] = "12" });
        // a parameter missing from the variables is passed as NULL
        await GetRequiredService<StoreProcedureExecutor>().ExecuteAsync(procedure.Id,
            new Dictionary<string, object> { ["pId"] = Guid.NewGuid().ToString(), ["pName"] = "垫片" });

        var rows = await RowsAsync();
        Assert.Equal(2, rows.Count);
        // The 螺丝 row sorts second by Name.
        Assert.Equal(new object?[] { id, "螺丝", 12L }, rows[1]);
        // The id of this row is random, so only its name and its missing quantity are checked.
        Assert.Equal(new object?[] { rows[0][0], "垫片", null }, rows[0]);
    }

    [Fact]
    public async Task ExecStoredProcedure_returns_the_out_values_typed_by_their_parameter_type()
    {
        await CreateProcedureAsync();
        var parameters = new List<ParameterEto>
        {
            new() { Code = "pNote", DataType = TableFieldType.String, IsOutPut = true, SortNo = 5 },
            new() { Code = "pId", DataType = TableFieldType.Guid, Value = Guid.NewGuid(), SortNo = 1 },
            new() { Code = "pName", DataType = TableFieldType.String, Value = "螺母", SortNo = 2 },
            new() { Code = "pQty", DataType = TableFieldType.Number, Value = 7, SortNo = 3 },
            new() { Code = "pTotal", DataType = TableFieldType.Number, IsOutPut = true, SortNo = 4 }
        };

        var outputs = await GetRequiredService<IExecSqlRepository>().ExecStoredProcedure(Procedure, parameters);

        // Only the two output parameters come back, keyed by code; pTotal is 7 because the table
        // is new for this test and holds just this row, and it is a long because of the Number
        // type.
        Assert.Equal(new Dictionary<string, object> { ["pNote"] = "saved 螺母", ["pTotal"] = 7L }, outputs);
    }
}
