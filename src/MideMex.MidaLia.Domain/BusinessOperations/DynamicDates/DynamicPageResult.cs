using MideMex.MidaLia.BusinessDatas;

namespace MideMex.MidaLia.BusinessOperations.DynamicDates;

/// <summary>
/// 动态数据分页结果
/// </summary>
public class DynamicPageResult
{
    /// <summary>
    /// 总数
    /// </summary>
    public int TotalCount { get; set; }
    /// <summary>
    /// 数据项
    /// </summary>
    public List<DynamicData> DataItems { get; set; } = [];
}
