/*
 * Creates, edits and deletes Schedule rows, each covering an inclusive StartDate to EndDate range,
 * and rows that belong together share a BatchId. Creating checks that the calendar exists,
 * validates dates and times, and starts a new batch. Editing or deleting one day splits a
 * multi-day row into a before piece, an optional edited one-day piece and an after piece, all in
 * the same batch. The "this day and later" variants also act on batch rows that start after the
 * target day and trim the original, while the batch variants act on every row of the batch. Most
 * edits go through UpdateScheduleProperties, which skips null arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Services;
using Volo.Abp.Guids;
using Volo.Abp.Uow;
using MideMex.MidaLia.Operators;
using MideMex.MidaLia.SystemDictionaries.ScheduleCalendars;

namespace MideMex.MidaLia.BusinessDefinitions.ScheduleCalendars
{
    /// <summary>
    /// Every public operation carries UnitOfWork, so the deletes, inserts and updates of one call
    /// are committed together.
    /// </summary>
    public class ScheduleManager : DomainService, IScheduleManager
    {
        private readonly IRepository<Schedule, Guid> _scheduleRepository;
        private readonly IRepository<UserCalendar, Guid> _userCalendarRepository;
        private readonly IGuidGenerator _guidGenerator;

        public ScheduleManager(
            IRepository<Schedule, Guid> scheduleRepository,
            IRepository<UserCalendar, Guid> userCalendarRepository,
            IGuidGenerator guidGenerator)
        {
            _scheduleRepository = scheduleRepository;
            _userCalendarRepository = userCalendarRepository;
            _guidGenerator = guidGenerator;
        }

        #region 创建日程

        /// <summary>
        /// 创建日程（自动批次ID）
        /// </summary>
        [UnitOfWork]
        public async Task<Schedule> CreateScheduleAsync(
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
            int? beForeStartMinutes = null)
        {
            // 验证日历存在
            var userCalendar = await _userCalendarRepository.GetAsync(userCalendarId);
            if (userCalendar == null)
                throw new ArgumentException("用户日历不存在");



            // 验证日期范围
            if (startDate > endDate)
                throw new ArgumentException("开始日期不能晚于结束日期");

            // 验证时间范围
            if (!isFullDay)
            {
                // Times are required only for schedules that are not full-day, and full-day
                // schedules store whatever times were passed, including null.
                if (startTime == null || endTime == null)
                    throw new ArgumentException("非全天日程必须指定开始和结束时间");

                // The order check applies only within a single day. Across days, an evening start
                // and a morning end, such as 22:00 to 08:00, are accepted.
                if (startDate == endDate && startTime > endTime)
                    throw new ArgumentException("开始时间不能晚于结束时间");
            }

            // 创建批次ID（每个日程独立批次）
            var batchId = _guidGenerator.Create();

            // A fresh BatchId starts a new group. Later splits copy it onto every piece, so the
            // batch operations can still find them all.
            var schedule = new Schedule
            {
                UserCalendarId = userCalendarId,
                BatchId = batchId,
                Title = title,
                StartDate = startDate,
                EndDate = endDate,
                RepetitiveMethod = repetitiveMethod,
                Participants = participants,
                StartTime = startTime,
                EndTime = endTime,
                IsFullDay = isFullDay,
                Description = description,
                RemindTime = remindTime,
                BeForeStartMinutes = beForeStartMinutes,
            };

            return await _scheduleRepository.InsertAsync(schedule);
        }
        #endregion

        #region 修改日程


        /// <summary>
        /// 修改单个日期实例（分裂日程）
        /// </summary>
        [UnitOfWork]
        public async Task<Schedule> ModifySingleDateAsync(
            Guid scheduleId,
            DateOnly targetDate,
           string title,
            TimeOnly? startTime,
            TimeOnly? endTime,
            bool isFullDay,
            SysOperator participants,
            string description,
            TimeOnly? remindTime,
            int? beForeStartMinutes)
        {
            // GetAsync throws if no schedule has this id, so the rest of the method can assume it
            // exists.
            var originalSchedule = await _scheduleRepository.GetAsync(scheduleId);

            // 验证日期在日程范围内
            if (targetDate < originalSchedule.StartDate || targetDate > originalSchedule.EndDate)
                throw new ArgumentException("目标日期不在当前日程范围内");

            // 如果是单日日程，直接修改
            if (originalSchedule.StartDate == originalSchedule.EndDate)
            {
                // A single-day schedule is edited in place through UpdateScheduleProperties, so
                // null times and an empty title keep the stored values. The split path below
                // writes the arguments as given instead.
                UpdateScheduleProperties(originalSchedule, title, startTime, endTime, isFullDay, participants, description, remindTime, beForeStartMinutes);
                return await _scheduleRepository.UpdateAsync(originalSchedule);
            }

            // 分裂日程
            var batchId = originalSchedule.BatchId;
            // Split example: the original covers days 10 to 14 and targetDate is 12. The before
            // piece covers 10 to 11 with the old values, the edited piece covers 12 alone with the
            // new values, and the after piece covers 13 to 14, all with the same BatchId. With
            // targetDate 10 there is no before piece, and with 14 there is no after piece.
            var newSchedules = new List<Schedule>();

            // 前段日程（如果有）
            if (targetDate > originalSchedule.StartDate)
            {
                var preSchedule = new Schedule
                {
                    UserCalendarId = originalSchedule.UserCalendarId,
                    BatchId = batchId,
                    Title = originalSchedule.Title,
                    StartDate = originalSchedule.StartDate,
                    EndDate = targetDate.AddDays(-1),
                    RepetitiveMethod = originalSchedule.RepetitiveMethod,
                    Participants = originalSchedule.Participants,
                    StartTime = originalSchedule.StartTime,
                    EndTime = originalSchedule.EndTime,
                    IsFullDay = originalSchedule.IsFullDay,
                    Description = originalSchedule.Description,
                    RemindTime = originalSchedule.RemindTime,
                    BeForeStartMinutes = originalSchedule.BeForeStartMinutes,
                };
                newSchedules.Add(preSchedule);
            }

            // 修改的单日日程
            var modifiedSchedule = new Schedule
            {
                UserCalendarId = originalSchedule.UserCalendarId,
                BatchId = batchId,
                Title = title,
                StartDate = targetDate,
                EndDate = targetDate,
                RepetitiveMethod = RepetitiveMethod.NoRepetitive,
                Participants = participants,
                StartTime = startTime,
                EndTime = endTime,
                IsFullDay = isFullDay,
                Description = description,
                RemindTime = remindTime,
                BeForeStartMinutes = beForeStartMinutes,
            };
            // The edited day gets RepetitiveMethod NoRepetitive and takes the arguments verbatim,
            // so a null startTime leaves that day with no start time.
            newSchedules.Add(modifiedSchedule);


            // 后段日程（如果有）
            if (targetDate < originalSchedule.EndDate)
            {
                var postSchedule = new Schedule
                {
                    UserCalendarId = originalSchedule.UserCalendarId,
                    BatchId = batchId,
                    Title = originalSchedule.Title,
                    StartDate = targetDate.AddDays(1),
                    EndDate = originalSchedule.EndDate,
                    RepetitiveMethod = originalSchedule.RepetitiveMethod,
                    Participants = originalSchedule.Participants,
                    StartTime = originalSchedule.StartTime,
                    EndTime = originalSchedule.EndTime,
                    IsFullDay = originalSchedule.IsFullDay,
                    Description = originalSchedule.Description,
                    RemindTime = originalSchedule.RemindTime,
                    BeForeStartMinutes = originalSchedule.BeForeStartMinutes,
                };
                newSchedules.Add(postSchedule);
            }

            // 删除原日程
            await _scheduleRepository.DeleteAsync(originalSchedule);

            // 插入新日程
            await _scheduleRepository.InsertManyAsync(newSchedules);

            // The original row is deleted and the pieces are inserted in the same unit of work.
            // The value returned is the inserted one-day piece, not the original.
            return modifiedSchedule;
        }

        /// <summary>
        /// 修改从指定日期开始的所有日程（分裂日程）
        /// </summary>
        [UnitOfWork]
        public async Task<Schedule> ModifySingleDateAndFutureAsync(
            Guid scheduleId,
            DateOnly targetDate,
            string title,
            TimeOnly? startTime,
            TimeOnly? endTime,
            bool isFullDay,
            SysOperator participants,
            string description,
            TimeOnly? remindTime,
            int? beForeStartMinutes)
        {
            var originalSchedule = await _scheduleRepository.GetAsync(scheduleId);

            // 同批次中目标日期之后开始的日程一并修改
            var futureSchedules = await _scheduleRepository.GetListAsync(s => s.BatchId == originalSchedule.BatchId && s.StartDate > targetDate);
            // Later rows of the batch, meaning those starting after targetDate, get the new
            // values, and their dates stay as they are.
            foreach (var schedule in futureSchedules)
            {
                UpdateScheduleProperties(schedule, title, startTime, endTime, isFullDay, participants, description, remindTime, beForeStartMinutes);
            }
            await _scheduleRepository.UpdateManyAsync(futureSchedules);

            // 原日程在目标日期之前已结束，保持不变
            if (originalSchedule.EndDate < targetDate)
            {
                // An original that ended before targetDate is returned untouched; only the later
                // batch rows above were changed.
                return originalSchedule;
            }

            // 如果目标日期在日程范围内中间，需要分裂
            if (targetDate > originalSchedule.StartDate && targetDate <= originalSchedule.EndDate)
            {
                // 创建前段日程
                var preSchedule = new Schedule
                {
                    UserCalendarId = originalSchedule.UserCalendarId,
                    BatchId = originalSchedule.BatchId,
                    Title = originalSchedule.Title,
                    StartDate = originalSchedule.StartDate,
                    EndDate = targetDate.AddDays(-1), // targetDate之前的所有日程
                    RepetitiveMethod = originalSchedule.RepetitiveMethod,
                    Participants = originalSchedule.Participants,
                    StartTime = originalSchedule.StartTime,
                    EndTime = originalSchedule.EndTime,
                    IsFullDay = originalSchedule.IsFullDay,
                    Description = originalSchedule.Description,
                    RemindTime = originalSchedule.RemindTime,
                    BeForeStartMinutes = originalSchedule.BeForeStartMinutes,
                };

                // 保存前段日程
                await _scheduleRepository.InsertAsync(preSchedule);

                // 修改原日程为从targetDate开始
                originalSchedule.StartDate = targetDate;
            }

            // 更新日程属性
            UpdateScheduleProperties(originalSchedule, title, startTime, endTime, isFullDay, participants, description, remindTime, beForeStartMinutes);

            // Example: the original covers days 10 to 14 and targetDate is 12, so a copy for 10 to
            // 11 is inserted and the original becomes 12 to 14 with the new values. When
            // targetDate is on or before the original's StartDate, no copy is made and the whole
            // original takes the new values. Null arguments keep the stored values here.
            return await _scheduleRepository.UpdateAsync(originalSchedule);
        }


        /// <summary>
        /// 修改持续时间内的所有记录（相同的BatchId）
        /// </summary>
        [UnitOfWork]
        public async Task ModifyAllByBatchIdAsync(
            Guid batchId,
            string title,
            TimeOnly? startTime,
            TimeOnly? endTime,
            bool isFullDay,
            SysOperator participants,
            string description,
            TimeOnly? remindTime,
            int? beForeStartMinutes)
        {
            var schedules = await _scheduleRepository.GetListAsync(s => s.BatchId == batchId);
            // An unknown or empty batch ends here with nothing changed.
            if (!schedules.Any())
                return;

            // 批量更新所有相关日程
            foreach (var schedule in schedules)
            {
                UpdateScheduleProperties(schedule, title, startTime, endTime, isFullDay, participants, description, remindTime, beForeStartMinutes);
            }

            // Only the descriptive fields change, and each row keeps its dates and BatchId.
            await _scheduleRepository.UpdateManyAsync(schedules);
        }
        #endregion

        #region 删除日程


        /// <summary>
        /// 删除单个日期实例（分裂日程）
        /// </summary>
        [UnitOfWork]
        public async Task DeleteSingleDateAsync(Guid scheduleId, DateOnly targetDate)
        {
            var originalSchedule = await _scheduleRepository.GetAsync(scheduleId);

            // 验证日期在日程范围内
            if (targetDate < originalSchedule.StartDate || targetDate > originalSchedule.EndDate)
                throw new ArgumentException("目标日期不在当前日程范围内");

            // 如果是单日日程，直接删除
            if (originalSchedule.StartDate == originalSchedule.EndDate)
            {
                // A one-day schedule is removed outright with no split.
                await _scheduleRepository.DeleteAsync(originalSchedule);
                return;
            }

            // 准备新日程数据
            var newSchedules = new List<Schedule>();

            // 前段日程（如果有）
            if (targetDate > originalSchedule.StartDate)
            {
                var preSchedule = new Schedule
                {
                    UserCalendarId = originalSchedule.UserCalendarId,
                    BatchId = originalSchedule.BatchId,
                    Title = originalSchedule.Title,
                    StartDate = originalSchedule.StartDate,
                    EndDate = targetDate.AddDays(-1),
                    RepetitiveMethod = originalSchedule.RepetitiveMethod,
                    Participants = originalSchedule.Participants,
                    StartTime = originalSchedule.StartTime,
                    EndTime = originalSchedule.EndTime,
                    IsFullDay = originalSchedule.IsFullDay,
                    Description = originalSchedule.Description,
                    RemindTime = originalSchedule.RemindTime,
                    BeForeStartMinutes = originalSchedule.BeForeStartMinutes,
                };
                newSchedules.Add(preSchedule);
            }

            // 后段日程（如果有）
            if (targetDate < originalSchedule.EndDate)
            {
                var postSchedule = new Schedule
                {
                    UserCalendarId = originalSchedule.UserCalendarId,
                    BatchId = originalSchedule.BatchId,
                    Title = originalSchedule.Title,
                    StartDate = targetDate.AddDays(1),
                    EndDate = originalSchedule.EndDate,
                    RepetitiveMethod = originalSchedule.RepetitiveMethod,
                    Participants = originalSchedule.Participants,
                    StartTime = originalSchedule.StartTime,
                    EndTime = originalSchedule.EndTime,
                    IsFullDay = originalSchedule.IsFullDay,
                    Description = originalSchedule.Description,
                    RemindTime = originalSchedule.RemindTime,
                    BeForeStartMinutes = originalSchedule.BeForeStartMinutes,
                };
                newSchedules.Add(postSchedule);
            }

            // 删除原日程
            await _scheduleRepository.DeleteAsync(originalSchedule);

            // 如果有需要保留的日程部分，创建新日程
            if (newSchedules.Any())
            {
                // Example: the original covers days 10 to 14 and day 12 is deleted, so the
                // original is replaced by 10 to 11 and 13 to 14 in the same batch. Deleting day 10
                // leaves only 11 to 14.
                await _scheduleRepository.InsertManyAsync(newSchedules);
            }
        }

        /// <summary>
        /// 删除单次日程以及以后的（分裂日程）
        /// </summary>
        [UnitOfWork]
        public async Task DeleteCurrentAndFutureAsync(Guid scheduleId, DateOnly targetDate)
        {
            // Batch rows starting after targetDate are removed first, then the original is cut
            // back to the days before targetDate. Example: for an original covering days 10 to 14
            // with targetDate 12, a new row for 10 to 11 is inserted and the original is deleted.
            // With targetDate on or before day 10, the whole original is deleted and nothing is
            // kept.
            var originalSchedule = await _scheduleRepository.GetAsync(scheduleId);

            // 删除同批次中目标日期之后开始的日程
            await _scheduleRepository.DeleteAsync(s => s.BatchId == originalSchedule.BatchId && s.StartDate > targetDate);

            // 原日程在目标日期之前已结束，保留
            if (originalSchedule.EndDate < targetDate)
            {
                // An original ending before targetDate keeps all its days; only the later batch
                // rows were removed.
                return;
            }
            // 如果目标日期在日程范围内中间，需要分裂
            if (targetDate > originalSchedule.StartDate && targetDate <= originalSchedule.EndDate)
            {
                // 创建前段日程
                var preSchedule = new Schedule
                {
                    UserCalendarId = originalSchedule.UserCalendarId,
                    BatchId = originalSchedule.BatchId,
                    Title = originalSchedule.Title,
                    StartDate = originalSchedule.StartDate,
                    EndDate = targetDate.AddDays(-1), // targetDate之前的所有日程
                    RepetitiveMethod = originalSchedule.RepetitiveMethod,
                    Participants = originalSchedule.Participants,
                    StartTime = originalSchedule.StartTime,
                    EndTime = originalSchedule.EndTime,
                    IsFullDay = originalSchedule.IsFullDay,
                    Description = originalSchedule.Description,
                    RemindTime = originalSchedule.RemindTime,
                    BeForeStartMinutes = originalSchedule.BeForeStartMinutes,
                };

                // 保存前段日程
                await _scheduleRepository.InsertAsync(preSchedule);
            }

            // 删除原日程
            await _scheduleRepository.DeleteAsync(originalSchedule);
        }

        /// <summary>
        /// 删除持续时间内的所有记录（相同的BatchId）
        /// </summary>
        [UnitOfWork]
        public async Task DeleteAllByBatchIdAsync(Guid batchId)
        {
            // 删除所有随同BatchId的日程记录
            await _scheduleRepository.DeleteAsync(s => s.BatchId == batchId);
        }

        #endregion
        /// <summary>
        /// Applies only the values supplied. Null leaves a field unchanged, a title is also kept
        /// when it is empty, but an empty description is still written. Example: startTime null
        /// with endTime 18:00 changes only EndTime. The public callers always pass isFullDay, so
        /// IsFullDay is always overwritten, and no caller can clear a time, reminder or description
        /// back to null through this method.
        /// </summary>
        private void UpdateScheduleProperties(Schedule schedule, string? title = null, TimeOnly? startTime = null,
            TimeOnly? endTime = null, bool? isFullDay = null, SysOperator? participants = null,
            string? description = null, TimeOnly? remindTime = null, int? beForeStartMinutes = null)
        {
            if (!string.IsNullOrEmpty(title))
                schedule.Title = title;

            if (startTime.HasValue)
                schedule.StartTime = startTime;

            if (endTime.HasValue)
                schedule.EndTime = endTime;

            if (isFullDay.HasValue)
                schedule.IsFullDay = isFullDay.Value;

            if (participants != null)
                schedule.Participants = participants;

            if (description != null)
                schedule.Description = description;

            if (remindTime.HasValue)
                schedule.RemindTime = remindTime;

            if (beForeStartMinutes.HasValue)
                schedule.BeForeStartMinutes = beForeStartMinutes;
        }
    }
}
