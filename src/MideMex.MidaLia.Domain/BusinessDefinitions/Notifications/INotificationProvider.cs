/*
 * Contract for one delivery channel: each provider reports its channel type and sends a stored
 * notification by its ID, returning a boolean result.
 */
using System;
using System.Threading.Tasks;
using MideMex.MidaLia.SystemDictionaries.Notifications;

namespace MideMex.MidaLia.BusinessDefinitions.Notifications;

public interface INotificationProvider
{
    /// <summary>
    /// 提供这个类型的提供器类型
    /// </summary>
    NotificationProviderType ProviderType { get; }
    
    
    /// <summary>
    /// 发送通知(为了兼容定时通知，只传入通知ID，可能会有额外的数据库查询开销)
    /// </summary>
    Task<bool> SendAsync(Guid notificationId);
}
