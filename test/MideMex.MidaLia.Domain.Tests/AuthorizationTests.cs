/*
 * Tests how AuthorizationManager creates a page's system authorization, how an
 * AuthorizationDefinition answers read, edit and button checks, and how the data seeder adds
 * system authorizations. Buttons are stored directly, and pages, views and controls come from a
 * page fixture.
 */
using MideMex.MidaLia.BusinessDefinitions.Authorizations;
using MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages;
using MideMex.MidaLia.SystemDictionaries.Authorizations;
using MideMex.MidaLia.SystemDictionaries.Controls;
using MideMex.MidaLia.SystemDictionaries.DataSourceDefinitions;
using MideMex.MidaLia.SystemDictionaries.PageDefinitions;
using Volo.Abp.Data;
using Volo.Abp.Domain.Repositories;
using Xunit;

namespace MideMex.MidaLia;

public class AuthorizationTests : MidaLiaTestBase
{
    /// <summary>
    /// An open-page button on the page; viewId ties it to a view and openPageId gives the page it
    /// opens.
    /// </summary>
    private Task<PageButton> AddButton(Guid pageId, Guid? viewId, Guid? openPageId = null) =>
        GetRequiredService<IRepository<PageButton, Guid>>().InsertAsync(new PageButton
        {
            Title = "按钮", Code = "btn", ButtonCategory = default, ButtonType = ButtonType.OpenPage, SortNo = 0,
            PageDefinitionId = pageId, ViewControlId = viewId, BindPageDefinitionId = openPageId
        });

    [Fact]
    public async Task CreateSystemAuthorization_grants_edit_on_every_button_view_and_control_and_updates_the_same_definition()
    {
        var f = await PageFixture.CreateAsync(Application.ServiceProvider, false);
        var pageButton = await AddButton(f.Page.Id, null, f.CustomerPage.Id);
        var viewButton = await AddButton(f.Page.Id, f.SubView.Id);
        var manager = GetRequiredService<AuthorizationManager>();
        var auths = GetRequiredService<IRepository<AuthorizationDefinition, Guid>>();
        // The customer page's definition is made first; the page button's OpenPageAuthId is later
        // checked against its id.
        await manager.CreateSystemAuthorization(f.CustomerPage.Id);
        await manager.CreateSystemAuthorization(f.Page.Id);

        var auth = await auths.GetAsync(a => a.PageId == f.Page.Id);
        Assert.Equal((AuthorizationType.Page, true, f.Page.Id), (auth.AuthorizationType, auth.IsSystemAuthorization, auth.AuthorizationScope));
        Assert.True(auth.CheckOptControl(pageButton.Id) && auth.CheckOptControl(viewButton.Id));
        // Only button ids pass the button check; a view id does not.
        Assert.False(auth.CheckOptControl(f.MainView.Id));
        var customerAuth = await auths.GetAsync(a => a.PageId == f.CustomerPage.Id);
        Assert.Equal(customerAuth.Id, auth.AuthButtonControls.Single().OpenPageAuthId);
        // Controls of the customer view are left out of this check.
        Assert.True(f.Controls.Values.Where(c => c.ViewControlId != f.CustomerView.Id)
            .All(c => auth.IsDataControlEditAuth(c.Id) && auth.IsDataControlReadAuth(c.Id, c.ViewControlId)));
        Assert.True(auth.IsViewControlEditAuth(f.MainView.Id) && auth.IsViewControlEditAuth(f.SubView.Id));

        await f.AddControl(f.MainView, "备注", "Remark", ControlType.TextArea, TableFieldType.String);
        // A second call after adding a control must update the one existing definition and grant
        // edit on the new control.
        await manager.CreateSystemAuthorization(f.Page.Id);

        Assert.True(Assert.Single(await auths.GetListAsync(a => a.PageId == f.Page.Id)).IsDataControlEditAuth(f.Controls["Remark"].Id));
    }

    [Theory]
    [InlineData(AuthorizationControlType.Hidden, false, false)]
    [InlineData(AuthorizationControlType.ReadOnly, true, false)]
    [InlineData(AuthorizationControlType.Enable, true, true)]
    public void Authorization_checks_follow_the_control_operate_type(AuthorizationControlType type, bool read, bool edit)
    {
        var viewId = Guid.NewGuid();
        var dataId = Guid.NewGuid();
        var auth = new AuthorizationDefinition { Name = "权限", AuthorizationScopeTitle = "页面" };
        auth.AuthViewControls.Add(new() { ControlObjectId = viewId, ControlOperateType = type });
        auth.AuthViewControls[0].AuthDataControls.Add(new() { ControlObjectId = dataId, ControlOperateType = type });

        Assert.Equal((read, edit), (auth.IsViewControlReadAuth(viewId), auth.IsViewControlEditAuth(viewId)));
        Assert.Equal((read, edit), (auth.IsDataControlReadAuth(dataId, viewId), auth.IsDataControlEditAuth(dataId)));
        // Ids used in the wrong role match nothing: a data id is not a view, and a view id is not
        // a data control.
        Assert.False(auth.IsViewControlReadAuth(dataId) || auth.IsDataControlReadAuth(viewId, viewId));
    }

    [Fact]
    public async Task AuthorizationDataSeedContributor_adds_a_system_authorization_only_to_pages_without_one()
    {
        var f = await PageFixture.CreateAsync(Application.ServiceProvider, false);
        // The customer page already has a system authorization before seeding, so the seeder must
        // not add a second one.
        await GetRequiredService<AuthorizationManager>().CreateSystemAuthorization(f.CustomerPage.Id);

        await GetRequiredService<IDataSeeder>().SeedAsync(new DataSeedContext());

        var auths = await GetRequiredService<IRepository<AuthorizationDefinition, Guid>>().GetListAsync();
        Assert.Single(auths, a => a.PageId == f.CustomerPage.Id);
        var seeded = Assert.Single(auths, a => a.PageId == f.Page.Id);
        // The seeded name is the page title followed by "_系统权限".
        Assert.Equal(($"{f.Page.Title}_系统权限", true, f.Page.Id), (seeded.Name, seeded.IsSystemAuthorization, seeded.AuthorizationScope));
    }
}
