using System.Threading.Tasks;

namespace MideMex.MidaLia.BusinessDefinitions.ScheduledTasks;

/// <summary>
/// After changing a trigger use RescheduleJobAsync, which re-plans the job and persists it.
/// </summary>
public interface IJobScheduler
{
    /// <summary>
    /// 计划任务
    /// </summary>
    Task ScheduleJobAsync(ScheduleJob job);

    /// <summary>
    /// 停止任务
    /// </summary>
    Task UnScheduleJobAsync(ScheduleJob job);

    /// <summary>
    /// 重新计划并持久化，解决部分属性无法确定写入的问题（触发器更改）
    /// </summary>
    Task RescheduleJobAsync(ScheduleJob job);

    /// <summary>
    /// 仅执行一次
    /// </summary>
    Task TriggerJobNowAsync(ScheduleJob job);
}
