using System;
using System.Collections.Generic;
using MideMex.MidaLia.BusinessDatas;
using Volo.Abp.Domain.Repositories;

namespace MideMex.MidaLia.BusinessOperations.BusinessDatas;

/// <summary>
/// 业务数据动态仓储
/// </summary>
public interface IBusinessDataRepository:IRepository
{
    /// <summary>
    /// 获取业务列表数据
    /// </summary>
    /// <param name="dataQueryable"></param>
    /// <param name="sorting"></param>
    /// <param name="skipCount"></param>
    /// <param name="maxResultCount"></param>
    /// <returns></returns>
    List<DynamicData> GetList(BusinessDataQueryable dataQueryable, List<SortingItem> sorting, int skipCount, int maxResultCount);

    /// <summary>
    /// 获取业务数据，包含层级数据
    /// </summary>
    /// <param name="dataQueryable"></param>
    /// <param name="id"></param>
    /// <returns></returns>
    DynamicData Get(BusinessDataQueryable dataQueryable, Guid id);
    
    /// <summary>
    /// 根据传入的键和值返回要获取的数据
    /// </summary>
    /// <param name="table"></param>
    /// <param name="fields">返回的字段</param>
    /// <param name="key"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    DynamicData GetForKeyValue(string table, List<string> fields, string key, string value);
    
    /// <summary>
    /// 更新条形码识别时的数据状态(暂时不能用于批量更新它贼慢)
    /// </summary>
    /// <param name="table"></param>
    /// <param name="data"></param>
    /// <returns></returns>
    int UpdateScanData(string table, DynamicData data);
    
    /// <summary>
    /// 新增数据
    /// </summary>
    /// <param name="dataTable"></param>
    /// <param name="tableCode"></param>
    /// <returns></returns>
    int Insert(List<DynamicData> dataTable, string tableCode);
    
    /// <summary>
    /// 修改业务数据
    /// </summary>
    /// <param name="dataTable"></param>
    /// <param name="tableCode"></param>
    /// <returns></returns>
    int Update(List<DynamicData> dataTable, string tableCode);
    
    /// <summary>
    /// 删除数据
    /// </summary>
    /// <param name="tableName"></param>
    /// <param name="businessIds"></param>
    /// <returns></returns>
    int Delete(string tableName, List<Guid> businessIds);

    /// <summary>
    /// 获取数据的总数
    /// </summary>
    /// <returns></returns>
    long GetCount(BusinessDataQueryable dataQueryable);

    /// <summary>
    /// 执行一次单行的简单SQL查询
    /// </summary>
    /// <param name="dataQueryable"></param>
    /// <param name="expression"></param>
    /// <param name="table"></param>
    /// <param name="id"></param>
    /// <param name="values">表达式中参数 @p0、@p1… 的值</param>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    T CalcBySQL<T>(BusinessDataQueryable dataQueryable,string expression, string table, Guid id, List<object?>? values = null);

}
