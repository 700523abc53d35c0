using System.ComponentModel;

namespace MideMex.MidaLia.SystemDictionaries.BusinessFactories;

/// <summary>
/// 业务节点类型
/// </summary>
[Description("业务节点类型")]
public enum BusinessNodeType
{
}
