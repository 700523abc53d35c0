/*
 * Defines a data push from the page PageDefinitionId to TargetPageId. It owns two child
 * collections: view consistency checks and view maps, and each view map holds its own
 * control-level DataMaps. The entity is fully audited with soft delete, scoped to a tenant and
 * tied to an app module.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;
using MideMex.MidaLia.BusinessDefinitions.ApplicationModules;

namespace MideMex.MidaLia.BusinessDefinitions.PageDefinitions.DataTransmissions
{
    [Description("数据下推")]
    public class DataTransmission : FullAuditedAggregateRoot<Guid>, IMultiTenant, IMustHaveAppModule
    {
        [Description("标题")]
        public required string Title { get; set; }
        [Description("归属那个页面")]
        public Guid PageDefinitionId { get; set; }
        [Description("目标页面")]
        public Guid TargetPageId { get; set; }
        [Description("数据一致性检查")]
        public virtual ICollection<ViewConsistencyCheck>? ViewConsistencyChecks { get; set; }
        [Description("下推映射")]
        public virtual ICollection<ViewMap>? ViewMaps { get; set; }

        #region 多租户
        public Guid? TenantId { get; set; }
        #endregion

        #region AppModuleId
        public Guid AppModuleId { get; set; }
        #endregion

    }
}
