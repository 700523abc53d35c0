using System.ComponentModel;

namespace MideMex.MidaLia.SystemDictionaries.ScheduleCalendars;

/// <summary>
/// 日历权限类型
/// </summary>
[Description("日历权限类型")]
public enum CalendarPermissionType
{
}
