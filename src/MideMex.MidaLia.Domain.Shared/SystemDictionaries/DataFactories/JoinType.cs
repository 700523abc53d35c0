/*
 * Join kinds, named in Chinese: inner, left, right and full.
 */
using System.ComponentModel;

namespace MideMex.MidaLia.SystemDictionaries.DataFactories;

/// <summary>
/// 联接方式
/// </summary>
[Description("联接方式")]
public enum JoinType
{
    内部联接,

    左侧联接,

    右侧联接,

    完全联接
}
