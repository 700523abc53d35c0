/*
 * Contract for generic row access keyed by data table ID, with the same single, batch, filtered,
 * paged and count operations as the database-specific repository but without a database type. It
 * adds a key-value lookup that resolves a value for a given table field to a nullable Guid, plus
 * the advanced queryable and DataQuery reads.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MideMex.MidaLia.BusinessDatas;
using MideMex.MidaLia.BusinessDefinitions.DataSources.DataTable;
using MideMex.MidaLia.DataFactories;

namespace MideMex.MidaLia.BusinessOperations.BusinessDatas;

/// <summary>
/// Unlike the database-specific contract, this one offers no SQL command execution.
/// </summary>
public interface IDynamicRepository
{
    #region 数据操作
    
    //实现按业务数据查询
    public Task<List<DynamicData>> GetDynamicDataAsync(
        Guid dataTableId,
        List<string> fields,
        List<FilterCondition> filterConditions,
        List<SortingItem>? sorting,
        int skipCount,
        int maxResultCount
    );

    //获取符合条件的数据的总数
    public Task<long> GetDynamicDataCountAsync(
        Guid dataTableId,
        List<FilterCondition> filterConditions
    );


    //实现按ID查询业务对象
    public Task<DynamicData> GetDynamicDataByIdAsync(
        Guid dataTableId,
        List<string> fields,
        Guid id);


    //实现业务对象的新增
    public Task InsertAsync(Guid dataTableId, DynamicData dynamicData);


    //根据id修改业务数据
    public Task UpdateAsync(Guid dataTableId, DynamicData dynamicData);


    //根据id删除业务数据
    public Task DeleteAsync(
        Guid dataTableId,
        Guid id
    );

    //批量修改业务数据
    public Task BatchUpdateAsync(Guid dataTableId, List<DynamicData> dataList);

    //批量删除业务数据
    public Task BatchDeleteAsync(Guid dataTableId, List<Guid> ids);

    //批量新增业务数据
    public Task BatchInsertAsync(Guid dataTableId, List<DynamicData> dataList);
   
    #endregion

    #region 实现动态高级数据查询器
    /// <summary>
    /// Returns one page of rows for a composed queryable, ordered by the sort items.
    /// </summary>
    Task<List<DynamicData>> GetAllDynamicDataAsync(BusinessDataQueryable queryable, List<SortingItem> sorts, int skipCount, int maxResultCount);
    /// <summary>
    /// Single-row counterpart that takes the same paging arguments.
    /// </summary>
    Task<DynamicData> GetDynamicDataAsync(BusinessDataQueryable queryable, List<SortingItem> sorts, int skipCount, int maxResultCount);
    #endregion
    
    #region 键值对查询
    //键值的查询，Key：当前模块数据表的一个外键，Value一个根据键查询的可能值，插入的模式会根据传入字段是否存在来决定是否插入（不限制值，只限制字段名称）
    Task<Guid?> GetFieldKeyForDataAsync(Guid dataTableId,DataTableField field, object value);
    

    #endregion

    //按数据查询对象获取全部数据
    Task<List<DynamicData>> GetAllDynamicData(DataQuery dataFactoryQuery);
}
