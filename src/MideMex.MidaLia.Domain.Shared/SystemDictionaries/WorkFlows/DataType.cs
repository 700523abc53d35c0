using System.ComponentModel;

namespace MideMex.MidaLia.SystemDictionaries.WorkFlows;

/// <summary>
/// 数据类型
/// </summary>
[Description("数据类型")]
public enum DataType
{
}
