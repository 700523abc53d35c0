using System;

namespace MideMex.MidaLia.BusinessDefinitions.DataSources;

/// <summary>
/// 业务接口：有数据源
/// </summary>
public interface IHasDataSource
{
    /// <summary>
    /// 数据源ID
    /// </summary>
    public Guid DataSourceId { get; set; }
}
