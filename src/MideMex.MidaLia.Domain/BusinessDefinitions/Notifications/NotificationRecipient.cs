using System;
using Volo.Abp.Domain.Entities;

namespace MideMex.MidaLia.BusinessDefinitions.Notifications
{
    /// <summary>
    /// 通知接收人
    /// </summary>
    public class NotificationRecipient: Entity<Guid>
    {
        /// <summary>
        /// 外键关联查询通知主表
        /// </summary>
        public Guid NotificationId { get; set; }

        /// <summary>
        /// 接收人ID
        /// </summary>
        public Guid UserId { get; set; }

        /// <summary>
        /// 是否已读
        /// </summary>
        public bool IsRead { get; set; }

        /// <summary>
        /// 阅读时间
        /// </summary>
        public DateTime? ReadTime { get; set; }
    }
}
