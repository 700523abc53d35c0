/*
 * Stores one permission as a tenant-owned aggregate tied to a page and an application module. The
 * page's buttons and views are kept as control lists, and each view entry carries its own buttons
 * and data controls. The checks therefore search two levels: CheckOptControl looks at page-level
 * buttons and then at buttons inside views, while the read and edit checks test the operate type
 * of a view or data control. Read allows any type except Hidden; edit needs Enable or Edit.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;
using MideMex.MidaLia.Authorizations;
using MideMex.MidaLia.BusinessDefinitions.ApplicationModules;
using MideMex.MidaLia.SystemDictionaries.Authorizations;

namespace MideMex.MidaLia.BusinessDefinitions.Authorizations;

/// <summary>
/// 权限（页面）模板数据,一般情况下,权限都是从页面设计器中自动创建出来的,创建后又可以进行修改
/// </summary>
public class AuthorizationDefinition : FullAuditedAggregateRoot<Guid>, IMultiTenant, IMustHaveAppModule
{
    [Required]
    public required string Name { get; set; }//权限名称
    public AuthorizationType AuthorizationType { get; set; }//权限数据类型
    public Guid PageId { get; set; }//页面模板数据
    public Guid? WorkFlowId { get; set; }//工作流数据
    /// <summary>
    /// 是否为系统权限
    /// </summary>
    public bool IsSystemAuthorization { get; set; }
    public Guid AuthorizationScope { get; set; }//权限绑定的目标数据，目前为PageId
    public required string AuthorizationScopeTitle { get; set; }
    public Guid? TenantId { get ; set ; }
    public Guid AppModuleId { get; set; }//权限所属的应用模块

    #region 以下为权限配置的方式添加,前台页面设计完成,后台自动添加数据
    /// <summary>
    /// 页面上的所有按钮
    /// </summary>
    public List<AuthControl> AuthButtonControls { get; set; } = new();
    /// <summary>
    /// 页面的视图上的所有控件
    /// </summary>
    public List<AuthViewControl> AuthViewControls { get; set; } = new();
    #endregion

    #region Check按钮控件是否可用，以及获取视图控件和数据控件权限
    /// <summary>
    /// 检查按钮控件是否可用
    /// </summary>
    /// <param name="optId"></param>
    /// <returns></returns>
    public bool CheckOptControl(Guid optId)
    {
        // Only presence is tested here: the button's operate type is not read, and empty lists
        // give false.
        return AuthButtonControls.Any(a => a.ControlObjectId == optId) ||
               AuthViewControls.SelectMany(a => a.AuthButtonControls).Any(a => a.ControlObjectId == optId);
    }
    /// <summary>
    /// 是否有视图控件查看权限
    /// </summary>
    /// <param name="viewId"></param>
    /// <returns></returns>
    public bool IsViewControlReadAuth(Guid viewId)
    {
        // An unknown view id gives false, the same as a view stored as Hidden.
        return AuthViewControls.Any(a => a.ControlObjectId == viewId && a.ControlOperateType != AuthorizationControlType.Hidden);
    }
    /// <summary>
    /// 是否有视图控件编辑权限
    /// </summary>
    /// <param name="viewId"></param>
    /// <returns></returns>
    public bool IsViewControlEditAuth(Guid viewId)
    {
        // A view stored as Edit passes both this and the read check, while a Hidden view fails
        // both.
        return AuthViewControls.Any(a => a.ControlObjectId == viewId && new List<AuthorizationControlType>
        {
            AuthorizationControlType.Enable, AuthorizationControlType.Edit
        }.Contains(a.ControlOperateType));
    }
    /// <summary>
    /// 是否有数据控件查看权限
    /// </summary>
    /// <param name="dataControlId"></param>
    /// <param name="viewControlId"></param>
    /// <returns></returns>
    public bool IsDataControlReadAuth(Guid dataControlId, Guid viewControlId)
    {
        // Data controls from every view are pooled and matched by dataControlId alone.
        return AuthViewControls.SelectMany(a=>a.AuthDataControls).Any(a => a.ControlObjectId == dataControlId && a.ControlOperateType != AuthorizationControlType.Hidden);
    }
    /// <summary>
    /// 是否有数据控件编辑权限
    /// </summary>
    /// <param name="dataControlId"></param>
    /// <returns></returns>
    public bool IsDataControlEditAuth(Guid dataControlId)
    {
        // Uses the same pooled search as the read check, but only Enable or Edit grants editing.
        return AuthViewControls.SelectMany(a=>a.AuthDataControls).Any(a => a.ControlObjectId == dataControlId && new List<AuthorizationControlType>
        {
            AuthorizationControlType.Enable, AuthorizationControlType.Edit
        }.Contains(a.ControlOperateType));
    }
    #endregion
}
