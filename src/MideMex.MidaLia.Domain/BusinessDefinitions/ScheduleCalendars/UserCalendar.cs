/*
 * Tenant-scoped calendar record with a required title, an optional color and description, and its
 * participant links. Schedules point to it through UserCalendarId, and ScheduleManager looks it up
 * before creating one.
 */
using System;
using System.Collections.Generic;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;
using MideMex.MidaLia.Operators;
using MideMex.MidaLia.SystemDictionaries.ScheduleCalendars;

namespace MideMex.MidaLia.BusinessDefinitions.ScheduleCalendars
{
    public class UserCalendar : FullAuditedEntity<Guid>, IMultiTenant
    {
        /// <summary>
        /// 日历标题
        /// </summary>
        public required string Title { get; set; }

        /// <summary>
        /// 区别颜色
        /// </summary>
        public string? Color { get; set; }

        /// <summary>
        /// 详细描述
        /// </summary>
        public string? Description { get; set; }

        public virtual ICollection<CalendarParticipant> CalendarParticipants { get; set; }
        public Guid? TenantId { get; set; }
    }
}
