/*
 * Background job that finishes one workflow node task. Its argument carries only the task's Id,
 * and ExecuteAsync passes that Id to WorkFlowEngineManager.FinishNodeTaskAsync, which does the
 * completion.
 */
using System;
using System.Threading.Tasks;
using Volo.Abp.BackgroundJobs;
using Volo.Abp.DependencyInjection;

namespace MideMex.MidaLia.BusinessOperations.WorkFlowInstances;

public class AutoNodeFinishArgs
{
    public Guid NodeTaskId { get; set; }
}

public class AutoNodeFinishJob : AsyncBackgroundJob<AutoNodeFinishArgs>, ITransientDependency
{
    private readonly WorkFlowEngineManager _workFlowEngineManager;

    public AutoNodeFinishJob(WorkFlowEngineManager workFlowEngineManager)
    {
        _workFlowEngineManager = workFlowEngineManager;
    }

    public override async Task ExecuteAsync(AutoNodeFinishArgs args)
    {
        await _workFlowEngineManager.FinishNodeTaskAsync(args.NodeTaskId);
    }
}
