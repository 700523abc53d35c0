using System.ComponentModel;

namespace MideMex.MidaLia.DataInteractionCenters;

/// <summary>
/// 内部接口类型
/// </summary>
[Description("内部接口类型")]
public enum InternalApiType
{
}
