using System;
using System.Threading.Tasks;
using MideMex.MidaLia.AICapability.TableRelationships;
using Volo.Abp.DependencyInjection;

namespace MideMex.MidaLia.AICapability;

/// <summary>
/// 简化的表关系图服务接口
/// </summary>
public interface ISimplifiedTableRelationshipService : ITransientDependency
{
    /// <summary>
    /// 生成指定租户的简化表关系图
    /// </summary>
    /// <param name="tenantId">租户ID，null表示当前租户</param>
    /// <returns>简化表关系图</returns>
    Task<SimplifiedTableGraph> GenerateSimplifiedGraphAsync(Guid? tenantId = null);
    
    /// <summary>
    /// 获取用于提示词的简化表关系图字符串
    /// </summary>
    /// <param name="tenantId">租户ID，null表示当前租户</param>
    /// <returns>格式化的表关系图字符串</returns>
    Task<string> GetSimplifiedGraphForPromptAsync(Guid? tenantId = null);
}
