/*
 * When document numbering restarts: never, yearly, monthly or daily, each with a Chinese
 * description.
 */
using System.ComponentModel;

namespace MideMex.MidaLia.SystemDictionaries.DocumentNumbers;

/// <summary>
/// 单据编号循环方式
/// </summary>
[Description("循环方式")]
public enum CirculationType
{
    [Description("不循环")]
    Never,

    [Description("按年")]
    Year,

    [Description("按月")]
    Month,

    [Description("按日")]
    Day
}
