/*
 * Adds a system authorization for every page definition that lacks one. SeedAsync left-joins pages
 * against authorizations flagged IsSystemAuthorization and keeps the pages with no match. It then
 * inserts one page-type authorization per such page in a single batch. Pages that already have a
 * system authorization are filtered out, so a repeated run adds nothing new. The context argument
 * is not read.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp.Data;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories;
using MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages;
using MideMex.MidaLia.SystemDictionaries.Authorizations;

namespace MideMex.MidaLia.BusinessDefinitions.Authorizations
{
    /// <summary>
    /// 权限定义数据种子创建
    /// </summary>
    public class AuthorizationDataSeedContributor : IDataSeedContributor, ITransientDependency
    {
        private readonly IRepository<PageDefinition, Guid> _pageDefinitionRepository;
        private readonly IRepository<AuthorizationDefinition, Guid> _authorizationRepository;

        public AuthorizationDataSeedContributor(
            IRepository<PageDefinition, Guid> pageDefinitionRepository,
            IRepository<AuthorizationDefinition, Guid> authorizationRepository)
        {
            _pageDefinitionRepository = pageDefinitionRepository;
            _authorizationRepository = authorizationRepository;
        }

        /// <summary>
        /// 为租户初始化数据
        /// <para>保证页面都有权限和系统权限</para>
        /// </summary>
        public async Task SeedAsync(DataSeedContext context)
        {
            var queryable = await _pageDefinitionRepository.GetQueryableAsync();
            var authorizations = await _authorizationRepository.GetQueryableAsync();

            // DefaultIfEmpty yields null for a page with no system authorization, and the where
            // clause keeps only those pages. A page with two system authorizations still has
            // matches, so it is skipped rather than duplicated.
            var changedPages = from page in queryable
                               join authorization in authorizations.Where(a => a.IsSystemAuthorization)
                                   on page.Id equals authorization.PageId into authGroup
                               from a in authGroup.DefaultIfEmpty()
                               where a == null
                               select page;

            // Example: a page titled Orders with no system authorization gets the name
            // Orders_系统权限, with both PageId and AuthorizationScope set to that page's Id.
            await _authorizationRepository.InsertManyAsync(changedPages
                .Select(a => new AuthorizationDefinition
                {
                    Name = $"{a.Title}_系统权限",
                    AuthorizationType = AuthorizationType.Page,
                    PageId = a.Id,
                    IsSystemAuthorization = true,
                    AuthorizationScope = a.Id,
                    AuthorizationScopeTitle = a.Title
                }));
        }
    }
}
