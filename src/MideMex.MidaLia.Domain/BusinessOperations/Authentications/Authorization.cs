using MideMex.MidaLia.BusinessDefinitions.Authorizations;
using MideMex.MidaLia.SystemDictionaries.Authorizations;

namespace MideMex.MidaLia.BusinessOperations.Authentications;

/// <summary>
/// 数据查看范围
/// </summary>
public class Authorization: Volo.Abp.Domain.Entities.Entity<Guid>, Volo.Abp.MultiTenancy.IMultiTenant
{
    /// <summary>
    /// 模块Id
    /// </summary>
    public Guid BusinessMenuId { get; set; }

    /// <summary>
    /// 菜单标题(冗余)
    /// </summary>
    public string? BusinessMenuTitle { get; set; }

    /// <summary>
    /// 数据查看范围
    /// </summary>
    public AuthorizationScopeType AuthorizationScopeType { get; set; }

    /// <summary>
    /// UserId/OrganizationId(用户/客户Id 或 部门Id)
    /// </summary>
    public Guid AuthorizationScopeId { get; set; }

    /// <summary>
    /// 权限定义Id
    /// </summary>
    public Guid AuthorizationDefinitionId { get; set; }

    /// <summary>
    /// 权限定义标题(冗余)
    /// </summary>
    public string? AuthorizationDefinitionTitle { get; set; }


    /// <summary>
    /// 租户Id
    /// </summary>
    public Guid? TenantId { get; set; }




}
