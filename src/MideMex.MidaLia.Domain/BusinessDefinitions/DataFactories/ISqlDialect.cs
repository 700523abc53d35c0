using Volo.Abp.DependencyInjection;
using MideMex.MidaLia.SystemDictionaries.DataFactories;
using MideMex.MidaLia.DataFactories;

namespace MideMex.MidaLia.BusinessDefinitions.DataFactories;

/// <summary>
/// SQL方言接口 - 定义不同数据库的SQL语法差异
/// </summary>
public interface ISqlDialect : ITransientDependency
{
    /// <summary>
    /// 数据库类型名称
    /// </summary>
    string Name { get; }
    
    /// <summary>
    /// 引用表名或列名
    /// </summary>
    string QuoteIdentifier(string identifier);
    
    /// <summary>
    /// 获取聚合函数名称
    /// </summary>
    string GetAggregateFunctionName(AggregateType aggregateType);
    
    /// <summary>
    /// 获取连接类型名称
    /// </summary>
    string GetJoinTypeName(JoinType joinType);
    
    /// <summary>
    /// 格式化参数值
    /// </summary>
    string FormatValue(object value);
    
    /// <summary>
    /// 获取SQL运算符
    /// </summary>
    string GetOperator(string op);
}
