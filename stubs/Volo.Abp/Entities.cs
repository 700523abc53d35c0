// Stand-in for ABP's entity base classes (Volo.Abp.Ddd.Domain): entities, aggregate roots, the auditing
// variants and the entity-not-found exception. Only the members this project uses.
using Volo.Abp.Data;

namespace Volo.Abp.Domain.Entities
{
    public interface IEntity
    {
    }

    public interface IEntity<TKey> : IEntity
    {
        TKey Id { get; }
    }

    public abstract class Entity<TKey> : IEntity<TKey>
    {
        public virtual TKey Id { get; protected set; } = default!;
    }

    public abstract class AggregateRoot<TKey> : Entity<TKey>, IHasExtraProperties
    {
        public virtual ExtraPropertyDictionary ExtraProperties { get; protected set; }

        /// <summary>
        /// No ConcurrencyStamp is set and no extra-property defaults are applied, as ABP's
        /// constructor does.
        /// </summary>
        protected AggregateRoot()
        {
            ExtraProperties = new ExtraPropertyDictionary();
        }
    }

    /// <summary>Entities with this flag are hidden from queries once deleted, instead of being removed.</summary>
    public interface ISoftDelete
    {
        bool IsDeleted { get; set; }
    }

    /// <summary>
    /// Unlike ABP's, this exception keeps the entity type and id only in its message, not as
    /// EntityType and Id properties.
    /// </summary>
    public class EntityNotFoundException(Type entityType, object? id = null)
        : Exception(id == null
            ? $"There is no such an entity given the predicate. Entity type: {entityType.FullName}"
            : $"There is no such an entity. Entity type: {entityType.FullName}, id: {id}");
}

namespace Volo.Abp.Domain.Entities.Auditing
{
    /// <summary>Creation, modification and deletion audit properties, set by the repository.</summary>
    public interface IFullAudited : ISoftDelete
    {
        DateTime CreationTime { get; set; }
        Guid? CreatorId { get; set; }
        DateTime? LastModificationTime { get; set; }
        Guid? LastModifierId { get; set; }
        Guid? DeleterId { get; set; }
        DateTime? DeletionTime { get; set; }
    }

    public abstract class AuditedAggregateRoot<TKey> : AggregateRoot<TKey>
    {
        public virtual DateTime CreationTime { get; set; }
        public virtual Guid? CreatorId { get; set; }
        public virtual DateTime? LastModificationTime { get; set; }
        public virtual Guid? LastModifierId { get; set; }
    }

    public abstract class FullAuditedAggregateRoot<TKey> : AuditedAggregateRoot<TKey>, IFullAudited
    {
        public virtual bool IsDeleted { get; set; }
        public virtual Guid? DeleterId { get; set; }
        public virtual DateTime? DeletionTime { get; set; }
    }

    public abstract class FullAuditedEntity<TKey> : Entity<TKey>, IFullAudited
    {
        public virtual DateTime CreationTime { get; set; }
        public virtual Guid? CreatorId { get; set; }
        public virtual DateTime? LastModificationTime { get; set; }
        public virtual Guid? LastModifierId { get; set; }
        public virtual bool IsDeleted { get; set; }
        public virtual Guid? DeleterId { get; set; }
        public virtual DateTime? DeletionTime { get; set; }
    }
}
