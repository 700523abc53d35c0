/*
 * Field types. SchemaOperationFactory gives Guid, Bool, DateTime, Number and Decimal their own
 * MySQL column types; String, 选择 and Formula become VARCHAR or TEXT.
 */
using System.ComponentModel;

namespace MideMex.MidaLia.SystemDictionaries.DataSourceDefinitions;

/// <summary>
/// 表字段类型
/// </summary>
[Description("表字段类型")]
public enum TableFieldType
{
    [Description("文本")]
    String,

    选择,

    [Description("整数")]
    Number,

    [Description("数字")]
    Decimal,

    [Description("日期")]
    DateTime,

    [Description("逻辑")]
    Bool,

    [Description("唯一标识")]
    Guid,

    [Description("公式")]
    Formula
}
