/*
 * Maintains one Calendar row per day in the repository. It builds a whole year of rows on demand,
 * returns a month as Sunday-first weeks, and sets or clears holiday and make-up workday flags from
 * a HolidayArrangement. The month and apply paths check years against a window of three years
 * either side of the current year. They call EnsureYearCalendarExistsAsync for each year they
 * touch before reading or writing rows. Flag changes are queued with autoSave off and are saved by
 * the unit of work on the public method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Domain.Services;
using MideMex.MidaLia.BusinessDefinitions.ScheduleCalendars;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Guids;
using System.Linq.Expressions;
using Volo.Abp.Uow;
using Volo.Abp.DependencyInjection;


namespace MideMex.MidaLia.BusinessDefinitions.ScheduleCalendars;

public class CalendarManager : DomainService, ICalendarManager, ITransientDependency
{
    /// <summary>
    /// Width of the year window on each side of the current year. With current year Y, years Y-3
    /// through Y+3 pass ValidateYearRange, and GetYearsToGenerate drops the rest.
    /// </summary>
    private const int MaxYearOffset = 3;
    private readonly IRepository<Calendar, Guid> _calendarRepo;
    private readonly IGuidGenerator _guidGenerator;
    private readonly IRepository<HolidayArrangement, Guid> _holidayRepo;

    public CalendarManager(
        IRepository<Calendar, Guid> calendarRepo,
        IGuidGenerator guidGenerator,
        IRepository<HolidayArrangement, Guid> holidayRepo)
    {
        _calendarRepo = calendarRepo;
        _guidGenerator = guidGenerator;
        _holidayRepo = holidayRepo;
    }

    #region 年份合法性校验
    public void ValidateYearRange(int year)
    {
        // Uses the local clock, so the window shifts when the year turns. With current year Y,
        // both Y+4 and Y-4 throw.
        var currentYear = DateTime.Now.Year;
        if (year < currentYear - MaxYearOffset || year > currentYear + MaxYearOffset)
        {
            throw new ArgumentException($"年份 {year} 超出允许范围（{currentYear - MaxYearOffset} - {currentYear + MaxYearOffset}）");
        }
    }
    #endregion

    #region 按需生成指定年份日历（无效生成防护）
    [UnitOfWork]
    public async Task EnsureYearCalendarExistsAsync(int year)
    {
        // 前置校验年份合法性
        ValidateYearRange(year);

        // 校验年份是否已生成（无效生成）
        if (await IsYearAlreadyGeneratedAsync(year))
        {
            // A year counts as generated when both its first-day and last-day rows exist. The days
            // between are not checked, so such a year returns here without any filling.
            return;
        }

        // 生成该年份的所有日期
        var yearFirstDay = new DateOnly(year, 1, 1);
        var yearLastDay = new DateOnly(year, 12, 31);

        // 批量查询已生成的日期，避免重复
        var existingDates = await _calendarRepo.GetListAsync(c => c.Date.Year == year);
        // Rows already stored for the year go into a set, so a partly built year only gets its
        // missing days inserted.
        var existingDateSet = existingDates.Select(c => c.Date).ToHashSet();

        var calendarsToInsert = new List<Calendar>();
        // Walks every day inclusive, 365 or 366 steps. New rows start as working, not holiday and
        // not overtime, with IsWeekDay true only Monday to Friday.
        for (var currentDate = yearFirstDay; currentDate <= yearLastDay; currentDate = currentDate.AddDays(1))
        {
            if (!existingDateSet.Contains(currentDate))
            {
                calendarsToInsert.Add(new Calendar(
                    date: currentDate,
                    day: currentDate.DayOfWeek,
                    isWeekDay: CalculateDefaultWeekDay(currentDate),
                    isWorkOvertime: false,
                    isHoliday: false,
                    isWork: true
                ));
            }
        }

        // 批量插入，提升性能
        if (calendarsToInsert.Any())
        {
            // Saved at once with autoSave, so the month query and GetOrCreateCalendar later in the
            // same call find these rows.
            await _calendarRepo.InsertManyAsync(calendarsToInsert, autoSave: true);
        }
    }
    #endregion

    #region 日历周数据组织（空周生成防护）
    [UnitOfWork]
    public async Task<List<CalendarWeek>> GetCalendarWeeksForMonthAsync(int year, int month)
    {
        // Only the queried year is validated. Neighbouring years outside the window are filtered
        // out by GetYearsToGenerate instead of throwing.
        ValidateYearRange(year);

        // 确定需要生成的年份列表（当前月 + 必要跨年场景）
        var yearsToGenerate = GetYearsToGenerate(year, month);

        // 生成所有需要的年份
        foreach (var y in yearsToGenerate)
        {
            await EnsureYearCalendarExistsAsync(y);
        }

        var monthStart = new DateOnly(year, month, 1);
        // Last day of the month, so month 2 of a leap year ends on the 29th. The query covers only
        // this month, so days that pad the first and last week are fetched in
        // OrganizeCalendarsIntoWeeks.
        var monthEnd = monthStart.AddMonths(1).AddDays(-1);
        // 查询所有日历并组织为周数据
        var allCalendars = await _calendarRepo.GetListAsync(c => c.Date >= monthStart && c.Date <= monthEnd);

        return OrganizeCalendarsIntoWeeks(allCalendars, monthStart, monthEnd);
    }
    #endregion

    #region 放假/调班日期标记（未引用/过期日历防护）
    [UnitOfWork]
    public async Task ApplyHolidayArrangementAsync(HolidayArrangement arrangement)
    {
        // 第一步：确保所有涉及的年份已生成
        await EnsureCalendarYearsExistAsync(arrangement);

        // 第二步：应用放假标记
        await ApplyHolidayDatesAsync(arrangement);

        // 第三步：应用调班标记
        await ApplyMakeUpDatesAsync(arrangement);
    }

    [UnitOfWork]
    public async Task RevertHolidayArrangementAsync(HolidayArrangement arrangement)
    {
        // 第一步：撤回放假标记
        await RevertHolidayDatesAsync(arrangement);

        // 第二步：撤回调班标记
        await RevertMakeUpDatesAsync(arrangement);
    }
    #endregion

    #region 私有辅助方法
    /// <summary>
    /// 将日历数据组织为周（周日为周首）
    /// </summary>
    private List<CalendarWeek> OrganizeCalendarsIntoWeeks(List<Calendar> calendars, DateOnly monthStart, DateOnly monthEnd)
    {
        var result = new List<CalendarWeek>();
        // ToDictionary throws if two rows share a date, so the table must hold at most one row per
        // day.
        var dateDict = calendars.ToDictionary(c => c.Date);

        // 找到当前月第一周的周日
        var firstWeekSunday = monthStart;
        // Steps back to the Sunday on or before the first of the month. A month starting on
        // Wednesday backs up three days.
        while (firstWeekSunday.DayOfWeek != DayOfWeek.Sunday)
        {
            // 防止无限循环
            if (firstWeekSunday <= DateOnly.MinValue.AddDays(1))
                break;
            firstWeekSunday = firstWeekSunday.AddDays(-1);
        }
        // 生成每周数据
        while (firstWeekSunday <= DateOnly.MaxValue)
        {
            var week = new CalendarWeek();
            bool isWeekInCurrentMonth = false;
            for (int i = 0; i < 7; i++)
            {
                var currentDate = firstWeekSunday.AddDays(i);

                // 防止无限循环
                if (currentDate > DateOnly.MaxValue)
                    break;

                // 标记是否属于当前月
                var isCurrentMonth = currentDate.Month == monthStart.Month && currentDate.Year == monthStart.Year;

                // Days inside the month come from the preloaded dictionary. Padding days from the
                // neighbouring months are looked up one at a time.
                if (dateDict.TryGetValue(currentDate, out var calendar))
                {
                    // 标记是否属于当前月
                    calendar.IsCurrentMonth = isCurrentMonth;
                    week.Days.Add(calendar);
                }
                else
                {
                    // 该日期不在查询结果中，从仓储获取（允许范围外的年份未生成，按默认值补齐）
                    var yearCalendar = _calendarRepo.FirstOrDefaultAsync(a=>a.Date==currentDate).Result
                        ?? new Calendar(currentDate, currentDate.DayOfWeek, CalculateDefaultWeekDay(currentDate), false, false, true);
                    // A padding day with no stored row, such as one in a year outside the window,
                    // gets a default row built in memory that is never inserted.
                    yearCalendar.IsCurrentMonth = isCurrentMonth;
                    week.Days.Add(yearCalendar);
                }

                // 判断该周是否有过属于当前月的日期
                if (isCurrentMonth)
                {
                    isWeekInCurrentMonth = true;
                }
            }

            // 保留上/下月的日期
            if (isWeekInCurrentMonth || week.Days.Any(d => d.Date <= monthEnd))
            {
                result.Add(week);
            }

            // 下一周
            firstWeekSunday = firstWeekSunday.AddDays(7);

            // 终止条件
            if (firstWeekSunday > monthEnd)
            {
                // Stops once the next Sunday is past the month end, so the last week can run into
                // the next month. A 30-day month starting on Saturday yields six weeks.
                break;
            }
        }

        return result;
    }

    /// <summary>
    /// 确定需要生成的年份
    /// </summary>
    private List<int> GetYearsToGenerate(int queryYear, int queryMonth)
    {
        var currentYear = DateTime.Now.Year;
        var years = new List<int> { queryYear };
        // 1月的首周含上一年12月的日期
        if (queryMonth == 1) years.Add(queryYear - 1);

        // 当前年12月加载下一年1月
        if (queryYear == currentYear && queryMonth == 12)
        {
            years.Add(currentYear + 1);
        }
        // 跨年场景（12月加载下一年1月）
        else if (queryYear > currentYear && queryMonth == 12)
        {
            years.Add(queryYear + 1);
        }

        // 确保当前年与查询年之间的年份均可生成
        for (var y = Math.Min(currentYear, queryYear); y <= Math.Max(currentYear, queryYear); y++)
        {
            // Adds every year between the current year and the queried one, so querying two years
            // ahead also builds the year in between.
            if (!years.Contains(y))
            {
                years.Add(y);
            }
        }

        // Keeps only years inside the window and sorts them ascending. With current year Y, month
        // 12 of Y+2 collects Y+2, Y+3, Y and Y+1 and returns Y through Y+3. Month 1 of Y-3 adds
        // Y-4, which is dropped.
        return years.Where(y => y >= currentYear - MaxYearOffset && y <= currentYear + MaxYearOffset)
                   .OrderBy(y => y)
                   .ToList();
    }

    /// <summary>
    /// 检查指定年份是否已生成
    /// </summary>
    private async Task<bool> IsYearAlreadyGeneratedAsync(int year)
    {
        var yearFirstDay = new DateOnly(year, 1, 1);
        var yearLastDay = new DateOnly(year, 12, 31);

        // 检查1月1日和12月31日都存在才表示已生成
        var firstExists = await _calendarRepo.AnyAsync(c => c.Date == yearFirstDay);
        var lastExists = await _calendarRepo.AnyAsync(c => c.Date == yearLastDay);

        // Both boundary rows must exist; either one alone gives false.
        return firstExists && lastExists;
    }

    /// <summary>
    /// 计算默认工作日（周一至周五）
    /// </summary>
    private bool CalculateDefaultWeekDay(DateOnly date)
    {
        // DayOfWeek numbers Sunday 0 and Saturday 6, so Monday through Friday is the contiguous
        // range 1 to 5.
        return date.DayOfWeek >= DayOfWeek.Monday && date.DayOfWeek <= DayOfWeek.Friday;
    }

    /// <summary>
    /// 确保放假相关的所有年份已生成
    /// </summary>
    private async Task EnsureCalendarYearsExistAsync(HolidayArrangement arrangement)
    {
        // 放假日期年份
        var startYear = arrangement.StartDate.Year;
        var endYear = arrangement.EndDate.Year;
        // If the end year is before the start year, the loop runs zero times. A year outside the
        // window makes EnsureYearCalendarExistsAsync throw, which aborts the whole apply.
        for (int year = startYear; year <= endYear; year++)
        {
            await EnsureYearCalendarExistsAsync(year);
        }

        // 调班日期年份
        if (arrangement.MakeUpClasses != null)
        {
            // Make-up ranges can fall in years other than the holiday's, so their years are
            // ensured as well.
            foreach (var makeUp in arrangement.MakeUpClasses)
            {
                startYear = makeUp.StartDate.Year;
                endYear = makeUp.EndDate.Year;
                for (int year = startYear; year <= endYear; year++)
                {
                    await EnsureYearCalendarExistsAsync(year);
                }
            }
        }
    }

    /// <summary>
    /// 应用放假日期标记
    /// </summary>
    private async Task ApplyHolidayDatesAsync(HolidayArrangement arrangement)
    {
        var holidayDates = GetDatesInRange(arrangement.StartDate, arrangement.EndDate);

        foreach (var date in holidayDates)
        {
            var calendar = await GetOrCreateCalendar(date);
            // Holiday days lose IsWeekDay even from Monday to Friday. This runs before
            // ApplyMakeUpDatesAsync, so a date in both ranges ends as a non-holiday overtime
            // workday.
            calendar.IsHoliday = true;
            calendar.IsWeekDay = false;
            // autoSave is off; the change is committed when the unit of work on the public method
            // completes.
            await _calendarRepo.UpdateAsync(calendar, autoSave: false);
        }
    }

    /// <summary>
    /// 应用调班日期标记
    /// </summary>
    private async Task ApplyMakeUpDatesAsync(HolidayArrangement arrangement)
    {
        if (arrangement.MakeUpClasses != null)
        {
            foreach (var makeUp in arrangement.MakeUpClasses)
            {
                var makeUpDates = GetDatesInRange(makeUp.StartDate, makeUp.EndDate);

                foreach (var date in makeUpDates)
                {
                    // Same tracked row as any holiday marking for this date, so these flags
                    // overwrite the holiday ones.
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
    /// 撤回放假标记
    /// </summary>
    private async Task RevertHolidayDatesAsync(HolidayArrangement arrangement)
    {
        var holidayDates = GetDatesInRange(arrangement.StartDate, arrangement.EndDate);

        foreach (var date in holidayDates)
        {
            // Revert never creates rows; dates with no row are skipped.
            var calendar = await _calendarRepo.FirstOrDefaultAsync(c => c.Date == date);
            if (calendar != null)
            {
                calendar.IsHoliday = false;
                // IsWeekDay returns to the Monday-to-Friday default, not to whatever value it held
                // before the arrangement was applied.
                calendar.IsWeekDay = CalculateDefaultWeekDay(date);
                await _calendarRepo.UpdateAsync(calendar, autoSave: false);
            }
        }
    }

    /// <summary>
    /// 撤回调班标记
    /// </summary>
    private async Task RevertMakeUpDatesAsync(HolidayArrangement arrangement)
    {
        if (arrangement.MakeUpClasses != null)
        {
            foreach (var makeUp in arrangement.MakeUpClasses)
            {
                var makeUpDates = GetDatesInRange(makeUp.StartDate, makeUp.EndDate);

                foreach (var date in makeUpDates)
                {
                    var calendar = await _calendarRepo.FirstOrDefaultAsync(c => c.Date == date);
                    if (calendar != null)
                    {
                        // Only the overtime and weekday flags are reset; IsHoliday keeps what
                        // RevertHolidayDatesAsync left.
                        calendar.IsWorkOvertime = false;
                        calendar.IsWeekDay = CalculateDefaultWeekDay(date);
                        await _calendarRepo.UpdateAsync(calendar, autoSave: false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// 获取或创建日期记录
    /// </summary>
    private async Task<Calendar> GetOrCreateCalendar(DateOnly date)
    {
        var calendar = await _calendarRepo.FirstOrDefaultAsync(c => c.Date == date);
        if (calendar == null)
        {
            calendar = new Calendar(
                date: date,
                day: date.DayOfWeek,
                isWeekDay: CalculateDefaultWeekDay(date),
                isWorkOvertime: false,
                isHoliday: false,
                isWork: true
            );
            // A missing row is queued with default flags and returned, so the caller sets flags on
            // this same instance before the unit of work saves it.
            await _calendarRepo.InsertAsync(calendar, autoSave: false);
        }
        return calendar;
    }

    /// <summary>
    /// 获取日期范围内的所有日期
    /// </summary>
    private List<DateOnly> GetDatesInRange(DateOnly start, DateOnly end)
    {
        var dates = new List<DateOnly>();
        // Both ends are included: a one-day range gives one date, and an end before the start
        // gives an empty list.
        for (var date = start; date <= end; date = date.AddDays(1))
        {
            dates.Add(date);
        }
        return dates;
    }
    #endregion

}
