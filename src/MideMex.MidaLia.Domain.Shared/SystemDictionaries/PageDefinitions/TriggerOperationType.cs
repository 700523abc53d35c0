using System.ComponentModel;

namespace MideMex.MidaLia.SystemDictionaries.PageDefinitions;

/// <summary>
/// 触发操作类型
/// </summary>
[Description("触发操作类型")]
public enum TriggerOperationType
{
}
