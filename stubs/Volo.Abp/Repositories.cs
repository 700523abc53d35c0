// Stand-in for ABP's repositories (Volo.Abp.Domain.Repositories) over one in-memory store per application.
// As EF Core does for an aggregate, storing an entity also stores the entities of its collection properties
// under their own type (and an update drops the ones taken out of the collection). Soft delete and tenant
// filters apply unless IDataFilter lifts them; empty Guid ids get one from IGuidGenerator; audit properties are
// set; insert, update and delete publish the entity events on the local event bus.
using System.Collections;
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using Volo.Abp.Data;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.Domain.Entities.Events;
using Volo.Abp.EventBus.Local;
using Volo.Abp.Guids;
using Volo.Abp.MultiTenancy;
using Volo.Abp.Users;

namespace Volo.Abp.Domain.Repositories
{
    public interface IRepository
    {
    }

    public interface IReadOnlyRepository<TEntity> : IRepository where TEntity : class, IEntity
    {
        Task<IQueryable<TEntity>> GetQueryableAsync();

        Task<List<TEntity>> GetListAsync(bool includeDetails = false, CancellationToken cancellationToken = default);

        Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> predicate, bool includeDetails = false,
            CancellationToken cancellationToken = default);
    }

    public interface IReadOnlyRepository<TEntity, TKey> : IReadOnlyRepository<TEntity> where TEntity : class, IEntity<TKey>
    {
        Task<TEntity> GetAsync(TKey id, bool includeDetails = true, CancellationToken cancellationToken = default);

        Task<TEntity?> FindAsync(TKey id, bool includeDetails = true, CancellationToken cancellationToken = default);
    }

    public interface IRepository<TEntity, TKey> : IReadOnlyRepository<TEntity, TKey> where TEntity : class, IEntity<TKey>
    {
        Task<TEntity> GetAsync(Expression<Func<TEntity, bool>> predicate, bool includeDetails = true,
            CancellationToken cancellationToken = default);

        Task<TEntity?> FindAsync(Expression<Func<TEntity, bool>> predicate, bool includeDetails = true,
            CancellationToken cancellationToken = default);

        Task<TEntity> InsertAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default);

        Task InsertManyAsync(IEnumerable<TEntity> entities, bool autoSave = false, CancellationToken cancellationToken = default);

        Task<TEntity> UpdateAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default);

        Task UpdateManyAsync(IEnumerable<TEntity> entities, bool autoSave = false, CancellationToken cancellationToken = default);

        Task DeleteAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default);

        Task DeleteAsync(Expression<Func<TEntity, bool>> predicate, bool autoSave = false,
            CancellationToken cancellationToken = default);
    }

    public static class RepositoryAsyncExtensions
    {
        public static async Task<T?> FirstOrDefaultAsync<T>(this IReadOnlyRepository<T> repository,
            Expression<Func<T, bool>> predicate, CancellationToken cancellationToken = default) where T : class, IEntity
            => (await repository.GetQueryableAsync()).FirstOrDefault(predicate);

        public static async Task<T> FirstAsync<T>(this IReadOnlyRepository<T> repository,
            Expression<Func<T, bool>> predicate, CancellationToken cancellationToken = default) where T : class, IEntity
            => (await repository.GetQueryableAsync()).First(predicate);

        public static async Task<bool> AnyAsync<T>(this IReadOnlyRepository<T> repository,
            Expression<Func<T, bool>> predicate, CancellationToken cancellationToken = default) where T : class, IEntity
            => (await repository.GetQueryableAsync()).Any(predicate);
    }

    /// <summary>The application's in-memory store: entities by their type, kept by reference.</summary>
    public class InMemoryStore : ISingletonDependency
    {
        private readonly ConcurrentDictionary<Type, List<object>> _sets = new();

        /// <summary>The children each stored parent held when it was last saved, by collection property.</summary>
        internal ConditionalWeakTable<object, Dictionary<PropertyInfo, List<object>>> Children { get; } = new();

        public object SyncRoot { get; } = new();

        public List<object> Set(Type entityType) => _sets.GetOrAdd(entityType, _ => []);
    }

    public class InMemoryRepository<TEntity, TKey>(
        InMemoryStore store,
        IDataFilter dataFilter,
        ICurrentTenant currentTenant,
        ICurrentUser currentUser,
        IGuidGenerator guidGenerator,
        ILocalEventBus localEventBus) : IRepository<TEntity, TKey> where TEntity : class, IEntity<TKey>
    {
        private static readonly ConcurrentDictionary<Type, PropertyInfo[]> ChildCollections = new();

        protected IQueryable<TEntity> Query()
        {
            var softDelete = dataFilter.IsEnabled<ISoftDelete>();
            var multiTenant = dataFilter.IsEnabled<IMultiTenant>();
            var tenantId = currentTenant.Id;
            lock (store.SyncRoot)
            {
                // The filtered set is copied to a list under the lock, so a queryable already
                // returned does not see later inserts or deletes; ABP's queryable runs against the
                // database when it is enumerated.
                return store.Set(typeof(TEntity)).Cast<TEntity>()
                    .Where(e => !softDelete || e is not ISoftDelete || !((ISoftDelete)e).IsDeleted)
                    .Where(e => !multiTenant || e is not IMultiTenant || ((IMultiTenant)e).TenantId == tenantId)
                    .ToList().AsQueryable();
            }
        }

        public Task<IQueryable<TEntity>> GetQueryableAsync() => Task.FromResult(Query());

        /// <summary>
        /// includeDetails and cancellationToken are ignored in every method here; entities are held
        /// whole, so their collections are always present.
        /// </summary>
        public Task<List<TEntity>> GetListAsync(bool includeDetails = false, CancellationToken cancellationToken = default)
            => Task.FromResult(Query().ToList());

        public Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> predicate, bool includeDetails = false,
            CancellationToken cancellationToken = default)
            => Task.FromResult(Query().Where(predicate).ToList());

        public async Task<TEntity> GetAsync(TKey id, bool includeDetails = true, CancellationToken cancellationToken = default)
            => await FindAsync(id, includeDetails, cancellationToken) ?? throw new EntityNotFoundException(typeof(TEntity), id);

        public Task<TEntity?> FindAsync(TKey id, bool includeDetails = true, CancellationToken cancellationToken = default)
            => Task.FromResult(Query().FirstOrDefault(e => EqualityComparer<TKey>.Default.Equals(e.Id, id)));

        public async Task<TEntity> GetAsync(Expression<Func<TEntity, bool>> predicate, bool includeDetails = true,
            CancellationToken cancellationToken = default)
            => await FindAsync(predicate, includeDetails, cancellationToken) ?? throw new EntityNotFoundException(typeof(TEntity));

        public Task<TEntity?> FindAsync(Expression<Func<TEntity, bool>> predicate, bool includeDetails = true,
            CancellationToken cancellationToken = default)
            => Task.FromResult(Query().Where(predicate).SingleOrDefault());

        /// <summary>
        /// autoSave is ignored: the store changes at once, where ABP with autoSave false leaves
        /// saving to the unit of work.
        /// </summary>
        public async Task<TEntity> InsertAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            lock (store.SyncRoot)
            {
                Add(typeof(TEntity), entity);
            }
            // The event goes out right after the store changes and is awaited, so a handler's
            // exception reaches the caller with the entity already stored; ABP publishes entity
            // events when changes are saved.
            await localEventBus.PublishAsync(new EntityCreatedEventData<TEntity>(entity));
            return entity;
        }

        public async Task InsertManyAsync(IEnumerable<TEntity> entities, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            foreach (var entity in entities.ToList())
            {
                await InsertAsync(entity, autoSave, cancellationToken);
            }
        }

        public async Task<TEntity> UpdateAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            lock (store.SyncRoot)
            {
                if (!store.Set(typeof(TEntity)).Contains(entity))
                {
                    var stored = store.Set(typeof(TEntity)).Cast<TEntity>()
                        .FirstOrDefault(e => EqualityComparer<TKey>.Default.Equals(e.Id, entity.Id))
                        ?? throw new EntityNotFoundException(typeof(TEntity), entity.Id);
                    store.Set(typeof(TEntity))[store.Set(typeof(TEntity)).IndexOf(stored)] = entity;
                }
                if (entity is IFullAudited audited)
                {
                    audited.LastModificationTime = DateTime.Now;
                    audited.LastModifierId = currentUser.Id;
                }
                SaveChildren(entity);
            }
            await localEventBus.PublishAsync(new EntityUpdatedEventData<TEntity>(entity));
            return entity;
        }

        public async Task UpdateManyAsync(IEnumerable<TEntity> entities, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            foreach (var entity in entities.ToList())
            {
                await UpdateAsync(entity, autoSave, cancellationToken);
            }
        }

        public async Task DeleteAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            lock (store.SyncRoot)
            {
                Remove(typeof(TEntity), entity);
            }
            await localEventBus.PublishAsync(new EntityDeletedEventData<TEntity>(entity));
        }

        public async Task DeleteAsync(Expression<Func<TEntity, bool>> predicate, bool autoSave = false,
            CancellationToken cancellationToken = default)
        {
            foreach (var entity in Query().Where(predicate).ToList())
            {
                await DeleteAsync(entity, autoSave, cancellationToken);
            }
        }

        private void Add(Type entityType, object entity)
        {
            if (entity is Entity<Guid> guidEntity && guidEntity.Id == Guid.Empty)
            {
                EntityIdSetter.Set(guidEntity, guidGenerator.Create());
            }
            if (entity is IFullAudited audited)
            {
                // CreationTime is always overwritten here; ABP sets it only while it still holds
                // the default value.
                audited.CreationTime = DateTime.Now;
                audited.CreatorId ??= currentUser.Id;
            }
            if (entity is IMultiTenant { TenantId: null } && currentTenant.Id != null)
            {
                entity.GetType().GetProperty(nameof(IMultiTenant.TenantId))?.SetValue(entity, currentTenant.Id);
            }
            store.Set(entityType).Add(entity);
            SaveChildren(entity);
        }

        private void Remove(Type entityType, object entity)
        {
            if (entity is ISoftDelete softDelete)
            {
                softDelete.IsDeleted = true;
                if (entity is IFullAudited audited)
                {
                    audited.DeletionTime = DateTime.Now;
                    audited.DeleterId = currentUser.Id;
                }
                return;
            }
            store.Set(entityType).Remove(entity);
            if (store.Children.TryGetValue(entity, out var children))
            {
                foreach (var (property, items) in children)
                {
                    items.ForEach(child => Remove(ElementType(property)!, child));
                }
            }
        }

        /// <summary>Stores the entities of the collection properties, and drops those taken out since the last save.</summary>
        private void SaveChildren(object entity)
        {
            var saved = store.Children.GetOrCreateValue(entity);
            foreach (var property in ChildCollections.GetOrAdd(entity.GetType(), FindChildCollections))
            {
                var elementType = ElementType(property)!;
                var current = (property.GetValue(entity) as IEnumerable)?.Cast<object>().ToList() ?? [];
                var previous = saved.GetValueOrDefault(property) ?? [];
                foreach (var child in previous.Where(c => !current.Contains(c)))
                {
                    Remove(elementType, child);
                }
                foreach (var child in current)
                {
                    if (!store.Set(elementType).Contains(child))
                    {
                        Add(elementType, child);
                    }
                    else
                    {
                        SaveChildren(child);
                    }
                }
                saved[property] = current;
            }
        }

        private static PropertyInfo[] FindChildCollections(Type type) => type
            .GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.GetIndexParameters().Length == 0 && ElementType(p) != null)
            .ToArray();

        private static Type? ElementType(PropertyInfo property)
        {
            var enumerable = property.PropertyType == typeof(string) ? null : property.PropertyType.GetInterfaces()
                .Append(property.PropertyType)
                .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            var element = enumerable?.GetGenericArguments()[0];
            return element != null && element.IsClass && typeof(IEntity).IsAssignableFrom(element) ? element : null;
        }
    }

    /// <summary>Sets an entity's id, whose setter is protected, as ABP's EntityHelper does.</summary>
    public static class EntityIdSetter
    {
        public static void Set<TKey>(Entity<TKey> entity, TKey id)
        {
            typeof(Entity<TKey>).GetProperty(nameof(Entity<TKey>.Id))!.SetValue(entity, id);
        }
    }
}
