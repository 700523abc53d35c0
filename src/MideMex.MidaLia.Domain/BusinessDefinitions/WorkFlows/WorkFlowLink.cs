namespace MideMex.MidaLia.BusinessDefinitions.WorkFlows;

/// <summary>
/// 流程连线
/// </summary>
public class WorkFlowLink: Volo.Abp.Domain.Entities.Entity<Guid>
{
    /// <summary>
    /// 上一个节点
    /// </summary>
    public Guid PreviousNodeId { get; set; }

    /// <summary>
    /// 下一个节点
    /// </summary>
    public Guid NextNodeId { get; set; }

    /// <summary>
    /// 连接标题
    /// </summary>
    public string? Title { get; set; }

    /// <summary>
    /// 连线条件
    /// </summary>
    public virtual ICollection<WorkFlowCondition> WorkFlowConditions { get; set; }
}
