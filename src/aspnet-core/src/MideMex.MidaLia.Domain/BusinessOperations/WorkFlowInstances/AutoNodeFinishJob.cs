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
    private readonly WorkFlowManager _workFlowManager;

    public AutoNodeFinishJob(WorkFlowManager workFlowManager)
    {
        _workFlowManager = workFlowManager;
    }

    public override async Task ExecuteAsync(AutoNodeFinishArgs args)
    {
        await _workFlowManager.FinishNodeTask(args.NodeTaskId);
    }
}
