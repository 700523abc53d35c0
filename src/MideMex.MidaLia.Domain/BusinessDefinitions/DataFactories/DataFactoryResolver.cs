/*
 * Builds a single DataQuery for a chosen output node from a data factory's node graph. Resolver
 * collects the data-source nodes that feed that node and walks downstream from each of them
 * through ResolverNode. ResolverNode builds a query for each node according to its type and
 * records it in a shared map keyed by node id. A node is built only once every parent already has
 * an entry in that map, so the walk that arrives from the last finished parent is the one that
 * carries on past it. Each builder works on clones of its parents' queries, either copied directly
 * or wrapped as sub-selects. The output node's query is wrapped if needed and tagged with the
 * factory code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MideMex.MidaLia.BusinessDatas;
using MideMex.MidaLia.DataFactories;
using MideMex.MidaLia.SystemDictionaries;
using MideMex.MidaLia.SystemDictionaries.DataFactories;

namespace MideMex.MidaLia.BusinessDefinitions.DataFactories
{
    public class DataFactoryResolver
    {
        /// <summary>
        /// The graph being resolved; it supplies the node list, the node maps and the parent and
        /// next-node lookups.
        /// </summary>
        private DataFactory _factory;
        /// <summary>
        /// The node whose query Resolver returns; the downstream walk also stops at this node.
        /// </summary>
        private Guid _outPutNodeId;
        /// <summary>
        /// Holds the query built for each resolved node id. A node counts as resolved for the
        /// parent check in ResolverNode exactly when it has an entry here.
        /// </summary>
        private readonly Dictionary<Guid, DataQuery> _registered;

        public DataFactoryResolver(DataFactory factory, Guid outPutNodeId)
        {
            _factory = factory;
            _outPutNodeId = outPutNodeId;

            _registered = new Dictionary<Guid, DataQuery>();
        }

        /// <summary>
        /// Seeds the walk from the source nodes, then reads the output node's entry back from the
        /// map that the walk filled.
        /// </summary>
        public DataQuery Resolver()
        {
            //处理每一个数据节点 每一个数据节点应该是一个sql 要生成字段
            var outPutNode = _factory.DataNodes.First(a => a.Id == _outPutNodeId);
            List<DataNode> dataNodes;
            // A data-source output node has nothing upstream, so it is resolved by itself; any
            // other output node is reached from every source that feeds it.
            if (outPutNode.DataNodeType != DataNodeType.DataSource)
            {
                dataNodes = GetDataSourceNodes(outPutNode);
            }
            else
            {
                dataNodes = new List<DataNode>
                {
                    outPutNode
                };
            }
            foreach (var dataNode in dataNodes)
            {
                ResolverNode(dataNode);
            }
            //返回的时候 需要处理一下 
            var resolverDataQuery = _registered.GetValueOrDefault(_outPutNodeId);
            // A grouped or combined result is wrapped, so the caller receives a plain select over
            // a sub-select.
            if (resolverDataQuery.QueryType != QueryType.Normal)
            {
                resolverDataQuery = resolverDataQuery.CloneToSubSelect();
            }
            resolverDataQuery.DataSourceName = _factory.Code;
            return resolverDataQuery;

        }

        /// <summary>
        /// Builds one node, binds its query onto the node, and then recurses into the next node
        /// downstream until it reaches the output node or GetNextNode returns null.
        /// </summary>
        private void ResolverNode(DataNode dataNode)
        {
            //获取父节点 是否都解析过 如果没解析过则跳过
            if (dataNode.DataNodeType != DataNodeType.OutResult)
            {
                // If any parent has no query yet, the node is left for later: the walk coming from
                // that parent retries it once the parent is registered. Output-result nodes skip
                // this check and read only their first parent.
                if (_factory.GetParentNodes(dataNode.Id).Any(a => _registered.GetValueOrDefault(a.Id) == null))
                {
                    return;
                }
            }

            switch (dataNode.DataNodeType)
            {
                //数据源 直接建立sql
                case DataNodeType.DataSource:

                    ResolveDataSource(dataNode);
                    break;
                case DataNodeType.Aggregator:
                    ResolveAggregator(dataNode);
                    break;
                case DataNodeType.Connector:
                    ResolveConnector(dataNode);
                    break;
                case DataNodeType.Merger:
                    ResolveMerger(dataNode);
                    break;
                case DataNodeType.OutResult:
                    ResolveOutResult(dataNode);

                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            //处理完当前节点 将节点绑定好sql 然后跳到下个节点 递归的处理
            dataNode.DataFactoryQuery = _registered.GetValueOrDefault(dataNode.Id);
            // Recursion ends at the requested output node, so nodes beyond it are never built.
            if (dataNode.Id != _outPutNodeId)
            {
                var nextNode = _factory.GetNextNode(dataNode.Id);
                if (nextNode != null)
                {
                    ResolverNode(nextNode);
                }
            }
        }

        /// <summary>
        /// Projects the first parent's query onto the output node's fields. A Normal parent is
        /// cloned and any other parent is wrapped as a sub-select, and then the select list is
        /// replaced with the node's fields.
        /// </summary>
        private void ResolveOutResult(DataNode dataNode)
        {
            var parentNode = _factory.GetParentNodes(dataNode.Id).First();
            var dataQuery = _registered.GetValueOrDefault(parentNode.Id);
            var cloneDataQuery = dataQuery.QueryType == QueryType.Normal ? dataQuery.Clone() : dataQuery.CloneToSubSelect();
            cloneDataQuery.SelectItems.Clear();
            cloneDataQuery.SelectItems.AddRange(dataNode.SelectFields.Select(a => SelectFieldConverter.ConvertToSelectItem(a)));
          _ =  _registered.GetOrAdd(dataNode.Id, a => cloneDataQuery);

        }

        /// <summary>
        /// Combines several parent queries into one query whose CombinedQueries holds the other
        /// parents, each reprojected to its own field list.
        /// </summary>
        private void ResolveMerger(DataNode dataNode)
        {
            //取主表相同的父节点作为合并的主体
            var mainNode = _factory.GetParentNodes(dataNode.Id).FirstOrDefault(a => a.MainTableCode == dataNode.MainTableCode);
            var mainQuery = _registered.GetValueOrDefault(mainNode.Id);

            _registered.GetOrAdd(dataNode.Id, a =>
            {
                // A plain main query becomes the combine query itself: its select and order-by
                // lists are cleared and the node's fields are selected.
                if (mainQuery.QueryType == QueryType.Normal)
                {
                    var combineQuery = mainQuery.Clone();
                    combineQuery.QueryType = QueryType.Combine;
                    combineQuery.SelectItems.Clear();
                    combineQuery.OrderByItems.Clear();
                    combineQuery.SelectItems.AddRange(dataNode.SelectFields.Select(b => SelectFieldConverter.ConvertToSelectItem(b)));
                    foreach (var mergeData in dataNode.MergeDatas)
                    {
                        var mergeStructure = _registered.GetValueOrDefault(mergeData.ParentNodeId).Clone();
                        mergeStructure.SelectItems.Clear();
                        mergeStructure.SelectItems.AddRange(mergeData.SelectFields.Select(b => SelectFieldConverter.ConvertToSelectItem(b)));
                        combineQuery.CombinedQueries.Add(mergeStructure);
                    }

                    return combineQuery;
                }

                // A main query that is already grouped or combined is cloned into the FROM
                // sub-query, which then carries the union. The outer Normal query selects the
                // node's fields from it through the main alias.
                var old = new DataQuery()
                {
                    QueryType = QueryType.Normal,
                    FromSource = new TableSource()
                    {
                        Name = mainQuery.FromSource.Name,
                        Alias = mainQuery.FromSource.Alias,
                        SubQuery = mainQuery.Clone()
                    }
                };
                // Removes sub-query columns whose alias matches no node field code; for example,
                // sub-query columns A, B, C with node fields A, C leave only A and C.
                old.FromSource.SubQuery.SelectItems.RemoveAll(a => dataNode.SelectFields.All(b => a.Alias != b.Code));


                old.SelectItems.AddRange(dataNode.SelectFields.Select(a => new SelectItem
                {
                    Expression = new ColumnExpression
                    {
                        TableAlias = mainQuery.FromSource.Alias,
                        ColumnName = a.Code,
                    },
                    TableFieldType = a.TableFieldType,
                    Alias = a.Code
                }));
                old.FromSource.SubQuery.QueryType = QueryType.Combine;
                foreach (var mergeData in dataNode.MergeDatas)
                {
                    var parentStructure = _registered.GetValueOrDefault(mergeData.ParentNodeId).Clone();
                    // Order-by is cleared on each merged parent, so combined members carry no
                    // ordering of their own.
                    parentStructure.OrderByItems.Clear();
                    parentStructure.SelectItems.Clear();
                    parentStructure.SelectItems.AddRange(mergeData.SelectFields.Select(a => SelectFieldConverter.ConvertToSelectItem(a)));

                    old.FromSource.SubQuery.CombinedQueries.Add(parentStructure);
                }

                return old;

            });

        }



        /// <summary>
        /// Starts from the main parent's query and adds a join for each entry in JoinDatas.
        /// </summary>
        private void ResolveConnector(DataNode dataNode)
        {
            var parentNodes = _factory.GetParentNodes(dataNode.Id);
            // The main parent is the registered parent query whose FROM table name equals the
            // node's main table. Wrapped queries copy the inner name, so they still match.
            var mainQuery = _registered.FirstOrDefault(a => parentNodes.Any(b => b.Id == a.Key) && a.Value.FromSource.Name == dataNode.MainTableCode);
            var dataQuery = _registered.GetOrAdd(dataNode.Id, a =>
            {
                // A plain main query is cloned as the base; any other becomes a sub-select under
                // the same table name and alias.
                if (mainQuery.Value.QueryType == QueryType.Normal)
                {
                    return mainQuery.Value.Clone();
                }
                return new DataQuery
                {
                    FromSource = new TableSource()
                    {
                        Name = mainQuery.Value.FromSource.Name,
                        Alias = mainQuery.Value.FromSource.Alias,
                        SubQuery = mainQuery.Value.Clone()
                    }
                };
            });
            // Whatever the base was, the result is Normal and its select list is replaced by the
            // node's fields.
            dataQuery.QueryType = QueryType.Normal;
            dataQuery.SelectItems = dataNode.SelectFields.Select(a => SelectFieldConverter.ConvertToSelectItem(a)).ToList();
            foreach (var joinData in dataNode.JoinDatas)
            {
                var value = _registered.GetValueOrDefault(joinData.ParentNodeId);
                dataQuery.Joins.Add(new JoinClause
                {
                    Type = joinData.JoinType,
                    //不是单纯读表的父节点（有过滤、分组、联接等）作为子查询联接
                    Table = value.QueryType == QueryType.Normal && !value.WhereConditions.Any() && !value.Joins.Any()
                        ? value.FromSource.Clone()
                        : value.CloneToSubSelect().FromSource,
                    Condition = DataJoinConditionConverter.ConvertToExpression(joinData.JoinConditions),
                });
            }


        }

        /// <summary>
        /// Builds a single-table query: the node's fields over its main table, aliased by the node
        /// code, with all of the node's filters converted into one where condition.
        /// </summary>
        private void ResolveDataSource(DataNode dataNode)
        {
            var dataFactoryQuery = _registered.GetOrAdd(dataNode.Id, a => new DataQuery());
            dataFactoryQuery.QueryType = QueryType.Normal;
            dataFactoryQuery.SelectItems.AddRange(dataNode.SelectFields.Select(a => SelectFieldConverter.ConvertToSelectItem(a)));
            dataFactoryQuery.FromSource = new TableSource
            {
                Name = dataNode.MainTableCode,
                Alias = dataNode.Code
            };
            //设置过滤条件
            if (dataNode.FilterConditions.Any())
            {
                dataFactoryQuery.WhereConditions.Add(dataNode.FilterConditions.ConvertToExpressionTree());
            }
        }

        /// <summary>
        /// Turns the first parent's query into a grouped query over the node's group-by and
        /// aggregate fields.
        /// </summary>
        private void ResolveAggregator(DataNode dataNode)
        {
            var parentNode = _factory.GetParentNodes(dataNode.Id).First();
            var parentStructure = _registered.GetValueOrDefault(parentNode.Id);

            var dataFactoryQuery = _registered.GetOrAdd(dataNode.Id, a =>
            {
                // A parent that is already grouped or combined is wrapped as a sub-select under
                // its own name and alias. A Normal parent is cloned, which keeps its joins and
                // where conditions under the grouping.
                if (parentStructure.QueryType != QueryType.Normal)
                {
                    return new DataQuery
                    {
                        QueryType = QueryType.GroupByAggregator,
                        FromSource = new TableSource()
                        {
                            Name = parentStructure.FromSource.Name,
                            Alias = parentStructure.FromSource.Alias,
                            SubQuery = parentStructure.Clone()
                        }
                    };
                }
                return parentStructure.Clone();
            });
            dataFactoryQuery.QueryType = QueryType.GroupByAggregator;

            // Select and group-by lists inherited from the clone are cleared. Group-by fields are
            // emitted first and aggregate fields after, for example fields Amount (aggregated) and
            // Region (group-by) select Region then Amount, grouped by Region.
            dataFactoryQuery.SelectItems.Clear();
            dataFactoryQuery.GroupByItems.Clear();
            dataFactoryQuery.SelectItems.AddRange(dataNode.SelectFields.Where(a => a.SelectFieldGroup == SelectFieldGroup.GroupBy).Select(a => new SelectItem
            {
                Expression = new ColumnExpression
                {
                    TableAlias = dataFactoryQuery.FromSource.Alias,
                    ColumnName = a.Code
                },
                TableFieldType = a.TableFieldType,
                Alias = a.Code
            }));

            dataFactoryQuery.SelectItems.AddRange(dataNode.SelectFields.Where(a => a.SelectFieldGroup == SelectFieldGroup.Aggregator).Select(a => new SelectItem
            {
                Expression = new ColumnExpression
                {
                    TableAlias = dataFactoryQuery.FromSource.Alias,
                    ColumnName = a.Code
                },
                TableFieldType = a.TableFieldType,
                Alias = a.Code,
                Aggregate = a.AggregateType
            }));

            dataFactoryQuery.GroupByItems.AddRange(dataNode.SelectFields.Where(a => a.SelectFieldGroup == SelectFieldGroup.GroupBy).Select(a => new GroupByItem
            {
                Expression = new ColumnExpression
                {
                    TableAlias = dataFactoryQuery.FromSource.Alias,
                    ColumnName = a.Code
                },
            }));


            // The node's filters are appended to the where conditions, so on a cloned parent they
            // sit alongside the parent's own conditions.
            if (dataNode.FilterConditions.Any())
            {
                dataFactoryQuery.WhereConditions.Add(dataNode.FilterConditions.ConvertToExpressionTree());
            }
        }

        /// <summary>
        /// Walks the node maps upstream from outPutNode: each direct feeder that is a data source
        /// is collected, and any other feeder is searched recursively. A source reachable along
        /// several paths is added once per path, and a branch without sources adds nothing.
        /// </summary>
        private List<DataNode> GetDataSourceNodes(DataNode outPutNode)
        {
            List<DataNode> dataNodes = new List<DataNode>();
            var subNodeMaps = _factory.DataNodeMaps.Where(a => a.ToNode == outPutNode.Id);
            foreach (var dataNode in _factory.DataNodes.Where(a => subNodeMaps.Any(b => a.Id == b.FromNode)))
            {
                if (dataNode.DataNodeType == DataNodeType.DataSource)
                {
                    dataNodes.Add(dataNode);
                }
                else
                {
                    var subDataList = GetDataSourceNodes(dataNode);
                    if (subDataList.Any())
                    {
                        dataNodes.AddRange(subDataList);
                    }
                }



            }

            return dataNodes;
        }
    }
}
