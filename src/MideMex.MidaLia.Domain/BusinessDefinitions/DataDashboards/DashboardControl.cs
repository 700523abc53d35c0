using System;
using System.Collections.Generic;
using Volo.Abp.Domain.Entities;
using MideMex.MidaLia.SystemDictionaries;

namespace MideMex.MidaLia.BusinessDefinitions.DataDashboards
{
    /// <summary>
    /// 看板控件
    /// </summary>
    public class DashboardControl : Entity<Guid>
    {
        /// <summary>
        /// 标题
        /// </summary>
        public required string Title { get; set; }

        /// <summary>
        /// 定义ID
        /// </summary>
        public Guid ControlDesignerId { get; set; }

        /// <summary>
        /// 看板数据源类型
        /// </summary>
        public DashboardDataSourceType DashboardDataSourceType { get; set; }

        /// <summary>
        /// 源数据表
        /// </summary>
        public Guid? SourceTableId { get; set; }

        /// <summary>
        /// 参数绑定集合
        /// </summary>
        public virtual ICollection<ParameterBind> ParameterBinds { get; set; }
    }
}
