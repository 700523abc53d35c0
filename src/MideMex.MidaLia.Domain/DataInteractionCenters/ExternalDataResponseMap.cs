using System;
using System.Collections.Generic;
using MideMex.MidaLia.SystemDictionaries.DataSourceDefinitions;

namespace MideMex.MidaLia.DataInteractionCenters;

/// <summary>
/// 外部接口返回数据到数据表的映射
/// </summary>
public class ExternalDataResponseMap
{
    /// <summary>
    /// 数据所在的 JSON 路径
    /// </summary>
    public string? RootPath { get; set; }

    /// <summary>
    /// 目标数据表ID
    /// </summary>
    public Guid DataTableId { get; set; }

    /// <summary>
    /// 指向父级数据主键的外键字段
    /// </summary>
    public string? ParentForeignKeyField { get; set; }

    /// <summary>
    /// 字段映射
    /// </summary>
    public List<DataResponseMap> DataResponseMaps { get; set; } = new();

    /// <summary>
    /// 子映射（一对多）
    /// </summary>
    public List<ExternalDataResponseMap>? SubExternalDataResponseMaps { get; set; }
}

/// <summary>
/// 字段映射
/// </summary>
public class DataResponseMap
{
    /// <summary>
    /// 取值方式
    /// </summary>
    public DateResponseMapType MapType { get; set; }

    /// <summary>
    /// JSON 路径
    /// </summary>
    public string? JsonPath { get; set; }

    /// <summary>
    /// 常量或默认值（系统函数）
    /// </summary>
    public string? DefaultValue { get; set; }

    /// <summary>
    /// 字段类型
    /// </summary>
    public TableFieldType TableFieldType { get; set; }

    /// <summary>
    /// 字段代码
    /// </summary>
    public required string FieldCode { get; set; }
}
