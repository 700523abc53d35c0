/*
 * Schedule repeat modes. NoRepetitive, meaning no repeat, is the single member.
 */
using System.ComponentModel;

namespace MideMex.MidaLia.SystemDictionaries.ScheduleCalendars;

/// <summary>
/// 重复方式
/// </summary>
[Description("重复方式")]
public enum RepetitiveMethod
{
    [Description("不重复")]
    NoRepetitive
}
