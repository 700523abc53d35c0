using System;

namespace MideMex.MidaLia.BusinessDefinitions.DataSources;

/// <summary>
/// 业务接口：有数据源的模块
/// </summary>
public interface IHasDataModule : IHasDataSource
{
    /// <summary>
    /// 数据模块ID
    /// </summary>
    public Guid DataModuleId { get; set; }
}
