/*
 * A tenant-owned business menu entry. Entries link to their parents to form a tree, hold an
 * optional route, icon and associated record id, and are ordered by SortNo.
 */
using System;
using System.Collections.Generic;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;
using MideMex.MidaLia.BusinessDefinitions.ApplicationModules;
using MideMex.MidaLia.SystemDictionaries.BusinessMenus;

namespace MideMex.MidaLia.BusinessDefinitions.BusinessMenus
{
    /// <summary>
    /// A null ParentMenuId marks a top-level menu; the seeded Pda and Mes page menus are created
    /// this way.
    /// </summary>
    public class BusinessMenu : FullAuditedAggregateRoot<Guid>, IMultiTenant, IMustHaveAppModule
    {
        /// <summary>
        /// 菜单名称
        /// </summary>
        public required string Title { get; set; }

        /// <summary>
        /// 菜单类型
        /// </summary>
        public required BusinessMenuType BusinessMenuType { get; set; }

        /// <summary>
        /// 父菜单ID
        /// </summary>
        public Guid? ParentMenuId { get; set; }

        /// <summary>
        /// 路由地址
        /// </summary>
        public string? Url { get; set; }

        /// <summary>
        /// 菜单图标
        /// </summary>
        public string? Icon { get; set; }

        /// <summary>
        /// 关联数据ID
        /// </summary>
        public Guid? AssociateKey { get; set; }

        /// <summary>
        /// 排序
        /// </summary>
        public int SortNo { get; set; }

        /// <summary>
        /// The parameters attached to this menu; each has a title, a name, a type and an optional
        /// fixed value.
        /// </summary>
        public virtual ICollection<MenuParameter> MenuParameters { get; set; }

        public Guid? TenantId { get; set; }

        /// <summary>
        /// 应用模型Id
        /// </summary>
        public Guid AppModuleId { get; set; }
    }
}
