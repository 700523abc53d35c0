/*
 * xUnit calls InitializeAsync before each test and DisposeAsync after it, so every test gets a
 * newly built ABP application that is shut down and disposed once the test finishes.
 */
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp;
using Xunit;

namespace MideMex.MidaLia;

/// <summary>Each test class gets the application the host starts, built from <see cref="MidaLiaDomainModule"/>.</summary>
public abstract class MidaLiaTestBase : IAsyncLifetime
{
    protected IAbpApplicationWithInternalServiceProvider Application { get; private set; } = null!;

    protected T GetRequiredService<T>() where T : notnull => Application.ServiceProvider.GetRequiredService<T>();

    public async Task InitializeAsync()
    {
        Application = await AbpApplicationFactory.CreateAsync<MidaLiaDomainModule>();
        // Application stays null until this line runs, so GetRequiredService only works after
        // InitializeAsync.
        await Application.InitializeAsync();
    }

    public async Task DisposeAsync()
    {
        await Application.ShutdownAsync();
        Application.Dispose();
    }
}
