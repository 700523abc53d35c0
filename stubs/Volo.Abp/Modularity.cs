// Stand-in for ABP's module system and application start (Volo.Abp.Modularity, Volo.Abp.AbpApplicationFactory):
// modules ordered by [DependsOn], conventional registration of each module's assembly (and of this stand-in),
// configuration from appsettings.json and environment variables, console logging, initialization and shutdown.
using System.Reflection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Volo.Abp.Data;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.EventBus;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.Modularity;

namespace Volo.Abp.Modularity
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class DependsOnAttribute(params Type[] dependedTypes) : Attribute
    {
        public Type[] DependedTypes { get; } = dependedTypes;
    }

    public class ServiceConfigurationContext(IServiceCollection services, IConfiguration configuration)
    {
        public IServiceCollection Services { get; } = services;

        public IConfiguration Configuration { get; } = configuration;
    }

    /// <summary>
    /// Only ConfigureServices and OnApplicationInitializationAsync are called here; ABP's pre- and
    /// post-configure, pre- and post-initialization and shutdown hooks are absent.
    /// </summary>
    public abstract class AbpModule
    {
        public virtual void ConfigureServices(ServiceConfigurationContext context)
        {
        }

        public virtual Task OnApplicationInitializationAsync(ApplicationInitializationContext context) => Task.CompletedTask;
    }
}

namespace Volo.Abp
{
    public class ApplicationInitializationContext(IServiceProvider serviceProvider)
    {
        public IServiceProvider ServiceProvider { get; } = serviceProvider;
    }

    public interface IAbpApplicationWithInternalServiceProvider : IDisposable
    {
        IServiceProvider ServiceProvider { get; }

        IReadOnlyList<AbpModule> Modules { get; }

        Task InitializeAsync();

        Task ShutdownAsync();
    }

    public static class AbpApplicationFactory
    {
        public static Task<IAbpApplicationWithInternalServiceProvider> CreateAsync<TStartupModule>()
            where TStartupModule : AbpModule
        {
            var modules = new List<AbpModule>();
            AddModule(typeof(TStartupModule), modules);

            var configuration = new ConfigurationBuilder()
                .SetBasePath(AppContext.BaseDirectory)
                .AddJsonFile("appsettings.json", optional: true)
                .AddEnvironmentVariables()
                .Build();
            var services = new ServiceCollection();
            services.AddSingleton<IConfiguration>(configuration);
            services.AddLogging(logging => logging
                .AddConfiguration(configuration.GetSection("Logging"))
                .AddSimpleConsole(options => options.SingleLine = true));
            services.AddTransient(typeof(IReadOnlyRepository<,>), typeof(InMemoryRepository<,>));
            services.AddTransient(typeof(IRepository<,>), typeof(InMemoryRepository<,>));
            services.AddDistributedMemoryCache();
            services.AddSingleton(typeof(Caching.IDistributedCache<>), typeof(Caching.DistributedCache<>));

            var context = new ServiceConfigurationContext(services, configuration);
            foreach (var assembly in modules.Select(m => m.GetType().Assembly).Prepend(typeof(AbpApplicationFactory).Assembly).Distinct())
            {
                ConventionalRegistrar.Register(services, assembly);
            }
            foreach (var module in modules)
            {
                module.ConfigureServices(context);
            }

            IAbpApplicationWithInternalServiceProvider application =
                new AbpApplication(services.BuildServiceProvider(), modules);
            return Task.FromResult(application);
        }

        private static void AddModule(Type moduleType, List<AbpModule> modules)
        {
            if (modules.Any(m => m.GetType() == moduleType))
            {
                return;
            }
            foreach (var dependsOn in moduleType.GetCustomAttributes<DependsOnAttribute>())
            {
                foreach (var depended in dependsOn.DependedTypes)
                {
                    AddModule(depended, modules);
                }
            }
            modules.Add((AbpModule)Activator.CreateInstance(moduleType)!);
        }

        private sealed class AbpApplication(ServiceProvider serviceProvider, List<AbpModule> modules)
            : IAbpApplicationWithInternalServiceProvider
        {
            public IServiceProvider ServiceProvider => serviceProvider;

            public IReadOnlyList<AbpModule> Modules => modules;

            public async Task InitializeAsync()
            {
                var context = new ApplicationInitializationContext(serviceProvider);
                foreach (var module in modules)
                {
                    await module.OnApplicationInitializationAsync(context);
                }
            }

            /// <summary>
            /// Stops the background workers only; ABP also calls each module's shutdown hook, in
            /// reverse order.
            /// </summary>
            public Task ShutdownAsync() => BackgroundWorkers.BackgroundWorkerManager.StopAllAsync(serviceProvider);

            public void Dispose() => serviceProvider.Dispose();
        }
    }

    /// <summary>
    /// ABP's conventional registration: a class marked ITransientDependency or ISingletonDependency is registered as
    /// itself and as its default interfaces (an interface whose name without the leading I ends the class name),
    /// event handlers under their handler interfaces, data seed contributors as IDataSeedContributor.
    /// </summary>
    public static class ConventionalRegistrar
    {
        public static void Register(IServiceCollection services, Assembly assembly)
        {
            // Attributes such as Dependency, ExposeServices and DisableConventionalRegistration
            // are not read here, unlike ABP.
            foreach (var type in assembly.GetTypes().Where(t => t is { IsClass: true, IsAbstract: false, IsGenericTypeDefinition: false }))
            {
                ServiceLifetime lifetime;
                if (typeof(ISingletonDependency).IsAssignableFrom(type))
                {
                    lifetime = ServiceLifetime.Singleton;
                }
                else if (typeof(ITransientDependency).IsAssignableFrom(type))
                {
                    lifetime = ServiceLifetime.Transient;
                }
                else
                {
                    continue;
                }

                var create = Factory(type);
                services.Add(new ServiceDescriptor(type, create, lifetime));
                foreach (var exposed in ExposedInterfaces(type))
                {
                    services.Add(new ServiceDescriptor(exposed, sp => sp.GetRequiredService(type), ServiceLifetime.Transient));
                }
            }
        }

        private static IEnumerable<Type> ExposedInterfaces(Type type)
        {
            foreach (var @interface in type.GetInterfaces())
            {
                var definition = @interface.IsGenericType ? @interface.GetGenericTypeDefinition() : @interface;
                var name = definition.Name.Split('`')[0];
                var className = type.Name.Split('`')[0];
                if (definition == typeof(ILocalEventHandler<>) || definition == typeof(IDistributedEventHandler<>) ||
                    definition == typeof(BackgroundJobs.IAsyncBackgroundJob<>) ||
                    definition == typeof(IDataSeedContributor) ||
                    (name.StartsWith('I') && className.EndsWith(name[1..], StringComparison.Ordinal)))
                {
                    yield return @interface;
                }
            }
        }

        /// <summary>Creates the instance from the container and hands it the provider where it asks for one.</summary>
        private static Func<IServiceProvider, object> Factory(Type type)
        {
            var constructors = type.GetConstructors();
            var factory = constructors.Length == 1 ? ActivatorUtilities.CreateFactory(type, Type.EmptyTypes) : null;
            return sp =>
            {
                var instance = factory != null ? factory(sp, null) : ActivatorUtilities.CreateInstance(sp, type);
                if (instance is IServiceProviderAccessor accessor)
                {
                    accessor.ServiceProvider = sp;
                }
                return instance;
            };
        }
    }
}
