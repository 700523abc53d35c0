/*
 * Sort direction for query results, ascending or descending, with Chinese descriptions.
 */
using System.ComponentModel;

namespace MideMex.MidaLia.SystemDictionaries.BusinessDatas;

/// <summary>
/// 排序方式
/// </summary>
[Description("排序方式")]
public enum SortType
{
    [Description("升序")]
    ASC,

    [Description("降序")]
    DESC
}
