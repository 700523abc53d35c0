/*
 * Saves a notification with one recipient row per listed user, then raises it on the local event
 * bus. A second method marks one user's recipient row as read. ReadNotification finds that row by
 * the pair of notification Id and user Id that SendNotification writes.
 */
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Services;
using Volo.Abp.EventBus.Local;
using MideMex.MidaLia.BusinessOperations.BusinessDatas;
using MideMex.MidaLia.BusinessOperations.WorkFlowInstances;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MideMex.MidaLia.BusinessDefinitions.Notifications
{
    public class NotificationManager: DomainService
    {
        private readonly ILocalEventBus _localEventBus;
        private readonly IRepository<Notification, Guid> _notificationRepository;
        private readonly BusinessDataManager _businessDataManager;
        private readonly IRepository<NotificationRecipient, Guid> _notificationRecipientRepository;
        private readonly IRepository<NotificationTemplate, Guid> _notificationTemplateRepository;

        public NotificationManager(ILocalEventBus localEventBus,
            IRepository<Notification, Guid> notificationRepository,
            BusinessDataManager businessDataManager,
            IRepository<WorkFlowInstance, Guid> workFlowInstanceRepository,
            IRepository<NotificationTemplate, Guid> notificationTemplateRepository,
            IRepository<NotificationRecipient, Guid> notificationRecipientRepository)
        {
            _localEventBus = localEventBus;
            _notificationRepository = notificationRepository;
            _businessDataManager = businessDataManager;
            _notificationTemplateRepository = notificationTemplateRepository;
            _notificationRecipientRepository = notificationRecipientRepository;
        }

        /// <summary>
        /// Order matters here. The notification is saved first, and recipients are built from
        /// Receivers afterwards so each one carries notification.Id. The event is published only
        /// after both inserts. Receivers must be a comma-separated list of Guid strings, so two
        /// Guids separated by a comma give two unread recipient rows. An entry that is not a Guid
        /// makes new Guid throw.
        /// </summary>
        public async Task SendNotification(Notification notification)
        {
            await _notificationRepository.InsertAsync(notification, true);
            await _notificationRecipientRepository.InsertManyAsync(notification.Receivers.Split(",").Select(a => new NotificationRecipient { NotificationId = notification.Id, UserId = new Guid(a), IsRead = false }), true);
            await _localEventBus.PublishAsync(notification);
        }

        private async Task<Dictionary<string, object>> GetParameterValue(Guid templateId, Guid businessId)
        {
            var templateResult = await _notificationTemplateRepository.GetAsync(templateId);
            var instanceResult = new Dictionary<string, object>();
            return instanceResult;
        }

        /// <summary>
        /// Loads the one recipient row for this notification and user. ABP's GetAsync throws when
        /// no row matches. ReadTime uses the server's local time, and calling this again only
        /// overwrites ReadTime.
        /// </summary>
        public async Task ReadNotification(Guid id, Guid userId)
        {
            var result = await _notificationRecipientRepository.GetAsync(a => a.NotificationId == id && a.UserId == userId);
            result.IsRead = true;
            result.ReadTime = DateTime.Now;
            await _notificationRecipientRepository.UpdateAsync(result, true);
        }
    }
}
