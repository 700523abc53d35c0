namespace MideMex.MidaLia.BusinessDefinitions.WorkFlows;

/// <summary>
/// 流程节点按钮
/// </summary>
public  class WorkFlowNodeButton : Volo.Abp.Domain.Entities.Entity<Guid>
{
    /// <summary>
    /// 操作Id
    /// </summary>
    public required Guid PageButtonId { get; set; }

    /// <summary>
    /// 标题
    /// </summary>
    public required string PageButtonTitle { get; set; }
}
