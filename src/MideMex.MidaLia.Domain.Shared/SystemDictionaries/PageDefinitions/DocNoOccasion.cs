using System.ComponentModel;

namespace MideMex.MidaLia.SystemDictionaries.PageDefinitions;

/// <summary>
/// 单据编码出现时机
/// </summary>
[Description("单据编码出现时机")]
public enum DocNoOccasion
{
}
