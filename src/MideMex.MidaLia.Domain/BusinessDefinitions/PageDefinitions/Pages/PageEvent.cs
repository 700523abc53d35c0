using System;
using System.ComponentModel;
using Volo.Abp.Domain.Entities;
using MideMex.MidaLia.SystemDictionaries.PageDefinitions;

namespace MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages;

/// <summary>
/// 页面事件
/// </summary>
public class PageEvent : Entity<Guid>
{
    /// <summary>
    /// 触发操作
    /// </summary>
    [DisplayName("触发操作")] public TriggerOperationType TriggerOperationType { get; set; }

    /// <summary>
    /// 赋值类型
    /// </summary>
    [DisplayName("赋值类型")] public AssignmentType AssignmentType { get; set; }

    /// <summary>
    /// 被赋值的目标
    /// </summary>
    [DisplayName("被赋值的目标")] public Guid BingDataControlId { get; set; }

    /// <summary>
    /// 被赋值的目标
    /// </summary>
    [DisplayName("被赋值的目标")] public string? BingDataControlTitle { get; set; }

    /// <summary>
    /// 排序号
    /// </summary>
    [DisplayName("排序号")] public required int SortNo { get; set; }
}
