using System;
using System.ComponentModel;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Data;
using MideMex.MidaLia.BusinessDefinitions.DataSources;
using MideMex.MidaLia.SystemDictionaries.Authorizations;
using MideMex.MidaLia.SystemDictionaries.PageDefinitions;

namespace MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages;

/// <summary>
/// 视图控件
/// </summary>
public class ViewControl : Entity<Guid>, IHasExtraProperties, IHasDataModule, IHasDataSource
{
    /// <summary>
    /// 视图标题
    /// </summary>
    [DisplayName("视图标题")]
    public required string Title { get; set; }

    /// <summary>
    /// 视图编码
    /// </summary>
    [DisplayName("视图编码")]
    public required string Code { get; set; }

    /// <summary>
    /// 视图类型
    /// </summary>
    [DisplayName("视图类型")]
    public ViewType ViewType { get; set; }

    /// <summary>
    /// 表格定义
    /// </summary>
    [DisplayName("数据表ID")]
    public Guid DataTableDefinitionId { get; set; }

    /// <summary>
    /// 数据表编码
    /// </summary>
    [DisplayName("数据表编码")]
    public string? DataTableCode { get; set; }

    /// <summary>
    /// 布局ID
    /// </summary>
    [DisplayName("布局")]
    public Guid LayoutControlId { get; set; }

    /// <summary>
    /// 排序
    /// </summary>
    [DisplayName("排序")]
    public required int SortNo { get; set; }

    /// <summary>
    /// 所属页面
    /// </summary>
    [DisplayName("所属页面")]
    public Guid PageDefinitionId { get; set; }

    /// <summary>
    /// 父视图控件
    /// </summary>
    [DisplayName("父视图控件")]
    public Guid? ParentViewControlId { get; set; }

    /// <summary>
    /// 关联外键标题
    /// </summary>
    [DisplayName("关联外键标题")]
    public string? AssociateForeignKeyTitle { get; set; }

    /// <summary>
    /// 关联外键
    /// </summary>
    [DisplayName("关联外键")]
    public Guid? AssociateForeignKey { get; set; }

    /// <summary>
    /// 关联外键编码
    /// </summary>
    [DisplayName("关联外键编码")]
    public string? AssociateForeignKeyCode { get; set; }

    /// <summary>
    /// 默认新增行数
    /// </summary>
    [DisplayName("默认新增行数")]
    public int RowCount { get; set; }

    /// <summary>
    /// 是否可编辑
    /// </summary>
    [DisplayName("是否可编辑")]
    public bool IsEdit { get; set; }

    /// <summary>
    /// 数据共享视图
    /// </summary>
    [DisplayName("数据共享视图")]
    public bool IsDataSharedView { get; set; }

    /// <summary>
    /// 参与者视图
    /// </summary>
    [DisplayName("参与者视图")] public bool IsParticipantView { get; set; }

    /// <summary>
    /// 视图隐藏
    /// </summary>
    [DisplayName("隐藏")] public required bool IsHide { get; set; }

    /// <summary>
    /// 操作控制类型
    /// </summary>
    [DisplayName("操作控制类型")]
    public AuthorizationControlType ControlOperateType { get; set; }

    /// <summary>
    /// 业务实体表
    /// </summary>
    [DisplayName("业务实体表")]
    public bool IsBusinessEntity { get; set; }

    /// <summary>
    /// 表分类ID
    /// </summary>
    [DisplayName("数据来源")]
    public Guid DataSourceId { get; set; }

    /// <summary>
    /// 视图表
    /// </summary>
    [DisplayName("视图表")]
    public bool IsDataView { get; set; }

    /// <summary>
    /// 数据库分类ID
    /// </summary>
    [DisplayName("数据库分类ID")]
    public Guid DataModuleId { get; set; }

    /// <summary>
    /// Required by IHasExtraProperties. It holds per-control settings that have no column of their
    /// own, keyed by name. It starts as an empty dictionary rather than null, so readers need no
    /// null check. The property has no setter, so this instance is the one kept for the entity's
    /// lifetime: change entries in place, for example through ABP's SetProperty and GetProperty
    /// extensions, rather than replacing it. ABP's EF Core integration stores the whole dictionary
    /// in one serialized column, so stored values must be serializable.
    /// </summary>
    public ExtraPropertyDictionary ExtraProperties { get; } = [];
}
