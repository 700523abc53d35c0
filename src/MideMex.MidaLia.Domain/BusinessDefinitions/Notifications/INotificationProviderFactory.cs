using MideMex.MidaLia.SystemDictionaries.Notifications;

namespace MideMex.MidaLia.BusinessDefinitions.Notifications;

/// <summary>
/// 通知提供器工厂
/// </summary>
public interface INotificationProviderFactory
{
    /// <summary>
    /// 获取通知提供器
    /// </summary>
    INotificationProvider GetProvider(NotificationType type, string businessId);
}
