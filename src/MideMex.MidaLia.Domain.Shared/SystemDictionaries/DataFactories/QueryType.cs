/*
 * Query kinds: a normal query, a combined query or a grouped aggregate query.
 */
using System.ComponentModel;

namespace MideMex.MidaLia.SystemDictionaries.DataFactories;

/// <summary>
/// 查询类型
/// </summary>
[Description("查询类型")]
public enum QueryType
{
    [Description("普通查询")]
    Normal,

    [Description("合并查询")]
    Combine,

    [Description("分组聚合查询")]
    GroupByAggregator
}
