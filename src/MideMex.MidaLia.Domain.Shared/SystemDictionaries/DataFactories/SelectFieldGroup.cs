/*
 * Role of a selected field: group-by key, aggregate, or computed field (the member named in
 * Chinese).
 */
using System.ComponentModel;

namespace MideMex.MidaLia.SystemDictionaries.DataFactories;

/// <summary>
/// 字段分组
/// </summary>
[Description("字段分组")]
public enum SelectFieldGroup
{
    [Description("分组字段")]
    GroupBy,

    [Description("聚合字段")]
    Aggregator,

    计算字段
}
