/*
 * Comparison operators for workflow conditions: equality, ordering, contains and not-contains,
 * list membership, null checks and character equality. And and Or combine conditions. Each member
 * has a Chinese description.
 */
using System.ComponentModel;

namespace MideMex.MidaLia.SystemDictionaries.WorkFlows;

/// <summary>
/// 判断方式
/// </summary>
[Description("判断方式")]
public enum JudgmentMethod
{
    [Description("等于")]
    Equal,

    [Description("不等于")]
    NotEqualTo,

    [Description("大于")]
    GreaterThan,

    [Description("小于")]
    LessThan,

    [Description("大于等于")]
    GreaterThanOrEqual,

    [Description("小于等于")]
    LessThanOrEqual,

    [Description("包含")]
    Like,

    [Description("不包含")]
    NotLike,

    [Description("在列表中")]
    In,

    [Description("不在列表中")]
    NotIn,

    [Description("为空")]
    Null,

    [Description("不为空")]
    NotNull,

    [Description("字符等于")]
    CharacterEquals,

    [Description("并且")]
    And,

    [Description("或者")]
    Or
}
