// Stand-in for ABP's Volo.Abp.Uow. The in-memory store and the database commands here apply at once, so a unit
// of work only marks where one begins and completes.
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.Uow
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method)]
    public class UnitOfWorkAttribute : Attribute
    {
        public UnitOfWorkAttribute()
        {
        }

        public UnitOfWorkAttribute(bool isTransactional)
        {
        }
    }

    public interface IUnitOfWork : IDisposable
    {
        Task CompleteAsync(CancellationToken cancellationToken = default);
    }

    public interface IUnitOfWorkManager
    {
        IUnitOfWork Begin(bool requiresNew = false, bool isTransactional = false);
    }

    public class UnitOfWorkManager : IUnitOfWorkManager, ISingletonDependency
    {
        public IUnitOfWork Begin(bool requiresNew = false, bool isTransactional = false) => new UnitOfWork();

        private sealed class UnitOfWork : IUnitOfWork
        {
            public Task CompleteAsync(CancellationToken cancellationToken = default) => Task.CompletedTask;

            public void Dispose()
            {
            }
        }
    }
}
