/*
 * Checks ICalendarManager against the stored Calendar rows of the current year: generating a year,
 * laying out month weeks, and applying or reverting holiday arrangements with make-up workdays.
 * Day reads one stored date back, and Weekday gives the expected Monday-to-Friday default that
 * stored flags are compared with. The last test changes arrangements only through the repository
 * and still finds the calendar updated, so marking follows the insert, update and delete of an
 * arrangement.
 */
using MideMex.MidaLia.BusinessDefinitions.ScheduleCalendars;
using Volo.Abp.Domain.Repositories;
using Xunit;

namespace MideMex.MidaLia;

public class CalendarTests : MidaLiaTestBase
{
    /// <summary>
    /// Read once when the class loads, so every test works on the year the run started in.
    /// </summary>
    private static readonly int Year = DateTime.Now.Year;

    private async Task<Calendar> Day(int month, int day)
    {
        var date = new DateOnly(Year, month, day);
        // Looks up the stored row for this date; GetAsync throws if that day was never stored.
        return await GetRequiredService<IRepository<Calendar, Guid>>().GetAsync(c => c.Date == date);
    }

    private static bool Weekday(DateOnly date) => date.DayOfWeek is not (DayOfWeek.Saturday or DayOfWeek.Sunday);

    [Fact]
    public async Task EnsureYear_stores_every_day_once_with_weekdays_marked_and_refuses_a_year_beyond_three()
    {
        var manager = GetRequiredService<ICalendarManager>();
        await manager.EnsureYearCalendarExistsAsync(Year);
        // The second call must add no rows; the distinct-date check below proves no date is stored
        // twice.
        await manager.EnsureYearCalendarExistsAsync(Year);

        var days = await GetRequiredService<IRepository<Calendar, Guid>>().GetListAsync(c => c.Date.Year == Year);
        Assert.Equal(DateTime.IsLeapYear(Year) ? 366 : 365, days.Select(d => d.Date).Distinct().Count());
        Assert.Equal(days.Count, days.Select(d => d.Date).Distinct().Count());
        Assert.All(days, d => Assert.Equal(Weekday(d.Date), d.IsWeekDay));
        Assert.All(days, d => Assert.Equal(d.Date.DayOfWeek, d.DayOfWeek));

        // Four years either side is refused, so the allowed range runs three years around the
        // current one.
        await Assert.ThrowsAsync<ArgumentException>(() => manager.EnsureYearCalendarExistsAsync(Year + 4));
        await Assert.ThrowsAsync<ArgumentException>(() => manager.EnsureYearCalendarExistsAsync(Year - 4));
    }

    [Fact]
    public async Task Month_weeks_run_from_Sunday_and_flag_the_days_of_the_neighbouring_months()
    {
        var manager = GetRequiredService<ICalendarManager>();
        // January reaches back into last December; each next month's first week holds days flagged current before.
        for (var month = 1; month <= 12; month++)
        {
            var weeks = await manager.GetCalendarWeeksForMonthAsync(Year, month);
            var days = weeks.SelectMany(w => w.Days).ToList();

            Assert.All(weeks, w => Assert.Equal(7, w.Days.Count));
            Assert.Equal(DayOfWeek.Sunday, days[0].Date.DayOfWeek);
            // Dates run day by day from the first Sunday, with no gap or repeat between weeks.
            Assert.Equal(Enumerable.Range(0, days.Count).Select(days[0].Date.AddDays), days.Select(d => d.Date));
            Assert.Equal(DateTime.DaysInMonth(Year, month), days.Count(d => d.IsCurrentMonth));
            Assert.All(days, d => Assert.Equal(d.Date.Month == month && d.Date.Year == Year, d.IsCurrentMonth));
            // The grid spans the whole month, from its first day to its last.
            Assert.True(days[0].Date <= new DateOnly(Year, month, 1) && days[^1].Date >= new DateOnly(Year, month, 1).AddMonths(1).AddDays(-1));
        }

        // the first and last allowed months reach into years that are not generated
        foreach (var (year, month) in new[] { (Year - 3, 1), (Year + 3, 12) })
        {
            // January of Year - 3 starts in the December before it, and December of Year + 3 ends
            // in the January after it; EnsureYearCalendarExistsAsync refuses both of those years,
            // yet those days must still carry the default weekday flags.
            var days = (await manager.GetCalendarWeeksForMonthAsync(year, month)).SelectMany(w => w.Days).ToList();
            Assert.Equal(Enumerable.Range(0, days.Count).Select(days[0].Date.AddDays), days.Select(d => d.Date));
            Assert.All(days, d => Assert.Equal(((d.Date.Year, d.Date.Month) == (year, month), Weekday(d.Date)), (d.IsCurrentMonth, d.IsWeekDay)));
        }
    }

