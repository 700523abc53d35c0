/*
 * Kind of page a business menu opens: a PDA page or an MES page.
 */
using System.ComponentModel;

namespace MideMex.MidaLia.SystemDictionaries.BusinessMenus;

/// <summary>
/// 业务菜单类型
/// </summary>
[Description("业务菜单类型")]
public enum BusinessMenuType
{
    [Description("PDA页面")]
    PdaPage,

    [Description("MES页面")]
    MesPage
}
