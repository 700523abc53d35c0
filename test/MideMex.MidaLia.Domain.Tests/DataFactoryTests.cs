/*
 * Tests the data factory path from a node graph to SQL. DataFactoryResolver turns a DataFactory of
 * nodes and maps into a DataQuery for a chosen output node, ISqlQueryParser writes a DataQuery as
 * MySQL, MSSQL or PostgreSQL text, SqlGenerationService writes plain SQL straight from the graph,
 * and DataFactoryManager creates database views. Tests that run SQL first call CreateTablesAsync
 * for three uniquely named tables with known rows, read results through QueryAsync as sorted
 * strings joined with |, and depend on DisposeAsync to drop those tables. The other tests compare
 * generated text with expected strings.
 */
using System.Globalization;
using MideMex.MidaLia.BusinessDatas;
using MideMex.MidaLia.BusinessDefinitions.DataFactories;
using MideMex.MidaLia.BusinessDefinitions.PageDefinitions;
using MideMex.MidaLia.BusinessDefinitions.WorkFlows;
using MideMex.MidaLia.DataFactories;
using MideMex.MidaLia.SystemBase.Data;
using MideMex.MidaLia.SystemDictionaries.BusinessDatas;
using MideMex.MidaLia.SystemDictionaries.DataFactories;
using MideMex.MidaLia.SystemDictionaries.DataSourceDefinitions;
using MideMex.MidaLia.SystemDictionaries.JoinConditions;
using MideMex.MidaLia.SystemDictionaries.PageDefinitions;
using MideMex.MidaLia.SystemDictionaries.WorkFlows;
using MySqlConnector;
using Xunit;
using static MideMex.MidaLia.SystemDictionaries.DataFactories.DataNodeType;

namespace MideMex.MidaLia;

public class DataFactoryTests : MidaLiaTestBase, IAsyncLifetime
{
    /// <summary>
    /// Fixed ids shared by every test: Ann and Bob are the two customer ids, and R1 and R4 are the
    /// order rows the filter test expects to select.
    /// </summary>
    private static readonly Guid Ann = Guid.NewGuid(), Bob = Guid.NewGuid(), R1 = Guid.NewGuid(), R4 = Guid.NewGuid();
    /// <summary>
    /// Tables created during this test, dropped in DisposeAsync.
    /// </summary>
    private readonly List<string> _tables = new();

    [Fact]
    public async Task Resolver_turns_a_graph_of_every_node_kind_into_one_query_that_runs_on_MariaDB()
    {
        // Trace: orders keeps the Status 1 rows (Ann 10 and 5, Bob 7), sum totals them per
        // customer (Ann 15, Bob 7), the connector adds customer names, and the merger appends the
        // legacy row Old 3, giving the three rows asserted below.
        var (o, c, l) = await CreateTablesAsync();
        var orders = Node(DataSource, "o", o, F("CustomerId"), F("Amount"));
        orders.FilterConditions.Add(Filter(1, "Status", JudgmentMethod.Equal, "1", TableFieldType.Number));
        var sum = Node(Aggregator, "sum", o, F("CustomerId"), F("Amount", AggregateType.求和));
        var customers = Node(DataSource, "c", c, F("Id"), F("Name"));
        var join = Node(Connector, "j", o, F("Name"), F("Amount"));
        join.JoinDatas = [new JoinData { ParentNodeId = customers.Id, JoinType = JoinType.内部联接, JoinConditions = [new DataJoinCondition { LeftField = "o.CustomerId", RightField = "c.Id" }] }];
        var legacy = Node(DataSource, "l", l, F("CustName"), F("Total"));
        var merge = Node(Merger, "m", o, F("Name"), F("Amount"));
        merge.MergeDatas = [new MergeData { ParentNodeId = legacy.Id, SelectFields = [F("CustName"), F("Total")] }];
        var output = Node(OutResult, "out", null, F("Name"), F("Amount"));
        var factory = Factory([orders, sum, customers, join, legacy, merge, output],
            (orders, sum), (sum, join), (customers, join), (join, merge), (legacy, merge), (merge, output));

        var query = new DataFactoryResolver(factory, output.Id).Resolver();

        // Matches the factory's Title and Code, both f.
        Assert.Equal("f", query.DataSourceName);
        // Parse with no dialect gives MySQL text, which QueryAsync runs.
        Assert.Equal(["Ann|15.00", "Bob|7.00", "Old|3.00"], await QueryAsync(GetRequiredService<ISqlQueryParser>().Parse(query)));
    }

