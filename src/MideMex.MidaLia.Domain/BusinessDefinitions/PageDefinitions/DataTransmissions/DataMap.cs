/*
 * One control-level mapping inside a ViewMap. It pairs a target data control, held by Id, Code and
 * title, with an optional source view control and source data control, plus the MapType to apply.
 * Only the target title and SortNo are required; every source-side field is nullable.
 */
using System;
using System.ComponentModel;
using Volo.Abp.Domain.Entities;
using MideMex.MidaLia.SystemBase;
using MideMex.MidaLia.SystemDictionaries.PageDefinitions.DataTransmissions;

namespace MideMex.MidaLia.BusinessDefinitions.PageDefinitions.DataTransmissions
{
    /// <summary>
    /// 数据映射，数据下推存在空间映射时的情况
    /// </summary>
    [Description("目标视图")]
    public class DataMap : Entity<Guid>, ISortEntity
    {
        /// <summary>
        /// 目标视图
        /// </summary>
        [Description("目标视图")]
        public Guid TargetDataControlId { get; set; }

        /// <summary>
        /// 目标视图Code
        /// </summary>
        [Description("目标视图Code")]
        public string? TargetDataControlCode { get; set; }
        /// <summary>
        /// 目标视图名字
        /// </summary>
        [Description("目标视图名字")]
        public required string TargetDataTitle { get; set; }
        /// <summary>
        /// 映射方式
        /// </summary>
        [Description("映射方式")]
        public MapType MapType { get; set; }

        /// <summary>
        /// Source view control Id. It is nullable like every other source-side field, so a map can
        /// name only its target.
        /// </summary>
        public Guid? SourceViewControlId { get; set; }
        /// <summary>
        /// 目标控件
        /// </summary>
        [Description("目标控件")]
        public Guid? SourceDataControlId { get; set; }
        /// <summary>
        /// 目标控件名字
        /// </summary>
        [Description("目标控件名字")]
        public string? SourceDataControlTitle { get; set; }
        /// <summary>
        /// 目标控件Code
        /// </summary>
        [Description("目标控件Code")]
        public string? SourceDataControlCode { get; set; }


        public required int SortNo { get; set; }
    }
}
