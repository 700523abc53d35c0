using System;
using Volo.Abp.Domain.Entities;
using MideMex.MidaLia.SystemBase;
using MideMex.MidaLia.SystemDictionaries.PageDefinitions;

namespace MideMex.MidaLia.BusinessDefinitions.PageDefinitions.ControlDesigners
{
    /// <summary>
    /// 控件扩展参数
    /// </summary>
    public class ControlParameter : Entity<Guid>, ISortEntity
    {
        /// <summary>
        /// 显示名称
        /// </summary>
        public required string Title { get; set; }

        /// <summary>
        /// 字段编码
        /// </summary>
        public required string Code { get; set; }

        /// <summary>
        /// 表单字段类型
        /// </summary>
        public required ControlParameterType ControlParameterType { get; set; }

        /// <summary>
        /// 排序号
        /// </summary>
        public int SortNo { get; set; }
    }
}
