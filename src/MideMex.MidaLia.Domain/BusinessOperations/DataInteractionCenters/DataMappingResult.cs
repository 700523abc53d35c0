namespace MideMex.MidaLia.BusinessOperations.DataInteractionCenters;

/// <summary>
///     数据映射结果
/// </summary>
public class DataMappingResult
{
    /// <summary>
    ///     总记录数
    /// </summary>
    public int TotalRecords { get; set; }

    /// <summary>
    ///     已映射的表名列表
    /// </summary>
    public List<string> MappedTables { get; set; } = [];
}
