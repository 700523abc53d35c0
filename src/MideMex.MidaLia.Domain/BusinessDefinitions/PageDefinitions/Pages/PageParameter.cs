using System;
using System.ComponentModel;
using Volo.Abp.Domain.Entities;

namespace MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages;

/// <summary>
/// 页面参数
/// </summary>
public class PageParameter : Entity<Guid>
{
    /// <summary>
    /// 页面ID
    /// </summary>
    [DisplayName("页面ID")] public required Guid PageDefinitionId { get; set; }

    /// <summary>
    /// 参数标题
    /// </summary>
    [DisplayName("参数标题")] public required string Title { get; set; }

    /// <summary>
    /// 参数编码
    /// </summary>
    [DisplayName("参数编码")] public required string Code { get; set; }

    /// <summary>
    /// 系统参数
    /// </summary>
    [DisplayName("系统参数")] public bool IsSystemParameter { get; set; } = false;

    /// <summary>
    /// 参数默认值
    /// </summary>
    [DisplayName("参数默认值")] public string? DefaultValue { get; set; }

    /// <summary>
    /// 排序号
    /// </summary>
    [DisplayName("排序号")] public required int SortNo { get; set; }
}
