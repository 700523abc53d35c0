/*
 * One enum member as a dictionary entry: display title, member name and integer value.
 */
namespace MideMex.MidaLia.BusinessBase.SysDictioneries;

public class SysDictionaryItem
{
    public required string ItemTitle { get; set; }
    public required string ItemCode { get; set; }
    public required int ItemValue { get; set; }
}
