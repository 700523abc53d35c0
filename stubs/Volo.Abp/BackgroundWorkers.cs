// Stand-in for ABP's Volo.Abp.Threading timer, Volo.Abp.BackgroundWorkers and Volo.Abp.BackgroundJobs.
// A periodic worker runs DoWorkAsync each timer period in its own scope until the application shuts down;
// an enqueued background job runs at once, in process, through the job class registered for its args type.
using System.Collections.Concurrent;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.Threading
{
    public class AbpAsyncTimer : ITransientDependency
    {
        private CancellationTokenSource? _stopping;

        public Func<AbpAsyncTimer, Task> Elapsed { get; set; } = _ => Task.CompletedTask;

        /// <summary>Milliseconds between two runs.</summary>
        public int Period { get; set; }

        public void Start()
        {
            _stopping = new CancellationTokenSource();
            var token = _stopping.Token;
            _ = Task.Run(async () =>
            {
                while (true)
                {
                    await Task.Delay(Period, token);
                    // An exception from Elapsed ends this loop for good and is swallowed by the
                    // continuation, whereas ABP's timer logs it and keeps running.
                    await Elapsed(this);
                }
            }, token).ContinueWith(_ => { }, TaskScheduler.Default);
        }

        public void Stop() => _stopping?.Cancel();
    }
}

namespace Volo.Abp.BackgroundWorkers
{
    using Volo.Abp.Threading;

    public interface IBackgroundWorker : ISingletonDependency
    {
        Task StartAsync(CancellationToken cancellationToken = default);

        Task StopAsync(CancellationToken cancellationToken = default);
    }

    public class PeriodicBackgroundWorkerContext(IServiceProvider serviceProvider)
    {
        public IServiceProvider ServiceProvider { get; } = serviceProvider;
    }

    public abstract class AsyncPeriodicBackgroundWorkerBase : IBackgroundWorker
    {
        protected AbpAsyncTimer Timer { get; }

        protected IServiceScopeFactory ServiceScopeFactory { get; }

        protected AsyncPeriodicBackgroundWorkerBase(AbpAsyncTimer timer, IServiceScopeFactory serviceScopeFactory)
        {
            Timer = timer;
            ServiceScopeFactory = serviceScopeFactory;
            Timer.Elapsed = Timer_Elapsed;
        }

        public virtual Task StartAsync(CancellationToken cancellationToken = default)
        {
            Timer.Start();
            return Task.CompletedTask;
        }

        public virtual Task StopAsync(CancellationToken cancellationToken = default)
        {
            Timer.Stop();
            return Task.CompletedTask;
        }

        private async Task Timer_Elapsed(AbpAsyncTimer timer)
        {
            using var scope = ServiceScopeFactory.CreateScope();
            try
            {
                await DoWorkAsync(new PeriodicBackgroundWorkerContext(scope.ServiceProvider));
            }
            catch (Exception ex)
            {
                scope.ServiceProvider.GetRequiredService<ILoggerFactory>().CreateLogger(GetType()).LogException(ex);
            }
        }

        protected abstract Task DoWorkAsync(PeriodicBackgroundWorkerContext workerContext);
    }

    public static class BackgroundWorkerManager
    {
        private static readonly ConcurrentDictionary<IServiceProvider, ConcurrentBag<IBackgroundWorker>> Started = new();

        /// <summary>Starts the worker (resolved from the application) and stops it when the application shuts down.</summary>
        public static async Task AddBackgroundWorkerAsync<TWorker>(this ApplicationInitializationContext context)
            where TWorker : IBackgroundWorker
        {
            var worker = context.ServiceProvider.GetRequiredService<TWorker>();
            await worker.StartAsync();
            context.ServiceProvider.GetRequiredService<ILoggerFactory>().CreateLogger(typeof(BackgroundWorkerManager))
                .LogInformation("Started background worker {Worker}", typeof(TWorker).Name);
            Started.GetOrAdd(context.ServiceProvider, _ => []).Add(worker);
        }

        internal static async Task StopAllAsync(IServiceProvider serviceProvider)
        {
            if (Started.TryRemove(serviceProvider, out var workers))
            {
                foreach (var worker in workers)
                {
                    await worker.StopAsync();
                }
            }
        }
    }
}

namespace Volo.Abp.BackgroundJobs
{
    public enum BackgroundJobPriority
    {
        Normal = 15
    }

    public interface IAsyncBackgroundJob<in TArgs>
    {
        Task ExecuteAsync(TArgs args);
    }

    public abstract class AsyncBackgroundJob<TArgs> : IAsyncBackgroundJob<TArgs>
    {
        public abstract Task ExecuteAsync(TArgs args);
    }

    public interface IBackgroundJobManager
    {
        Task<string> EnqueueAsync<TArgs>(TArgs args, BackgroundJobPriority priority = BackgroundJobPriority.Normal,
            TimeSpan? delay = null);
    }

    public class BackgroundJobManager(IServiceScopeFactory serviceScopeFactory) : IBackgroundJobManager, ISingletonDependency
    {
        /// <summary>
        /// Runs the job at once in a new scope after waiting out any delay, so the caller awaits it
        /// and sees its exceptions, and priority is ignored. ABP instead stores jobs and runs them
        /// later from a background worker.
        /// </summary>
        public async Task<string> EnqueueAsync<TArgs>(TArgs args, BackgroundJobPriority priority = BackgroundJobPriority.Normal,
            TimeSpan? delay = null)
        {
            if (delay != null)
            {
                await Task.Delay(delay.Value);
            }
            using var scope = serviceScopeFactory.CreateScope();
            await scope.ServiceProvider.GetRequiredService<IAsyncBackgroundJob<TArgs>>().ExecuteAsync(args);
            return Guid.NewGuid().ToString();
        }
    }
}
