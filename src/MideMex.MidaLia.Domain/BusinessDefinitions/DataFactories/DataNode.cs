/*
 * Describes one node of a data-flow graph. SqlGenerationService switches on DataNodeType to choose
 * how the node's SQL is built. It reads MainTableTitle, SelectFields and FilterConditions for data
 * sources and JoinDatas for connectors, while the edges between nodes are held in DataNodeMap.
 */
using System;
using System.Collections.Generic;
using Volo.Abp.Data;
using Volo.Abp.Domain.Entities;
using MideMex.MidaLia.BusinessDatas;
using MideMex.MidaLia.DataFactories;
using MideMex.MidaLia.SystemDictionaries.DataFactories;

namespace MideMex.MidaLia.BusinessDefinitions.DataFactories;

public class DataNode : Entity<Guid>, IHasExtraProperties
{
    public required string Title { get; set; }
    public required string Code { get; set; }
    public Guid? MainTableId { get; set; }
    public string? MainTableTitle { get; set; }
    public string? MainTableCode { get; set; }
    public DataNodeType DataNodeType { get; set; }
    public List<SelectField> SelectFields { get; set; } = new();
    public List<FilterCondition> FilterConditions { get; set; } = new();


    /// <summary>
    /// Stays null unless set, and SQL generation throws for a Connector node that has no entries.
    /// </summary>
    public List<JoinData>? JoinDatas { get; set; }
    public List<MergeData>? MergeDatas { get; set; }
    public ExtraPropertyDictionary ExtraProperties { get; set; } = null!;
    public DataQuery? DataFactoryQuery { get; set; }
}
