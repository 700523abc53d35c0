using System.ComponentModel;

namespace MideMex.MidaLia.SystemDictionaries.WorkFlows;

/// <summary>
/// 数据源类型
/// </summary>
[Description("数据源类型")]
public enum WorkFlowDataSource
{
}
