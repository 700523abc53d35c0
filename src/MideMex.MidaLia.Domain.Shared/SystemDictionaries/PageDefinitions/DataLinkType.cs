using System.ComponentModel;

namespace MideMex.MidaLia.SystemDictionaries.PageDefinitions;

/// <summary>
/// 联动类型
/// </summary>
[Description("联动类型")]
public enum DataLinkType
{
}
