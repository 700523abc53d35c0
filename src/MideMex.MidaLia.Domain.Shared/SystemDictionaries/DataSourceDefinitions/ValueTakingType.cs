/*
 * How a field takes its value: disabled, or from a default value.
 */
using System.ComponentModel;

namespace MideMex.MidaLia.SystemDictionaries.DataSourceDefinitions;

/// <summary>
/// 取值方式
/// </summary>
[Description("取值方式")]
public enum ValueTakingType
{
    [Description("禁用")]
    Disable,

    [Description("默认值")]
    Default
}
