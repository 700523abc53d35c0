/*
 * Checks the schedule manager's create, modify and delete operations against the stored schedules
 * of one batch. Each test builds a five-day meeting through CreateAsync and calls one or more
 * manager methods. It then reloads every schedule that shares the batch id and compares a short
 * text of their day spans and titles. Editing or deleting a single day, or a day and the days
 * after it, is expected to split or trim schedules inside the same batch, so the batch id ties the
 * pieces together across calls.
 */
using MideMex.MidaLia.BusinessDefinitions.ScheduleCalendars;
using MideMex.MidaLia.Operators;
using MideMex.MidaLia.SystemDictionaries.ScheduleCalendars;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Xunit;

namespace MideMex.MidaLia;

public class ScheduleTests : MidaLiaTestBase
{
    /// <summary>
    /// Day1 falls on day of month 2, so Spans writes the five-day schedule from CreateAsync as
    /// "2-6".
    /// </summary>
    private static readonly DateOnly Day1 = new(2026, 3, 2);
    private static readonly TimeOnly Nine = new(9, 0), Ten = new(10, 0);

    private IScheduleManager Manager => GetRequiredService<IScheduleManager>();

    /// <summary>A five-day schedule (Day1 .. Day1+4) from 9:00 to 10:00, with two participants.</summary>
    private async Task<Schedule> CreateAsync()
    {
        // The calendar is inserted first because creating a schedule with an unknown calendar id
        // throws EntityNotFoundException, as the first test checks.
        var calendar = await GetRequiredService<IRepository<UserCalendar, Guid>>().InsertAsync(new UserCalendar { Title = "工作" });
        // The last argument, 15, is read back as BeForeStartMinutes; the operator carries the two
        // participants whose count later tests compare.
        return await Manager.CreateScheduleAsync(calendar.Id, "例会", Day1, Nine, Day1.AddDays(4), Ten,
            RepetitiveMethod.NoRepetitive, false, new SysOperator { Users = { [Guid.NewGuid()] = "甲", [Guid.NewGuid()] = "乙" } }, "周会", null, 15);
    }

    /// <summary>
    /// Sorting by StartDate fixes the order of the parts, so the Spans text does not depend on the
    /// order in which the repository returns rows.
    /// </summary>
    private async Task<List<Schedule>> BatchAsync(Guid batchId) =>
        (await GetRequiredService<IRepository<Schedule, Guid>>().GetListAsync(s => s.BatchId == batchId)).OrderBy(s => s.StartDate).ToList();

    /// <summary>
    /// Only the day of month is printed, so the texts compare correctly only while a batch stays
    /// within one month, as it does in every test here.
    /// </summary>
    private static string Spans(IEnumerable<Schedule> schedules) =>
        string.Join(" ", schedules.Select(s => $"{s.StartDate.Day}-{s.EndDate.Day}:{s.Title}"));

    [Fact]
    public async Task Create_stores_the_schedule_in_a_new_batch_after_its_checks()
    {
        var schedule = await CreateAsync();
        var stored = Assert.Single(await BatchAsync(schedule.BatchId));
        Assert.NotEqual(Guid.Empty, schedule.BatchId);
        Assert.Equal(("例会", Day1, Day1.AddDays(4), Nine, 15), (stored.Title, stored.StartDate, stored.EndDate, stored.StartTime, stored.BeForeStartMinutes));

        var calendarId = schedule.UserCalendarId;
        Task Create(DateOnly end, TimeOnly? start, TimeOnly? finish, bool fullDay, Guid? calendar = null) =>
            Manager.CreateScheduleAsync(calendar ?? calendarId, "x", Day1, start, end, finish, RepetitiveMethod.NoRepetitive, fullDay, new SysOperator());
        // An end date before the start date is rejected even for a full-day schedule.
        await Assert.ThrowsAsync<ArgumentException>(() => Create(Day1.AddDays(-1), null, null, true));
        // A timed schedule needs both times, so a start with no finish is rejected.
        await Assert.ThrowsAsync<ArgumentException>(() => Create(Day1, Nine, null, false));
        // On a single day a 10:00 start after a 9:00 finish is rejected; the call below shows the
        // same times pass when the end is a later day.
        await Assert.ThrowsAsync<ArgumentException>(() => Create(Day1, Ten, Nine, false));
        await Assert.ThrowsAsync<EntityNotFoundException>(() => Create(Day1, null, null, true, Guid.NewGuid()));
        await Create(Day1.AddDays(1), Ten, Nine, false);
        await Create(Day1, null, null, true);
    }

