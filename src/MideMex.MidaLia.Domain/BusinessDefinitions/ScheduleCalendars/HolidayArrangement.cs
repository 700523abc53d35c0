using System;
using System.Collections.Generic;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;


namespace MideMex.MidaLia.BusinessDefinitions.ScheduleCalendars;





/// <summary>
/// Deletes are soft through FullAuditedEntity, and ABP hides deleted rows from queries by default.
/// </summary>
public class HolidayArrangement : FullAuditedEntity<Guid> , IMultiTenant
{
    /// <summary>
    /// 假期名称
    /// </summary>
    public required string HolidayName { get; set; }

    /// <summary>
    /// 开始日期
    /// </summary>
    public DateOnly StartDate { get; set; }

    /// <summary>
    /// 结束日期
    /// </summary>
    public DateOnly EndDate { get; set; }

    /// <summary>
    /// 假期描述
    /// </summary>
    public string? Description { get; set; }

    /// <summary>
    /// 调班日期
    /// </summary>
    public virtual ICollection<MakeUpClass>? MakeUpClasses { get; set; }

    /// <summary>
    /// ABP's multi-tenant filter scopes queries by this value. Null marks a host-level record.
    /// </summary>
    public Guid? TenantId { get; set; }
}