    [Fact]
    public void GenerateSql_writes_the_sql_of_aggregators_past_a_source()
    {
        var orders = Node(DataSource, "o", "orders", F("CustomerId"), F("Amount"));
        // These GenerateSql tests pass Field as the left-side method, with plain column names as
        // keys.
        orders.FilterConditions.Add(Filter(1, "Status", JudgmentMethod.Equal, "1", TableFieldType.Number, left: JoinConditionMethod.Field));
        var sum = Node(Aggregator, "sum", "orders", F("CustomerId"), F("Amount", AggregateType.求和));
        var output = Node(OutResult, "out", null, F("Amount"));

        // An aggregator fed by a source wraps the source's SELECT as the subquery src and groups
        // by its fields that have no aggregate.
        Assert.Equal("SELECT CustomerId, SUM(Amount) AS Amount FROM (SELECT CustomerId, Amount FROM orders WHERE Status = 1) AS src GROUP BY CustomerId",
            Generate(output, [orders, sum, output], (orders, sum), (sum, output)));
        var plain = Node(DataSource, "p", "orders", F("CustomerId"), F("Note"));
        // The string-joining aggregate is written as STRING_AGG with a comma.
        var notes = Node(Aggregator, "n", "orders", F("CustomerId"), F("Note", AggregateType.连接成字符));
        Assert.Equal("SELECT CustomerId, STRING_AGG(Note, ',') AS Note FROM (SELECT CustomerId, Note FROM orders) AS src GROUP BY CustomerId",
            Generate(notes, [plain, notes], (plain, notes)));
        // A source holding an aggregate field and no inputs aggregates its table directly; with no
        // group-by field there is no GROUP BY.
        var joined = Node(DataSource, "j", "orders", F("Note", AggregateType.连接成字符));
        Assert.Equal("SELECT STRING_AGG(Note, ',') AS Note FROM orders", Generate(joined, [joined]));
    }

    [Fact]
    public async Task CreateOrUpdateView_replaces_the_view_when_only_its_filter_changes()
    {
        var (o, _, _) = await CreateTablesAsync();
        var orders = Node(DataSource, "o", o, F("Amount"));
        var output = Node(OutResult, "out", null, F("Amount"));
        var factory = Factory([orders, output], (orders, output));
        // The view is named from the factory Code, unique through the table suffix.
        factory.Code = "v_" + o;
        var manager = GetRequiredService<DataFactoryManager>();
        await manager.CreateOrUpdateView(factory);

        orders.FilterConditions.Add(Filter(1, "Status", JudgmentMethod.Equal, "0", TableFieldType.Number));
        // The second call meets a view that already exists; Status = 0 leaves only R4's 100.00, so
        // the view has been replaced.
        await manager.CreateOrUpdateView(factory);
        var rows = await QueryAsync($"SELECT * FROM v_{o}");
        // Dropped before asserting, because DisposeAsync drops only the tables.
        await QueryAsync($"DROP VIEW v_{o}");
        Assert.Equal(["100.00"], rows);
    }

