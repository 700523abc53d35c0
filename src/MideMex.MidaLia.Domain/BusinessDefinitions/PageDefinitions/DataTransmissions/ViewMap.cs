/*
 * Maps a data push onto one target view, named by TargetViewId and Title, and owns the DataMap
 * entries that pair controls for that view. The parent DataTransmission holds several view maps,
 * each placed by SortNo.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Volo.Abp.Domain.Entities;
using MideMex.MidaLia.SystemBase;

namespace MideMex.MidaLia.BusinessDefinitions.PageDefinitions.DataTransmissions
{
    /// <summary>
    /// 视图映射
    /// </summary>
    [Description("视图映射")]
    public class ViewMap : Entity<Guid>, ISortEntity
    {
        /// <summary>
        /// 目标视图
        /// </summary>
        [Description("目标视图")]
        public Guid TargetViewId { get; set; }
        /// <summary>
        /// 目标视图名字
        /// </summary>
        [Description("目标视图名字")]
        public required string Title { get; set; }
        /// <summary>
        /// 控件映射
        /// </summary>
        [Description("控件映射")]
        public virtual ICollection<DataMap>? DataMaps { get; set; }

        public required int SortNo { get; set; }

    }
}
