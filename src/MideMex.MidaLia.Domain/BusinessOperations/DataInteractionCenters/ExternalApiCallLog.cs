using System.ComponentModel;
using Volo.Abp.Domain.Entities.Auditing;

namespace MideMex.MidaLia.BusinessOperations.DataInteractionCenters;

/// <summary>
///     外部接口调用日志
/// </summary>
[Description("外部接口调用日志")]
public class ExternalApiCallLog : FullAuditedEntity<Guid>
{
    /// <summary>
    ///     对外接口Id
    /// </summary>
    public Guid ExternalApiId { get; set; }

    /// <summary>
    ///     对外接口系统Id
    /// </summary>
    public Guid? ExternalSystemId { get; set; }

    /// <summary>
    ///     请求Url
    /// </summary>
    public string RequestUrl { get; set; }

    /// <summary>
    ///     请求头
    /// </summary>
    public string? RequestHeaders { get; set; }
    /// <summary>
    ///  请求Cookie
    /// </summary>
    public string? RequestCookies { get; set; }

    /// <summary>
    ///     请求体
    /// </summary>
    public string? RequestBody { get; set; }

    /// <summary>
    ///     响应头
    /// </summary>
    public string? ResponseHeaders { get; set; }

    /// <summary>
    ///     响应体
    /// </summary>
    public string? ResponseBody { get; set; }

    /// <summary>
    ///     HTTP状态码
    /// </summary>
    public int StatusCode { get; set; }

    /// <summary>
    ///     是否成功
    /// </summary>
    public bool IsSuccess { get; set; }

    /// <summary>
    ///     错误信息
    /// </summary>
    public string? ErrorMessage { get; set; }

    /// <summary>
    ///     重试次数
    /// </summary>
    public int RetryCount { get; set; }

    /// <summary>
    ///     调用耗时
    /// </summary>
    public TimeSpan Duration { get; set; }

    /// <summary>
    ///     提取的变量（JSON格式）
    /// </summary>
    public Dictionary<string, string>? ExtractedVariables { get; set; }

    /// <summary>
    ///     是否在重试时刷新了凭证
    /// </summary>
    public bool WasRefreshed { get; set; }
}
