/*
 * Notification channels. System is the single channel defined.
 */
using System.ComponentModel;

namespace MideMex.MidaLia.SystemDictionaries.Notifications;

/// <summary>
/// 通知渠道
/// </summary>
[Description("通知渠道")]
public enum NotificationProviderType
{
    [Description("系统")]
    System
}
