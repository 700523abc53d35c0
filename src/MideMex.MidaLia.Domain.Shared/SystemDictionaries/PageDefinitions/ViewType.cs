using System.ComponentModel;

namespace MideMex.MidaLia.SystemDictionaries.PageDefinitions;

/// <summary>
/// 视图类型
/// </summary>
[Description("视图类型")]
public enum ViewType
{
}
