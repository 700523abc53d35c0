// Stand-in for ABP's event buses (Volo.Abp.EventBus, .Local, .Distributed) and the entity event data and ETO
// base classes. Both buses run in process: a publish awaits every handler registered for the event type, and a
// handler's exception reaches the publisher. A local publish reaches only local handlers, as in ABP.
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.EventBus
{
    public interface ILocalEventHandler<in TEvent>
    {
        Task HandleEventAsync(TEvent eventData);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class EventNameAttribute(string name) : Attribute
    {
        public string Name { get; } = name;
    }

    public abstract class InProcessEventBus(IServiceProvider serviceProvider, Type handlerInterface)
    {
        /// <summary>
        /// onUnitOfWorkComplete is ignored: the event is handled at once, where ABP waits for an
        /// active unit of work to complete.
        /// </summary>
        public Task PublishAsync<TEvent>(TEvent eventData, bool onUnitOfWorkComplete = true) where TEvent : class
        {
            return PublishAsync(typeof(TEvent), eventData);
        }

        public async Task PublishAsync(Type eventType, object eventData)
        {
            var handlerType = handlerInterface.MakeGenericType(eventType);
            var handle = handlerType.GetMethod("HandleEventAsync")!;
            using var scope = serviceProvider.CreateScope();
            // Only handlers registered for exactly this event type run; ABP also runs handlers
            // registered for the event's base types.
            foreach (var handler in scope.ServiceProvider.GetServices(handlerType))
            {
                try
                {
                    await (Task)handle.Invoke(handler, [eventData])!;
                }
                catch (System.Reflection.TargetInvocationException ex) when (ex.InnerException != null)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Throw(ex.InnerException);
                }
            }
        }
    }
}

namespace Volo.Abp.EventBus.Local
{
    public interface ILocalEventBus
    {
        Task PublishAsync<TEvent>(TEvent eventData, bool onUnitOfWorkComplete = true) where TEvent : class;

        Task PublishAsync(Type eventType, object eventData);
    }

    public class LocalEventBus(IServiceProvider serviceProvider)
        : InProcessEventBus(serviceProvider, typeof(ILocalEventHandler<>)), ILocalEventBus, ISingletonDependency;
}

namespace Volo.Abp.EventBus.Distributed
{
    public interface IDistributedEventHandler<in TEvent>
    {
        Task HandleEventAsync(TEvent eventData);
    }

    public interface IDistributedEventBus
    {
        Task PublishAsync<TEvent>(TEvent eventData, bool onUnitOfWorkComplete = true) where TEvent : class;
    }

    public class DistributedEventBus(IServiceProvider serviceProvider)
        : InProcessEventBus(serviceProvider, typeof(IDistributedEventHandler<>)), IDistributedEventBus, ISingletonDependency;
}

namespace Volo.Abp.Domain.Entities.Events
{
    public class EntityEventData<TEntity>(TEntity entity)
    {
        public TEntity Entity { get; } = entity;
    }

    public class EntityCreatedEventData<TEntity>(TEntity entity) : EntityEventData<TEntity>(entity);

    public class EntityUpdatedEventData<TEntity>(TEntity entity) : EntityEventData<TEntity>(entity);

    public class EntityDeletedEventData<TEntity>(TEntity entity) : EntityEventData<TEntity>(entity);
}

namespace Volo.Abp.Domain.Entities.Events.Distributed
{
    public abstract class EtoBase
    {
        public Dictionary<string, string> Properties { get; } = new();
    }

    public abstract class EntityEto<TKey> : EtoBase
    {
        public TKey Id { get; set; } = default!;
    }
}
