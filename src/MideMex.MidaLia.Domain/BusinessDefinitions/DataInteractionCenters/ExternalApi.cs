using System;
using System.Collections.Generic;
using System.ComponentModel;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;
using MideMex.MidaLia.Conditions;
using MideMex.MidaLia.DataInteractionCenters;

namespace MideMex.MidaLia.BusinessDefinitions.DataInteractionCenters;

/// <summary>
/// 外部接口表
/// </summary>
[Description("外部接口管理")]
public class ExternalApi : FullAuditedEntity<Guid>, IMultiTenant
{
    /// <summary>
    /// 接口名称
    /// </summary>
    public required string Name { get; set; }

    /// <summary>
    /// 接口地址
    /// </summary>
    public required string Path { get; set; }

    /// <summary>
    /// 接口类型（GET/POST/PUT/DELETE）
    /// </summary>
    public required RequestType HttpMethod { get; set; }

    /// <summary>
    /// 请求头
    /// </summary>
    public Dictionary<string, string> RequestHeaders { get; set; }

    /// <summary>
    /// 请求cookie
    /// </summary>
    public Dictionary<string, string> RequestCookies { get; set; }

    /// <summary>
    /// 请求体模板
    /// </summary>
    public string? RequestBody { get; set; }

    /// <summary>
    /// 外部系统标识
    /// </summary>
    public Guid ExternalSystemId { get; set; }

    /// <summary>
    /// 请求参数列表
    /// </summary>
    public List<DefinitionParameter> ApiParameters { get; set; } = new();

    /// <summary>重试次数</summary>
    public int MaxRetries { get; set; } = 2;

    /// <summary>重试间隔（毫秒）</summary>
    public int RetryIntervalMs { get; set; } = 1000;

    /// <summary>成功下标</summary>
    public Dictionary<string, object>? SuccessCheck { get; set; }

    /// <summary>响应提取字段</summary>
    public Dictionary<string, string>? ResponseExtractions { get; set; }

    /// <summary>返回字段解析</summary>
    public List<ExternalDataResponseMap>? ExternalDataResponseMaps { get; set; }
    /// <summary>
    /// 租户区分
    /// </summary>
    public Guid? TenantId { get; set; }
    /// <summary>
    /// 应用模块学说
    /// </summary>
    public Guid? AppModuleId { get; set; }
}
