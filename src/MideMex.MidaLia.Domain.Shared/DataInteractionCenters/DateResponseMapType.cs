/*
 * Ways to fill a mapped response value: from a JSON path, a constant or a default value.
 */
using System.ComponentModel;

namespace MideMex.MidaLia.DataInteractionCenters;

/// <summary>
/// 响应映射方式
/// </summary>
[Description("响应映射方式")]
public enum DateResponseMapType
{
    [Description("JSON路径")]
    JsonPath,

    [Description("常量")]
    Constant,

    [Description("默认值")]
    DefaultValue
}
