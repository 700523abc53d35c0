using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using MideMex.MidaLia.BusinessDefinitions.DataSources.DataTable;
using MideMex.MidaLia.Conditions;
using MideMex.MidaLia.SystemDictionaries.Notifications;
using MideMex.MidaLia.SystemDictionaries.PageDefinitions;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Data;

namespace MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages;

/// <summary>
/// 页面按钮
/// </summary>
public class PageButton : Entity<Guid>, IHasExtraProperties
{
    /// <summary>
    /// 按钮标题
    /// </summary>
    [DisplayName("按钮标题")] public required string Title { get; set; }

    /// <summary>
    /// 按钮编码
    /// </summary>
    [DisplayName("按钮编码")] public required string Code { get; set; }

    /// <summary>
    /// 页面按钮类型
    /// </summary>
    [DisplayName("页面按钮类型")] public required ButtonCategory ButtonCategory { get; set; }

    /// <summary>
    /// 按钮类型
    /// </summary>
    [DisplayName("按钮类型")] public required ButtonType ButtonType { get; set; }

    /// <summary>
    /// 栏位按钮
    /// </summary>
    [DisplayName("栏位按钮")] public bool IsColumnButton { get; set; }

    /// <summary>
    /// 所属页面
    /// </summary>
    [DisplayName("所属页面")] public Guid PageDefinitionId { get; set; }

    /// <summary>
    /// 视图控件
    /// </summary>
    [DisplayName("视图控件")] public Guid? ViewControlId { get; set; }

    /// <summary>
    /// 绑定的页面ID
    /// </summary>
    [DisplayName("绑定页面")]
    public Guid? BindPageDefinitionId { get; set; }

    /// <summary>
    /// 绑定的页面
    /// </summary>
    [DisplayName("绑定页面")]
    public string? BingPageTitle { get; set; }

    /// <summary>
    /// 绑定的数据控件ID,用于编辑后子视图的值(已废除，暂时保留字段)
    /// </summary>
    [DisplayName("绑定数据控件")]
    public Guid? BindDataControlId { get; set; }

    /// <summary>
    /// 绑定数据控件标题(已废除，暂时保留字段)
    /// </summary>
    [DisplayName("绑定数据控件")]
    public string? BindDataControlTitle { get; set; }

    /// <summary>
    /// 绑定存储过程名称
    /// </summary>
    [DisplayName("绑定存储过程")]
    public string? StoreProcedureName { get; set; }

    /// <summary>
    /// 绑定存储过程ID
    /// </summary>
    [DisplayName("绑定存储过程ID")]
    public Guid? StoreProcedureId { get; set; }

    /// <summary>
    /// 绑定的通知ID
    /// </summary>
    [DisplayName("绑定通知")] public Guid? BindNotificationId { get; set; }

    /// <summary>
    /// 绑定的通知标题
    /// </summary>
    [DisplayName("绑定通知")] public string? BindNotificationTitle { get; set; }

    /// <summary>
    /// 绑定的报表ID
    /// </summary>
    [DisplayName("绑定报表")] public Guid? BindPrintId { get; set; }

    /// <summary>
    /// 绑定的报表标题
    /// </summary>
    [DisplayName("绑定报表")] public string? BindPrintTitle { get; set; }


    /// <summary>
    /// 按钮运行参数
    /// </summary>
    [DisplayName("按钮运行参数")]
    public List<ButtonProcedureParameter> ButtonProcedureParameters { get; set; } = [];

    /// <summary>
    /// 排序
    /// </summary>
    [DisplayName("排序")] public required int SortNo { get; set; }

    /// <summary>
    /// 隐藏
    /// </summary>
    [DisplayName("隐藏")] public bool IsHide { get; set; }

    /// <summary>
    /// 按钮扩展信息
    /// </summary>
    public ExtraPropertyDictionary ExtraProperties { get; } = [];
}
