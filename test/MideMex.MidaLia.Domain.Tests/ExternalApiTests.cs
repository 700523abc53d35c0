/*
 * Tests the external API executor against a local HTTP server. An ExternalSystem holds the base
 * URL plus headers and cookies with {name} placeholders. Each ExternalApi adds its own request
 * parts, a success check, extractions and response maps. ExecuteApiAsync fills placeholders from
 * the call's variables and from stored system variables. It calls the system's authentication API
 * when the needed variables are missing or about to expire, retries 5xx answers, logs the call and
 * writes mapped rows into tables created through the program's schema operations. ApiServer
 * records every request so the assertions can check what was sent and how often, and QueryAsync
 * reads the tables back over MySQL.
 */
using System.Collections.Specialized;
using System.Net;
using System.Net.Sockets;
using System.Text;
using MideMex.MidaLia.BusinessDefinitions.DataInteractionCenters;
using MideMex.MidaLia.BusinessDefinitions.DataSources.DataTable;
using MideMex.MidaLia.BusinessOperations.DataInteractionCenters;
using MideMex.MidaLia.BusinessOperations.SchemaOperations;
using MideMex.MidaLia.DataInteractionCenters;
using MideMex.MidaLia.SystemBase.Data;
using MideMex.MidaLia.SystemDictionaries.DataSourceDefinitions;
using MySqlConnector;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Users;
using Xunit;
using static MideMex.MidaLia.DataInteractionCenters.DateResponseMapType;

namespace MideMex.MidaLia;

public class ExternalApiTests : MidaLiaTestBase
{
    /// <summary>
    /// A per-instance suffix added to table codes so tables from different tests get different
    /// names.
    /// </summary>
    private readonly string _suffix = Guid.NewGuid().ToString("N")[..8];

    /// <summary>A small HTTP server on 127.0.0.1: answers each path with its responses in turn (the last one repeats) and records the requests.</summary>
    private sealed class ApiServer : IDisposable
    {
        private readonly HttpListener _listener = new();
        /// <summary>
        /// For each path, a queue of (status, body) answers.
        /// </summary>
        private readonly Dictionary<string, Queue<(int Status, string Body)>> _responses;

        /// <summary>
        /// Filled by the serving loop; each entry holds the path, the headers and the body read as
        /// text.
        /// </summary>
        public List<(string Path, NameValueCollection Headers, string Body)> Requests { get; } = [];

        public string BaseUrl { get; }

        public ApiServer(Dictionary<string, (int, string)[]> responses)
        {
            _responses = responses.ToDictionary(r => r.Key, r => new Queue<(int, string)>(r.Value));
            // Binding to port 0 lets the OS pick a free port, which is read back and released so
            // HttpListener can take it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            BaseUrl = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            // The loop is started without awaiting, so the constructor returns while requests keep
            // being answered in the background.
            _ = ServeAsync();
        }

        private async Task ServeAsync()
        {
            while (_listener.IsListening)
            {
                var context = await _listener.GetContextAsync();
                var path = context.Request.Url!.AbsolutePath;
                Requests.Add((path, context.Request.Headers, await new StreamReader(context.Request.InputStream).ReadToEndAsync()));
                var queue = _responses[path];
                // For example, [(503, "busy"), (200, ...)] answers 503 first and 200 to every
                // later request.
                var (status, body) = queue.Count > 1 ? queue.Dequeue() : queue.Peek();
                context.Response.StatusCode = status;
                await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(body));
                // Closing the response is what sends it to the client.
                context.Response.Close();
            }
        }

