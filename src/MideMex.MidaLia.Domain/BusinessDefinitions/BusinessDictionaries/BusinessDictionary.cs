/*
 * A tenant-owned, fully audited dictionary tied to an application module. It holds a title, an
 * optional description and its BusinessDictionaryItem entries, each of which carries a sort number
 * and a default flag.
 */
using System;
using System.Collections.Generic;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;
using MideMex.MidaLia.BusinessDefinitions.ApplicationModules;

namespace MideMex.MidaLia.BusinessDefinitions.BusinessDictionaries
{
    /// <summary>
    /// 业务字典
    /// </summary>
    public class BusinessDictionary : FullAuditedEntity<Guid>, IMultiTenant, IMustHaveAppModule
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
        /// 字典项集合
        /// </summary>
        public virtual ICollection<BusinessDictionaryItem> BusinessDictionaryItems { get; set; }

        /// <summary>
        /// A null value marks a host-owned dictionary; ABP's multi-tenant filter compares this
        /// value with the current tenant.
        /// </summary>
        public Guid? TenantId { get; set; }

        /// <summary>
        /// 应用模型Id
        /// </summary>
        public Guid AppModuleId { get; set; }
    }
}
