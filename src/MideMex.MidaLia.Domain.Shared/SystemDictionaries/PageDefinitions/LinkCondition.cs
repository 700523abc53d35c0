/*
 * How conditions are linked: And, described as priority condition filtering, or Or.
 */
using System.ComponentModel;

namespace MideMex.MidaLia.SystemDictionaries.PageDefinitions;

/// <summary>
/// 连接条件
/// </summary>
[Description("连接条件")]
public enum LinkCondition
{
    [Description("优先条件筛选")]
    And,

    [Description("或者")]
    Or
}
