using System;
using System.Threading.Tasks;
using MideMex.MidaLia.BusinessDefinitions.Notifications;
using MideMex.MidaLia.SystemDictionaries.Notifications;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.DependencyInjection;

namespace MideMex.MidaLia.BusinessBase.Composites;

/// <summary>
/// 内部通知发送器接口
/// </summary>
public interface IInternalNotificationSender
{
    /// <summary>
    /// 发送通知
    /// </summary>
    /// <param name="notificationId">通知ID</param>
    Task SendAsync(Guid notificationId);
}
