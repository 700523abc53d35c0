/*
 * Implementers expose an integer sort number that callers can read and assign.
 */
namespace MideMex.MidaLia.SystemBase;

// 排序的实体接口
public interface ISortEntity
{
    int SortNo { get; set; } // 排序号
}
