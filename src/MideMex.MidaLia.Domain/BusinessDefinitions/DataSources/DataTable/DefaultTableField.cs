namespace MideMex.MidaLia.BusinessDefinitions.DataSources.DataTable;

/// <summary>
/// 系统默认字段
/// </summary>
public static class DefaultTableField
{
    /// <summary>
    /// 软删除标记
    /// </summary>
    public const string IsDeleted = "IsDeleted";
}
