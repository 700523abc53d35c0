using MideMex.MidaLia.SystemDictionaries.WorkFlows;

namespace MideMex.MidaLia.BusinessDefinitions.WorkFlows;

/// <summary>
/// 流程状态
/// </summary>
public class WorkFlowStatus: Volo.Abp.Domain.Entities.Entity<Guid>
{
    /// <summary>
    /// 标题
    /// </summary>
    public required string Title {  get; set; }

    /// <summary>
    /// 编码
    /// </summary>
    public required string Code { get; set; }

    /// <summary>
    /// 数据类型
    /// </summary>
    public DataType DataType { get; set; }

    /// <summary>
    /// 默认值
    /// </summary>
    public string? DefaultValue { get; set; }
}
