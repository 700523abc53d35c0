// Stand-in for the Aliyun Tea SDK's Tea.Utils.Extensions.ToSafeInt (package Tea, not served by the registry).
// The callers hand it boxed ClosedXML cell values (XLCellValue) from Excel imports.
using ClosedXML.Excel;

namespace Tea.Utils;

public static class Extensions
{
    /// <summary>A number as its integer, a boolean as 1 or 0, a text holding an integer as that integer, else null.</summary>
    public static int? ToSafeInt(this object obj) => obj switch
    {
        XLCellValue { IsNumber: true } v => v.GetNumber().ToSafeInt(),
        XLCellValue { IsBoolean: true } v => v.GetBoolean().ToSafeInt(),
        XLCellValue { IsText: true } v => v.GetText().ToSafeInt(),
        double d => d is >= int.MinValue and <= int.MaxValue ? (int)d : null,
        bool b => b ? 1 : 0,
        string s => int.TryParse(s, out var i) ? i : null,
        _ => null
    };
}
