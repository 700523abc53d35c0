/*
 * Print render groups: main table, child table (BobyBoard) or data dictionary source.
 */
using System.ComponentModel;

namespace MideMex.MidaLia.Print;

/// <summary>
/// 打印渲染类型（分组所属类型）
/// </summary>
[Description("渲染类型")]
public enum RenderType
{
    [Description("主表")]
    Motherboard,

    [Description("子表")]
    BobyBoard,

    [Description("数据字典")]
    Source
}
