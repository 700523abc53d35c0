/*
 * A fully audited aggregate root for a business flow, with only a title, an optional description,
 * the owning tenant and the application module.
 */
using System;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;
using MideMex.MidaLia.BusinessDefinitions.ApplicationModules;
using MideMex.MidaLia.BusinessDefinitions.BusinessEngines;

namespace MideMex.MidaLia.BusinessDefinitions.BusinessFlows
{
    /// <summary>
    /// 业务流程
    /// </summary>
    public class BusinessFlow : FullAuditedAggregateRoot<Guid>, IMultiTenant, IMustHaveAppModule
    {
        /// <summary>
        /// 标题
        /// </summary>
        public required string Title { get; set; }

        /// <summary>
        /// 描述
        /// </summary>
        public string? Describe { get; set; }

        /// <summary>
        /// A null value means the flow belongs to the host rather than a tenant.
        /// </summary>
        public Guid? TenantId { get; set; }

        /// <summary>
        /// 应用模型Id
        /// </summary>
        public Guid AppModuleId { get; set; }
    }
}
