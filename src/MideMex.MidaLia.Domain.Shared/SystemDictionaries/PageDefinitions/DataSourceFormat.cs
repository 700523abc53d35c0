/*
 * Shape of a control designer's data source: a single value or a list.
 */
using System.ComponentModel;

namespace MideMex.MidaLia.SystemDictionaries.PageDefinitions;

/// <summary>
/// 控件设计器的数据源类型
/// </summary>
[Description("数据源类型")]
public enum DataSourceFormat
{
    [Description("单值")]
    Single,

    [Description("列表")]
    List
}
