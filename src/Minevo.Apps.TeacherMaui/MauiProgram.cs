using ZXing.Net.Maui.Controls;

namespace Minevo.Apps.TeacherMaui;

public static class MauiProgram
{
    internal static string DefaultLanApi => "http://school-api.example/";

    internal static string ResolveApiBase()
    {
        return Preferences.Default.Get("api_base", "https://school-api.example/");
    }

    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder()
            .UseMauiApp<App>()
            .UseBarcodeReader()
            .ConfigureFonts(fonts => { fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular"); });

        builder.Services.AddMauiBlazorWebView();
        var baseUrl = ResolveApiBase();
        if (!baseUrl.EndsWith('/')) baseUrl += "/";
        builder.Services.AddSingleton<Minevo.Apps.ApiClient.ITokenStore, Services.PreferencesTokenStore>();
        builder.Services.AddSingleton<Services.IQrScannerService, Services.QrScannerService>();
        builder.Services.AddSingleton<Services.SelectedClassContext>();
        builder.Services.AddSingleton<Services.OfflineAttendanceQueue>();

        AppContext.SetSwitch("System.Net.Http.UseNativeHttpHandler", true);

        builder.Services
            .AddHttpClient<Minevo.Apps.ApiClient.MinevoApiClient>(c =>
            {
                c.BaseAddress = new Uri(baseUrl);
                c.Timeout = TimeSpan.FromSeconds(45);
            })
#if ANDROID
            .ConfigurePrimaryHttpMessageHandler(() => new Xamarin.Android.Net.AndroidMessageHandler());
#else
            ;
#endif
        return builder.Build();
    }
}
