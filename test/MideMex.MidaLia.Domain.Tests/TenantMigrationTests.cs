/*
 * Checks how the distributed tenant events create and seed a tenant's own database. AddTenant
 * registers tenants in the configuration, each with a connection string that points to a database
 * named from its index and the test's suffix, and inserts a page while that tenant is current.
 * Migrated reports whether that database now exists and whether the tenant has a system
 * authorization from the seeding. The asserts expect a tenant to be reached only by events that
 * name it by id or name its Default connection string.
 */
using Microsoft.Extensions.Configuration;
using MideMex.MidaLia.BusinessDefinitions.Authorizations;
using MideMex.MidaLia.BusinessDefinitions.PageDefinitions.Pages;
using MySqlConnector;
using Volo.Abp.Data;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.MultiTenancy;
using Xunit;

namespace MideMex.MidaLia;

public class TenantMigrationTests : MidaLiaTestBase
{
    private readonly string _suffix = Guid.NewGuid().ToString("N")[..8];

    /// <summary>A tenant of the configuration with its own database, and a page of its own without authorization.</summary>
    private async Task<Guid> AddTenant(int index)
    {
        var id = Guid.NewGuid();
        var configuration = GetRequiredService<IConfiguration>();
        // Entries under Tenants:index give the tenant id and a Default connection string that
        // differs from the host's only in its database name.
        configuration[$"Tenants:{index}:Id"] = id.ToString();
        configuration[$"Tenants:{index}:ConnectionStrings:Default"] =
            new MySqlConnectionStringBuilder(configuration.GetConnectionString("Default")) { Database = $"mt{index}_{_suffix}" }.ConnectionString;
        using (GetRequiredService<ICurrentTenant>().Change(id))
            await GetRequiredService<IRepository<PageDefinition, Guid>>().InsertAsync(new PageDefinition { Title = "页", LayoutType = default, ModuleName = "T" });
        return id;
    }

    /// <summary>Whether the tenant's database exists and its page got its system authorization from the seeding.</summary>
    private async Task<(bool, bool)> Migrated(int index, Guid tenantId)
    {
        var database = await PageFixture.QueryAsync(Application.ServiceProvider,
            $"SELECT 1 FROM information_schema.SCHEMATA WHERE SCHEMA_NAME = 'mt{index}_{_suffix}'");
        using (GetRequiredService<ICurrentTenant>().Change(tenantId))
            return (database.Count == 1, await GetRequiredService<IRepository<AuthorizationDefinition, Guid>>().AnyAsync(a => a.IsSystemAuthorization));
    }

    [Fact]
    public async Task Each_tenant_event_makes_the_tenant_database_and_seeds_for_that_tenant()
    {
        var bus = GetRequiredService<IDistributedEventBus>();
        var (created, updated, applied) = (await AddTenant(0), await AddTenant(1), await AddTenant(2));
        try
        {
            await bus.PublishAsync(new TenantCreatedEto { Id = created });
            // A change to a connection string other than Default is expected to leave the tenant
            // untouched.
            await bus.PublishAsync(new TenantConnectionStringUpdatedEto { Id = updated, ConnectionStringName = "Other", NewValue = "x" });
            // Without a tenant id, this event is expected not to migrate the configured tenants,
            // as the asserts below show.
            await bus.PublishAsync(new ApplyDatabaseMigrationsEto { TenantId = null });

            Assert.Equal((true, true), await Migrated(0, created));
            Assert.Equal((false, false), await Migrated(1, updated));
            Assert.Equal((false, false), await Migrated(2, applied));

            await bus.PublishAsync(new TenantConnectionStringUpdatedEto { Id = updated, ConnectionStringName = "Default", NewValue = "x" });
            await bus.PublishAsync(new ApplyDatabaseMigrationsEto { TenantId = applied });

            Assert.Equal((true, true), await Migrated(1, updated));
            Assert.Equal((true, true), await Migrated(2, applied));
        }
        finally
        {
            // The databases are dropped in finally, so a failing assert still removes them, and IF
            // EXISTS covers databases that were never created.
            foreach (var index in new[] { 0, 1, 2 })
                await PageFixture.QueryAsync(Application.ServiceProvider, $"DROP DATABASE IF EXISTS mt{index}_{_suffix}");
        }
    }
}
