using System;
using Volo.Abp.Domain.Entities.Auditing;

namespace MideMex.MidaLia.BusinessBase.Enclosures
{
    /// <summary>
    /// An attachment is tied to its owner only through AssociatedKey, with no navigation property.
    /// EnclosureSize is an int, so it cannot exceed 2,147,483,647.
    /// </summary>
    public class Enclosure : FullAuditedAggregateRoot<Guid>
    {

        /// <summary>
        /// 是否为Oss文件（需要下载的附件）
        /// </summary>
        public bool IsOssField { get; set; }

        /// <summary>
        /// 附件名称
        /// </summary>
        public string EnclosureName { get; set; }

        /// <summary>         
        /// 附件类型         
        /// </summary>   
        public string? EnclosureType { get; set; }

        /// <summary>         
        /// 附件大小         
        /// </summary>   
        public int EnclosureSize { get; set; }

        /// <summary>         
        /// 附件path         
        /// </summary>   
        public string EnclosurePath { get; set; }

        /// <summary>         
        /// 最小化时附件图片         
        /// </summary>   
        public string? MinEnclosurePath { get; set; }

        /// <summary>
        /// 附件附属主键
        /// </summary>
        public Guid AssociatedKey { get; set; }
    }
}
