using System;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;
using MideMex.MidaLia.SystemDictionaries.Notifications;

namespace MideMex.MidaLia.BusinessDefinitions.Notifications
{
    /// <summary>
    /// 通知内容
    /// </summary>
    public class Notification : AuditedAggregateRoot<Guid>, IMultiTenant
    {
        /// <summary>
        /// 主题
        /// </summary>
        public string? Subject { get; set; }

        /// <summary>
        /// 副标题
        /// </summary>
        public string? SubTitle { get; set; }

        /// <summary>
        /// 消息的发送人
        /// </summary>
        public Guid? SenderId { get; set; }

        /// <summary>
        /// 接收人，多个接收人用逗号分隔
        /// </summary>
        public string? Receivers { get; set; }

        /// <summary>
        /// 消息内容
        /// </summary> 
        public string? Details { get; set; }

        /// <summary>
        /// 通知类型
        /// </summary>
        public NotificationType NotificationType { get; set; }

        /// <summary>
        /// 跳转URL
        /// </summary>
        public string? Url { get; set; }

        /// <summary>
        /// 已发送
        /// </summary>
        public bool IsSend { get; set; }

        /// <summary>
        /// 模版Id
        /// </summary>
        public Guid TemplateId { get; set; }


        /// <summary>
        /// 租户id
        /// </summary>
        public Guid? TenantId { get; set; }
    }
}
