using System;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;
using MideMex.MidaLia.Operators;
using MideMex.MidaLia.SystemDictionaries.ScheduleCalendars;

namespace MideMex.MidaLia.BusinessDefinitions.ScheduleCalendars
{
    /// <summary>
    /// One row covers StartDate to EndDate inclusive, as ContainsDate shows; rows split from one
    /// entry share BatchId. Times apply per day and are required unless IsFullDay is set.
    /// </summary>
    public class Schedule : FullAuditedEntity<Guid>, IMultiTenant
    {
        /// <summary>
        /// 用户的日历Id
        /// </summary>
        public Guid UserCalendarId { get; set; }

        /// <summary>
        /// 批次ID（用于重复日程）
        /// </summary>
        public Guid BatchId { get; set; }

        /// <summary>
        /// 日程标题
        /// </summary>
        public required string Title { get; set; }

        /// <summary>
        /// 开始日期
        /// </summary>
        public DateOnly StartDate { get; set; }

        /// <summary>
        /// 开始时间
        /// </summary>
        public TimeOnly? StartTime { get; set; }

        /// <summary>
        /// 结束日期
        /// </summary>
        public DateOnly EndDate { get; set; }

        /// <summary>
        /// 结束时间
        /// </summary>
        public TimeOnly? EndTime { get; set; }

        /// <summary>
        /// 重复方式
        /// </summary>
        public RepetitiveMethod RepetitiveMethod { get; set; }

        /// <summary>
        /// 是否为全天日程
        /// </summary>
        public bool IsFullDay { get; set; }

        /// <summary>
        /// 提醒时间
        /// </summary>
        public TimeOnly? RemindTime { get; set; }

        /// <summary>
        /// 提前多少分钟提醒
        /// </summary>
        public int? BeForeStartMinutes { get; set; }

        /// <summary>
        /// 详细描述
        /// </summary>
        public string? Description { get; set; }

        /// <summary>
        /// 参与人
        /// </summary>
        public required SysOperator Participants { get; set; }

        /// <summary>
        /// 是否跨天日程
        /// </summary>
        public bool IsCrossDay() => StartDate < EndDate;

        /// <summary>
        /// 判断日程是否与指定日期重叠
        /// </summary>
        public bool ContainsDate(DateOnly date) => date >= StartDate && date <= EndDate;

        /// <summary>
        /// Null marks a host-side row; ABP's tenant data filter uses this value for IMultiTenant
        /// entities.
        /// </summary>
        public Guid? TenantId { get; set; }
    }
}
