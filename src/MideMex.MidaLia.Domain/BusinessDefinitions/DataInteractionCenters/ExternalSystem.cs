using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security.Cryptography;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;
using MideMex.MidaLia.DataInteractionCenters;

namespace MideMex.MidaLia.BusinessDefinitions.DataInteractionCenters;

/// <summary>
/// 外部系统定义
/// </summary>
[Description("外部系统管理")]
public class ExternalSystem : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    /// <summary>
    /// 系统名称
    /// </summary>
    public required string Name { get; set; }

    /// <summary>
    /// 描述
    /// </summary>
    public string? Description { get; set; }

    /// <summary>
    /// 系统基础URL
    /// </summary>
    public required string BaseUrl { get; set; }

    /// <summary>
    /// 认证类型
    /// </summary>
    public AuthenticationType AuthType { get; set; }

    /// <summary>
    /// 请求头
    /// </summary>
    public Dictionary<string, string> BaseRequestHeaders { get; set; }

    /// <summary>
    /// 请求cookie
    /// </summary>
    public Dictionary<string, string> BaseRequestCookies { get; set; }

    /// <summary>
    /// 认证接口标识
    /// </summary>
    public Guid? AuthExternalApiId { get; set; }

    /// <summary>
    /// 认证令牌有效期（分钟）
    /// </summary>
    public int? AuthValidityMinutes { get; set; } = 60;

    /// <summary>
    /// 认证令牌提前刷新时间（分钟）
    /// </summary>
    public int? RefreshBufferMinutes { get; set; } = 5;
    /// <summary>
    /// 租户区分
    /// </summary>
    public Guid? TenantId { get; set; }
    /// <summary>
    /// 应用模块学说
    /// </summary>
    public Guid? AppModuleId { get; set; }
}
