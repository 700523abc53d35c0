using System;
using System.Collections.Generic;
using Volo.Abp.Data;
using Volo.Abp.Domain.Entities;
using MideMex.MidaLia.BusinessEngines;

namespace MideMex.MidaLia.BusinessDefinitions.BusinessEngines
{
    /// <summary>
    /// 业务节点链接
    /// </summary>
    public class BusinessNodeLink : Entity<Guid>, IHasExtraProperties
    {
        /// <summary>
        /// 前置节点
        /// </summary>
        public Guid PreviousNodeId { get; set; }

        /// <summary>
        /// 后置节点
        /// </summary>
        public Guid NextNodeId { get; set; }

        /// <summary>
        /// 标题
        /// </summary>
        public string? Title { get; set; }

        /// <summary>
        /// 绑定的数据表ID
        /// </summary>
        public string? DataTableId { get; set; }

        /// <summary>
        /// 过滤条件
        /// </summary>
        public List<BusinessLinkWhere>? BusinessLinkWheres { get; set; }
        /// <summary>
        /// 扩展数据
        /// </summary>
        public ExtraPropertyDictionary ExtraProperties { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        public string? Describe { get; set; }
    }
}
