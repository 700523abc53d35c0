using System;
using System.Collections.Generic;
using MideMex.MidaLia.SystemDictionaries.Authorizations;

namespace MideMex.MidaLia.Authorizations;

/// <summary>
/// 控件权限（按钮、数据控件）
/// </summary>
public class AuthControl
{
    /// <summary>
    /// 控件ID
    /// </summary>
    public Guid ControlObjectId { get; set; }

    /// <summary>
    /// 控件标题
    /// </summary>
    public string? ControlObjectTitle { get; set; }

    /// <summary>
    /// 是否隐藏
    /// </summary>
    public bool IsHide { get; set; }

    /// <summary>
    /// 操作权限
    /// </summary>
    public AuthorizationControlType ControlOperateType { get; set; }

    /// <summary>
    /// 顺序号
    /// </summary>
    public int SortNo { get; set; }

    /// <summary>
    /// 打开页面按钮绑定的页面权限ID
    /// </summary>
    public Guid? OpenPageAuthId { get; set; }

    /// <summary>
    /// 打开页面按钮绑定的页面权限名称
    /// </summary>
    public string? OpenPageAuthName { get; set; }
}

/// <summary>
/// 视图控件权限，含视图上的按钮与数据控件
/// </summary>
public class AuthViewControl : AuthControl
{
    /// <summary>
    /// 视图上的按钮
    /// </summary>
    public List<AuthControl> AuthButtonControls { get; set; } = new();

    /// <summary>
    /// 视图上的数据控件
    /// </summary>
    public List<AuthControl> AuthDataControls { get; set; } = new();
}
