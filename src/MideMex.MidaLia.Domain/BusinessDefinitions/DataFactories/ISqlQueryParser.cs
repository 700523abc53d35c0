using Volo.Abp.DependencyInjection;
using MideMex.MidaLia.SystemDictionaries.DataFactories;
using MideMex.MidaLia.DataFactories;

namespace MideMex.MidaLia.BusinessDefinitions.DataFactories;

/// <summary>
/// SQL查询解析器接口
/// </summary>
public interface ISqlQueryParser : ITransientDependency
{
    /// <summary>
    /// 解析DataQuery为SQL字符串
    /// </summary>
    /// <param name="query">DataQuery对象</param>
    /// <param name="dialectName">SQL方言名称</param>
    string Parse(DataQuery query, string dialectName = null);
    
    /// <summary>
    /// 解析DataQuery为SQL字符串
    /// </summary>
    /// <param name="query">DataQuery对象</param>
    /// <param name="dialect">SQL方言</param>
    string Parse(DataQuery query, ISqlDialect dialect);
}
