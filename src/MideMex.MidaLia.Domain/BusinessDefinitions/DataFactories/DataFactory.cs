/*
 * Holds a data factory as a multi-tenant aggregate: a graph of DataNodes connected by DataNodeMaps
 * that point from FromNode to ToNode, plus the query resolved from that graph. GetParentNodes and
 * GetNextNode navigate the graph by node id, so both collections must be loaded and non-null
 * before they are called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;
using MideMex.MidaLia.BusinessDefinitions.ApplicationModules;
using MideMex.MidaLia.BusinessDefinitions.DataSources;
using MideMex.MidaLia.DataFactories;

namespace MideMex.MidaLia.BusinessDefinitions.DataFactories;

public class DataFactory : FullAuditedAggregateRoot<Guid>, IHasDataModule, IHasDataSource, IMultiTenant, IMustHaveAppModule
{
    /// <summary>
    /// 数据工厂名称，对外名称
    /// </summary>
    public required string Title { get; set; }

    /// <summary>
    /// 数据工厂编码，对外功能编码
    /// </summary>
    public required string Code { get; set; }

    /// <summary>
    /// 数据工厂功能描述，对外描述
    /// </summary>
    public string? Description { get; set; }

    public virtual ICollection<DataNode> DataNodes { get; set; }
    public virtual ICollection<DataNodeMap> DataNodeMaps { get; set; }

    public DataQuery DataFactoryQuery { get; set; }

    public List<DataNode> GetParentNodes(Guid dataNodeId)
    {
        // The parents are the FromNode of every map whose ToNode is the given id. The result
        // follows DataNodes order and is empty when no map points at the node.
        var nodeMaps = DataNodeMaps.Where(a => a.ToNode == dataNodeId).Select(a => a.FromNode);
        return DataNodes.Where(a => nodeMaps.Contains(a.Id)).ToList();
    }
    public DataNode? GetNextNode(Guid dataNodeId)
    {
        // Only the first outgoing map is followed, so a node with several successors returns just
        // one of them. The result is null when there is no outgoing map or when its target is not
        // in DataNodes.
        var nextMap = DataNodeMaps.FirstOrDefault(a => a.FromNode == dataNodeId);
        if (nextMap != null)
        {
            return DataNodes.FirstOrDefault(a => a.Id == nextMap.ToNode);
        }
        return null;
    }

    public Guid DataSourceId { get; set; }

    public Guid DataModuleId { get; set; }

    public Guid? TenantId { get; set; }

    public Guid AppModuleId { get; set; }
}
