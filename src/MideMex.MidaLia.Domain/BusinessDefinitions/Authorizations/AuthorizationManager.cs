/*
 * Builds or refreshes the system permission of a page from the page's current design.
 * CreateSystemAuthorization loads the page and finds its existing system Page permission, or makes
 * a new one. ReloadAuth then rebuilds the control lists from the page's buttons, views and data
 * controls, each entry visible and set to Edit, and the record is saved at once. BindButton turns
 * a page button into a control entry and, for buttons that open another page, links that page's
 * system permission when one already exists.
 */
using System.Threading.Tasks;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Services;
using MideMex.MidaLia.Authorizations;
using MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages;
using MideMex.MidaLia.SystemDictionaries.Authorizations;
using MideMex.MidaLia.SystemDictionaries.PageDefinitions;

namespace MideMex.MidaLia.BusinessDefinitions.Authorizations;

/// <summary>
/// 业务权限管理器
///注：原本设计为每个页面都关联一个权限定义
/// </summary>
/// <param name="authDefinitionRepository"></param>
public class AuthorizationManager(
    IRepository<AuthorizationDefinition, Guid> authDefinitionRepository,
    IReadOnlyRepository<PageDefinition, Guid> pageRepository,
    IReadOnlyRepository<PageButton, Guid> pageBtnRepository,
    IReadOnlyRepository<ViewControl, Guid> viewRepository,
    IReadOnlyRepository<DataControl, Guid> dataRepository)
    : DomainService
{
    /// <summary>
    /// 创建页面默认权限
    /// 当创建页面时，同时创建页面后就自动创建一个权限，即系统权限
    /// </summary>
    /// <returns></returns>
    public async Task CreateSystemAuthorization(Guid scopeId)
    {
        // GetAsync throws when the page id is unknown, so no permission is made for a missing
        // page.
        var pageInfo = await pageRepository.GetAsync(scopeId);

        //如果存在权限，则更新权限，否则添加权限
        var auth =
            await authDefinitionRepository.FindAsync(a =>
                a.AuthorizationType == AuthorizationType.Page && a.AuthorizationScope == pageInfo.Id &&
                a.IsSystemAuthorization);

        // Reusing an existing record keeps its id, so OpenPageAuthId links that other pages'
        // buttons hold to it stay valid.
        if (auth == null)
        {
            auth = new AuthorizationDefinition
            {
                Name = pageInfo.Title + "_系统权限",
                AuthorizationType = AuthorizationType.Page,
                IsSystemAuthorization = true,
                PageId = pageInfo.Id,
                AuthorizationScope = pageInfo.Id,
                AuthorizationScopeTitle = pageInfo.Title,
                AppModuleId = pageInfo.AppModuleId,
            };
            // The lists are filled before the insert, so the new permission is stored with its
            // controls; the true argument saves at once.
            await ReloadAuth(auth, pageInfo);
            await authDefinitionRepository.InsertAsync
                (auth, true);
        }
        else
        {
            await ReloadAuth(auth, pageInfo);
            await authDefinitionRepository.UpdateAsync(auth, true);
        }
    }
    
    /// <summary>
    /// 重新加载权限
    /// </summary>
    /// <param name="auth"></param>
    /// <param name="page"></param>
    private async Task ReloadAuth(AuthorizationDefinition auth, PageDefinition page)
    {
        // The lists are replaced, not merged, so controls removed from the page drop out and
        // operate types changed by hand return to Edit.
        auth.AuthButtonControls = new List<AuthControl>();
        auth.AuthViewControls = new List<AuthViewControl>();

            //加载按钮
        var buttons = await pageBtnRepository.GetListAsync(a => a.PageDefinitionId == page.Id && a.ViewControlId == null);
        // Only buttons with no ViewControlId count as page-level; buttons inside a view are added
        // under that view below.
        foreach (var pageButton in buttons)
        {
            auth.AuthButtonControls.Add(await BindButton(pageButton));
        }
        //加载视图
        var views = await viewRepository.GetListAsync(a => a.PageDefinitionId == page.Id);

        foreach (var viewControl in views)
        {
            var viewAuth = new AuthViewControl
            {
                ControlObjectId = viewControl.Id,
                ControlObjectTitle = viewControl.Title,
                IsHide = false,
                ControlOperateType = AuthorizationControlType.Edit,
                SortNo = viewControl.SortNo,
            };
            // This query finds the view's buttons by view id alone, without the page id.
            var viewBtns = await pageBtnRepository.GetListAsync(a => a.ViewControlId == viewControl.Id);

            foreach (var pageButton in viewBtns)
            {
                viewAuth.AuthButtonControls.Add(await BindButton(pageButton));
            }

            // Data controls are likewise found by view id alone.
            var viewDatas = await dataRepository.GetListAsync(a =>
                a.ViewControlId == viewControl.Id);
            foreach (var dataControl in viewDatas)
            {
                viewAuth.AuthDataControls.Add(new AuthControl
                {
                    ControlObjectId = dataControl.Id,
                    ControlObjectTitle = dataControl.Title,
                    IsHide = false,
                    ControlOperateType = AuthorizationControlType.Edit,
                    SortNo = dataControl.SortNo
                });
            }


            auth.AuthViewControls.Add(viewAuth);
        }
    }
    
    
    /// <summary>
    /// 绑定按钮
    /// </summary>
    /// <param name="pageButton"></param>
    /// <returns></returns>
    private async Task<AuthControl> BindButton(PageButton pageButton)
    {
        // Each new entry starts visible with Edit, which passes both the read and the edit checks.
        var btn = new AuthControl
        {
            ControlObjectId = pageButton.Id,
            ControlObjectTitle = pageButton.Title,
            IsHide = false,
            ControlOperateType = AuthorizationControlType.Edit,
            SortNo = pageButton.SortNo,
        };
        //如果为打开页面类型的按钮，则绑定页面权限
        if (pageButton is { BindPageDefinitionId: not null, ButtonType: ButtonType.UseCreateToPage or ButtonType.OpenPage })
        {
            // The target page's system permission must already exist; if it is created later, this
            // link stays empty until this page's permission is rebuilt.
            var bindPageButtonAuth = await authDefinitionRepository.FindAsync(
                a => a.IsSystemAuthorization && a.AuthorizationScope == pageButton.BindPageDefinitionId);
            if (bindPageButtonAuth != null)
            {
                btn.OpenPageAuthId = bindPageButtonAuth.Id;
                btn.OpenPageAuthName = bindPageButtonAuth.Name;
            }
        }

        return btn;
    }
}
