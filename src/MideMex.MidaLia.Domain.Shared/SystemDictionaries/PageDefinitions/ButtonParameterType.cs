using System.ComponentModel;

namespace MideMex.MidaLia.SystemDictionaries.PageDefinitions;

/// <summary>
/// 按钮参数类型
/// </summary>
[Description("按钮参数类型")]
public enum ButtonParameterType
{
}