    [Fact]
    public void GenerateSql_writes_in_lists_and_null_checks()
    {
        var orders = Node(DataSource, "o", "orders", F("Amount"));
        orders.FilterConditions.AddRange([Filter(1, "Region", JudgmentMethod.In, "north, south", TableFieldType.String, left: JoinConditionMethod.Field),
            Filter(2, "Amount", JudgmentMethod.NotIn, "5,7", TableFieldType.Decimal, left: JoinConditionMethod.Field),
            Filter(3, "Note", JudgmentMethod.Null, "", TableFieldType.String, left: JoinConditionMethod.Field),
            Filter(4, "Note", JudgmentMethod.NotNull, "", TableFieldType.String, left: JoinConditionMethod.Field)]);

        // String lists are split on commas, trimmed and quoted; decimal lists stay unquoted and
        // are rejoined with ", "; Null and NotNull ignore the value; separate filters are joined
        // with AND.
        Assert.Equal("SELECT Amount FROM orders WHERE Region IN ('north', 'south') AND Amount NOT IN (5, 7) AND Note IS NULL AND Note IS NOT NULL", Generate(orders, [orders]));
    }

    [Fact]
    public async Task Parser_writes_one_query_in_each_dialect_and_the_MySql_text_runs_on_MariaDB()
    {
        var (o, c, _) = await CreateTablesAsync();
        // Orders, read through a subquery and left-joined to customers, then grouped by name, give
        // Bob 7 + 100 = 107 and Ann 10 + 5 = 15.
        var query = new DataQuery
        {
            SelectItems = [Item("c", "Name"), Item("x", "Amount", AggregateType.求和), Item("x", "Note", AggregateType.连接成字符)],
            FromSource = new TableSource { Name = o, Alias = "x", SubQuery = new DataQuery { SelectItems = [Item("s", "CustomerId"), Item("s", "Amount"), Item("s", "Note")], FromSource = new TableSource { Name = o, Alias = "s" } } },
            Joins = [new JoinClause { Type = JoinType.左侧联接, Table = new TableSource { Name = c, Alias = "c" }, Condition = new BinaryExpression { Left = Col("x", "CustomerId"), Right = Col("c", "Id") } }],
            GroupByItems = [new GroupByItem { Expression = Col("c", "Name") }],
            OrderByItems = [new OrderByItem { Expression = Col("c", "Name"), Direction = SortType.DESC }],
            SkipCount = 1,
            MaxResultCount = 5
        };
        var parser = GetRequiredService<ISqlQueryParser>();

        // With no dialect argument, the parser writes MySQL.
        var mySql = parser.Parse(query);
        // MySQL quotes names with backticks and uses GROUP_CONCAT and LIMIT/OFFSET; the MSSQL and
        // PostgreSQL texts below differ in quoting, in STRING_AGG and in the paging clause.
        Assert.Equal($"SELECT `c`.`Name` AS `Name`, SUM(`x`.`Amount`) AS `Amount`, GROUP_CONCAT(`x`.`Note`) AS `Note` FROM (SELECT `s`.`CustomerId` AS `CustomerId`, `s`.`Amount` AS `Amount`, `s`.`Note` AS `Note` FROM `{o}` AS `s`) AS `x` LEFT JOIN `{c}` AS `c` ON `x`.`CustomerId` = `c`.`Id` GROUP BY `c`.`Name` ORDER BY `c`.`Name` DESC LIMIT 5 OFFSET 1", mySql);
        Assert.Equal($"SELECT [c].[Name] AS [Name], SUM([x].[Amount]) AS [Amount], STRING_AGG([x].[Note], ',') AS [Note] FROM (SELECT [s].[CustomerId] AS [CustomerId], [s].[Amount] AS [Amount], [s].[Note] AS [Note] FROM [{o}] AS [s]) AS [x] LEFT JOIN [{c}] AS [c] ON [x].[CustomerId] = [c].[Id] GROUP BY [c].[Name] ORDER BY [c].[Name] DESC OFFSET 1 ROWS FETCH NEXT 5 ROWS ONLY", parser.Parse(query, "MSSQL"));
        Assert.Equal($"SELECT \"c\".\"Name\" AS \"Name\", SUM(\"x\".\"Amount\") AS \"Amount\", STRING_AGG(\"x\".\"Note\", ',') AS \"Note\" FROM (SELECT \"s\".\"CustomerId\" AS \"CustomerId\", \"s\".\"Amount\" AS \"Amount\", \"s\".\"Note\" AS \"Note\" FROM \"{o}\" AS \"s\") AS \"x\" LEFT JOIN \"{c}\" AS \"c\" ON \"x\".\"CustomerId\" = \"c\".\"Id\" GROUP BY \"c\".\"Name\" ORDER BY \"c\".\"Name\" DESC LIMIT 5 OFFSET 1", parser.Parse(query, "PostgreSQL"));
        // Ordered by name descending, Bob comes first and skipping 1 leaves Ann; GROUP_CONCAT
        // skips Ann's NULL note, leaving rush.
        Assert.Equal(["Ann|15.00|rush"], await QueryAsync(mySql));
    }

