using System;
using System.ComponentModel;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;
using MideMex.MidaLia.Conditions;

namespace MideMex.MidaLia.BusinessDefinitions.DataInteractionCenters;

/// <summary>
/// 内部系统
/// </summary>
public class InternalSystem : FullAuditedEntity<Guid>, IMultiTenant
{
    /// <summary>
    /// 标题
    /// </summary>
    public required string Title { get; set; }
    /// <summary>
    /// 是否启用签名
    /// </summary>
    public bool IsEnableSignature { get; set; } = false;
    /// <summary>
    /// 共享密钥
    /// </summary>
    public string? SecretKey { get; set; }
    /// <summary>
    /// 描述
    /// </summary>
    public string? Description { get; set; }
    /// <summary>
    /// 租户区分
    /// </summary>
    public Guid? TenantId { get; set; }
    /// <summary>
    /// 应用模块学说
    /// </summary>
    public Guid? AppModuleId { get; set; }
}
