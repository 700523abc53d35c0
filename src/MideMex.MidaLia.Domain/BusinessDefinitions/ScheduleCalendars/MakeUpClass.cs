/*
 * Inclusive date range of make-up workdays that the holiday handler marks as working days.
 */
using System;
using Volo.Abp.Domain.Entities;

namespace MideMex.MidaLia.BusinessDefinitions.ScheduleCalendars;

/// <summary>
/// 假期安排中的调班计划
/// </summary>
public class MakeUpClass : Entity<Guid>
{
    public DateOnly StartDate { get; set; }
    public DateOnly EndDate { get; set; }
}
