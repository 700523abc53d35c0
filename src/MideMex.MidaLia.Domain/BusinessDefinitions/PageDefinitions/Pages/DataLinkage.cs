using System.ComponentModel.DataAnnotations.Schema;
using Volo.Abp.Domain.Entities;
using MideMex.MidaLia.SystemDictionaries.PageDefinitions;

namespace MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages
{
    /// <summary>
    /// 数据联动
    /// </summary>
    public class DataLinkage : Entity<Guid>
    {

        /// <summary>
        /// 所属的页面定义
        /// </summary>
        public Guid PageDefinitionId { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public required string Title { get; set; }

        /// <summary>
        /// 联动类型
        /// </summary>
        public DataLinkType DataLinkType { get; set; }

        /// <summary>
        /// 触发条件
        /// </summary>
        public virtual ICollection<TriggerCondition>? TriggerConditions { get; set; }



        /// <summary>
        /// 执行用户赋值确定赋值数据控件后  动态赋值
        /// </summary>
        public virtual ICollection<Assignment>? Assignments { get; set; }

        /// <summary>
        /// 执行页面事件
        /// </summary>
        public virtual ICollection<PageEvent>? PageEvents { get; set; }

        /// <summary>
        /// 执行页面状态控件
        /// </summary>
        public virtual ICollection<PageStateControl>? PageStateControls { get; set; }

        /// <summary>
        /// 顺序号
        /// </summary>
        public required int SortNo { get; set; }

    }
}
