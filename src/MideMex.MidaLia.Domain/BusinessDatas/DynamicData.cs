using System;
using System.Collections.Generic;
using MideMex.MidaLia.SystemDictionaries.Controls;
using MideMex.MidaLia.SystemDictionaries.DataSourceDefinitions;

namespace MideMex.MidaLia.BusinessDatas;

/// <summary>
/// 动态数据：以字段代码为键的一行业务数据（子视图数据以 List&lt;DynamicData&gt; 存放），
/// 主键存于键 "Id"，数据状态存于键 "DataStatus"
/// </summary>
public class DynamicData : Dictionary<string, object?>
{
    private const string IdKey = "Id";
    private const string DataStatusKey = "DataStatus";

    /// <summary>
    /// 视图代码
    /// </summary>
    public string? ViewCode { get; set; }

    /// <summary>
    /// 取值（键不存在时为 null）或赋值
    /// </summary>
    public new object? this[string key]
    {
        get => TryGetValue(key, out var value) ? value : null;
        set => base[key] = value;
    }

    /// <summary>
    /// 按类型取值：数据库、JSON 或直接赋入的值都转换为 T，键不存在或值为空时为 default
    /// </summary>
    public T GetValue<T>(string key)
    {
        return DynamicValueConverter.To(this[key], typeof(T)) is T value ? value : default!;
    }

    /// <summary>
    /// 赋值
    /// </summary>
    public void SetValue<T>(string key, T value)
    {
        this[key] = value;
    }

    /// <summary>
    /// 主键，没有时为 null
    /// </summary>
    public Guid? GetId()
    {
        return GetValue<Guid?>(IdKey);
    }

    /// <summary>
    /// 是否有可用的主键
    /// </summary>
    public bool CheckId()
    {
        return GetId() is { } id && id != Guid.Empty;
    }

    /// <summary>
    /// 数据状态，未标记时为 <see cref="DataStatus.None"/>
    /// </summary>
    public DataStatus GetDataStatus()
    {
        return GetValue<DataStatus>(DataStatusKey);
    }

    /// <summary>
    /// 标记数据状态
    /// </summary>
    public void SetDataStatus(DataStatus dataStatus)
    {
        this[DataStatusKey] = dataStatus;
    }

    /// <summary>
    /// 取值并转换为字段类型对应的值（空值为 null）
    /// </summary>
    public object? GetObjectValue(string key, TableFieldType tableFieldType)
    {
        return DynamicValueConverter.To(this[key], DynamicValueConverter.ClrType(tableFieldType));
    }

    /// <summary>
    /// 把来源数据中控件代码的值按控件类型转换后写到字段代码下（来源中没有该控件时不写）
    /// </summary>
    public void SetDynamicData(ControlType controlType, string fieldCode, string controlCode, DynamicData source)
    {
        if (source.ContainsKey(controlCode))
        {
            this[fieldCode] = DynamicValueConverter.To(source[controlCode], DynamicValueConverter.ClrType(controlType));
        }
    }
}
