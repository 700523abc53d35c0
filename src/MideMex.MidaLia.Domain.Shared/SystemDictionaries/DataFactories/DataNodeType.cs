/*
 * Node kinds in a data flow: a data source, an aggregation step, a join step, a merge step and the
 * output result.
 */
using System.ComponentModel;

namespace MideMex.MidaLia.SystemDictionaries.DataFactories;

/// <summary>
/// 数据节点类型
/// </summary>
[Description("数据节点类型")]
public enum DataNodeType
{
    [Description("源数据")]
    DataSource,

    [Description("聚合处理")]
    Aggregator,

    [Description("联接处理")]
    Connector,

    [Description("合并数据")]
    Merger,

    [Description("输出结果")]
    OutResult
}
