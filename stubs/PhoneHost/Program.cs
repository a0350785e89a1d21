// Stand-in for the phone (Android and its system web view): starts one app as a phone does (device
// stand-ins, MauiProgram, its window) and shows the window's BlazorWebView to a browser at http://127.0.0.1:PORT/.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Storage;
using PhoneHost;

string Arg(string name, string fallback) { var i = Array.IndexOf(args, name); return i >= 0 && i + 1 < args.Length ? args[i + 1] : fallback; }
(string Assembly, Func<MauiApp> Create, int Port) app = args.FirstOrDefault() switch
{
    "teacher" => ("Minevo.Apps.TeacherMaui", Minevo.Apps.TeacherMaui.MauiProgram.CreateMauiApp, 5201),
    "parent" => ("Minevo.Apps.ParentMaui", Minevo.Apps.ParentMaui.MauiProgram.CreateMauiApp, 5202),
    "supervisor" => ("Minevo.Apps.SupervisorMaui", Minevo.Apps.SupervisorMaui.MauiProgram.CreateMauiApp, 5203),
    _ => default
};
if (app.Create is null) { Console.Error.WriteLine("usage: PhoneHost teacher|parent|supervisor [--api URL] [--port N]"); return 1; }
var port = int.Parse(Arg("--port", app.Port.ToString()));

// The phone: its storage survives restarts in ~/.minevo-phone/<app>, and the app is pointed at the API server.
PhoneHost.Device.Install(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".minevo-phone", args[0]));
Preferences.Default.Set("api_base", Arg("--api", "http://127.0.0.1:5186/"));
var maui = app.Create();
((IApplication)maui.Services.GetRequiredService<IApplication>()).CreateWindow(new ActivationState(new MauiContext(maui.Services)));
// Only NavigationPage, ContentPage and Layout are searched, and the first match wins. A Shell or
// any other page yields null, and the host then stops with an exception.
static BlazorWebView? Find(object? e) => e switch
{
    BlazorWebView v => v,
    NavigationPage n => Find(n.CurrentPage),
    ContentPage c => Find(c.Content),
    Layout l => l.Select(Find).FirstOrDefault(v => v != null),
    _ => null
};
var webView = Find(Application.Current!.Windows[0].Page) ?? throw new InvalidOperationException("No BlazorWebView in the app's window.");

// Its web view: the app's static web assets (wwwroot at /, _content/..., _framework/...) and the host page.
var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ApplicationName = app.Assembly, ContentRootPath = AppContext.BaseDirectory });
builder.WebHost.UseStaticWebAssets().UseUrls($"http://127.0.0.1:{port}");
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var web = builder.Build();
var hostPage = webView.HostPage!;
var hostFile = Path.GetRelativePath(Path.GetDirectoryName(hostPage) ?? "", hostPage);
var manager = new BrowserWebViewManager(maui.Services, new Uri($"http://127.0.0.1:{port}/"), web.Environment.WebRootFileProvider, hostFile);
foreach (var rc in webView.RootComponents)
    await manager.Dispatcher.InvokeAsync(() => manager.AddRootComponentAsync(rc.ComponentType!, rc.Selector!,
        rc.Parameters is null ? ParameterView.Empty : ParameterView.FromDictionary(rc.Parameters)));

web.UseWebSockets();
web.UseStaticFiles();
web.Map("/_phone", manager.ServeAsync);
web.MapFallback(async ctx =>
{
    using var reader = new StreamReader(web.Environment.WebRootFileProvider.GetFileInfo(hostFile).CreateReadStream());
    var html = await reader.ReadToEndAsync();
    ctx.Response.ContentType = "text/html; charset=utf-8";
    // The bridge goes just before the host page's first script tag, so that page must contain one,
    // or Insert throws.
    await ctx.Response.WriteAsync(html.Insert(html.IndexOf("<script", StringComparison.OrdinalIgnoreCase), BrowserWebViewManager.Bridge));
});
await web.StartAsync();
Console.WriteLine($"{app.Assembly} on this phone: open http://127.0.0.1:{port}/ (a 412x915 window looks like the phone). Ctrl+C stops.");
await web.WaitForShutdownAsync();
return 0;
