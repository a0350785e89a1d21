/*
 * Drives the Teacher app's start pages through bUnit, with a fresh AppHarness for each test built
 * from the app's own MauiProgram. Each test signs in either through the Login page or straight
 * through the API client. It then checks the navigation URI, the token store and the stored class
 * preferences. SignIn types into the page's first input and clicks its first button, so it depends
 * on that markup order. SignedIn reads the token store the harness shares with the app.
 */
using Bunit;
using Bunit.TestDoubles;
using Microsoft.Maui.Storage;
using Minevo.Apps.ApiClient;
using Minevo.Apps.TeacherMaui.Components.Pages;
using Minevo.Apps.TeacherMaui.Services;

namespace Minevo.Tests;

/// <summary>Issue 3: the Teacher app's start (sign-in, class choice, home) against the SchoolApi stand-in.</summary>
public class TeacherStartTests
{
    /// <summary>
    /// Upper bound for every WaitForAssertion here, because sign-in and page loads finish
    /// asynchronously after the click has returned.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    private static Task<AppHarness> Start() => AppHarness.StartAsync(Minevo.Apps.TeacherMaui.MauiProgram.CreateMauiApp);

    private static async Task<IRenderedComponent<Login>> SignIn(AppHarness h, string code)
    {
        var cut = h.Ui.Render<Login>();
        await cut.Find("input").ChangeAsync(new() { Value = code });
        await cut.Find("button").ClickAsync(new());
        return cut;
    }

    /// <summary>
    /// Being signed in is judged only by an access token being present in the store, not by the
    /// page on screen.
    /// </summary>
    private static async Task<bool> SignedIn(AppHarness h) => await h.Get<ITokenStore>().GetAccessTokenAsync() is not null;

    [Fact]
    public async Task Teacher_code_signs_in_and_reaches_select_class()
    {
        await using var h = await Start();
        // The code is padded with spaces and in lower case, so this pass relies on the login
        // trimming it and matching it without regard to case.
        var cut = await SignIn(h, " tch2026 ");
        cut.WaitForAssertion(() => Assert.EndsWith("/select-class", h.Nav.Uri), Wait);
        Assert.True(await SignedIn(h));
    }

    [Fact]
    public async Task Supervisor_only_code_is_refused_and_signed_out()
    {
        await using var h = await Start();
        var cut = await SignIn(h, "SUP2026");
        cut.WaitForAssertion(() => Assert.Equal("هذا الرمز لتطبيق المراقب", cut.Find(".minevo-err").TextContent), Wait);
        // The token store is checked as well, since a refused code must leave no tokens behind and
        // not only show the message.
        Assert.False(await SignedIn(h));
        Assert.DoesNotContain("select-class", h.Nav.Uri);
    }

    [Fact]
    public async Task Short_code_is_refused_before_any_request()
    {
        await using var h = await Start();
        // Points the API base at a port nothing answers on, so seeing the length error proves the
        // check ran before any request.
        Preferences.Default.Set("api_base", "http://127.0.0.1:9/"); // a request would fail with a connection message instead
        var cut = await SignIn(h, "ab1");
        cut.WaitForAssertion(() => Assert.StartsWith("اكتب رمز البطاقة كاملاً", cut.Find(".minevo-err").TextContent), Wait);
    }

    [Fact]
    public async Task Picked_class_is_stored_and_home_shows_it_with_the_pupil_count()
    {
        await using var h = await Start();
        await h.Api.LoginWithCodeAsync("TCH2026");
        var pick = h.Ui.Render<SelectClass>();
        await pick.WaitForElement(".minevo-child-card", Wait).ClickAsync(new());
        // History.First() is the latest entry in bUnit's navigation manager, so picking a class
        // must have navigated to the root.
        Assert.Equal("/", ((BunitNavigationManager)h.Nav).History.First().Uri);
        // The class name is kept in preferences, which is what the freshly rendered Home reads
        // below.
        Assert.Equal("السنة الثالثة أ", Preferences.Default.Get("minevo_selected_class_name", ""));

        var home = h.Ui.Render<Home>(); // the forced reload: a fresh page reads the stored class
        // The figure in the stats block is the pupil count of the picked class.
        home.WaitForAssertion(() => Assert.Equal("4", home.Find(".minevo-stats .s.g b").TextContent), Wait);
        Assert.Contains("سمير بن علي", home.Find("h1").TextContent);
        Assert.Contains("السنة الثالثة أ", home.Find("p.minevo-sub").TextContent);
    }

    [Fact]
    public async Task Logout_from_select_class_clears_tokens_and_class()
    {
        await using var h = await Start();
        await h.Api.LoginWithCodeAsync("TCH2026");
        var ctx = h.Get<SelectedClassContext>();
        // Selecting through the context stores the class id preference first, so the final check
        // proves logout removed it.
        ctx.Select((await h.Api.GetClassesAsync())![0]);
        var cut = h.Ui.Render<SelectClass>();
        // Waits until the selected class's card is marked "on", so the button is not clicked while
        // the page is still loading.
        cut.WaitForElement(".minevo-child-card.on", Wait);
        await cut.Find("button").ClickAsync(new());
        cut.WaitForAssertion(() => Assert.EndsWith("/login", h.Nav.Uri), Wait);
        Assert.False(await SignedIn(h));
        Assert.Null(ctx.ClassId);
        Assert.False(Preferences.Default.ContainsKey("minevo_selected_class_id"));
    }
}
