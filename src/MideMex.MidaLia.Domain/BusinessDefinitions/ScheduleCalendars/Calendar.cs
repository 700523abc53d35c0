using System;
using Volo.Abp.Domain.Entities;

namespace MideMex.MidaLia.BusinessDefinitions.ScheduleCalendars;

/// <summary>
/// 日历：一天的工作日、节假日与调班标记
/// </summary>
public class Calendar : Entity<Guid>
{
    /// <summary>
    /// Leaves Date at its default and every flag false. The six-argument constructor is the one
    /// that sets all stored values.
    /// </summary>
    public Calendar()
    {
    }

    /// <param name="date">日期</param>
    /// <param name="day">星期</param>
    /// <param name="isWeekDay">是否工作日（周一至周五）</param>
    /// <param name="isWorkOvertime">是否调班上班</param>
    /// <param name="isHoliday">是否节假日</param>
    /// <param name="isWork">是否工作</param>
    public Calendar(DateOnly date, DayOfWeek day, bool isWeekDay, bool isWorkOvertime, bool isHoliday, bool isWork)
    {
        // Values are stored exactly as given. Nothing checks that day matches date.DayOfWeek, so
        // callers pass date.DayOfWeek themselves.
        Date = date;
        DayOfWeek = day;
        IsWeekDay = isWeekDay;
        IsWorkOvertime = isWorkOvertime;
        IsHoliday = isHoliday;
        IsWork = isWork;
    }

    /// <summary>
    /// 日期
    /// </summary>
    public DateOnly Date { get; set; }

    /// <summary>
    /// 星期
    /// </summary>
    public DayOfWeek DayOfWeek { get; set; }

    /// <summary>
    /// 是否工作日（周一至周五）
    /// </summary>
    public bool IsWeekDay { get; set; }

    /// <summary>
    /// 是否节假日
    /// </summary>
    public bool IsHoliday { get; set; }

    /// <summary>
    /// 是否调班上班
    /// </summary>
    public bool IsWorkOvertime { get; set; }

    /// <summary>
    /// 是否工作
    /// </summary>
    public bool IsWork { get; set; }

    /// <summary>
    /// 是否属于当前查看的月份（仅用于展示）
    /// </summary>
    public bool IsCurrentMonth { get; set; }
}