    [Fact]
    public async Task Where_trees_from_filter_conditions_render_every_judgment_method_with_placeholders_replaced()
    {
        var (o, _, _) = await CreateTablesAsync();
        var parser = GetRequiredService<ISqlQueryParser>();
        // Maps title-path keys to aliased columns; the parser writes each filter key as its mapped
        // column.
        var fieldMaps = new Dictionary<string, string> { ["<订单>.<状态>"] = "x.Status", ["<订单>.<备注>"] = "x.Note", ["<订单>.<客户>"] = "x.CustomerId", ["<订单>.<金额>"] = "x.Amount" };
        string Sql(params FilterCondition[] rows) => parser.Parse(new DataQuery
        {
            SelectItems = [Item("x", "Id")],
            FromSource = new TableSource { Name = o, Alias = "x", FieldMaps = fieldMaps },
            WhereConditions = [rows.ToList().ConvertToExpressionTree()]
        });

        // ((状态 = 1 并且 备注 LIKE 'r%') 或者 (备注为空 并且 金额不在 5,7 中)) 并且 客户在列表中 并且 金额 >= 10
        var first = Sql(
            Filter(1, "<订单>.<状态>", JudgmentMethod.Equal, "1", TableFieldType.Number, bracket: "(("),
            Filter(2, "<订单>.<备注>", JudgmentMethod.Like, "r%", TableFieldType.String, LinkCondition.Or, closing: ")"),
            Filter(3, "<订单>.<备注>", JudgmentMethod.Null, "", TableFieldType.String, bracket: "("),
            Filter(4, "<订单>.<金额>", JudgmentMethod.NotIn, "5,7", TableFieldType.Decimal, closing: "))"),
            Filter(5, "<订单>.<客户>", JudgmentMethod.In, $"{Ann},{Bob}", TableFieldType.Guid),
            Filter(6, "<订单>.<金额>", JudgmentMethod.GreaterThanOrEqual, "10", TableFieldType.Decimal));
        // Trace: R1 passes the first bracket (Status 1, note rush) and 10 >= 10; R4 passes the
        // second (no note, 100 not in 5, 7) and 100 >= 10; Ann's 5 row fails both brackets, and
        // Bob's 7 row has a note not starting with r.
        Assert.Contains($"`x`.`CustomerId` IN ('{Ann}', '{Bob}')", first);
        Assert.Contains("`x`.`Note` IS NULL AND `x`.`Amount` NOT IN (5, 7)", first);
        // The expected ids are sorted the same way as QueryAsync's rows.
        Assert.Equal(new[] { R1, R4 }.Select(a => a.ToString()).Order(), await QueryAsync(first));

        var second = Sql(
            Filter(1, "<订单>.<备注>", JudgmentMethod.NotNull, "", TableFieldType.String),
            Filter(2, "<订单>.<备注>", JudgmentMethod.NotLike, "n%", TableFieldType.String),
            Filter(3, "<订单>.<客户>", JudgmentMethod.CharacterEquals, $"'{Ann}'", TableFieldType.Guid),
            Filter(4, "<订单>.<状态>", JudgmentMethod.NotEqualTo, "0", TableFieldType.Number));
        // CharacterEquals writes the quoted value as given. Only R1 has a note not starting with
        // n, Ann's id and a status other than 0.
        Assert.Equal([R1.ToString()], await QueryAsync(second));
    }

