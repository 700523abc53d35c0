using System;
using Volo.Abp.Domain.Entities;

namespace MideMex.MidaLia.BusinessDefinitions.BusinessDictionaries
{
    /// <summary>
    /// 字典项
    /// </summary>
    public class BusinessDictionaryItem : Entity<Guid>
    {
        /// <summary>
        /// 标题
        /// </summary>
        public required string Title { get; set; }

        /// <summary>
        /// 顺序
        /// </summary>
        public int SortNo { get; set; }

        /// <summary>
        /// 是否为默认值
        /// </summary>
        public bool IsDefaultValue { get; set; }
    }
}
