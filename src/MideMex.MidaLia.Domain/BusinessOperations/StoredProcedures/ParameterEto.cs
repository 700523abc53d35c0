using MideMex.MidaLia.SystemDictionaries.DataSourceDefinitions;

namespace MideMex.MidaLia.BusinessOperations.StoredProcedures;

/// <summary>
/// 存储过程参数eto
/// </summary>
public class ParameterEto
{
    /// <summary>
    /// 参数英文代码（键）
    /// </summary>
    public required string Code { get; set; }

    /// <summary>
    /// 参数类型
    /// </summary>
    public required TableFieldType DataType { get; set; }

    /// <summary>
    /// 参数值
    /// </summary>
    public object? Value { get; set; }

    /// <summary>
    /// 是否输出
    /// </summary>
    public bool IsOutPut { get; set; }

    /// <summary>
    /// 排序号
    /// </summary>
    public int SortNo { get; set; } // 用于保持参数顺序
}