    [Fact]
    public async Task Modifying_one_day_splits_the_schedule_into_before_the_day_and_after()
    {
        var schedule = await CreateAsync();

        // Modifying day 4 of the 2-6 schedule replaces it with three schedules: 2-3 and 5-6 keep
        // the old values, 4-4 gets the new ones, and the original id disappears.
        var day = await Manager.ModifySingleDateAsync(schedule.Id, Day1.AddDays(2), "改期", Ten, new TimeOnly(11, 0), false, new SysOperator(), "单日", null, null);

        var batch = await BatchAsync(schedule.BatchId);
        Assert.Equal("2-3:例会 4-4:改期 5-6:例会", Spans(batch));
        Assert.DoesNotContain(batch, s => s.Id == schedule.Id);
        Assert.Equal((Ten, "单日", (int?)null), (day.StartTime, day.Description, day.BeForeStartMinutes));
        Assert.All(batch.Where(s => s.Title == "例会"), s => Assert.Equal((Nine, "周会"), (s.StartTime, s.Description)));
        // The new single day was given an empty operator, so it has no participants, while both
        // remaining parts keep the two.
        Assert.Equal([2, 0, 2], batch.Select(s => s.Participants.Users.Count));

        // Day1 lies outside the one-day schedule, so modifying it there is rejected.
        await Assert.ThrowsAsync<ArgumentException>(() =>
            Manager.ModifySingleDateAsync(day.Id, Day1, "x", null, null, true, new SysOperator(), "", null, null));
        // Modifying the only day of a one-day schedule updates it in place instead of splitting it
        // again.
        var same = await Manager.ModifySingleDateAsync(day.Id, day.StartDate, "再改", null, null, true, new SysOperator(), "", null, null);
        Assert.Equal(day.Id, same.Id);
        Assert.Equal("2-3:例会 4-4:再改 5-6:例会", Spans(await BatchAsync(schedule.BatchId)));
    }

    [Fact]
    public async Task Modifying_from_a_day_on_splits_once_and_modifying_the_batch_changes_every_part()
    {
        var schedule = await CreateAsync();

        // Splitting from day 5 keeps the original id on the 2-4 part and adds a 5-6 part with the
        // new values.
        var future = await Manager.ModifySingleDateAndFutureAsync(schedule.Id, Day1.AddDays(3), "后续", Ten, null, false, new SysOperator(), "后", null, null);
        Assert.Equal(schedule.Id, future.Id);
        Assert.Equal("2-4:例会 5-6:后续", Spans(await BatchAsync(schedule.BatchId)));

        // Calling again on the original id from Day1 is expected to leave its own 2-4 part titled
        // as before and to retitle only the later part.
        await Manager.ModifySingleDateAndFutureAsync(schedule.Id, Day1, "全部", null, null, true, new SysOperator(), "x", null, null);
        Assert.Equal("2-4:例会 5-6:全部", Spans(await BatchAsync(schedule.BatchId)));

        // Unlike the day-based calls, this one changes every schedule of the batch: title,
        // full-day flag, reminder minutes and description.
        await Manager.ModifyAllByBatchIdAsync(schedule.BatchId, "批量", null, null, true, new SysOperator(), "批", null, 5);
        var batch = await BatchAsync(schedule.BatchId);
        Assert.Equal("2-4:批量 5-6:批量", Spans(batch));
        Assert.All(batch, s => Assert.Equal((true, 5, "批"), (s.IsFullDay, s.BeForeStartMinutes!.Value, s.Description)));
        // times not given are kept
        Assert.Equal(new TimeOnly?[] { Nine, Ten }, batch.Select(s => s.StartTime));
    }

