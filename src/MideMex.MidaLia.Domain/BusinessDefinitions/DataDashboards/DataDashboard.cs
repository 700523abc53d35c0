using System;
using System.Collections.Generic;
using Volo.Abp.Data;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace MideMex.MidaLia.BusinessDefinitions.DataDashboards
{
    /// <summary>
    /// 数据看板
    /// 这是配置实体，定义看板的主要配置、刷新频率等
    /// </summary>
    public class DataDashboard : FullAuditedAggregateRoot<Guid>, IMultiTenant
    {
        /// <summary>
        /// 标题
        /// </summary>
        public required string Title { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        public string? Description { get; set; }

        /// <summary>
        /// 刷新频率
        /// </summary>
        public required int RefreshFrequency { get; set; }

        /// <summary>
        /// 背景图片
        /// </summary>
        public string? BgImg { get; set; }

        /// <summary>
        /// 扩展数据
        /// </summary>
        public override ExtraPropertyDictionary ExtraProperties { get; protected set; }

        /// <summary>
        /// 看板控件集合
        /// </summary>
        public virtual ICollection<DashboardControl> DashboardControls { get; set; }

        /// <summary>
        /// Null TenantId makes the dashboard host-owned; ABP's multi-tenant filter then keeps it
        /// out of tenant queries, so tenant-side code never loads it.
        /// </summary>
        public Guid? TenantId { get; set; }
    }
}
