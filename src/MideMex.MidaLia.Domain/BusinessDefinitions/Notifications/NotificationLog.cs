using System;
using Volo.Abp.Domain.Entities;

namespace MideMex.MidaLia.BusinessDefinitions.Notifications
{
    /// <summary>
    /// Send record of one notification on one provider channel. SendTime and Response describe the
    /// latest attempt, and RetryCount counts the repeats.
    /// </summary>
    public class NotificationLog: Entity<Guid>
    {
        /// <summary>
        /// 通知ID
        /// </summary>
        public Guid NotificationId { get; set; }

        /// <summary>
        /// 渠道类型
        /// </summary>
        public string ProviderType { get; set; }

        /// <summary>
        /// 最近发送时间
        /// </summary>
        public DateTime SendTime { get; set; }

        /// <summary>
        /// 发送状态
        /// </summary>
        public bool IsSuccess { get; set; }

        /// <summary>
        /// 最新发送时间响应内容
        /// </summary>
        public string Response { get; set; }

        /// <summary>
        /// 重试次数
        /// </summary>
        public int RetryCount { get; set; }
    }
}
