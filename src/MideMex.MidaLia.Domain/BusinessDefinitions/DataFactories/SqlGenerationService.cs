/*
 * Compiles a DataFactory graph of DataNodes into one SQL string for a chosen output node.
 * GenerateSql builds a dependency map from DataNodeMaps and walks it in topological order. It
 * stores each node's SQL so that later nodes can embed their parents' queries as derived tables.
 * Each node type has its own builder: data sources read a table, aggregators group one input,
 * connectors join two or more inputs, mergers UNION ALL them, and output nodes pass their single
 * input through. Escaping and aggregate text come from FieldFormatter and this class's own maps in
 * SQL Server style, while condition text comes from ConditionBuilder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Volo.Abp.Domain.Services;
using MideMex.MidaLia.SystemDictionaries;
using MideMex.MidaLia.SystemDictionaries.DataFactories;

namespace MideMex.MidaLia.BusinessDefinitions.DataFactories
{
    public class SqlGenerationService : DomainService
    {
        private readonly ConditionBuilder _conditionBuilder;
        private readonly FieldFormatter _fieldFormatter;
        /// <summary>
        /// Holds per-call state: GenerateSql sets it and GetInputNodes reads it. Calling
        /// GenerateNodeSql on a node with inputs therefore needs a prior GenerateSql call on the
        /// same instance.
        /// </summary>
        private DataFactory _dataFactory;

        public SqlGenerationService(ConditionBuilder conditionBuilder, FieldFormatter fieldFormatter)
        {
            _conditionBuilder = conditionBuilder;
            _fieldFormatter = fieldFormatter;
        }

        /// <summary>
        /// 生成完整的SQL语句
        /// </summary>
        public string GenerateSql(DataFactory dataFactory, Guid outputNodeId)
        {
            // Maps each node id to its generated SQL. A node enters the map only after every node
            // listed as its dependency has entered it.
            var nodeSqlMap = new Dictionary<Guid, string>();
            _dataFactory = dataFactory;
            // Nodes in a cycle, or depending on a FromNode id not among DataNodes, are never
            // queued. If the output node is one of them, reading its SQL at the end throws
            // KeyNotFoundException.
            var dependencyGraph = BuildDependencyGraph(dataFactory);
            
            // 使用拓扑排序确保按正确顺序处理节点
            var processedNodes = new HashSet<Guid>();
            // Seeds the queue with nodes that have no incoming map entry.
            var processingQueue = new Queue<Guid>(dependencyGraph
                .Where(kv => kv.Value.Count == 0)
                .Select(kv => kv.Key));

            // Example: sources S1 and S2 feed connector J, which feeds output O. The queue starts
            // as S1, S2. After S1, J still waits for S2; after S2, J is queued; after J, O is
            // queued. O's SQL equals J's.
            while (processingQueue.Count > 0)
            {
                var nodeId = processingQueue.Dequeue();
                var node = dataFactory.DataNodes.First(n => n.Id == nodeId);
                
                nodeSqlMap[nodeId] = GenerateNodeSql(node, nodeSqlMap);
                processedNodes.Add(nodeId);

                // 添加所有依赖于当前节点的节点到队列
                foreach (var nextNode in dependencyGraph.Where(kv => 
                    kv.Value.Contains(nodeId) && kv.Value.All(d => processedNodes.Contains(d))))
                {
                    // A node is queued only when the node just processed is one of its
                    // dependencies and every dependency is done. Only its last finished parent
                    // queues it, so each node is generated once.
                    processingQueue.Enqueue(nextNode.Key);
                }
            }

            // 返回输出节点的 SQL
            return nodeSqlMap[outputNodeId];
        }

        /// <summary>
        /// 生成节点的SQL
        /// </summary>
        public string GenerateNodeSql(DataNode node, Dictionary<Guid, string> nodeSqlMap)
        {
            // Dispatches on node type; each builder returns a complete query that a child node can
            // wrap in parentheses.
            return node.DataNodeType switch
            {
                DataNodeType.DataSource => GenerateDataSourceSql(node),
                DataNodeType.Aggregator => GenerateAggregatorSql(node, nodeSqlMap),
                DataNodeType.Connector => GenerateConnectorSql(node, nodeSqlMap),
                DataNodeType.Merger => GenerateMergerSql(node, nodeSqlMap),
                DataNodeType.OutResult => GenerateOutResultSql(node, nodeSqlMap),
                _ => throw new NotSupportedException($"Unsupported node type: {node.DataNodeType}")
            };
        }

        /// <summary>
        /// 构建节点依赖图
        /// </summary>
        private Dictionary<Guid, List<Guid>> BuildDependencyGraph(DataFactory dataFactory)
        {
            // The key is the child (ToNode) and the value lists its parents (FromNode). Every node
            // gets an entry, so nodes without edges count as ready.
            var dependencyGraph = new Dictionary<Guid, List<Guid>>();
            
            // 初始化所有节点的依赖列表
            foreach (var node in dataFactory.DataNodes)
            {
                dependencyGraph[node.Id] = new List<Guid>();
            }

            // 通过节点映射建立依赖关系
            foreach (var map in dataFactory.DataNodeMaps)
            {
                // Edges pointing to an unknown node are dropped. Duplicate edges add duplicate
                // parents, which Contains and All treat the same as one.
                if (dependencyGraph.ContainsKey(map.ToNode))
                {
                    dependencyGraph[map.ToNode].Add(map.FromNode);
                }
            }

            return dependencyGraph;
        }

        private string GenerateDataSourceSql(DataNode node)
        {
            // Only MainTableTitle is used as the table name; MainTableId and MainTableCode are not
            // read here.
            if (string.IsNullOrEmpty(node.MainTableTitle))
                throw new InvalidOperationException($"Data source node '{node.Title}' must have a main table");

            var sql = new StringBuilder();
            sql.Append("SELECT ");

            // 生成SELECT部分
            if (node.SelectFields != null && node.SelectFields.Count > 0)
            {
                // Each field goes through FormatSelectField, so aggregates appear here without a
                // GROUP BY. Table Orders with Id and SUM on Amount gives SELECT Id, SUM(Amount) AS
                // Amount FROM Orders.
                var fields = node.SelectFields.Select(f => _fieldFormatter.FormatSelectField(f));
                sql.Append(string.Join(", ", fields));
            }
            else
            {
                sql.Append("*");
            }

            // FROM 部分
            sql.Append($" FROM {_fieldFormatter.EscapeTableName(node.MainTableTitle)}");

            // WHERE 部分
            if (node.FilterConditions != null && node.FilterConditions.Count > 0)
            {
                sql.Append(" WHERE ");
                sql.Append(_conditionBuilder.BuildConditions(node.FilterConditions));
            }

            return sql.ToString();
        }

        private string GenerateAggregatorSql(DataNode node, Dictionary<Guid, string> nodeSqlMap)
        {
            var inputSql = GetInputSql(node, nodeSqlMap);
            var sql = new StringBuilder();
            sql.Append("SELECT ");

            // 按字段类型分组
            var groupFields = new List<string>();
            var aggregateFields = new List<string>();
            var calculatedFields = new List<string>();

            if (node.SelectFields != null && node.SelectFields.Count > 0)
            {
                // Fields are emitted in GroupBy, Aggregator, calculated order regardless of their
                // order in SelectFields, and other groups are skipped.
                foreach (var field in node.SelectFields)
                {
                    switch (field.SelectFieldGroup)
                    {
                        case SelectFieldGroup.GroupBy:
                            groupFields.Add(_fieldFormatter.EscapeFieldName(field.Title));
                            break;
                        case SelectFieldGroup.Aggregator:
                            // Throws InvalidOperationException if an Aggregator field has no
                            // AggregateType.
                            var function = GetAggregateFunction(field.AggregateType.Value);
                            aggregateFields.Add($"{function}({_fieldFormatter.EscapeFieldName(field.Title)}{(function == "STRING_AGG" ? ", ','" : "")}) AS {_fieldFormatter.EscapeFieldName(field.Title)}");
                            break;
                        case SelectFieldGroup.计算字段:
                            // Calculated fields are referenced by name from the input query, not
                            // emitted as expressions the way FormatSelectField does.
                            calculatedFields.Add(_fieldFormatter.EscapeFieldName(field.Title));
                            break;
                    }
                }

                // 合并所有查询字段
                var allFields = new List<string>();
                allFields.AddRange(groupFields);
                allFields.AddRange(aggregateFields);
                allFields.AddRange(calculatedFields);
                sql.Append(string.Join(", ", allFields));
            }
            else
            {
                sql.Append("*");
            }

            sql.Append($" FROM ({inputSql}) AS src");

            // Example: Region as GroupBy and SUM on Amount give SELECT Region, SUM(Amount) AS
            // Amount FROM (<input>) AS src GROUP BY Region.
            if (groupFields.Any())
            {
                sql.Append($" GROUP BY {string.Join(", ", groupFields)}");
            }

            return sql.ToString();
        }

        private string GenerateConnectorSql(DataNode node, Dictionary<Guid, string> nodeSqlMap)
        {
            if (node.JoinDatas == null || node.JoinDatas.Count == 0)
                throw new InvalidOperationException($"Join node '{node.Title}' must have join definitions");

            // Input order comes from _dataFactory.GetParentNodes. It decides which query becomes
            // t1 and which JoinDatas entry applies to each later input.
            var inputNodes = GetInputNodes(node, nodeSqlMap);
            if (inputNodes.Count < 2)
                throw new InvalidOperationException($"Join node '{node.Title}' requires at least two input nodes");

            var sql = new StringBuilder();
            sql.Append("SELECT ");

            // 处理选择字段
            if (node.SelectFields != null && node.SelectFields.Count > 0)
            {
                var fields = node.SelectFields.Select(f => _fieldFormatter.EscapeFieldName(f.Title));
                sql.Append(string.Join(", ", fields));
            }
            else
            {
                sql.Append("*");
            }

            // 添加第一个输入源
            sql.Append($" FROM ({inputNodes[0].sql}) AS t1");

            // 添加连接
            for (int i = 1; i < inputNodes.Count; i++)
            {
                // Input i, from the second onward, uses JoinDatas[i - 1], so three inputs give
                // FROM (a) AS t1 X JOIN (b) AS t2 ON ... Y JOIN (c) AS t3 ON .... Fewer entries
                // than inputs minus one throws ArgumentOutOfRangeException, and extra entries are
                // ignored.
                var joinData = node.JoinDatas[i - 1];
                var joinType = GetJoinType(joinData.JoinType);

                sql.Append($" {joinType} ({inputNodes[i].sql}) AS t{i + 1} ON ");

                var conditions = new List<string>();
                foreach (var condition in joinData.JoinConditions)
                {
                    conditions.Add(_conditionBuilder.BuildJoinCondition(condition));
                }
                // All conditions of one JoinData are combined with AND.
                sql.Append(string.Join(" AND ", conditions));
            }

            return sql.ToString();
        }

        private string GenerateMergerSql(DataNode node, Dictionary<Guid, string> nodeSqlMap)
        {
            var inputNodes = GetInputNodes(node, nodeSqlMap);
            if (inputNodes.Count < 2)
                throw new InvalidOperationException($"Merge node '{node.Title}' requires at least two input nodes");

            var sql = new StringBuilder();
            // Every branch gets the same select list, which UNION ALL needs to line up columns.
            // Two inputs give SELECT ... FROM (a) AS src1 UNION ALL SELECT ... FROM (b) AS src2.
            // MergeDatas is not read.
            for (int i = 0; i < inputNodes.Count; i++)
            {
                if (i > 0)
                    sql.Append(" UNION ALL ");

                if (node.SelectFields != null && node.SelectFields.Count > 0)
                {
                    var fields = node.SelectFields.Select(f => _fieldFormatter.EscapeFieldName(f.Title));
                    sql.Append($"SELECT {string.Join(", ", fields)} FROM ({inputNodes[i].sql}) AS src{i + 1}");
                }
                else
                {
                    sql.Append($"SELECT * FROM ({inputNodes[i].sql}) AS src{i + 1}");
                }
            }

            return sql.ToString();
        }

        private string GenerateFilterSql(DataNode node, Dictionary<Guid, string> nodeSqlMap)
        {
            var inputSql = GetInputSql(node, nodeSqlMap);

            if (node.FilterConditions == null || node.FilterConditions.Count == 0)
                return inputSql;

            return $"SELECT * FROM ({inputSql}) AS src WHERE {_conditionBuilder.BuildConditions(node.FilterConditions)}";
        }

        private string GenerateOutResultSql(DataNode node, Dictionary<Guid, string> nodeSqlMap)
        {
            // The output node adds nothing and returns its single input's SQL unchanged.
            return GetInputSql(node, nodeSqlMap);
        }

        private string GetInputSql(DataNode node, Dictionary<Guid, string> nodeSqlMap)
        {
            // Aggregator and output nodes rely on this check for exactly one parent.
            var inputNodes = GetInputNodes(node, nodeSqlMap);
            if (inputNodes.Count != 1)
                throw new InvalidOperationException($"Node '{node.Title}' requires exactly one input node");

            return inputNodes[0].sql;
        }

        private List<(Guid nodeId, string sql)> GetInputNodes(DataNode node, Dictionary<Guid, string> nodeSqlMap)
        {
            // Looks up each parent's generated SQL; a parent missing from nodeSqlMap makes the
            // indexer throw KeyNotFoundException.
            return _dataFactory.GetParentNodes(node.Id).Select(a => (a.Id, nodeSqlMap[a.Id])).ToList();
        }

        /// <summary>
        /// Same mapping as FieldFormatter's. The Aggregator branch compares the result with
        /// STRING_AGG to add the comma separator.
        /// </summary>
        private string GetAggregateFunction(AggregateType aggregateType)
        {
            return aggregateType switch
            {
                AggregateType.计数 => "COUNT",
                AggregateType.求和 => "SUM",
                AggregateType.平均 => "AVG",
                AggregateType.最小 => "MIN",
                AggregateType.最大 => "MAX",
                AggregateType.连接成字符 => "STRING_AGG",
                _ => throw new NotSupportedException($"Unsupported aggregate type: {aggregateType}")
            };
        }

        /// <summary>
        /// Differs from MsSqlDialect only in writing FULL OUTER JOIN for full joins.
        /// </summary>
        private string GetJoinType(JoinType joinType)
        {
            return joinType switch
            {
                JoinType.内部联接 => "INNER JOIN",
                JoinType.左侧联接 => "LEFT JOIN",
                JoinType.右侧联接 => "RIGHT JOIN",
                JoinType.完全联接 => "FULL OUTER JOIN",
                _ => throw new NotSupportedException($"Unsupported join type: {joinType}")
            };
        }
    }
}
