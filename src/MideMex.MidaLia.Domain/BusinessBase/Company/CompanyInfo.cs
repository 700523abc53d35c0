using System;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;
namespace MideMex.MidaLia.BusinessBase.Company;

/// <summary>
/// 公司基础实体，也可以称为租户数据,但是一般情况下一个租户对应一个公司，所以将公司和租户视为一体
/// </summary>
public class CompanyInfo: FullAuditedAggregateRoot<Guid>,IMultiTenant
{
    /// <summary>
    /// 公司法定名
    /// </summary>
    public string LegalName { get; set; } // 公司注册全称

    /// <summary>
    /// 公司展示名
    /// </summary>
    public string DisplayName { get; set; }// 对外展示名称

    // 地址信息
    /// <summary>
    /// 公司注册地址
    /// </summary>
    public string RegisteredAddress { get; set; } // 法定注册地址
    /// <summary>
    /// 公司实例地址
    /// </summary>
    public string OperationalAddress { get; set; } // 实际办公地址

    // 法律文件
    /// <summary>
    /// 公司社会信保码
    /// </summary>
    public string UnifiedSocialCreditCode { get; set; } // 统一社会信保码
    /// <summary>
    /// 公司税号
    /// </summary>
    public string? TaxRegistrationNumber { get; set; } // 税务登记号


    // 租户信息
    public string? Logo { get; set; }

    /// <summary>
    /// A null TenantId marks a host-level company; otherwise ABP's multi-tenant data filter limits
    /// queries for this row to the owning tenant.
    /// </summary>
    public Guid? TenantId { get; set; }
}
