/*
 * Carries a field's code, title and column type as a plain object, with no entity identity or
 * auditing.
 */
using MideMex.MidaLia.SystemDictionaries.DataSourceDefinitions;

namespace MideMex.MidaLia.BusinessDefinitions.DataSources.DataTable;

public class TableViewField
{
    public string? Code { get; set; }
    public string? Title { get; set; }
    public TableFieldType TableFieldType { get; set; }
}
