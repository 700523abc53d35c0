/*
 * Marks a record's change state for saving: unchanged, inserted, updated or deleted.
 */
using System.ComponentModel;

namespace MideMex.MidaLia.BusinessDatas;

/// <summary>
/// 数据状态
/// </summary>
[Description("数据状态")]
public enum DataStatus
{
    [Description("未修改")]
    None,

    [Description("新增")]
    Insert,

    [Description("修改")]
    Update,

    [Description("删除")]
    Delete
}
