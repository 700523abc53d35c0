using System.ComponentModel;

namespace MideMex.MidaLia.SystemDictionaries;

/// <summary>
/// 看板数据源类型
/// </summary>
[Description("看板数据源类型")]
public enum DashboardDataSourceType
{
}
