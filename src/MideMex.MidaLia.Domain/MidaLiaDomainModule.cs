/*
 * Configures the domain module. It registers the HTTP client factory. At initialization it runs
 * each registered schema migrator in turn, then the data seeder, and finally starts AutoNodeWorker
 * as a background worker.
 */
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp;
using Volo.Abp.Data;
using Volo.Abp.BackgroundWorkers;
using Volo.Abp.Modularity;
using MideMex.MidaLia.BusinessOperations.WorkFlowInstances;
using MideMex.MidaLia.SystemBase.Data;

namespace MideMex.MidaLia;

/// <summary>
/// 领域模块：注册并启动领域服务、数据种子与后台任务
/// </summary>
[DependsOn(typeof(MidaLiaDomainSharedModule))]
public class MidaLiaDomainModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        context.Services.AddHttpClient();
    }

    public override async Task OnApplicationInitializationAsync(ApplicationInitializationContext context)
    {
        // Migrators run first, so the database they create exists before seeding writes to it.
        foreach (var migrator in context.ServiceProvider.GetServices<IMidaLiaDbSchemaMigrator>())
        {
            await migrator.MigrateAsync();
        }
        await context.ServiceProvider.GetRequiredService<IDataSeeder>().SeedAsync(new DataSeedContext());
        await context.AddBackgroundWorkerAsync<AutoNodeWorker>();
    }
}
