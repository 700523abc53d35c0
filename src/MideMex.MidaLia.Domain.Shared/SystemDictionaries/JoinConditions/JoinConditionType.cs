/*
 * Condition kinds. View is the single member defined.
 */
using System.ComponentModel;

namespace MideMex.MidaLia.SystemDictionaries.JoinConditions;

/// <summary>
/// 条件类型
/// </summary>
[Description("条件类型")]
public enum JoinConditionType
{
    [Description("视图")]
    View
}
