/*
 * Domain service contract for calendar upkeep: ensuring a year's calendar exists, listing a
 * month's weeks, and applying or reverting holiday arrangements.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Services;

namespace MideMex.MidaLia.BusinessDefinitions.ScheduleCalendars;

public interface ICalendarManager : IDomainService, ITransientDependency
{
    Task EnsureYearCalendarExistsAsync(int year);
    Task<List<CalendarWeek>> GetCalendarWeeksForMonthAsync(int year, int month);
    Task ApplyHolidayArrangementAsync(HolidayArrangement arrangement);
    Task RevertHolidayArrangementAsync(HolidayArrangement arrangement);
}
