/*
 * Builds the MAUI app, registering the Blazor web view, singleton token store, selected-child
 * context and speech service, and a typed API client whose base address comes from saved
 * preferences or the client default.
 */
using Minevo.Apps.ApiClient;
using Minevo.Apps.ParentMaui.Services;

namespace Minevo.Apps.ParentMaui;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .ConfigureFonts(fonts => { fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular"); });

        builder.Services.AddMauiBlazorWebView();

        // Read once at startup and captured below, so a changed saved address only applies after a
        // restart.
        var apiBase = ResolveApiBase();
        if (!apiBase.EndsWith('/')) apiBase += "/";

        builder.Services.AddSingleton<ITokenStore, PreferencesTokenStore>();
        builder.Services.AddSingleton<SelectedChildContext>();
        builder.Services.AddSingleton<ISpeechService, MauiSpeechService>();

        builder.Services.AddHttpClient<MinevoApiClient>(c =>
        {
            c.BaseAddress = new Uri(apiBase);
            c.Timeout = TimeSpan.FromSeconds(45);
        });

        return builder.Build();
    }

    /// <summary>The address Login saved under "api_base", else the client's default address.</summary>
    internal static string ResolveApiBase() => Preferences.Default.Get("api_base", new MinevoApiOptions().BaseUrl);
}
