using System.ComponentModel;

namespace MideMex.MidaLia.SystemDictionaries.PageDefinitions;

/// <summary>
/// 布局类型
/// </summary>
[Description("布局类型")]
public enum LayoutType
{
}
