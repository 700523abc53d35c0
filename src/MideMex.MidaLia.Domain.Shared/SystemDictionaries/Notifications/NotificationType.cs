using System.ComponentModel;

namespace MideMex.MidaLia.SystemDictionaries.Notifications;

/// <summary>
/// 通知类型
/// </summary>
[Description("通知类型")]
public enum NotificationType
{
}
