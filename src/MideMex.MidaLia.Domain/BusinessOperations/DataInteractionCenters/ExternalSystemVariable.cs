/*
 * Stores one key/value pair for an external system, per tenant and fully audited, with an optional
 * expiry time and a persistence flag.
 */
using System;
using System.ComponentModel;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace MideMex.MidaLia.BusinessOperations.DataInteractionCenters;

[Description("外部系统变量存储")]
public class ExternalSystemVariable :
    FullAuditedEntity<Guid>, IMultiTenant
{
    // 关联属性
    public Guid ExternalSystemId { get; set; }
    public required string Key { get; set; }
    public required string Value { get; set; }
    public DateTime? ExpiresAt { get; set; }
    public bool IsPersistent { get; set; }
    public Guid? TenantId { get; set; }
    
    public ExternalSystemVariable() { }
}
