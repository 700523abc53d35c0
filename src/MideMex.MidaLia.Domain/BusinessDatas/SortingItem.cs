using MideMex.MidaLia.SystemDictionaries.BusinessDatas;

namespace MideMex.MidaLia.BusinessDatas;

/// <summary>
/// 排序项
/// </summary>
public class SortingItem
{
    /// <summary>
    /// 排序字段代码
    /// </summary>
    public required string Code { get; set; }

    /// <summary>
    /// 排序方式
    /// </summary>
    public SortType SortType { get; set; }

    /// <summary>
    /// 顺序号
    /// </summary>
    public int SortNo { get; set; }
}
