/*
 * Adapts the internal notification sender to the provider abstraction as the System provider type.
 * Sending forwards the notification id and reports true once the sender's call completes, so a
 * failing send surfaces as an exception, not as false.
 */
using System.Threading.Tasks;
using MideMex.MidaLia.BusinessDefinitions.Notifications;
using MideMex.MidaLia.SystemDictionaries.Notifications;
using System;
using Volo.Abp.DependencyInjection;

namespace MideMex.MidaLia.BusinessBase.Composites;

public class InternalNotificationProvider(IInternalNotificationSender notificationSender) : INotificationProvider,
    ISingletonDependency
{
    public  NotificationProviderType ProviderType => NotificationProviderType.System;

    public async Task<bool> SendAsync(Guid notificationId)
    {
        await notificationSender.SendAsync(notificationId);
        return true;
    }
}
