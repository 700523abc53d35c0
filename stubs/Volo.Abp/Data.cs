// Stand-in for ABP's Volo.Abp.Data: extra properties, data seeding, data filters, connection strings and the
// migration event. Only the members this project uses.
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.Data
{
    public class ExtraPropertyDictionary : Dictionary<string, object?>
    {
    }

    public interface IHasExtraProperties
    {
        ExtraPropertyDictionary ExtraProperties { get; }
    }

    public static class HasExtraPropertiesExtensions
    {
        public static TSource SetProperty<TSource>(this TSource source, string name, object? value, bool validate = true)
            where TSource : IHasExtraProperties
        {
            // The validate flag is ignored here; ABP checks the value against the object's
            // configured extra-property rules when it is true.
            source.ExtraProperties[name] = value;
            return source;
        }

        public static object? GetProperty(this IHasExtraProperties source, string name, object? defaultValue = null)
        {
            return source.ExtraProperties?.TryGetValue(name, out var value) == true ? value : defaultValue;
        }

        public static TProperty? GetProperty<TProperty>(this IHasExtraProperties source, string name, TProperty? defaultValue = default)
        {
            // A stored value of another type gives the default here, where ABP tries to convert
            // primitive and enum values.
            return source.GetProperty(name) is TProperty typed ? typed : defaultValue;
        }

        public static TSource SetDefaultsForExtraProperties<TSource>(this TSource source, Type? objectType = null)
            where TSource : IHasExtraProperties
        {
            // Returns the object unchanged; ABP fills in the default values of the configured
            // extra properties.
            return source;
        }
    }

    public class DataSeedContext
    {
        public Guid? TenantId { get; set; }

        public Dictionary<string, object?> Properties { get; } = new();

        public DataSeedContext(Guid? tenantId = null)
        {
            TenantId = tenantId;
        }

        public DataSeedContext WithProperty(string name, object? value)
        {
            Properties[name] = value;
            return this;
        }
    }

    public interface IDataSeedContributor
    {
        Task SeedAsync(DataSeedContext context);
    }

    public interface IDataSeeder
    {
        Task SeedAsync(DataSeedContext context);
    }

    /// <summary>Runs every registered <see cref="IDataSeedContributor"/>.</summary>
    public class DataSeeder(IServiceProvider serviceProvider) : IDataSeeder, ITransientDependency
    {
        public async Task SeedAsync(DataSeedContext context)
        {
            using var scope = serviceProvider.CreateScope();
            foreach (var contributor in scope.ServiceProvider.GetServices<IDataSeedContributor>())
            {
                await contributor.SeedAsync(context);
            }
        }
    }

    public interface IDataFilter
    {
        IDisposable Disable<TFilter>() where TFilter : class;

        bool IsEnabled<TFilter>() where TFilter : class;
    }

    /// <summary>Filters (soft delete, multi-tenancy) are on until disabled for the current async flow.</summary>
    public class DataFilter : IDataFilter, ISingletonDependency
    {
        private readonly AsyncLocal<HashSet<Type>?> _disabled = new();

        public IDisposable Disable<TFilter>() where TFilter : class
        {
            var previous = _disabled.Value;
            _disabled.Value = new HashSet<Type>(previous ?? []) { typeof(TFilter) };
            return new DisposeAction(() => _disabled.Value = previous);
        }

        /// <summary>
        /// Every filter starts enabled here; ABP takes each filter's default state from
        /// AbpDataFilterOptions.
        /// </summary>
        public bool IsEnabled<TFilter>() where TFilter : class => _disabled.Value?.Contains(typeof(TFilter)) != true;
    }

    public class ConnectionStrings : Dictionary<string, string?>
    {
        public const string DefaultConnectionStringName = "Default";

        public string? Default
        {
            get => this.GetValueOrDefault(DefaultConnectionStringName);
            set => this[DefaultConnectionStringName] = value;
        }
    }

    public class ApplyDatabaseMigrationsEto : Volo.Abp.Domain.Entities.Events.Distributed.EtoBase
    {
        public Guid? TenantId { get; set; }
    }
}

namespace Volo.Abp
{
    public sealed class DisposeAction(Action action) : IDisposable
    {
        private Action? _action = action;

        public void Dispose()
        {
            Interlocked.Exchange(ref _action, null)?.Invoke();
        }
    }
}