    [Fact]
    public async Task Apply_marks_holidays_and_make_up_days_and_revert_restores_the_weekday_defaults()
    {
        var manager = GetRequiredService<ICalendarManager>();
        var arrangement = new HolidayArrangement
        {
            HolidayName = "国庆", StartDate = new DateOnly(Year, 10, 1), EndDate = new DateOnly(Year, 10, 7),
            MakeUpClasses = [new MakeUpClass { StartDate = new DateOnly(Year, 9, 26), EndDate = new DateOnly(Year, 9, 27) }]
        };

        await manager.ApplyHolidayArrangementAsync(arrangement);
        for (var d = 1; d <= 7; d++)
        {
            var day = await Day(10, d);
            // Holiday days are marked as non-working even when they fall Monday to Friday.
            Assert.True(day.IsHoliday && !day.IsWeekDay);
        }
        var makeUp = await Day(9, 26);
        // A make-up day counts as a working day and is flagged IsWorkOvertime, even on a weekend.
        Assert.True(makeUp.IsWorkOvertime && makeUp.IsWeekDay && !makeUp.IsHoliday);
        // The day after EndDate stays a normal day, so the holiday range includes its end date but
        // no more.
        Assert.False((await Day(10, 8)).IsHoliday);

        await manager.RevertHolidayArrangementAsync(arrangement);
        // Covers the first and a middle holiday day and both make-up days.
        foreach (var day in new[] { await Day(10, 1), await Day(10, 4), await Day(9, 26), await Day(9, 27) })
        {
            Assert.False(day.IsHoliday || day.IsWorkOvertime);
            Assert.Equal(Weekday(day.Date), day.IsWeekDay);
        }
    }

    [Fact]
    public async Task Storing_changing_and_deleting_an_arrangement_marks_the_calendar_and_an_update_reverts_the_old_days()
    {
        var repository = GetRequiredService<IRepository<HolidayArrangement, Guid>>();
        await GetRequiredService<ICalendarManager>().EnsureYearCalendarExistsAsync(Year);
        // This arrangement is never changed afterwards; it shows that later updates and deletes
        // touch only their own days.
        await repository.InsertAsync(new HolidayArrangement
        {
            HolidayName = "元旦", StartDate = new DateOnly(Year, 1, 1), EndDate = new DateOnly(Year, 1, 1)
        });
        var arrangement = await repository.InsertAsync(new HolidayArrangement
        {
            HolidayName = "劳动节", StartDate = new DateOnly(Year, 5, 1), EndDate = new DateOnly(Year, 5, 3),
            MakeUpClasses = [new MakeUpClass { StartDate = new DateOnly(Year, 4, 26), EndDate = new DateOnly(Year, 4, 26) }]
        });
        // The repository insert alone has already marked the calendar.
        Assert.True((await Day(5, 2)).IsHoliday);
        Assert.True((await Day(4, 26)).IsWorkOvertime);

        arrangement.StartDate = new DateOnly(Year, 5, 3);
        arrangement.EndDate = new DateOnly(Year, 5, 5);
        arrangement.MakeUpClasses = [new MakeUpClass { StartDate = new DateOnly(Year, 5, 9), EndDate = new DateOnly(Year, 5, 9) }];
        // The new range overlaps the old one on its last day, and the make-up day moves.
        await repository.UpdateAsync(arrangement);

        // Days dropped from the range go back to their weekday defaults.
        foreach (var old in new[] { await Day(5, 1), await Day(5, 2) })
        {
            Assert.False(old.IsHoliday);
            Assert.Equal(Weekday(old.Date), old.IsWeekDay);
        }
        Assert.False((await Day(4, 26)).IsWorkOvertime);
        Assert.True((await Day(5, 5)).IsHoliday);
        Assert.True((await Day(5, 9)).IsWorkOvertime);
        Assert.True((await Day(1, 1)).IsHoliday);

        // Deleting clears both the remaining holiday days and the make-up day.
        await repository.DeleteAsync(arrangement);
        Assert.False((await Day(5, 4)).IsHoliday);
        Assert.False((await Day(5, 9)).IsWorkOvertime);
        Assert.True((await Day(1, 1)).IsHoliday);
    }
}
