
namespace MideMex.MidaLia.BusinessDefinitions.DataFactories;

/// <summary>
/// SQL方言工厂接口
/// </summary>
public interface ISqlDialectFactory
{
    /// <summary>
    /// 创建SQL方言实例
    /// </summary>
    /// <returns></returns>
    ISqlDialect Create();
}
