/*
 * A business engine definition that extends StoredProcedure with a graph of BusinessNode entries
 * and BusinessNodeLink edges. The edges connect nodes through PreviousNodeId and NextNodeId.
 * Tenant and application module ownership come from its two interfaces.
 */
using System;
using System.Collections.Generic;
using Volo.Abp.MultiTenancy;
using MideMex.MidaLia.BusinessDefinitions.ApplicationModules;
using MideMex.MidaLia.BusinessDefinitions.StoredProcedures;

namespace MideMex.MidaLia.BusinessDefinitions.BusinessEngines
{
    /// <summary>
    /// 业务引擎
    /// </summary>
    public class BusinessEngine : StoredProcedure, IMultiTenant, IMustHaveAppModule
    {
        /// <summary>
        /// 节点集合
        /// </summary>
        public virtual ICollection<BusinessNode> BusinessNodes { get; set; }

        /// <summary>
        /// 节点关联集合
        /// </summary>
        public virtual ICollection<BusinessNodeLink> BusinessNodeLinks { get; set; }

        /// <summary>
        /// A null value marks a host-owned engine, and ABP tenant filtering matches queries against
        /// this value.
        /// </summary>
        public Guid? TenantId { get; set; }

        /// <summary>
        /// 应用模型Id
        /// </summary>
        public Guid AppModuleId { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        public string? Describe { get; set; }
    }
}
