using System.ComponentModel;

namespace MideMex.MidaLia.DataInteractionCenters;

/// <summary>
/// 认证类型
/// </summary>
[Description("认证类型")]
public enum AuthenticationType
{
}
