/*
 * Persists a named print layout for a page as an audited, tenant-scoped aggregate, with the sheet
 * structure kept as one optional string. PrintStruct pairs a RenderType with a business token
 * string.
 */
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;
using MideMex.MidaLia.BusinessDefinitions.ApplicationModules;
using MideMex.MidaLia.Print;

namespace MideMex.MidaLia.BusinessDefinitions.PrintDefinitions
{
    /// <summary>
    /// FullAuditedAggregateRoot adds creation, modification and soft-delete audit fields. TenantId
    /// is nullable, and in ABP a null tenant means the host side.
    /// </summary>
    public class PrintDefinition : FullAuditedAggregateRoot<Guid>, IMultiTenant, IMustHaveAppModule
    {

        /// <summary>
        /// 所属的页面定义
        /// </summary>
        public required Guid PageId { get; set; }
        /// <summary>
        /// 打印定义名称
        /// </summary>
        public required string Title { get; set; }
        /// <summary>
        /// 打印的定义 Sheet结构
        /// </summary>
        public string? SheetDefinitions { get; set; }
        /// <summary>
        /// 多租户FId
        /// </summary>
        public Guid? TenantId { get; set; }
        public Guid AppModuleId { get; set; }

    }


    public class PrintStruct
    {
        /// <summary>
        /// 渲染类型
        /// </summary>
        public RenderType RenderType { get; set; }
        /// <summary>
        /// value=DataToken
        /// </summary>
        public string BusinessToken { get; set; }
    }
}
