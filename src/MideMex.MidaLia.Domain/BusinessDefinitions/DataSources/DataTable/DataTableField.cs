using System;
using System.ComponentModel;
using Volo.Abp.Domain.Entities.Auditing;
using MideMex.MidaLia.SystemDictionaries.DataSourceDefinitions;

namespace MideMex.MidaLia.BusinessDefinitions.DataSources.DataTable;

/// <summary>
/// Its own aggregate root. It holds no reference to a table; DataTableFieldEto carries
/// DataTableDefinitionId, DataSourceMethod, ControlType and IsForeignKey, which this entity lacks.
/// FirstLength and SecondLength are nullable, so null means no length given.
/// </summary>
public class DataTableField
             : FullAuditedAggregateRoot<Guid>
{
    /// <summary>
    /// 字段名字
    /// </summary>
    public required string Title { get; set; }
    /// <summary>
    /// 字段代码
    /// </summary>
    public required string Code { get; set; }
    /// <summary>
    /// 表字段类型
    /// </summary>
    public TableFieldType TableFieldType { get; set; }
    /// <summary>
    /// 字段数据唯一性
    /// </summary>
    public bool IsUniqueValue { get; set; }
    /// <summary>
    /// 字段取值方式
    /// </summary>
    public ValueTakingType ValueTakingType { get; set; }
    /// <summary>
    /// 默认值
    /// </summary>
    public string? DefaultValue { get; set; }

    /// <summary>
    /// 字段描述 
    /// </summary>
    public string? Describe { get; set; }
    /// <summary>
    /// 第一位长度
    /// </summary>
    public int? FirstLength { get; set; }
    /// <summary>
    /// 小数位长度
    /// </summary>
    public int? SecondLength { get; set; }
    /// <summary>
    /// 是否为系统字段
    /// </summary>
    public bool IsSystemField { get; set; }= false;
    /// <summary>
    /// 排序
    /// </summary>
    public int SortNo { get; set; }
}
