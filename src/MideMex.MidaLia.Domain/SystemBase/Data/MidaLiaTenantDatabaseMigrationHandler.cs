/*
 * Distributed event handler that migrates a tenant's database schema and seeds its data. It reacts
 * when a tenant is created, when its default connection string is set, or when migrations are
 * requested for a tenant. All three events funnel into MigrateAndSeedForTenantAsync, which
 * switches the current tenant and runs every registered schema migrator, but only if the tenant
 * has its own default connection string. It then seeds data in a separate transactional unit of
 * work. Failures are logged and not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Volo.Abp.Data;
using Volo.Abp.DependencyInjection;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Uow;
using Microsoft.Extensions.Logging;

namespace MideMex.MidaLia.SystemBase.Data;

 public class MidaLiaTenantDatabaseMigrationHandler 
        : IDistributedEventHandler<TenantCreatedEto>, ITransientDependency
        , IDistributedEventHandler<TenantConnectionStringUpdatedEto>
        , IDistributedEventHandler<ApplyDatabaseMigrationsEto>
    {
        private readonly IEnumerable<IMidaLiaDbSchemaMigrator> _dbSchemaMigrators;
        private readonly ICurrentTenant _currentTenant;
        private readonly IUnitOfWorkManager _unitOfWorkManager;
        private readonly IDataSeeder _dataSeeder;
        private readonly ITenantStore _tenantStore;
        private readonly ILogger<MidaLiaTenantDatabaseMigrationHandler> _logger;

        public MidaLiaTenantDatabaseMigrationHandler(
            IEnumerable<IMidaLiaDbSchemaMigrator> dbSchemaMigrators,
            ICurrentTenant currentTenant,
            IUnitOfWorkManager unitOfWorkManager,
            IDataSeeder dataSeeder,
            ITenantStore tenantStore,
            ILogger<MidaLiaTenantDatabaseMigrationHandler> logger)
        {
            _dbSchemaMigrators = dbSchemaMigrators;
            _currentTenant = currentTenant;
            _unitOfWorkManager = unitOfWorkManager;
            _dataSeeder = dataSeeder;
            _tenantStore = tenantStore;
            _logger = logger;
        }

        public async Task HandleEventAsync(TenantCreatedEto eventData)
        {
            // Admin credentials come from the event's properties, and a missing key falls back to
            // the MidaLiaConsts defaults.
            var adminEmail = eventData.Properties.GetOrDefault("AdminEmail") ?? MidaLiaConsts.AdminEmailDefaultValue;
            var adminPassword = eventData.Properties.GetOrDefault("AdminPassword") ?? MidaLiaConsts.AdminPasswordDefaultValue;
            await MigrateAndSeedForTenantAsync(
                eventData.Id,
                adminEmail: adminEmail,
                adminPassword: adminPassword);
        }

        public async Task HandleEventAsync(TenantConnectionStringUpdatedEto eventData)
        {
            // Only a change to the default connection string with a non-blank new value leads to
            // migration. Other connection names, or a cleared value, return early.
            if (eventData.ConnectionStringName != ConnectionStrings.DefaultConnectionStringName ||
                eventData.NewValue.IsNullOrWhiteSpace())
            {
                return;
            }

            // This event carries no admin credentials, so seeding uses the defaults. The same
            // holds for the migration-request event below.
            await MigrateAndSeedForTenantAsync(eventData.Id, adminEmail: MidaLiaConsts.AdminEmailDefaultValue, adminPassword: MidaLiaConsts.AdminPasswordDefaultValue);
        }

        public async Task HandleEventAsync(ApplyDatabaseMigrationsEto eventData)
        {
            // An event without a TenantId returns without migrating or seeding anything.
            if (eventData.TenantId == null)
            {
                return;
            }
            await MigrateAndSeedForTenantAsync(eventData.TenantId.Value, adminEmail: MidaLiaConsts.AdminEmailDefaultValue, adminPassword: MidaLiaConsts.AdminPasswordDefaultValue);
        }

        private async Task MigrateAndSeedForTenantAsync(Guid tenantId,string adminEmail,string adminPassword)
        {
            try
            {
                // Inside this scope, units of work and repositories resolve this tenant's
                // connection. Disposing the scope restores the previous tenant.
                using (_currentTenant.Change(tenantId))
                {
                    //使用多租户启动中的DbContext连接
                    using (var uow = _unitOfWorkManager.Begin(
                                    requiresNew: true,
                                    isTransactional: false
                    ))
                    {
                        var tenantConfiguration = await _tenantStore.FindAsync(tenantId);
                        // A missing configuration, null connection strings or a blank Default
                        // connection all skip migration. Seeding below still runs in each of these
                        // cases.
                        if (tenantConfiguration?.ConnectionStrings != null &&
                            !tenantConfiguration.ConnectionStrings.Default.IsNullOrWhiteSpace())
                        {
                            //有独立的租户库才能进行数据库迁移
                            foreach (var migrator in _dbSchemaMigrators)
                            {
                                await migrator.MigrateAsync();
                            }
                        }
                        // The migration unit is completed and disposed before the seed unit
                        // begins. Each is opened with requiresNew, so the two never share a unit
                        // of work.
                        await uow.CompleteAsync();
                    }
                    //种子数据加载
                    using (var uow = _unitOfWorkManager.Begin(requiresNew: true, isTransactional: true))
                    {
                        // this only runs for the destination tenant so that the new tenant can have its own seeded data.
                        await _dataSeeder.SeedAsync(
                            new DataSeedContext(tenantId)
                            .WithProperty("AdminEmail", adminEmail)
                            .WithProperty("AdminPassword", adminPassword));

                        // If this unit were disposed without completing, the transactional seed
                        // work would not be committed.
                        await uow.CompleteAsync();

                    }
                }                
            }
            catch (Exception ex)
            {
                // Any exception from migration or seeding ends here and is only logged. The
                // handler then returns normally, so the error does not propagate to the event bus.
                _logger.LogException(ex);
            }       
        }
    }
