/*
 * Periodic worker that scans for node tasks in the AutoExecuted status and enqueues one
 * AutoNodeFinishJob per task. The finishing work then runs in those background jobs, not inside
 * the scan.
 */
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Threading.Tasks;
using Volo.Abp.BackgroundJobs;
using Volo.Abp.BackgroundWorkers;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Threading;

namespace MideMex.MidaLia.BusinessOperations.WorkFlowInstances;

public class AutoNodeWorker : AsyncPeriodicBackgroundWorkerBase
{
    private readonly IRepository<WorkFlowNodeTask, Guid> _nodeTaskRepository;
    private readonly IBackgroundJobManager _backgroundJobManager;

    public AutoNodeWorker(
        AbpAsyncTimer timer,
        IServiceScopeFactory serviceScopeFactory,
        IRepository<WorkFlowNodeTask, Guid> nodeTaskRepository,
        IBackgroundJobManager backgroundJobManager
        ) : base(timer, serviceScopeFactory)
    {
        _nodeTaskRepository = nodeTaskRepository;
        _backgroundJobManager = backgroundJobManager;
        // Period is in milliseconds, so 60000 gives one scan per minute.
        timer.Period = 60000;
    }

    protected override async Task DoWorkAsync(PeriodicBackgroundWorkerContext workerContext)
    {
        // This method never changes a task's status, so a task still AutoExecuted at the next tick
        // is enqueued again.
        var autoTasks = await _nodeTaskRepository.GetListAsync(a => a.WorkFlowNodeStatus == SystemDictionaries.WorkFlows.WorkFlowInstances.WorkFlowNodeStatus.AutoExecuted);
        foreach (var task in autoTasks)
        {
            await _backgroundJobManager.EnqueueAsync(new AutoNodeFinishArgs { NodeTaskId = task.Id }, BackgroundJobPriority.Normal);
        }
    }
}
