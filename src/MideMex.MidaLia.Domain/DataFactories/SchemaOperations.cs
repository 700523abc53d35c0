using System.Collections.Generic;
using MideMex.MidaLia.SystemDictionaries.BusinessFactories;
using MideMex.MidaLia.SystemDictionaries.DataSourceDefinitions;

namespace MideMex.MidaLia.DataFactories;

/// <summary>
/// 表结构操作
/// </summary>
public class TableOperation
{
    /// <summary>
    /// 表代码
    /// </summary>
    public required string Code { get; set; }

    /// <summary>
    /// 操作类型
    /// </summary>
    public SchemaOperationType SchemaOperationType { get; set; }

    /// <summary>
    /// 字段操作
    /// </summary>
    public List<FieldOperation> FieldOperations { get; set; } = new();
}

/// <summary>
/// 字段结构操作
/// </summary>
public class FieldOperation
{
    /// <summary>
    /// 字段代码
    /// </summary>
    public required string Code { get; set; }

    /// <summary>
    /// 操作类型
    /// </summary>
    public SchemaOperationType SchemaOperationType { get; set; }

    /// <summary>
    /// 字段类型
    /// </summary>
    public TableFieldType TableFieldType { get; set; }

    /// <summary>
    /// 是否可为空
    /// </summary>
    public bool IsNullable { get; set; }

    /// <summary>
    /// 长度
    /// </summary>
    public int? Length { get; set; }

    /// <summary>
    /// 小数位数
    /// </summary>
    public int? ScaleLength { get; set; }

    /// <summary>
    /// 默认值
    /// </summary>
    public string? DefaultValue { get; set; }
}

/// <summary>
/// 视图结构操作
/// </summary>
public class ViewOperation
{
    /// <summary>
    /// 视图代码
    /// </summary>
    public required string Code { get; set; }

    /// <summary>
    /// 视图的查询
    /// </summary>
    public DataQuery DataQuery { get; set; } = null!;

    /// <summary>
    /// 操作类型（View 创建、ViewModify 修改）
    /// </summary>
    public SchemaOperationType SchemaOperationType { get; set; }
}
