using System.Collections.Generic;
using MideMex.MidaLia.BusinessDatas;
using Volo.Abp.Domain.Repositories;

namespace MideMex.MidaLia.BusinessOperations.BusinessDatas;

/// <summary>
/// 关于Dashboard界面的数据交互中心（主要供仪表板和列表使用）
/// </summary>
public interface IDashboardDataRepository:IRepository
{
    /// <summary>
    /// 获取列表数据
    /// </summary>
    /// <param name="tableName"></param>
    /// <param name="fields"></param>
    /// <param name="sorting"></param>
    /// <param name="skipCount"></param>
    /// <param name="maxResultCount"></param>
    /// <returns></returns>
    List<DynamicData> GetList(string tableName, List<string> fields,List<SortingItem> sorting, int skipCount, int maxResultCount);
    
 
}
