using System;
using System.Collections.Generic;

namespace MideMex.MidaLia.Operators;

/// <summary>
/// 系统操作人：选定的用户、角色与组织单元（ID → 名称）
/// </summary>
public class SysOperator
{
    /// <summary>
    /// 用户
    /// </summary>
    public Dictionary<Guid, string> Users { get; set; } = new();

    /// <summary>
    /// 角色
    /// </summary>
    public Dictionary<Guid, string> Roles { get; set; } = new();

    /// <summary>
    /// 组织单元（含下级）
    /// </summary>
    public Dictionary<Guid, string> OrganizationUnits { get; set; } = new();
}

/// <summary>
/// 完整的系统操作人（通知接收人）
/// </summary>
public class FullSysOperator : SysOperator
{
}
