// Stand-in for ABP's Volo.Abp.Domain.Services: the domain service base with the members this project uses.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Guids;

namespace Volo.Abp.Domain.Services
{
    public interface IDomainService : ITransientDependency
    {
    }

    public abstract class DomainService : IDomainService, IServiceProviderAccessor
    {
        /// <summary>Set by the conventional registration when the service is resolved.</summary>
        public IServiceProvider? ServiceProvider { get; set; }

        /// <summary>
        /// This stub resolves the service on every access; ABP resolves it once and caches it.
        /// </summary>
        protected IGuidGenerator GuidGenerator =>
            ServiceProvider?.GetService<IGuidGenerator>() ?? SimpleGuidGenerator.Instance;

        protected ILogger Logger =>
            ServiceProvider?.GetService<ILoggerFactory>()?.CreateLogger(GetType().FullName!) ?? NullLogger.Instance;
    }
}

namespace Volo.Abp.DependencyInjection
{
    /// <summary>Classes that get the resolving service provider handed in (ABP does this by property injection).</summary>
    public interface IServiceProviderAccessor
    {
        IServiceProvider? ServiceProvider { get; set; }
    }
}
