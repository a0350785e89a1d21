using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Storage;
using Minevo.Apps.ApiClient;

namespace Minevo.Tests;

/// <summary>
/// One app as the phone stand-in runs it: device services in a fresh data folder, a fresh SchoolApi
/// stand-in saved as "api_base", the app's own MauiProgram.CreateMauiApp() services behind bUnit.
/// </summary>
public sealed class AppHarness : IAsyncDisposable
{
    // A cold first request on a busy two-core machine takes longer than bUnit's 1 s default, and tests
    // that block on the renderer must not starve the server's and the client's pool threads.
    static AppHarness()
    {
        BunitContext.DefaultWaitTimeout = TimeSpan.FromSeconds(10);
        ThreadPool.SetMinThreads(32, 32);
    }

    private readonly string _dir = Directory.CreateTempSubdirectory("minevo-test-").FullName;
    public SchoolApiFixture School { get; } = new();

    public BunitContext Ui { get; } = new();
    public MauiApp App { get; private set; } = null!;
    public string ApiBase => School.BaseUrl;

    public NavigationManager Nav => Ui.Services.GetRequiredService<NavigationManager>();
    public MinevoApiClient Api => Get<MinevoApiClient>();
    public T Get<T>() where T : notnull => App.Services.GetRequiredService<T>();

    public static async Task<AppHarness> StartAsync(Func<MauiApp> createMauiApp)
    {
        var h = new AppHarness();
        await h.School.InitializeAsync();
        PhoneHost.Device.Install(h._dir);
        Preferences.Default.Set("api_base", h.ApiBase);
        h.App = createMauiApp();
        h.Ui.Services.AddFallbackServiceProvider(h.App.Services);
        h.Ui.JSInterop.Mode = JSRuntimeMode.Loose;
        return h;
    }

    public async ValueTask DisposeAsync()
    {
        await Ui.DisposeAsync();
        App.Dispose();
        await School.DisposeAsync();
        try { Directory.Delete(_dir, true); } catch (IOException) { }
    }
}
