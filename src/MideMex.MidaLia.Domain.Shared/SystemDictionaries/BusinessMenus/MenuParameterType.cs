using System.ComponentModel;

namespace MideMex.MidaLia.SystemDictionaries.BusinessMenus;

/// <summary>
/// 菜单参数类型
/// </summary>
[Description("菜单参数类型")]
public enum MenuParameterType
{
}