    [Fact]
    public async Task Paging_zero_means_no_limit_and_union_members_keep_their_own_distinct_and_limit()
    {
        var (o, _, l) = await CreateTablesAsync();
        var parser = GetRequiredService<ISqlQueryParser>();
        // Builds a one-column query over the orders table with the given skip and max.
        DataQuery Query(int skip, int max) => new() { SelectItems = [Item(null, "Status")], FromSource = new TableSource { Name = o, Alias = "t" }, SkipCount = skip, MaxResultCount = max };

        // A skip and max of zero add no paging clause.
        Assert.Equal($"SELECT `Status` AS `Status` FROM `{o}` AS `t`", parser.Parse(Query(0, 0)));
        // MySQL cannot write OFFSET alone, so a skip with no max gets LIMIT 2^64 − 1.
        Assert.EndsWith(" LIMIT 18446744073709551615 OFFSET 3", parser.Parse(Query(3, 0)));
        // MSSQL needs an ORDER BY for OFFSET, so ORDER BY (SELECT NULL) is added when none is
        // given; FETCH appears only with a max.
        Assert.EndsWith("[t] ORDER BY (SELECT NULL) OFFSET 3 ROWS", parser.Parse(Query(3, 0), "MSSQL"));
        Assert.EndsWith("[t] ORDER BY (SELECT NULL) OFFSET 0 ROWS FETCH NEXT 2 ROWS ONLY", parser.Parse(Query(0, 2), "MSSQL"));
        // PostgreSQL writes OFFSET and LIMIT only when each is set.
        Assert.EndsWith("\"t\" OFFSET 3", parser.Parse(Query(3, 0), "PostgreSQL"));
        Assert.EndsWith("\"t\" LIMIT 2", parser.Parse(Query(0, 2), "PostgreSQL"));
        // Skipping 3 of the 4 order rows leaves one.
        Assert.Single(await QueryAsync(parser.Parse(Query(3, 0))));

        var union = Query(0, 0);
        union.Distinct = true;
        var member = Query(0, 1);
        member.OrderByItems.Add(new OrderByItem { Expression = Col(null, "Status"), Direction = SortType.DESC });
        union.CombinedQueries.Add(member);
        // A join with no condition is written ON 1 = 1.
        union.Joins.Add(new JoinClause { Type = JoinType.内部联接, Table = new TableSource { Name = l, Alias = "u" } });
        var sql = parser.Parse(union);
        // DISTINCT stays on the outer SELECT, and the member is put in parentheses so its ORDER BY
        // and LIMIT apply to it alone before UNION ALL.
        Assert.Equal($"SELECT DISTINCT `Status` AS `Status` FROM `{o}` AS `t` INNER JOIN `{l}` AS `u` ON 1 = 1 UNION ALL (SELECT `Status` AS `Status` FROM `{o}` AS `t` ORDER BY `Status` DESC LIMIT 1)", sql);
        // The outer part gives distinct statuses 0 and 1, since the single legacy row does not
        // multiply the join; the member gives the highest status, 1, once; UNION ALL keeps the
        // repeated 1.
        Assert.Equal(["0", "1", "1"], await QueryAsync(sql));
    }

