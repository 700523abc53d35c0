/*
 * Aggregations, named in Chinese: count, sum, average, min, max and string concatenation.
 */
using System.ComponentModel;

namespace MideMex.MidaLia.SystemDictionaries.DataFactories;

/// <summary>
/// 聚合方式
/// </summary>
[Description("聚合方式")]
public enum AggregateType
{
    计数,

    求和,

    平均,

    最小,

    最大,

    连接成字符
}
