namespace MideMex.MidaLia.BusinessOperations.DataInteractionCenters;

/// <summary>
///     外部接口调用结果
/// </summary>
public class ExternalApiCallResult
{
    /// <summary>
    ///     是否成功
    /// </summary>
    public bool IsSuccess { get; set; }

    /// <summary>
    ///     响应体
    /// </summary>
    public string? ResponseBody { get; set; }

    /// <summary>
    ///     HTTP状态码
    /// </summary>
    public int StatusCode { get; set; }

    /// <summary>
    ///     提取的变量
    /// </summary>
    public Dictionary<string, object>? ExtractedVariables { get; set; }

    /// <summary>
    ///     日志记录
    /// </summary>
    public Guid? LogId { get; set; }

    /// <summary>
    ///     错误信息
    /// </summary>
    public string? ErrorMessage { get; set; }

    /// <summary>
    ///     是否刷新凭证
    /// </summary>
    public bool WasRefreshed { get; set; }

    /// <summary>
    ///     数据保存结果（用于数据库同步场景）
    /// </summary>
    public DataMappingResult? DataMappingResult { get; set; }
}
