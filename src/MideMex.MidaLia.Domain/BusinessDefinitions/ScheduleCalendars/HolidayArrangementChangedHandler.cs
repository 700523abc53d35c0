/*
 * Keeps Calendar day rows in step with HolidayArrangement entities by handling their local
 * created, updated and deleted events. A created arrangement marks every day in its inclusive
 * range as a holiday and every day of each make-up range as a working day, inserting missing
 * Calendar rows along the way. An update clears all holiday and make-up marks and rebuilds them
 * from the other arrangements plus the updated one. A deletion reverts only the deleted
 * arrangement's own dates. Each handler runs in a unit of work, so the updates queued with
 * autoSave false are saved together when it completes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities.Events;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.EventBus;
using Volo.Abp.Guids;
using Volo.Abp.Uow;

namespace MideMex.MidaLia.BusinessDefinitions.ScheduleCalendars
{
    /// <summary>
    /// 假期安排变更服务
    /// </summary>
    public class HolidayArrangementChangedHandler :
        ILocalEventHandler<EntityCreatedEventData<HolidayArrangement>>,
        ILocalEventHandler<EntityUpdatedEventData<HolidayArrangement>>,
        ILocalEventHandler<EntityDeletedEventData<HolidayArrangement>>,
        ITransientDependency
    {
        private readonly IRepository<Calendar, Guid> _calendarRepo;
        private readonly IGuidGenerator _guidGenerator;
        private readonly IRepository<HolidayArrangement, Guid> _holidayRepo;

        public HolidayArrangementChangedHandler(
            IRepository<Calendar, Guid> calendarRepo,
            IGuidGenerator guidGenerator,
            IRepository<HolidayArrangement, Guid> holidayRepo)
        {
            _calendarRepo = calendarRepo;
            _guidGenerator = guidGenerator;
            _holidayRepo = holidayRepo;
        }
        /// <summary>
        /// A newly created arrangement only adds marks, and days marked by other arrangements are
        /// left as they are.
        /// </summary>
        [UnitOfWork]
        public async Task HandleEventAsync(EntityCreatedEventData<HolidayArrangement> eventData)
        {
            await UpdateCalendarForHoliday(eventData.Entity);
        }

        /// <summary>
        /// Resets every day that has either flag to its plain Monday to Friday default, replays the
        /// other arrangements, then applies this one last. Example: a day that another arrangement
        /// makes a holiday but this one lists as a make-up day ends with IsHoliday false,
        /// IsWorkOvertime true and IsWeekDay true.
        /// </summary>
        [UnitOfWork]
        public async Task HandleEventAsync(EntityUpdatedEventData<HolidayArrangement> eventData)
        {
            // 先恢复原始数据（更新后读到的已是新日期：撤回全部标记，再按其余假期安排重新标记）
            foreach (var calendar in await _calendarRepo.GetListAsync(c => c.IsHoliday || c.IsWorkOvertime))
                (calendar.IsHoliday, calendar.IsWorkOvertime, calendar.IsWeekDay) = (false, false, CalculateDefaultWeekDay(calendar.Date));
            // Excluding the updated arrangement's own Id keeps it from being applied twice; it is
            // applied once, from the event data, after this loop.
            foreach (var otherArrangement in await _holidayRepo.GetListAsync(h => h.Id != eventData.Entity.Id))
                await UpdateCalendarForHoliday(otherArrangement);

            // 更新为新数据
            await UpdateCalendarForHoliday(eventData.Entity);
        }

        [UnitOfWork]
        public async Task HandleEventAsync(EntityDeletedEventData<HolidayArrangement> eventData)
        {
            // Only the deleted arrangement's own ranges are reverted, and days it never covered
            // keep their flags.
            await RevertCalendarChanges(eventData.Entity);
        }

        /// <summary>
        /// Holiday days get IsHoliday true and IsWeekDay false, then make-up days get
        /// IsWorkOvertime true, IsWeekDay true and IsHoliday false. Because make-up ranges are
        /// processed second, a day listed in both ends up as a working day.
        /// </summary>
        private async Task UpdateCalendarForHoliday(HolidayArrangement arrangement)
        {
            // 处理假期日期范围
            var holidayDates = GetDatesInRange(arrangement.StartDate, arrangement.EndDate);
            foreach (var date in holidayDates)
            {
                var calendar = await GetOrCreateCalendar(date);
                calendar.IsHoliday = true;
                calendar.IsWeekDay = false;
                // Queued without saving; the surrounding unit of work saves it when the handler
                // finishes.
                await _calendarRepo.UpdateAsync(calendar, autoSave: false);
            }

            // 处理调休补班日期
            if (arrangement.MakeUpClasses != null && arrangement.MakeUpClasses.Any())
            {
                // A null or empty MakeUpClasses skips this block, and a make-up range whose
                // StartDate is after its EndDate yields no dates.
                foreach (var makeUp in arrangement.MakeUpClasses)
                {
                    var makeUpDates = GetDatesInRange(makeUp.StartDate, makeUp.EndDate);
                    foreach (var date in makeUpDates)
                    {
                        var calendar = await GetOrCreateCalendar(date);
                        calendar.IsWorkOvertime = true;
                        calendar.IsWeekDay = true;
                        calendar.IsHoliday = false;
                        await _calendarRepo.UpdateAsync(calendar, autoSave: false);
                    }
                }
            }
        }

        /// <summary>
        /// Days with no Calendar row are skipped because there is nothing to revert. Holiday days
        /// lose their holiday and overtime marks and get the Monday to Friday default back, while
        /// make-up days clear IsWorkOvertime and reset IsWeekDay but keep IsHoliday as it is.
        /// </summary>
        private async Task RevertCalendarChanges(HolidayArrangement arrangement)
        {
            // 恢复假期日期
            var holidayDates = GetDatesInRange(arrangement.StartDate, arrangement.EndDate);
            foreach (var date in holidayDates)
            {
                var calendar = await _calendarRepo.FirstOrDefaultAsync(c => c.Date == date);
                if (calendar != null)
                {
                    calendar.IsHoliday = false;
                    calendar.IsWeekDay = CalculateDefaultWeekDay(date);
                    calendar.IsWorkOvertime = false;
                    await _calendarRepo.UpdateAsync(calendar, autoSave: false);
                }
            }

            // 恢复调休补班日期
            if (arrangement.MakeUpClasses != null && arrangement.MakeUpClasses.Any())
            {
                foreach (var makeUp in arrangement.MakeUpClasses)
                {
                    var makeUpDates = GetDatesInRange(makeUp.StartDate, makeUp.EndDate);
                    foreach (var date in makeUpDates)
                    {
                        var calendar = await _calendarRepo.FirstOrDefaultAsync(c => c.Date == date);
                        if (calendar != null)
                        {
                            calendar.IsWorkOvertime = false;
                            calendar.IsWeekDay = CalculateDefaultWeekDay(date);
                            await _calendarRepo.UpdateAsync(calendar, autoSave: false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the stored row for the date, or inserts a new one with weekday defaults and no
        /// marks. The insert uses autoSave true so the row is written at once, and a later lookup
        /// of the same date in this handler finds it instead of adding a second row.
        /// </summary>
        private async Task<Calendar> GetOrCreateCalendar(DateOnly date)
        {
            var calendar = await _calendarRepo.FirstOrDefaultAsync(c => c.Date == date);

            if (calendar == null)
            {
                calendar = new Calendar
                {
                    Date = date,
                    DayOfWeek = date.DayOfWeek,
                    IsWeekDay = CalculateDefaultWeekDay(date),
                    IsHoliday = false,
                    IsWorkOvertime = false
                };
                await _calendarRepo.InsertAsync(calendar, autoSave: true);
            }

            return calendar;
        }

        /// <summary>
        /// True for Monday to Friday. DayOfWeek numbers Sunday as 0 and Saturday as 6, so the range
        /// check excludes both weekend days.
        /// </summary>
        private bool CalculateDefaultWeekDay(DateOnly date)
        {
            return date.DayOfWeek >= DayOfWeek.Monday && date.DayOfWeek <= DayOfWeek.Friday;
        }

        /// <summary>
        /// Inclusive on both ends: Monday to Wednesday gives three dates, equal bounds give one,
        /// and a start after the end gives an empty list.
        /// </summary>
        private List<DateOnly> GetDatesInRange(DateOnly start, DateOnly end)
        {
            var dates = new List<DateOnly>();
            for (var date = start; date <= end; date = date.AddDays(1))
            {
                dates.Add(date);
            }
            return dates;
        }
    }
}
