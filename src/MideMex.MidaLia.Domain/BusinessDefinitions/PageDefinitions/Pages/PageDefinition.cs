/*
 * Declares the page aggregate root: soft-deletable and audited through its ABP base, scoped to a
 * tenant, and tied to one app module, data source and data module. It carries display settings and
 * the page's notification bindings. PageSchemaManager loads it by id and reads only AppModuleId
 * from it, which it copies onto every table definition it builds for the page.
 */
using System;
using System.ComponentModel;
using Volo.Abp.Domain.Entities.Auditing;
using MideMex.MidaLia.BusinessDefinitions.ApplicationModules;
using MideMex.MidaLia.BusinessDefinitions.DataSources;
using MideMex.MidaLia.PageDefinitions;
using MideMex.MidaLia.SystemDictionaries.BusinessMenus;
using MideMex.MidaLia.SystemDictionaries.PageDefinitions;
using Volo.Abp.MultiTenancy;

namespace MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages;

/// <summary>
/// 页面定义
/// </summary>
public class PageDefinition : FullAuditedAggregateRoot<Guid>, IHasDataModule, IHasDataSource, IMultiTenant,
    IMustHaveAppModule
{
    /// <summary>
    /// 页面标题
    /// </summary>
    [DisplayName("页面标题")] public required string Title { get; set; }

    /// <summary>
    /// 布局器类型
    /// </summary>
    [DisplayName("布局器类型")] public required LayoutType LayoutType { get; set; }

    /// <summary>
    /// 描述
    /// </summary>
    [DisplayName("描述")] public string? Describe { get; set; }

    /// <summary>
    /// 页面类型
    /// </summary>
    [DisplayName("页面类型")] public BusinessMenuType PageType { get; set; }

    /// <summary>
    /// 图标
    /// </summary>
    [DisplayName("图标")] public string? Icon { get; set; }

    /// <summary>
    /// 模块名称
    /// </summary>
    [DisplayName("模块编码")] public required string ModuleName { get; set; }

    /// <summary>
    /// 门户页面
    /// </summary>
    [DisplayName("门户页面")] public bool IsPortal { get; set; }

    /// <summary>
    /// 表分类ID
    /// </summary>
    [DisplayName("表分类ID")]
    public Guid DataSourceId { get; set; }

    /// <summary>
    /// 数据库分类ID
    /// </summary>
    [DisplayName("数据库分类ID")]
    public Guid DataModuleId { get; set; }

    /// <summary>
    /// 页面通知列表
    /// </summary>
    public List<BindNotification> PageNotifications { get; set; } = [];

    /// <summary>
    /// Comes from IMultiTenant; ABP's tenant filter uses it, and null places the page on the host
    /// side.
    /// </summary>
    public Guid? TenantId { get; set; }
    /// <summary>
    /// Required by IMustHaveAppModule; PageSchemaManager copies this value into the AppModuleId of
    /// each generated DataTableDefinition.
    /// </summary>
    public Guid AppModuleId { get; set; }
}