    [Fact]
    public async Task Resolver_brings_aggregates_to_the_output_directly_and_through_a_merger()
    {
        var (o, _, l) = await CreateTablesAsync();
        var parser = GetRequiredService<ISqlQueryParser>();
        var orders = Node(DataSource, "o", o, F("CustomerId"), F("Amount"));
        var sum = Node(Aggregator, "sum", o, F("CustomerId"), F("Amount", AggregateType.求和));
        var output = Node(OutResult, "out", null, F("Amount"));
        var direct = new DataFactoryResolver(Factory([orders, sum, output], (orders, sum), (sum, output)), output.Id).Resolver();
        // The unfiltered sum per customer is Ann 15 and Bob 107; the output keeps only Amount, and
        // string sorting puts 107.00 first.
        Assert.Equal(["107.00", "15.00"], await QueryAsync(parser.Parse(direct)));

        var legacy = Node(DataSource, "l", l, F("CustName"), F("Total"));
        var merge = Node(Merger, "m", o, F("Amount"));
        // The merger takes Amount from its main input and Total from the legacy node, adding 3.00.
        merge.MergeDatas = [new MergeData { ParentNodeId = legacy.Id, SelectFields = [F("Total")] }];
        var merged = Node(OutResult, "out", null, F("Amount"));
        var query = new DataFactoryResolver(Factory([orders, sum, legacy, merge, merged], (orders, sum), (sum, merge), (legacy, merge), (merge, merged)), merged.Id).Resolver();
        Assert.Equal(["107.00", "15.00", "3.00"], await QueryAsync(parser.Parse(query)));
    }

    [Fact]
    public async Task Resolver_joins_an_aggregator_with_its_totals_and_a_source_with_its_filter()
    {
        var (o, c, _) = await CreateTablesAsync();
        var orders = Node(DataSource, "o", o, F("CustomerId"), F("Amount"));
        var sum = Node(Aggregator, "sum", o, F("CustomerId"), F("Amount", AggregateType.求和));
        var kept = Node(DataSource, "f", o, F("CustomerId"), F("Note"));
        kept.FilterConditions.Add(Filter(1, "Status", JudgmentMethod.Equal, "1", TableFieldType.Number));
        var customers = Node(DataSource, "c", c, F("Id"), F("Name"));
        var join = Node(Connector, "j", c, F("Name"), F("Amount"), F("Note"));
        // Customers are joined to the aggregator's totals and, separately, to the Status 1 orders
        // of kept.
        join.JoinDatas = [new JoinData { ParentNodeId = sum.Id, JoinType = JoinType.内部联接, JoinConditions = [new DataJoinCondition { LeftField = "c.Id", RightField = "o.CustomerId" }] },
            new JoinData { ParentNodeId = kept.Id, JoinType = JoinType.内部联接, JoinConditions = [new DataJoinCondition { LeftField = "c.Id", RightField = "f.CustomerId" }] }];
        var output = Node(OutResult, "out", null, F("Name"), F("Amount"), F("Note"));
        var query = new DataFactoryResolver(Factory([orders, sum, kept, customers, join, output], (orders, sum), (sum, join), (kept, join), (customers, join), (join, output)), output.Id).Resolver();

        // Ann has two Status 1 orders, one with a NULL note shown as empty, so she appears twice
        // with her total; Bob's Status 0 order is left out of kept but still counts in his 107.
        Assert.Equal(["Ann|15.00|", "Ann|15.00|rush", "Bob|107.00|normal"], await QueryAsync(GetRequiredService<ISqlQueryParser>().Parse(query)));
    }

    [Fact]
    public void GenerateSql_joins_and_merges_the_nodes_mapped_into_a_node()
    {
        var orders = Node(DataSource, "a", "orders", F("CustomerId"), F("Amount"));
        var customers = Node(DataSource, "b", "customers", F("Id"), F("Name"));
        var join = Node(Connector, "j", "orders", F("Name"), F("Amount"));
        join.JoinDatas = [new JoinData { ParentNodeId = customers.Id, JoinType = JoinType.左侧联接, JoinConditions = [new DataJoinCondition { LeftField = "CustomerId", RightField = "Id" }] }];
        var merge = Node(Merger, "m", "orders", F("Amount"));

        // Each input becomes a numbered subquery, t1 and t2, and the join fields are written as
        // given, unqualified.
        Assert.Equal("SELECT Name, Amount FROM (SELECT CustomerId, Amount FROM orders) AS t1 LEFT JOIN (SELECT Id, Name FROM customers) AS t2 ON CustomerId = Id",
            Generate(join, [orders, customers, join], (orders, join), (customers, join)));
        // A merger writes each input as a numbered src subquery that selects the merger's fields,
        // joined with UNION ALL.
        Assert.Equal("SELECT Amount FROM (SELECT CustomerId, Amount FROM orders) AS src1 UNION ALL SELECT Amount FROM (SELECT Id, Name FROM customers) AS src2",
            Generate(merge, [orders, customers, merge], (orders, merge), (customers, merge)));
        // A connector with a single input fails with this message.
        var error = Assert.Throws<InvalidOperationException>(() => Generate(join, [orders, join], (orders, join)));
        Assert.Equal("Join node 'j' requires at least two input nodes", error.Message);
    }

