/*
 * Page button actions: open a page, or create a new record and then open a page.
 */
using System.ComponentModel;

namespace MideMex.MidaLia.SystemDictionaries.PageDefinitions;

/// <summary>
/// 按钮类型
/// </summary>
[Description("按钮类型")]
public enum ButtonType
{
    [Description("打开页面")]
    OpenPage,

    [Description("新建并打开页面")]
    UseCreateToPage
}
