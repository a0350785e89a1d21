using Minevo.Apps.ApiClient;
using Minevo.Apps.SupervisorMaui.Services;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Extensions.Logging;
using ZXing.Net.Maui.Controls;

namespace Minevo.Apps.SupervisorMaui;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .UseBarcodeReader()
            .ConfigureFonts(fonts => { fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular"); });

        builder.Services.AddMauiBlazorWebView();

        var apiBase = ResolveApiBase();
        if (!apiBase.EndsWith('/')) apiBase += "/";

        // Platform dependencies — MauiProgram is the composition root.
        builder.Services.AddSingleton<ITokenStore, PreferencesTokenStore>();
        builder.Services.AddSingleton<IQrScannerService, QrScannerService>();
        builder.Services.AddSingleton<SelectedClassContext>();

        // Offline attendance queue. Singleton so the queue is shared across routes.
        builder.Services.AddSingleton<OfflineAttendanceQueue>();

        // HttpClient: Android MAUI uses AndroidMessageHandler.
        System.AppContext.SetSwitch("System.Net.Http.UseNativeHttpHandler", true);
        builder.Services.AddHttpClient<MinevoApiClient>(c =>
            {
                c.BaseAddress = new Uri(apiBase);
                c.Timeout = TimeSpan.FromSeconds(45);
            })
            .ConfigurePrimaryHttpMessageHandler(() =>
#if ANDROID
                new Xamarin.Android.Net.AndroidMessageHandler()
#else
                new HttpClientHandler()
#endif
            );

        return builder.Build();
    }

    internal static string DefaultLanApi => "http://attendance-gateway.example/";

    internal static string ResolveApiBase()
    {
        return Preferences.Default.Get("api_base", "https://attendance-gateway.example/");
    }
}