    [Fact]
    public void Unsupported_node_types_aggregates_and_MySql_full_joins_fail_as_the_code_says()
    {
        var orders = Node(DataSource, "o", "orders", F("Amount"));
        var odd = Node((DataNodeType)99, "x", "orders");
        // An unknown node type fails in the resolver with ArgumentOutOfRangeException but in the
        // generator with NotSupportedException.
        Assert.Throws<ArgumentOutOfRangeException>(() => new DataFactoryResolver(Factory([orders, odd], (orders, odd)), odd.Id).Resolver());
        Assert.Equal("Unsupported node type: 99", Assert.Throws<NotSupportedException>(() => Generate(odd, [orders, odd], (orders, odd))).Message);

        var sum = Node(Aggregator, "sum", "orders", F("Amount", (AggregateType)99));
        Assert.Equal("Unsupported aggregate type: 99", Assert.Throws<NotSupportedException>(() => Generate(sum, [orders, sum], (orders, sum))).Message);
        var query = new DataQuery { SelectItems = [Item(null, "Amount", (AggregateType)99)], FromSource = new TableSource { Name = "orders", Alias = "o" } };
        // The parser rejects an unknown aggregate with the same message as the generator.
        Assert.Equal("Unsupported aggregate type: 99", Assert.Throws<NotSupportedException>(() => GetRequiredService<ISqlQueryParser>().Parse(query)).Message);
        var full = new DataQuery { FromSource = new TableSource { Name = "orders", Alias = "o" }, Joins = [new JoinClause { Type = JoinType.完全联接, Table = new TableSource { Name = "customers", Alias = "c" } }] };
        // MySQL rejects a full join, while the MSSQL dialect writes FULL JOIN.
        Assert.Equal("MySQL does not support full joins", Assert.Throws<NotSupportedException>(() => GetRequiredService<ISqlQueryParser>().Parse(full)).Message);
        Assert.Contains(" FULL JOIN ", GetRequiredService<ISqlQueryParser>().Parse(full, "MSSQL"));
    }

    private string Generate(DataNode output, DataNode[] nodes, params (DataNode From, DataNode To)[] maps)
        => GetRequiredService<SqlGenerationService>().GenerateSql(Factory(nodes, maps), output.Id);

    /// <summary>
    /// Each tuple becomes a map from its first node to its second.
    /// </summary>
    private static DataFactory Factory(DataNode[] nodes, params (DataNode From, DataNode To)[] maps) => new()
    {
        Title = "f", Code = "f", DataNodes = nodes.ToList(),
        DataNodeMaps = maps.Select(a => new DataNodeMap { FromNode = a.From.Id, ToNode = a.To.Id }).ToList()
    };

    private static DataNode Node(DataNodeType type, string code, string? table, params SelectField[] fields)
    {
        var node = new DataNode { Title = code, Code = code, MainTableCode = table, MainTableTitle = table, DataNodeType = type, SelectFields = fields.ToList() };
        // The id is set up front so maps and ParentNodeId can refer to the node without storing
        // it.
        node.SetGuidForId(Guid.NewGuid());
        return node;
    }

    /// <summary>
    /// A field with no aggregate is a group-by field; one with an aggregate belongs to the
    /// aggregator group.
    /// </summary>
    private static SelectField F(string code, AggregateType? aggregate = null) => new()
    {
        Title = code, Code = code, AggregateType = aggregate,
        SelectFieldGroup = aggregate == null ? SelectFieldGroup.GroupBy : SelectFieldGroup.Aggregator
    };

