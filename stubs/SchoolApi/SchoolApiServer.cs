// Part of the SchoolApi stand-in (the school's API server): builds, configures and starts the minimal API.
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.DataProtection;

namespace SchoolApi;

public static class SchoolApiServer
{
    public const string DefaultUrl = "http://127.0.0.1:5186";

    /// <summary>Starts the stand-in on <paramref name="url"/> with state from seed.json (default: beside the assembly).</summary>
    public static async Task<WebApplication> StartAsync(string url, string? seedFile = null)
    {
        var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.UseUrls(url);
        // Minimal APIs use the web JSON defaults already; the enum converter makes them MinevoApiClient.Json.
        builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.Converters.Add(new JsonStringEnumConverter()));
        var state = State.Load(seedFile ?? Path.Combine(AppContext.BaseDirectory, "seed.json"));
        builder.Services.AddSingleton(state);
        // Tokens are signed with the data-protection keys kept in the user's profile, so they outlive a restart.
        builder.Services.AddDataProtection().SetApplicationName("SchoolApi");
        builder.Logging.AddFilter("Microsoft.AspNetCore.DataProtection", LogLevel.Error);
        var app = builder.Build();
        state.Tokens = app.Services.GetRequiredService<IDataProtectionProvider>().CreateProtector("tokens").ToTimeLimitedDataProtector();

        // One request at a time: the single lock that keeps the in-memory state consistent.
        var gate = new SemaphoreSlim(1, 1);
        app.Use(async (ctx, next) =>
        {
            await gate.WaitAsync();
            try
            {
                var path = ctx.Request.Path.Value ?? "";
                // A web view's <img> sends no bearer header: the pupil photo answers without one.
                if (path.StartsWith("/api/v1/", StringComparison.OrdinalIgnoreCase) && !path.StartsWith("/api/v1/auth/", StringComparison.OrdinalIgnoreCase)
                    && !(path.StartsWith("/api/v1/students/", StringComparison.OrdinalIgnoreCase) && path.EndsWith("/photo", StringComparison.OrdinalIgnoreCase)))
                {
                    var h = ctx.Request.Headers.Authorization.ToString();
                    var token = h.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? h[7..].Trim() : "";
                    if (state.UserOf(token) is not { } user)
                    {
                        await Api.Err(401, "انتهت الجلسة — سجّل الدخول مجدداً").ExecuteAsync(ctx);
                        return;
                    }
                    ctx.Items["user"] = user;
                }
                await next();
            }
            finally { gate.Release(); }
        });

        var api = app.MapGroup("/api/v1");
        AuthEndpoints.Map(api);
        CommonEndpoints.Map(api);
        ParentEndpoints.Map(api);
        SupervisorEndpoints.Map(api);
        TeacherAttendanceEndpoints.Map(api);
        TeacherTeachingEndpoints.Map(api);
        ReportEndpoints.Map(api);
        await app.StartAsync();
        return app;
    }
}

/// <summary>Small helpers shared by the endpoint files.</summary>
public static class Api
{
    public static User Me(this HttpContext ctx) => (User)ctx.Items["user"]!;
    public static IResult Err(int status, string message) => Results.Json(new { error = message }, statusCode: status);
    public static IResult NotFound(string what = "غير موجود") => Err(404, what);
    public static IResult Bad(string message) => Err(400, message);
}
