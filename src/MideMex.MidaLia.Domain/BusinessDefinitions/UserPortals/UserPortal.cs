using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;
using MideMex.MidaLia.Operators;

namespace MideMex.MidaLia.BusinessDefinitions.UserPortals;


/// <summary>
/// 用户门户
/// </summary>
public class UserPortal : FullAuditedAggregateRoot<Guid>, IMultiTenant
{
    /// <summary>
    /// 标题
    /// </summary>
    public required string Title { get; set; }

    /// <summary>
    /// 描述
    /// </summary>
    public string? Describe { get; set; }

    /// <summary>
    /// 所属者
    /// </summary>
    public SysOperator Owner { get; set; } = new SysOperator();

    /// <summary>
    /// 租户Id
    /// </summary>
    public Guid? TenantId { get; set; }
}
