/*
 * Starts the ABP application from the domain module and logs the loaded module names. Ctrl+C or
 * process exit completes one shared signal, which the main flow awaits before it shuts the
 * application down.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using MideMex.MidaLia;
using Volo.Abp;

using var application = await AbpApplicationFactory.CreateAsync<MidaLiaDomainModule>();
await application.InitializeAsync();

var logger = application.ServiceProvider.GetRequiredService<ILoggerFactory>().CreateLogger("MideMex.MidaLia.Host");
logger.LogInformation("MidaLia is running with modules {Modules}; press Ctrl+C to stop.",
    string.Join(", ", application.Modules.Select(m => m.GetType().Name)));

var stopped = new TaskCompletionSource();
Console.CancelKeyPress += (_, e) =>
{
    // Cancelling the default Ctrl+C termination keeps the process alive, so ShutdownAsync below
    // still runs.
    e.Cancel = true;
    stopped.TrySetResult();
};
AppDomain.CurrentDomain.ProcessExit += (_, _) => stopped.TrySetResult();
await stopped.Task;

await application.ShutdownAsync();
logger.LogInformation("MidaLia stopped.");
