/*
 * How an authorized element is shown: hidden, read-only, enabled or editable, each with a Chinese
 * description.
 */
using System.ComponentModel;

namespace MideMex.MidaLia.SystemDictionaries.Authorizations;

/// <summary>
/// 权限控制类型
/// </summary>
[Description("权限控制类型")]
public enum AuthorizationControlType
{
    [Description("隐藏")]
    Hidden,

    [Description("只读")]
    ReadOnly,

    [Description("启用")]
    Enable,

    [Description("编辑")]
    Edit
}