        public void Dispose() => _listener.Close();
    }

    private async Task<DataTableDefinition> TableAsync(string name, params (string Code, TableFieldType Type)[] fields)
    {
        // Every field gets FirstLength 18 and SecondLength 2, whatever its type.
        var table = new DataTableDefinition
        {
            Title = name, Code = $"{name}_{_suffix}",
            DataTableFields = fields.Select(f => new DataTableField { Title = f.Code, Code = f.Code, TableFieldType = f.Type, FirstLength = 18, SecondLength = 2 }).ToList()
        };
        // created as the program creates them: the schema manager's operation run by the schema operation factory
        var operation = await GetRequiredService<DataTableSchemaManager>().CompareTables(table);
        // The database table is created before its definition row is inserted.
        await GetRequiredService<ISchemaOperationFactory>().TableOperation(operation!, table.DataSourceId);
        return await GetRequiredService<IRepository<DataTableDefinition, Guid>>().InsertAsync(table);
    }

    /// <summary>
    /// Returns each result row as an object array in column order, for comparison with expected
    /// literals.
    /// </summary>
    private async Task<List<object[]>> QueryAsync(string sql)
    {
        await using var connection = await GetRequiredService<DataSourceConnectionProvider>().OpenAsync(Guid.Empty);
        await using var reader = await new MySqlCommand(sql, connection).ExecuteReaderAsync();
        var rows = new List<object[]>();
        while (await reader.ReadAsync())
        {
            var row = new object[reader.FieldCount];
            reader.GetValues(row);
            rows.Add(row);
        }
        return rows;
    }

    /// <summary>
    /// Every system sends the header X-App and the cookie tenant, filled from the appId and tenant
    /// variables that ExecuteAsync passes.
    /// </summary>
    private async Task<ExternalSystem> SystemAsync(ApiServer server) =>
        await GetRequiredService<IRepository<ExternalSystem, Guid>>().InsertAsync(new ExternalSystem
        {
            Name = "ERP", BaseUrl = server.BaseUrl,
            BaseRequestHeaders = new() { ["X-App"] = "{appId}" }, BaseRequestCookies = new() { ["tenant"] = "{tenant}" }
        });

    private async Task<ExternalApi> ApiAsync(ExternalSystem system, string path, Action<ExternalApi> setUp)
    {
        // Every API starts as a POST with a 10 ms retry interval; setUp changes it before it is
        // saved.
        var api = new ExternalApi { Name = path, Path = path, HttpMethod = RequestType.POST, ExternalSystemId = system.Id, RetryIntervalMs = 10 };
        setUp(api);
        return await GetRequiredService<IRepository<ExternalApi, Guid>>().InsertAsync(api);
    }

    /// <summary>The authentication API of the system: succeeds when code is 0, gives token and expires_in.</summary>
    private async Task AuthApiAsync(ExternalSystem system) =>
        system.AuthExternalApiId = (await ApiAsync(system, "/auth", a =>
        {
            // {user} is filled from the call's variables, giving {"user":"alice"}.
            a.RequestBody = """{"user":"{user}"}""";
            a.SuccessCheck = new() { ["$.code"] = 0 };
            a.ResponseExtractions = new() { ["token"] = "$.data.token", ["expires_in"] = "$.data.expires_in" };
        })).Id;

    /// <summary>
    /// A JsonPath map takes value as its path; Constant and DefaultValue maps take it as the
    /// default value, such as "guid" or "context:total".
    /// </summary>
    private static DataResponseMap Map(string field, TableFieldType type, DateResponseMapType mapType, string value) => new()
    {
        FieldCode = field, TableFieldType = type, MapType = mapType,
        JsonPath = mapType == JsonPath ? value : null, DefaultValue = mapType == JsonPath ? null : value
    };

    /// <summary>
    /// Every call passes the same variables: page 1 fills {page}, and alice fills {user}.
    /// </summary>
    private Task<ExternalApiCallResult> ExecuteAsync(ExternalApi api) =>
        GetRequiredService<ExternalApiExecutor>().ExecuteApiAsync(api.Id, new() { ["user"] = "alice", ["page"] = 1, ["appId"] = "app-9", ["tenant"] = "t9" });

    [Fact]
    public async Task ExecuteApiAsync_authenticates_sends_the_call_with_retries_and_maps_the_response_into_table_rows()
    {
        var orders = await TableAsync("ext_order", ("Id", TableFieldType.Guid), ("No", TableFieldType.String), ("Amount", TableFieldType.Decimal),
            ("Source", TableFieldType.String), ("Creator", TableFieldType.String), ("Total", TableFieldType.Number));
        var items = await TableAsync("ext_item", ("Id", TableFieldType.Guid), ("OrderId", TableFieldType.Guid), ("Sku", TableFieldType.String), ("Qty", TableFieldType.Number));
        // The first /orders request gets 503 and its retry gets 200; /auth always succeeds.
        using var server = new ApiServer(new()
        {
            ["/auth"] = [(200, """{"code":0,"data":{"token":"t-1","expires_in":7200}}""")],
            ["/orders"] = [(503, "busy"), (200, """
                {"success":true,"total":2,"orders":[
                  {"no":"A1","amount":"12.5","items":[{"sku":"S1","qty":2},{"sku":"S2","qty":1}]},
                  {"no":"A2","amount":3,"items":[{"sku":"S3","qty":4}]}]}
                """)]
        });
        var system = await SystemAsync(server);
        await AuthApiAsync(system);
        var api = await ApiAsync(system, "/orders", a =>
        {
            a.RequestHeaders = new() { ["Authorization"] = "Bearer {token}" };
            a.RequestCookies = new() { ["session"] = "{token}" };
            // {page} is not quoted, so it becomes the number 1 in the JSON body.
            a.RequestBody = """{"page":{page}}""";
            a.SuccessCheck = new() { ["$.success"] = true };
            a.ResponseExtractions = new() { ["total"] = "$.total" };
            a.ExternalDataResponseMaps =
            [
                new()
                {
                    // Each element of $.orders becomes an orders row. The relative path "items"
                    // gives its sub rows, each linked to the parent row through OrderId.
                    RootPath = "$.orders", DataTableId = orders.Id,
                    DataResponseMaps =
                    [
                        Map("Id", TableFieldType.Guid, DefaultValue, "guid"), Map("No", TableFieldType.String, JsonPath, "no"),
                        Map("Amount", TableFieldType.Decimal, JsonPath, "amount"), Map("Source", TableFieldType.String, Constant, "shop"),
                        Map("Creator", TableFieldType.String, DefaultValue, "current_user"), Map("Total", TableFieldType.Number, DefaultValue, "context:total")
                    ],
                    SubExternalDataResponseMaps =
                    [
                        new()
                        {
                            RootPath = "items", DataTableId = items.Id, ParentForeignKeyField = "OrderId",
                            DataResponseMaps = [Map("Id", TableFieldType.Guid, DefaultValue, "guid"), Map("Sku", TableFieldType.String, JsonPath, "sku"), Map("Qty", TableFieldType.Number, JsonPath, "qty")]
                        }
                    ]
                }
            ];
        });

        ExternalApiCallResult result;
        // Change makes alice the current user for this call, which the current_user default writes
        // into Creator.
        using (GetRequiredService<CurrentUser>().Change(Guid.NewGuid(), "alice"))
        {
            result = await ExecuteAsync(api);
        }

        Assert.True(result.IsSuccess);
        // No token was stored, so the authentication API ran first and WasRefreshed is true.
        Assert.True(result.WasRefreshed);
        Assert.Equal(2L, result.ExtractedVariables!["total"]);
        // Two orders plus three items give 5 records.
        Assert.Equal(5, result.DataMappingResult!.TotalRecords);
        // One /auth request, then /orders twice: the 503 and its retry.
        Assert.Equal(["/auth", "/orders", "/orders"], server.Requests.Select(r => r.Path));
        Assert.Equal("""{"user":"alice"}""", server.Requests[0].Body);
        var call = server.Requests[2];
        // X-App comes from the system and Authorization from the API. The system cookie comes
        // before the API cookie, and every placeholder is filled.
        Assert.Equal(("app-9", "Bearer t-1", "tenant=t9; session=t-1", """{"page":1}"""),
            (call.Headers["X-App"], call.Headers["Authorization"], call.Headers["Cookie"], call.Body));

        var stored = (await GetRequiredService<IRepository<ExternalSystemVariable, Guid>>().GetListAsync(v => v.ExternalSystemId == system.Id)).ToDictionary(v => v.Key);
        Assert.Equal("t-1", stored["token"].Value);
        // The token is stored to expire about an hour ahead, while expires_in gets the 7200
        // seconds it reports.
        Assert.InRange(stored["token"].ExpiresAt!.Value, DateTime.UtcNow.AddMinutes(59), DateTime.UtcNow.AddMinutes(60));
        Assert.InRange(stored["expires_in"].ExpiresAt!.Value, DateTime.UtcNow.AddSeconds(7190), DateTime.UtcNow.AddSeconds(7200));

        var log = await GetRequiredService<IRepository<ExternalApiCallLog, Guid>>().GetAsync(result.LogId!.Value);
        // The log records the final attempt: status 200 after one retry, the body sent, and the
        // extracted variables as strings.
        Assert.Equal((true, 200, 1, true, """{"page":1}""", "2"), (log.IsSuccess, log.StatusCode, log.RetryCount, log.WasRefreshed, log.RequestBody, log.ExtractedVariables!["total"]));

        // Amount arrives as the string "12.5" and as the number 3, and both are stored as
        // decimals. Source is the constant, and Total is the extracted count 2.
        Assert.Equal([["A1", 12.5m, "shop", "alice", 2L], ["A2", 3m, "shop", "alice", 2L]],
            await QueryAsync($"SELECT No, Amount, Source, Creator, Total FROM `{orders.Code}` ORDER BY No"));
        Assert.Equal([["A1", "S1", 2L], ["A1", "S2", 1L], ["A2", "S3", 4L]],
            await QueryAsync($"SELECT o.No, i.Sku, i.Qty FROM `{items.Code}` i JOIN `{orders.Code}` o ON o.Id = i.OrderId ORDER BY i.Sku"));
    }

    [Fact]
    public async Task An_api_header_replaces_the_system_header_and_integers_past_int_are_checked_and_extracted()
    {
        // 1700000000000 is beyond the range of int, so both the check and the extraction have to
        // carry it as a long.
        using var server = new ApiServer(new() { ["/big"] = [(200, """{"id":1700000000000,"name":"n"}""")] });
        var api = await ApiAsync(await SystemAsync(server), "/big", a =>
        {
            // This API's own X-App replaces the system's {appId} value.
            a.RequestHeaders = new() { ["X-App"] = "own" };
            a.SuccessCheck = new() { ["$.id"] = 1700000000000 };
            a.ResponseExtractions = new() { ["id"] = "$.id", ["name"] = "$.name" };
        });

        var result = await ExecuteAsync(api);

        Assert.Equal("own", server.Requests[0].Headers["X-App"]);
        Assert.True(result.IsSuccess);
        Assert.Equal(new Dictionary<string, object> { ["id"] = 1700000000000, ["name"] = "n" }, result.ExtractedVariables);
    }

    [Theory]
    [InlineData(60, false)]
    [InlineData(2, true)] // inside the system's 5-minute refresh buffer
    public async Task ExecuteApiAsync_calls_the_authentication_api_only_when_stored_variables_are_missing_or_expiring(int minutesLeft, bool refreshes)
    {
        // The authentication answer has no expires_in, only a new token.
        using var server = new ApiServer(new() { ["/auth"] = [(200, """{"code":0,"data":{"token":"new"}}""")], ["/data"] = [(200, "{}")] });
        var system = await SystemAsync(server);
        await AuthApiAsync(system);
        var api = await ApiAsync(system, "/data", a => a.RequestHeaders = new() { ["Authorization"] = "Bearer {token}" });
        // A token expiring 60 minutes from now is kept; one expiring in 2 minutes makes the
        // executor authenticate first.
        await GetRequiredService<IRepository<ExternalSystemVariable, Guid>>().InsertAsync(new ExternalSystemVariable
        {
            ExternalSystemId = system.Id, Key = "token", Value = "old", ExpiresAt = DateTime.UtcNow.AddMinutes(minutesLeft)
        });

        var result = await ExecuteAsync(api);

        Assert.Equal(refreshes, result.WasRefreshed);
        Assert.Equal(refreshes ? ["/auth", "/data"] : ["/data"], server.Requests.Select(r => r.Path));
        // The request carries the new token when authentication ran and the stored one otherwise.
        Assert.Equal(refreshes ? "Bearer new" : "Bearer old", server.Requests[^1].Headers["Authorization"]);
    }

    [Fact]
    public async Task ExecuteApiAsync_retries_5xx_up_to_MaxRetries_but_not_4xx_and_logs_the_failed_calls()
    {
        // Each path has a single answer, repeated on every attempt.
        using var server = new ApiServer(new() { ["/down"] = [(500, "down")], ["/missing"] = [(404, "missing")] });
        var system = await SystemAsync(server);
        var down = await ExecuteAsync(await ApiAsync(system, "/down", a => a.SuccessCheck = new() { ["$.success"] = true }));
        var missing = await ExecuteAsync(await ApiAsync(system, "/missing", a => a.SuccessCheck = new() { ["$.success"] = true }));

        // /down is tried three times (the first call plus 2 retries); /missing is tried once
        // because a 404 is not retried.
        Assert.Equal(["/down", "/down", "/down", "/missing"], server.Requests.Select(r => r.Path));
        var logs = GetRequiredService<IRepository<ExternalApiCallLog, Guid>>();
        var downLog = await logs.GetAsync(down.LogId!.Value);
        var missingLog = await logs.GetAsync(missing.LogId!.Value);
        // RetryCount counts retries, not attempts, so three tries give 2; the last response body
        // is logged.
        Assert.Equal((false, false, 500, 2, "down"), (down.IsSuccess, downLog.IsSuccess, downLog.StatusCode, downLog.RetryCount, downLog.ResponseBody));
        Assert.Equal((false, false, 404, 0), (missing.IsSuccess, missingLog.IsSuccess, missingLog.StatusCode, missingLog.RetryCount));
    }

    [Fact]
    public async Task A_failed_success_check_maps_nothing_and_a_failed_authentication_gives_a_failed_result_with_its_call_log()
    {
        var table = await TableAsync("ext_fail", ("No", TableFieldType.String));
        // /auth answers code 1, which fails its success check; /list answers success false.
        using var server = new ApiServer(new() { ["/auth"] = [(200, """{"code":1}""")], ["/list"] = [(200, """{"success":false,"rows":[{"no":"X"}]}""")] });
        var system = await SystemAsync(server);
        var api = await ApiAsync(system, "/list", a =>
        {
            a.SuccessCheck = new() { ["$.success"] = true };
            a.ExternalDataResponseMaps = [new() { RootPath = "$.rows", DataTableId = table.Id, DataResponseMaps = [Map("No", TableFieldType.String, JsonPath, "no")] }];
        });
        var logs = GetRequiredService<IRepository<ExternalApiCallLog, Guid>>();

        // No authentication API is set yet, so /list is called directly; its failed check leaves
        // DataMappingResult null and the table empty.
        var rejected = await ExecuteAsync(api);
        Assert.Equal((false, null, false), (rejected.IsSuccess, rejected.DataMappingResult, (await logs.GetAsync(rejected.LogId!.Value)).IsSuccess));
        Assert.Empty(await QueryAsync($"SELECT * FROM `{table.Code}`"));

        // With the authentication API added and no token stored, the next call authenticates
        // first; the failed check on code stops it before /list is called again.
        await AuthApiAsync(system);
        var failed = await ExecuteAsync(api);
        Assert.False(failed.IsSuccess);
        Assert.StartsWith("Authentication refresh failed", failed.ErrorMessage);
        Assert.Contains("Authentication refresh failed", (await logs.GetAsync(failed.LogId!.Value)).ErrorMessage);
        Assert.Equal(["/list", "/auth"], server.Requests.Select(r => r.Path));
    }
}
