/*
 * Implements the internal sender by loading a stored notification, setting its sent flag and
 * saving it immediately; no message is dispatched here.
 */
using System;
using System.Threading.Tasks;
using MideMex.MidaLia.BusinessDefinitions.Notifications;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories;

namespace MideMex.MidaLia.BusinessBase.Composites;

/// <summary>
/// 内部通知发送器：站内消息的接收人已随通知保存，发送即把已保存的通知标记为已发送
/// </summary>
public class InternalNotificationSender(IRepository<Notification, Guid> notificationRepository)
    : IInternalNotificationSender, ITransientDependency
{
    public async Task SendAsync(Guid notificationId)
    {
        // ABP's GetAsync throws for an unknown ID, so no update happens then.
        var notification = await notificationRepository.GetAsync(notificationId);
        notification.IsSend = true;
        await notificationRepository.UpdateAsync(notification, autoSave: true);
    }
}