    [Fact]
    public async Task This_and_later_also_reaches_the_later_schedules_of_a_split_batch()
    {
        var schedule = await CreateAsync();
        // Deleting day 3 leaves a 2-2 part and a 4-6 part in the same batch, and first is the 2-2
        // part.
        await Manager.DeleteSingleDateAsync(schedule.Id, Day1.AddDays(1));
        var first = (await BatchAsync(schedule.BatchId))[0];

        // Although first ends on day 2, modifying it from Day1 onward also reaches the later 4-6
        // part of the batch.
        await Manager.ModifySingleDateAndFutureAsync(first.Id, Day1, "此后", null, null, true, new SysOperator(), "", null, null);
        Assert.Equal("2-2:此后 4-6:此后", Spans(await BatchAsync(schedule.BatchId)));

        // Deleting from Day1 onward removes both parts and leaves the batch empty.
        await Manager.DeleteCurrentAndFutureAsync(first.Id, Day1);
        Assert.Empty(await BatchAsync(schedule.BatchId));
    }

    [Fact]
    public async Task This_and_later_leaves_a_schedule_that_ends_before_the_day()
    {
        var schedule = await CreateAsync();
        await Manager.DeleteSingleDateAsync(schedule.Id, Day1.AddDays(1));
        var first = (await BatchAsync(schedule.BatchId))[0];

        // Starting from day 3, after first has already ended, leaves first unchanged and retitles
        // only the 4-6 part.
        await Manager.ModifySingleDateAndFutureAsync(first.Id, Day1.AddDays(1), "此后", null, null, true, new SysOperator(), "", null, null);
        Assert.Equal("2-2:例会 4-6:此后", Spans(await BatchAsync(schedule.BatchId)));

        // The delete from day 3 likewise removes only the 4-6 part and keeps 2-2.
        await Manager.DeleteCurrentAndFutureAsync(first.Id, Day1.AddDays(1));
        Assert.Equal("2-2:例会", Spans(await BatchAsync(schedule.BatchId)));
    }

    [Fact]
    public async Task Deleting_one_day_from_a_day_on_and_the_whole_batch()
    {
        var schedule = await CreateAsync();

        // Deleting one inner day splits the schedule, and both parts keep the two participants.
        await Manager.DeleteSingleDateAsync(schedule.Id, Day1.AddDays(1));
        var batch = await BatchAsync(schedule.BatchId);
        Assert.Equal("2-2:例会 4-6:例会", Spans(batch));
        Assert.All(batch, s => Assert.Equal(2, s.Participants.Users.Count));
        // Day1 is before the 4-6 part, so deleting it from that part is rejected.
        await Assert.ThrowsAsync<ArgumentException>(() => Manager.DeleteSingleDateAsync(batch[1].Id, Day1));

        // Deleting from day 5 onward trims the 4-6 part to 4-4.
        await Manager.DeleteCurrentAndFutureAsync(batch[1].Id, Day1.AddDays(3));
        Assert.Equal("2-2:例会 4-4:例会", Spans(await BatchAsync(schedule.BatchId)));

        // Deleting the only day of the 2-2 part removes that schedule entirely.
        await Manager.DeleteSingleDateAsync(batch[0].Id, Day1);
        Assert.Equal("4-4:例会", Spans(await BatchAsync(schedule.BatchId)));

        await Manager.DeleteAllByBatchIdAsync(schedule.BatchId);
        Assert.Empty(await BatchAsync(schedule.BatchId));
    }
}
