using System;
using System.ComponentModel;
using Volo.Abp.Domain.Entities;
using MideMex.MidaLia.SystemDictionaries.Authorizations;
using MideMex.MidaLia.SystemDictionaries.PageDefinitions;

namespace MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages;

/// <summary>
/// 状态控制(隐藏与只读)
/// </summary>
public class PageStateControl : Entity<Guid>
{
    /// <summary>
    /// 对象类型
    /// </summary>
    [DisplayName("对象类型")] public required ControlObjectType ControlObjectType { get; set; }

    /// <summary>
    /// 对象ID
    /// </summary>
    [DisplayName("对象ID")] public required Guid ControlObjectId { get; set; }

    /// <summary>
    /// 对象标题
    /// </summary>
    [DisplayName("对象标题")] public required string ControlObjectTitle { get; set; }

    /// <summary>
    /// 隐藏
    /// </summary>
    [DisplayName("隐藏")] public bool IsHide { get; set; }

    /// <summary>
    /// 只读
    /// </summary>
    [DisplayName("只读")] public bool IsReadOnly { get; set; }

    /// <summary>
    /// 操作控制类型
    /// </summary>
    [DisplayName("控制类型")] public AuthorizationControlType ControlOperateType { get; set; }

    /// <summary>
    /// 排序号
    /// </summary>
    [DisplayName("排序号")] public required int SortNo { get; set; }
}
