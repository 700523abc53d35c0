/*
 * Tenant-scoped application module with full auditing and soft delete. It carries a title and
 * description, an optional icon, a free-form extra-property bag, and a sort number for ordering.
 */
using System;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.Data;
using Volo.Abp.MultiTenancy;
using MideMex.MidaLia.SystemBase;

namespace MideMex.MidaLia.BusinessDefinitions.ApplicationModules;

public class ApplicationModule : FullAuditedEntity<Guid>, IMultiTenant/*租户*/ , IHasExtraProperties/*额外字段*/, ISortEntity/*排序字段*/
{
    public required string Title { get; set; }

    public required string Description { get; set; }

    public string? Icon { get; set; }
    public Guid? TenantId { get; set; }
    public ExtraPropertyDictionary ExtraProperties { get; set; }
    public int SortNo { get; set; }
}
