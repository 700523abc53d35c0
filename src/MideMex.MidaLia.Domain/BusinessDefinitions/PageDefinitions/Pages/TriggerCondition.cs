using System;
using System.ComponentModel;
using Volo.Abp.Domain.Entities;

namespace MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages;

/// <summary>
/// 触发条件
/// </summary>
public class TriggerCondition : Entity<Guid>
{
    /// <summary>
    /// 数据控件ID
    /// </summary>
    [DisplayName("数据控件ID")]
    public Guid DataControlId { get; set; }

    /// <summary>
    /// 数据控件
    /// </summary>
    [DisplayName("数据控件")]
    public required string DataControlName { get; set; }

    /// <summary>
    /// 数据控件编码
    /// </summary>
    [DisplayName("数据控件编码")]
    public required string DataControlCode { get; set; }

    /// <summary>
    /// 触发公式
    /// </summary>
    [DisplayName("触发公式")]
    public string? TriggerFormula { get; set; }

    /// <summary>
    /// 排序号
    /// </summary>
    [DisplayName("排序号")] public required int SortNo { get; set; }
}