    /// <summary>
    /// JoinConditionMethod is fixed to Value, so the right side is the literal Value; the left side
    /// defaults to ProcessNodeCondition.
    /// </summary>
    private static FilterCondition Filter(int sortNo, string key, JudgmentMethod method, string value, TableFieldType type, LinkCondition link = LinkCondition.And,
        string? bracket = null, string? closing = null, JoinConditionMethod left = JoinConditionMethod.ProcessNodeCondition) => new()
    {
        SortNo = sortNo, Key = key, JudgmentMethod = method, Value = value, TableFieldType = type, LinkCondition = link,
        LeftBracket = bracket, RightBracket = closing, JoinConditionMethod = JoinConditionMethod.Value, LeftConditionMethod = left
    };

    private static ColumnExpression Col(string? alias, string column) => new() { TableAlias = alias, ColumnName = column };

    /// <summary>
    /// The select alias is the column name, so result columns keep their source names.
    /// </summary>
    private static SelectItem Item(string? alias, string column, AggregateType? aggregate = null) => new() { Expression = Col(alias, column), Alias = column, Aggregate = aggregate };

    private async Task<(string Orders, string Customers, string Legacy)> CreateTablesAsync()
    {
        // Eight hex characters of a new Guid keep the table names unique to this test.
        var suffix = Guid.NewGuid().ToString("N")[..8];
        var (o, c, l) = ($"df_o_{suffix}", $"df_c_{suffix}", $"df_l_{suffix}");
        _tables.AddRange([o, c, l]);
        // One command creates all three tables and their rows: orders R1 (Ann, 10, Status 1,
        // rush), another Ann order (5, Status 1, no note), a Bob order (7, Status 1, normal) and
        // R4 (Bob, 100, Status 0, no note); two customers; and one legacy row, Old 3.
        await QueryAsync($"""
            CREATE TABLE {o} (Id CHAR(36), CustomerId CHAR(36), Amount DECIMAL(10,2), Status INT, Note VARCHAR(20) NULL);
            CREATE TABLE {c} (Id CHAR(36), Name VARCHAR(20));
            CREATE TABLE {l} (CustName VARCHAR(20), Total DECIMAL(10,2));
            INSERT INTO {c} VALUES ('{Ann}', 'Ann'), ('{Bob}', 'Bob');
            INSERT INTO {o} VALUES ('{R1}', '{Ann}', 10, 1, 'rush'), (UUID(), '{Ann}', 5, 1, NULL), (UUID(), '{Bob}', 7, 1, 'normal'), ('{R4}', '{Bob}', 100, 0, NULL);
            INSERT INTO {l} VALUES ('Old', 3);
            """);
        return (o, c, l);
    }

    private async Task<List<string>> QueryAsync(string sql)
    {
        // Statements run as MySqlCommand on the connection from DataSourceConnectionProvider, so
        // any SQL run here must be MySQL text.
        await using var connection = await GetRequiredService<DataSourceConnectionProvider>().OpenAsync(Guid.Empty);
        await using var reader = await new MySqlCommand(sql, connection).ExecuteReaderAsync();
        var rows = new List<string>();
        while (await reader.ReadAsync())
        {
            // Each row becomes its columns joined with |, formatted with the invariant culture so
            // decimals read 15.00; a NULL becomes an empty string.
            rows.Add(string.Join("|", Enumerable.Range(0, reader.FieldCount).Select(i => Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture))));
        }
        // Sorting makes the assertions independent of row order.
        return rows.Order().ToList();
    }

    async Task IAsyncLifetime.DisposeAsync()
    {
        // Drops every table of this test in one statement, then runs the base DisposeAsync.
        if (_tables.Count > 0)
        {
            await QueryAsync($"DROP TABLE {string.Join(", ", _tables)}");
        }
        await DisposeAsync();
    }
}
