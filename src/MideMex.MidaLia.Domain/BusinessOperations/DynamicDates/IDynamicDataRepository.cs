using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MideMex.MidaLia.BusinessDatas;
using MideMex.MidaLia.DataFactories;

namespace MideMex.MidaLia.BusinessOperations.DynamicDates;

/// <summary>
/// Every operation names its dataSourceId, so one instance can serve several data sources. Insert,
/// update, delete and batch calls return an int count, which ExecuteBatchAsync documents as
/// affected rows, and a batch may mix operation kinds. GetObjectAsync returns dynamic, so member
/// access on its result is checked only at run time.
/// </summary>
public interface IDynamicDataRepository
{
    /// <summary>
    /// 执行批量查询
    /// </summary>
    /// <param name="dataFactoryQuery"></param>
    /// <param name="dataSourceId"></param>
    /// <returns></returns>
    Task<DynamicPageResult> GetAllAsync(
        DataQuery dataFactoryQuery,Guid dataSourceId);

    /// <summary>
    /// 执行单个查询
    /// </summary>
    /// <param name="dataFactoryQuery"></param>
    /// <param name="dataSourceId"></param>
    /// <returns></returns>
    Task<DynamicData> GetAsync(
        DataQuery dataFactoryQuery, Guid dataSourceId);

    /// <summary>
    /// 执行动态查询并映射到匿名对象
    /// </summary>
    /// <param name="dataFactoryQuery"></param>
    /// <param name="dataSourceId"></param>
    /// <returns></returns>
    Task<dynamic> GetObjectAsync(
        DataQuery dataFactoryQuery, Guid dataSourceId);

    /// <summary>
    /// 新增数据
    /// </summary>
    /// <param name="dataInsert"></param>
    /// <param name="dataSourceId"></param>
    /// <returns></returns>
    Task<int> InsertData(DataInsert dataInsert, Guid dataSourceId);
    
    /// <summary>
    /// 更新数据
    /// </summary>
    /// <param name="dataUpdate"></param>
    /// <param name="dataSourceId"></param>
    /// <returns></returns>
    Task<int> UpdateData(DataUpdate dataUpdate, Guid dataSourceId);
    
    /// <summary>
    /// 删除数据
    /// </summary>
    /// <param name="dataDelete"></param>
    /// <param name="dataSourceId"></param>
    /// <returns></returns>
    Task<int> DeleteData(DataDelete dataDelete, Guid dataSourceId);
    
    /// <summary>
    /// 执行批量操作（新增、修改或删除）
    /// </summary>
    /// <param name="operations">数据操作列表</param>
    /// <param name="dataSourceId">数据源ID</param>
    /// <returns>受影响的行数</returns>
    Task<int> ExecuteBatchAsync(List<DataOperation> operations, Guid dataSourceId);
}
