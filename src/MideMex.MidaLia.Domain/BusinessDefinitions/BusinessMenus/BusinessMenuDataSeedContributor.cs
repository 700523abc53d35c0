/*
 * Ensures that each tenant, or the host when the tenant is null, has a top-level Pda page menu and
 * a Mes page menu. SeedAsync switches the current tenant to the context's tenant and then calls
 * SeedDefaultMenusAsync. That method turns off the multi-tenant filter, checks for each menu type
 * with an explicit TenantId comparison and inserts only the missing menus. Progress is logged
 * before and after, with 主机 written when the tenant is null.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Volo.Abp.Data;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.MultiTenancy;
using MideMex.MidaLia.SystemDictionaries.BusinessMenus;

namespace MideMex.MidaLia.BusinessDefinitions.BusinessMenus
{
    /// <summary>
    /// 业务菜单数据种子创建
    /// </summary>
    public class BusinessMenuDataSeedContributor : IDataSeedContributor, ITransientDependency
    {
        private readonly IRepository<BusinessMenu, Guid> _businessMenuRepository;
        private readonly ICurrentTenant _currentTenant;
        private readonly IDataFilter _dataFilter;
        private readonly ILogger<BusinessMenuDataSeedContributor> _logger;

        public BusinessMenuDataSeedContributor(
            IRepository<BusinessMenu, Guid> businessMenuRepository,
            ICurrentTenant currentTenant,
            IDataFilter dataFilter,
            ILogger<BusinessMenuDataSeedContributor> logger)
        {
            _businessMenuRepository = businessMenuRepository;
            _currentTenant = currentTenant;
            _dataFilter = dataFilter;
            _logger = logger;
        }

        /// <summary>
        /// 为租户初始化数据
        /// </summary>
        public async Task SeedAsync(DataSeedContext context)
        {
            _logger.LogInformation("开始为租户 {TenantId} 初始化业务菜单数据", context.TenantId?.ToString() ?? "主机");

            // SeedDefaultMenusAsync compares TenantId with _currentTenant.Id, so the tenant must
            // be switched first. Disposing the scope restores the caller's tenant.
            using (_currentTenant.Change(context.TenantId))
            {
                await SeedDefaultMenusAsync();
            }

            _logger.LogInformation("完成为租户 {TenantId} 初始化业务菜单数据", context.TenantId?.ToString() ?? "主机");
        }

        /// <summary>
        /// 初始化默认的Pda页面和Mes页面菜单
        /// </summary>
        private async Task SeedDefaultMenusAsync()
        {
            // With the filter off, only the explicit TenantId == _currentTenant.Id condition
            // limits the checks to this tenant's rows, and a null Id matches host menus. The
            // soft-delete filter stays on, so a soft-deleted menu does not count as existing.
            using (_dataFilter.Disable<IMultiTenant>())
            {
                // 检查是否已经存在Pda页面菜单
                var hasPdaPage = await _businessMenuRepository.AnyAsync(x => x.TenantId == _currentTenant.Id && x.BusinessMenuType == BusinessMenuType.PdaPage);
                
                // 检查是否已经存在Mes页面菜单
                var hasMesPage = await _businessMenuRepository.AnyAsync(x => x.TenantId == _currentTenant.Id && x.BusinessMenuType == BusinessMenuType.MesPage);

                _logger.LogInformation("菜单检查结果: PdaPage={HasPda}, MesPage={HasMes}",
                    hasPdaPage, hasMesPage);

                // 如果不存在Pda页面菜单，则创建
                if (!hasPdaPage)
                {
                    _logger.LogInformation("创建Pda页面菜单");
                    // Each insert is saved at once. Example: a tenant that already has only a Mes
                    // menu gets just this Pda menu. Pda gets SortNo 9998 and Mes gets 9999, so an
                    // ascending SortNo order puts Pda first.
                    await _businessMenuRepository.InsertAsync(new BusinessMenu
                    {
                        Title = "Pda页面",
                        BusinessMenuType = BusinessMenuType.PdaPage,
                        ParentMenuId = null,
                        SortNo = 9998
                    }, autoSave: true);
                }

                // 如果不存在Mes页面菜单，则创建
                if (!hasMesPage)
                {
                    _logger.LogInformation("创建Mes页面菜单");
                    await _businessMenuRepository.InsertAsync(new BusinessMenu
                    {
                        Title = "Mes页面",
                        BusinessMenuType = BusinessMenuType.MesPage,
                        ParentMenuId = null,
                        SortNo = 9999
                    }, autoSave: true);
                }
            }
        }
    }
}
