using Volo.Abp.Domain.Entities;
using MideMex.MidaLia.SystemDictionaries.DataSourceDefinitions;

namespace MideMex.MidaLia.Conditions;

/// <summary>
/// 参数
/// </summary>
public class DefinitionParameter:Entity<Guid>
{
    /// <summary>
    /// 参数标题
    /// </summary>
    public required string Title { get; set; }

    /// <summary>
    /// 参数名
    /// </summary>
    public required string Code { get; set; }

    /// <summary>
    /// 数据类型
    /// </summary>
    public required TableFieldType ParameterType { get; set; }

    /// <summary>
    /// 取值方式
    /// </summary>
    public ValueTakingType ValueTakingType { get; set; }

    /// <summary>
    /// 默认值
    /// </summary>
    public string? DefaultValue { get; set; }

    /// <summary>
    /// 是否输出参数
    /// </summary>
    public bool IsOutPut { get; set; }

    /// <summary>
    /// 序号
    /// </summary>
    public int SortNo { get; set; }
}
