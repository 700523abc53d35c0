using System;
using System.ComponentModel;
using Volo.Abp.Domain.Entities.Events.Distributed;
using Volo.Abp.EventBus;
using MideMex.MidaLia.SystemDictionaries.Controls;
using MideMex.MidaLia.SystemDictionaries.DataSourceDefinitions;

namespace MideMex.MidaLia.BusinessDefinitions.DataSources.DataTable;

/// <summary>
/// Fixed event-bus name, separate from the class name. Instances are also sent nested in
/// DataTableDefinitionEto.DataTableFields. Title and Code default to an empty string rather than
/// null. DataSourceId is null when the field has no linked source.
/// </summary>
[EventName("MideMex.MidaLia.DataTableField")]
public class DataTableFieldEto
    : EntityEto<Guid>
{
    /// <summary>
    /// 字段名字
    /// </summary>
    public string Title { get; set; } = string.Empty;
    /// <summary>
    /// 字段代码
    /// </summary>
    public string Code { get; set; } = string.Empty;
    /// <summary>
    /// 表字段类型
    /// </summary>
    public TableFieldType TableFieldType { get; set; }
    /// <summary>
    /// 字段数据来源方式
    /// </summary>
    public DataSourceMethod DataSourceMethod { get; set; }
    /// <summary>
    /// 字段数据来源
    /// </summary>
    public Guid? DataSourceId { get; set; }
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
    /// 控件类型
    /// </summary>
    public ControlType ControlType { get; set; }
    /// <summary>
    /// 是否为外键
    /// </summary>
    public bool IsForeignKey { get; set; }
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
    public bool IsSystemField { get; set; }
    /// <summary>
    /// 排序
    /// </summary>
    public int SortNo { get; set; }

    /// <summary>
    /// Id of the owning table, so a field event still names its table when it arrives on its own.
    /// </summary>
    public Guid DataTableDefinitionId { get; set; }
}
