/*
 * Who a grant applies to: a single user, a department or a role.
 */
using System.ComponentModel;

namespace MideMex.MidaLia.SystemDictionaries.Authorizations;

/// <summary>
/// 授权范围类型
/// </summary>
[Description("授权范围类型")]
public enum AuthorizationScopeType
{
    [Description("用户")]
    User,

    [Description("部门")]
    Department,

    [Description("角色")]
    Role
}
