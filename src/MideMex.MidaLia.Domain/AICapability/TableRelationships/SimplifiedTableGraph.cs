namespace MideMex.MidaLia.AICapability.TableRelationships;

/// <summary>
/// 简化的表关系图
/// </summary>
public class SimplifiedTableGraph
{
}
