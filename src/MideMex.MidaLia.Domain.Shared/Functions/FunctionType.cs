/*
 * Categories of functions: math, date, text, conditional and system, each with a Chinese
 * description for display.
 */
using System.ComponentModel;

namespace MideMex.MidaLia.Functions;

/// <summary>
/// 函数类型
/// </summary>
[Description("函数类型")]
public enum FunctionType
{
    [Description("数学函数")]
    MathFunction,

    [Description("日期函数")]
    DateFunction,

    [Description("文本函数")]
    TextFunction,

    [Description("条件函数")]
    IfFunction,

    [Description("系统函数")]
    SystemFunction
}
