using System.ComponentModel;

namespace MideMex.MidaLia.SystemDictionaries.PageDefinitions;

/// <summary>
/// 按钮类别
/// </summary>
[Description("按钮类别")]
public enum ButtonCategory
{
}
