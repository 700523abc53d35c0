using System;
using System.Collections.Generic;
using Volo.Abp.Data;
using Volo.Abp.Domain.Entities;
using MideMex.MidaLia.SystemDictionaries.PageDefinitions;

namespace MideMex.MidaLia.BusinessDefinitions.PageDefinitions.ControlDesigners
{
    /// <summary>
    /// 控件设计器
    /// </summary>
    public class ControlDesigner : Entity<Guid>, IHasExtraProperties
    {
        /// <summary>
        /// 控件标题
        /// </summary>
        public required string Title { get; set; }

        /// <summary>
        /// 模板编码
        /// </summary>
        public required string Code { get; set; }

        /// <summary>
        /// 数据源类型
        /// </summary>
        public required DataSourceFormat DataSourceFormat { get; set; }

        /// <summary>
        /// 控件拓展参数
        /// </summary>
        public virtual ICollection<ControlParameter>? ControlParameters { get; set; }

        /// <summary>
        /// 表拓展属性
        /// </summary>
        public ExtraPropertyDictionary ExtraProperties { get; } = new ExtraPropertyDictionary();
    }
}
