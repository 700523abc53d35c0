/*
 * Domain service contract for creating schedules and for editing or deleting them at three scopes:
 * a single date, a date and everything after it, or a whole repeating batch. Single-date and
 * date-forward operations take a schedule ID plus the target date, while whole-series operations
 * take a batch ID that groups the repetitions. Edit methods share one parameter set: title,
 * optional start and end times, full-day flag, participants, optional description, an optional
 * reminder time and an optional minutes-before-start value. Creation also fixes the date range and
 * the repetition method.
 */
using System;
using System.Threading.Tasks;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Services;
using MideMex.MidaLia.Operators;
using MideMex.MidaLia.SystemDictionaries.ScheduleCalendars;

namespace MideMex.MidaLia.BusinessDefinitions.ScheduleCalendars;

/// <summary>
/// Registered as a transient dependency, so each injection gets a new instance.
/// </summary>
public interface IScheduleManager : IDomainService, ITransientDependency
{
    /// <summary>
    /// 创建一个日程（通常用户仅用到此方法创建即可）
    /// </summary>
    Task<Schedule> CreateScheduleAsync(
        Guid userCalendarId,
        string title,
        DateOnly startDate,
        TimeOnly? startTime,
        DateOnly endDate,
        TimeOnly? endTime,
        RepetitiveMethod repetitiveMethod,
        bool isFullDay,
        SysOperator participants,
        string? description = null,
        TimeOnly? remindTime = null,
        int? beForeStartMinutes = null);
    
    /// <summary>
    /// [修改单个日程]: 仅修改指定日期的单个日程，日程会被打断
    /// </summary>
    Task<Schedule> ModifySingleDateAsync(
        Guid scheduleId,
        DateOnly targetDate,
        string title,
        TimeOnly? startTime,
        TimeOnly? endTime,
        bool isFullDay,
        SysOperator participants,
        string? description,
        TimeOnly? remindTime,
        int? beForeStartMinutes);

    /// <summary>
    /// [修改此后日程]: 修改从指定日期开始的所有未来重复日程
    /// </summary>
    Task<Schedule> ModifySingleDateAndFutureAsync(
        Guid scheduleId,
        DateOnly targetDate,
        string title,
        TimeOnly? startTime,
        TimeOnly? endTime,
        bool isFullDay,
        SysOperator participants,
        string? description,
        TimeOnly? remindTime,
        int? beForeStartMinutes);
    
    /// <summary>
    /// [修改全部日程]: 通过批次ID修改与此日程相关的【所有】重复日程
    /// </summary>
    Task ModifyAllByBatchIdAsync(
        Guid batchId,
        string title,
        TimeOnly? startTime,
        TimeOnly? endTime,
        bool isFullDay,
        SysOperator participants,
        string? description,
        TimeOnly? remindTime,
        int? beForeStartMinutes);


    /// <summary>
    /// [删除单条日程]: 仅排除指定日期的单个日程，日程会被打断
    /// </summary>
    Task DeleteSingleDateAsync(Guid scheduleId, DateOnly targetDate);

    /// <summary>
    /// [删除此及未来日程]: 结束指定日期开始的日程，并删除所有未来的相关日程
    /// </summary>
    Task DeleteCurrentAndFutureAsync(Guid scheduleId, DateOnly targetDate);

    /// <summary>
    /// [删除全部日程]: 通过批次ID，删除与此日程相关的【所有】重复日程
    /// </summary>
    Task DeleteAllByBatchIdAsync(Guid batchId);
}
