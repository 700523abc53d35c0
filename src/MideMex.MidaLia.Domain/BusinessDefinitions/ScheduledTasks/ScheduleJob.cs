namespace MideMex.MidaLia.BusinessDefinitions.ScheduledTasks;

/// <summary>
/// 计划任务
/// </summary>
public class ScheduleJob
{
}
