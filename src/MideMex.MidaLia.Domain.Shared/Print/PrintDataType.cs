using System.ComponentModel;

namespace MideMex.MidaLia.Print;

/// <summary>
/// 打印单元格数据类型（Luckysheet 单元格的 PrintDataType，模板 JSON 里写成 "text" / "field"）
/// </summary>
[Description("打印数据类型")]
public enum PrintDataType
{
    [Description("固定文本")]
    text,

    [Description("字段")]
    field
}
