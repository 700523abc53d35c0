// Stand-in for ABP's Volo.Abp.MultiTenancy: the tenant marker, the current tenant (changed per async flow),
// the tenant store over the configuration, and the tenant ETOs. Only the members this project uses.
using Microsoft.Extensions.Configuration;
using Volo.Abp.Data;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities.Events.Distributed;

namespace Volo.Abp.MultiTenancy
{
    public interface IMultiTenant
    {
        Guid? TenantId { get; }
    }

    public interface ICurrentTenant
    {
        Guid? Id { get; }

        IDisposable Change(Guid? id);
    }

    public class CurrentTenant : ICurrentTenant, ISingletonDependency
    {
        private readonly AsyncLocal<Guid?> _current = new();

        public Guid? Id => _current.Value;

        public IDisposable Change(Guid? id)
        {
            var previous = _current.Value;
            _current.Value = id;
            return new DisposeAction(() => _current.Value = previous);
        }
    }

    public class TenantConfiguration
    {
        public Guid Id { get; set; }

        public ConnectionStrings? ConnectionStrings { get; set; }
    }

    public interface ITenantStore
    {
        Task<TenantConfiguration?> FindAsync(Guid id);
    }

    /// <summary>Tenants come from the configuration section <c>Tenants</c> (Id, Name, ConnectionStrings), as ABP's default store reads them.</summary>
    public class DefaultTenantStore(IConfiguration configuration) : ITenantStore, ITransientDependency
    {
        public Task<TenantConfiguration?> FindAsync(Guid id)
        {
            var tenants = configuration.GetSection("Tenants").Get<List<TenantConfiguration>>() ?? [];
            return Task.FromResult(tenants.FirstOrDefault(t => t.Id == id));
        }
    }

    public class TenantCreatedEto : EtoBase
    {
        public Guid Id { get; set; }
    }

    public class TenantConnectionStringUpdatedEto : EtoBase
    {
        public Guid Id { get; set; }

        public string ConnectionStringName { get; set; } = "";

        public string? NewValue { get; set; }
    }
}
