using System;
using System.Collections.Generic;
using Volo.Abp.Data;
using Volo.Abp.Domain.Entities;
using MideMex.MidaLia.BusinessEngines;
using MideMex.MidaLia.SystemDictionaries.BusinessFactories;

namespace MideMex.MidaLia.BusinessDefinitions.BusinessEngines
{
    /// <summary>
    /// 业务节点
    /// </summary>
    public class BusinessNode : Entity<Guid>, IHasExtraProperties
    {
        /// <summary>
        /// 节点类型
        /// </summary>
        public required BusinessNodeType BusinessNodeType { get; set; }

        /// <summary>
        /// 节点标题
        /// </summary>
        public required string Title { get; set; }

        /// <summary>
        /// 节点编码
        /// </summary>
        public required string Code { get; set; }

        /// <summary>
        /// 节点工序集合
        /// </summary>
        public List<NodeOperation> NodeOperations { get; set; }

        /// <summary>
        /// 公式
        /// </summary>
        public required string Formula { get; set; }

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
