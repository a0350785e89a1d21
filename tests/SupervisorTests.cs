/*
 * Drives the supervisor app's pages through AppHarness: sign-in, home, gate, field, notes, recess
 * and notifications. The harness supplies the app's service container, a running school API at
 * ApiBase and a bUnit renderer. Most tests sign in through SignedIn, render a page, act on its
 * markup, and then check server state through the app's own client. When a test needs another
 * role, Client builds a separate client with its own MemoryTokenStore, so the app's stored token
 * is left alone. Several tests end by disposing the school server to check that a failed request
 * appears as an on-page error.
 */
using System.Text.RegularExpressions;
using Microsoft.Maui.Storage;
using Minevo.Apps.ApiClient;
using Minevo.Apps.SupervisorMaui;
using Minevo.Apps.SupervisorMaui.Components.Pages;

namespace Minevo.Tests;

public class SupervisorTests
{
    /// <summary>
    /// Taken once as a DateOnly, so DaysFrom and the stats queries use the same day.
    /// </summary>
    private static readonly DateOnly Today = DateOnly.FromDateTime(DateTime.Today);


    /// <summary>
    /// The default code signs in as the supervisor whose profile Home expects. The caller owns the
    /// returned harness and must dispose it.
    /// </summary>
    private static async Task<AppHarness> SignedIn(string code = "SUP2026")
    {
        var h = await AppHarness.StartAsync(MauiProgram.CreateMauiApp);
        await h.Api.LoginWithCodeAsync(code);
        return h;
    }

    /// <summary>
    /// A separate HttpClient and MemoryTokenStore let a teacher or parent sign in without replacing
    /// the app's token.
    /// </summary>
    private static MinevoApiClient Client(AppHarness h) => new(new HttpClient { BaseAddress = new Uri(h.ApiBase) }, new MemoryTokenStore());

    [Fact]
    public async Task Login_FieldRolesIn_TeacherRefusedAndCleared_ShortCodeRefusedBeforeAnyRequest()
    {
        await using var h = await AppHarness.StartAsync(MauiProgram.CreateMauiApp);
        // This is the token store from the app's container, the same instance the Login page
        // writes to.
        var tokens = h.Get<ITokenStore>();
        var cut = h.Ui.Render<Login>();
        // Try sends a change event on the single input and then clicks the single button, as a
        // user would.
        async Task Try(string code) { await cut.Find("input").ChangeAsync(new() { Value = code }); await cut.Find("button").ClickAsync(new()); }

        // A lowercase teacher code is recognised but refused for this app, and nothing is stored
        // in the token store.
        await Try("tch2026");
        cut.WaitForAssertion(() => Assert.Contains("هذا الرمز لتطبيق الأستاذ أو ولي الأمر", cut.Markup));
        Assert.Null(await tokens.GetAccessTokenAsync());

        Preferences.Default.Set("api_base", "http://127.0.0.1:9/"); // nothing listens: a request would fail otherwise
        // The code is trimmed and upper-cased to "AB1" before its length is checked. The check
        // runs before any request: the base points at a closed port, so any request would have
        // produced a different error.
        await Try(" ab1 ");
        cut.WaitForAssertion(() => Assert.Contains("اكتب رمز البطاقة كاملاً", cut.Markup));
        Assert.Equal("AB1", cut.Find("input").GetAttribute("value"));

        Preferences.Default.Set("api_base", h.ApiBase);
        // Leading or trailing spaces and lowercase letters are accepted for both field codes.
        foreach (var code in new[] { " gate2026", "sup2026 " })
        {
            // Navigation is reset each time, so reaching the root afterwards proves that this
            // sign-in caused the redirect.
            h.Nav.NavigateTo("/login");
            await Try(code);
            cut.WaitForAssertion(() => Assert.Equal("http://localhost/", h.Nav.Uri));
            Assert.NotNull(await tokens.GetAccessTokenAsync());
        }
        // A successful sign-in stores the normalised API base back in preferences, replacing the
        // value set above.
        Assert.Equal(MinevoLanUrl.Normalize(h.ApiBase), Preferences.Default.Get("api_base", ""));
    }

    // Day is today, week the last seven days, month from the 1st; every school day (or day with records) in the range is listed.
    private static string[] DaysFrom(DateOnly from) => Enumerable.Range(0, Today.DayNumber - from.DayNumber + 1).Select(from.AddDays)
        .Where(d => SchoolApi.State.SchoolDay(d) || d == Today).Select(d => d.ToString("yyyy-MM-dd")).ToArray();

    [Fact]
    public async Task Home_ProfileStatsRangesAndFilters()
    {
        await using var h = await SignedIn();
        var cut = h.Ui.Render<Home>();
        cut.WaitForAssertion(() => Assert.Contains("SUP2026", cut.Markup));
        Assert.Contains("كريم حداد", cut.Markup);
        Assert.Equal(new[] { "2", "8" }, cut.FindAll(".minevo-card")[0].QuerySelectorAll("strong").Skip(1).Select(x => x.TextContent));
        // Shown collects every yyyy-MM-dd date in the markup, in order, so the daily rows can be
        // compared with DaysFrom.
        string[] Shown() => Regex.Matches(cut.Markup, @"\d{4}-\d{2}-\d{2}").Select(m => m.Value).ToArray();
        // Before any filter is chosen, the page shows the month range.
        Assert.Equal(DaysFrom(new DateOnly(Today.Year, Today.Month, 1)), Shown());

        // For example, the week filter starts six days back and lists those days up to today,
        // leaving out non-school days other than today.
        foreach (var (label, from) in new[] { ("اليوم", Today), ("الأسبوع", Today.AddDays(-6)), ("الشهر", new DateOnly(Today.Year, Today.Month, 1)) })
        {
            await cut.FindAll(".filters button").Single(b => b.TextContent == label).ClickAsync(new()); // awaits the handler's stats load
            Assert.Equal(DaysFrom(from), Shown());
            // The active filter button carries the "on" class.
            Assert.Contains("on", cut.FindAll(".filters button").Single(b => b.TextContent == label).ClassList);
        }
        // This returns to the first filter, today, whose arrival count the next assertion reads.
        await cut.FindAll(".filters button")[0].ClickAsync(new());
        Assert.Equal("3", cut.Find(".minevo-stats .s.g b").TextContent); // this morning's arrivals

        // The class is found by name in the roster, and its id is what the select option holds.
        var c3 = (await h.Api.GetSupervisorRosterAsync()).Single(c => c.Name == "السنة الثالثة أ");
        await cut.FindAll("select")[0].ChangeAsync(new() { Value = c3.Id.ToString() });
        // After the class is chosen, the fourth card lists one row per pupil of that class: four.
        Assert.Equal(4, cut.FindAll(".minevo-card")[3].QuerySelectorAll(".minevo-row").Length);
        // The pupil select now offers one option per pupil of the chosen class plus one more, 4 +
        // 1 = 5.
        Assert.Equal(5, cut.FindAll("select")[1].QuerySelectorAll("option").Length);
        Assert.DoesNotContain("السنة الخامسة أ", cut.FindAll(".minevo-card")[2].TextContent);
        // Choosing one pupil narrows the fourth card to that pupil's single row.
        await cut.FindAll("select")[1].ChangeAsync(new() { Value = c3.Students.Single(s => s.FirstName == "أمينة").Id.ToString() });
        Assert.Single(cut.FindAll(".minevo-card")[3].QuerySelectorAll(".minevo-row"));
        Assert.Contains("أمينة بوزيد", cut.FindAll(".minevo-card")[3].TextContent);

        await h.School.DisposeAsync(); // a failed stats load shows its error
        // The week filter reloads the stats, and with the server gone the load fails and its
        // message is shown.
        await cut.FindAll(".filters button")[1].ClickAsync(new());
        Assert.NotEmpty(cut.Find(".minevo-err").TextContent);
    }

    [Fact]
    public async Task Home_CodeChange_NewCodeSignsInOldDoesNot_Logout()
    {
        await using var h = await SignedIn();
        var cut = h.Ui.Render<Home>();
        cut.WaitForAssertion(() => Assert.Contains("SUP2026", cut.Markup));
        // The placeholder is matched by prefix. The code is typed in lowercase and is expected
        // back in uppercase.
        await cut.Find("input[placeholder^='رمز جديد']").ChangeAsync(new() { Value = "karim26" });
        await cut.FindAll("button").Single(b => b.TextContent == "حفظ الرمز").ClickAsync(new());
        cut.WaitForAssertion(() => Assert.Contains("KARIM26", cut.Markup));
        Assert.Contains("تم تغيير الرمز", cut.Markup);
        // A fresh client that signs in with the new code proves the server stored the change, not
        // just the page.
        Assert.Equal("كريم حداد", (await Client(h).LoginWithCodeAsync("KARIM26")).Me.DisplayName);
        // The old code is refused with 401, which surfaces as an HttpRequestException carrying
        // that status.
        var old = await Assert.ThrowsAsync<HttpRequestException>(() => Client(h).LoginWithCodeAsync("SUP2026"));
        Assert.Equal(System.Net.HttpStatusCode.Unauthorized, old.StatusCode);

        // First rather than Single, because more than one button may carry this label.
        await cut.FindAll("button").First(b => b.TextContent == "خروج").ClickAsync(new());
        cut.WaitForAssertion(() => Assert.EndsWith("/login", h.Nav.Uri));
        // Signing out clears the stored token as well as navigating to the login page.
        Assert.Null(await h.Get<ITokenStore>().GetAccessTokenAsync());
    }

    [Fact]
    public async Task Gate_SearchAsYouType_EachActionShownInStatusStatsAndParentsDay_CameraStopsAtPermission()
    {
        await using var h = await SignedIn();
        var cut = h.Ui.Render<Gate>();
        // Before any search, the page lists eight pupils as cards.
        cut.WaitForAssertion(() => Assert.Equal(8, cut.FindAll(".minevo-card").Count));
        // InputAsync raises oninput, so the list filters as the user types, with no search button.
        await cut.Find("input").InputAsync(new() { Value = "أنس" });
        cut.WaitForAssertion(() => Assert.Single(cut.FindAll(".minevo-card")));
        // The matched pupil has no record yet today.
        Assert.Contains("لم يُسجَّل", cut.Markup);
        var anas = (await h.Api.SearchSupervisorStudentsAsync("أنس")).Single().Id;

        // Each tuple holds a button, its confirmation and the status shown beside the class name.
        // The order matters because each status follows from the previous action.
        foreach (var (button, msg, status) in new[]
        {
            ("تأخر", "سُجّل التأخر", "متأخر"), ("دخول", "سُجّل الدخول", "في المدرسة"), ("خروج", "سُجّل الخروج", "خرج"),
            ("خروج استثنائي", "خروج استثنائي — أُعلم الولي", "خروج استثنائي"), ("استلام ولي", "تم الاستلام", "خرج"),
        })
        {
            await cut.FindAll(".minevo-actions button").Single(b => b.TextContent == button).ClickAsync(new());
            cut.WaitForAssertion(() => Assert.Equal((msg, $"السنة الثالثة أ · {status}"),
                (cut.Find(".minevo-ok").TextContent, cut.Find(".minevo-card .minevo-sub").TextContent)));
        }
        // After all five actions, today's stats for this one pupil read one present, no late and
        // no absent, even though a late mark was made first.
        var stats = await h.Api.GetSupervisorStatsAsync(Today, Today, null, anas);
        Assert.Equal((1, 0, 0), (stats!.Present, stats.Late, stats.Absent));

        // The parent signs in on a separate client, so notifications and day events can be read as
        // that guardian sees them.
        var parent = Client(h);
        await parent.LoginAsync("0661234567", "5678");
        var yacine = (await h.Api.SearchSupervisorStudentsAsync("ياسين")).Single().Id;
        await cut.Find("input").InputAsync(new() { Value = "ياسين" });
        cut.WaitForAssertion(() => Assert.Equal("ياسين مرابط", cut.Find(".minevo-card strong").TextContent));
        // An early exit informs the guardian: the event appears both in the child's day and in the
        // parent's notifications, under the same title.
        await cut.FindAll(".minevo-actions button").Single(b => b.TextContent == "خروج استثنائي").ClickAsync(new());
        cut.WaitForAssertion(() => Assert.Contains("خروج استثنائي — أُعلم الولي", cut.Markup));
        var day = await parent.GetChildDayAsync(yacine, Today);
        Assert.Contains(day.Events, e => e.Title == "خروج استثنائي من المدرسة");
        Assert.Contains(await parent.GetMyNotificationsAsync(), n => n.Title == "خروج استثنائي من المدرسة");

        // On this host the QR scan stops at the camera permission. An error is shown and the typed
        // search text is kept.
        await cut.FindAll("button").Single(b => b.TextContent == "مسح QR").ClickAsync(new());
        cut.WaitForAssertion(() => Assert.NotEmpty(cut.Find(".minevo-err").TextContent));
        Assert.Equal("ياسين", cut.Find("input").GetAttribute("value"));
    }

    [Fact]
    public async Task Field_MealsTeachersRecord_StudyHall_ParentReception()
    {
        await using var h = await SignedIn();
        var teacher = Client(h);
        await teacher.LoginWithCodeAsync("TCH2026");
        // A teacher records lunch by QR for two pupils, so the field page's meal count reads 2.
        foreach (var s in (await teacher.GetStudentsAsync()).Take(2)) await teacher.RecordMealAsync(s.Id, "Lunch", "Qr");

        var cut = h.Ui.Render<Field>();
        cut.WaitForAssertion(() => Assert.Equal("2", cut.Find(".minevo-card .minevo-row strong").TextContent));
        // The class selector lists the two classes in this order.
        Assert.Equal(new[] { "السنة الثالثة أ", "السنة الخامسة أ" }, cut.FindAll("select option").Select(o => o.TextContent));
        await cut.FindAll("input[type=number]")[0].ChangeAsync(new() { Value = "20" });
        await cut.FindAll("input[type=number]")[1].ChangeAsync(new() { Value = "2" });
        // Both number fields are filled before recording, and only the confirmation is checked.
        await cut.FindAll("button").Single(b => b.TextContent == "تسجيل الحضور").ClickAsync(new());
        cut.WaitForAssertion(() => Assert.Contains("سُجّلت المداومة", cut.Markup));

        await cut.Find("input[placeholder='اسم التلميذ']").ChangeAsync(new() { Value = "أمينة" });
        await cut.FindAll("button").Single(b => b.TextContent == "بحث").ClickAsync(new());
        cut.WaitForAssertion(() => Assert.Contains("أمينة بوزيد", cut.Markup));
        // The guardians are listed with badges in order: two allowed to collect the pupil and one
        // who is not.
        Assert.Equal(new[] { "يحق له الاستلام", "يحق له الاستلام", "لا يُسلَّم له" }, cut.FindAll(".minevo-badge").Select(b => b.TextContent));
        Assert.Contains("رضا بوزيد", cut.Markup);
        // The referral and the reception each post their own confirmation message.
        await cut.FindAll("button").Single(b => b.TextContent == "توجيه إلى الإدارة").ClickAsync(new());
        cut.WaitForAssertion(() => Assert.Contains("وُجّه إلى الإدارة", cut.Markup));
        await cut.FindAll("button").Single(b => b.TextContent == "تم استقبال الولي").ClickAsync(new());
        cut.WaitForAssertion(() => Assert.Contains("سُجّل الاستقبال", cut.Markup));
    }

    [Fact]
    public async Task Notes_FindWriteWithFollowUp_ListedAfterSaving()
    {
        await using var h = await SignedIn();
        var cut = h.Ui.Render<Notes>();
        // Two cards are shown before any note is written.
        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll(".minevo-card").Count));
        await cut.Find("input").ChangeAsync(new() { Value = "سارة" });
        await cut.FindAll("button").Single(b => b.TextContent == "بحث").ClickAsync(new());
        cut.WaitForAssertion(() => Assert.Contains("سارة خليفي", cut.Find(".minevo-card strong").TextContent));
        await cut.Find("select").ChangeAsync(new() { Value = "recess" });
        await cut.Find("textarea").ChangeAsync(new() { Value = "دفعت زميلها أثناء اللعب." });
        await cut.Find("input[type=checkbox]").ChangeAsync(new() { Value = true });
        await cut.FindAll("button").Single(b => b.TextContent == "حفظ").ClickAsync(new());
        // After saving, the page shows four cards, and the second one is the new note.
        cut.WaitForAssertion(() => Assert.Equal(4, cut.FindAll(".minevo-card").Count));
        Assert.Contains("حُفظت الملاحظة", cut.Markup);
        var first = cut.FindAll(".minevo-card")[1];
        Assert.Equal("سارة خليفي", first.QuerySelector("strong")!.TextContent);
        // The sub line joins the chosen category and the follow-up label with a middle dot.
        Assert.Equal("recess · متابعة", first.QuerySelector(".minevo-sub")!.TextContent);
        // The server now holds three notes in all.
        Assert.Equal(3, (await h.Api.GetSupervisorNotesAsync()).Count);
    }

    [Fact]
    public async Task Recess_EndStartRecordIssues()
    {
        // This test signs in with a different field code instead of the default.
        await using var h = await SignedIn("GATE2026");
        await h.Api.StartRecessAsync("الساحة أ", 80); // a watch is running when the page opens
        var cut = h.Ui.Render<Recess>();
        cut.WaitForAssertion(() => Assert.Contains("الفسحة الآن: الساحة أ", cut.Markup));
        await cut.FindAll("button").Single(b => b.TextContent == "إنهاء المراقبة").ClickAsync(new());
        cut.WaitForAssertion(() => Assert.Contains("بدء المراقبة", cut.Markup));
        // Ending the watch clears WatchId on the server, not only on the page.
        Assert.Null((await h.Api.GetRecessAsync())!.WatchId);

        // The first input is the place and the second the head count.
        await cut.FindAll("input")[0].ChangeAsync(new() { Value = "الساحة ب" });
        await cut.FindAll("input")[1].ChangeAsync(new() { Value = "120" });
        await cut.FindAll("button").Single(b => b.TextContent == "بدء المراقبة").ClickAsync(new());
        cut.WaitForAssertion(() => Assert.Contains("الفسحة الآن: الساحة ب", cut.Markup));
        Assert.Contains("العدد 120", cut.Markup);
        await cut.Find("textarea").ChangeAsync(new() { Value = "سقط عند السلم" });
        await cut.FindAll("button").Single(b => b.TextContent == "إصابة").ClickAsync(new());
        // An incident is listed as its text followed by the place after a dash.
        cut.WaitForAssertion(() => Assert.Contains("سقط عند السلم — الساحة ب", cut.Markup));
        await cut.FindAll("button").Single(b => b.TextContent == "سلوك").ClickAsync(new());
        // The second incident adds a second row.
        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll(".minevo-row").Count));
        // An injury also raises one of today's alerts, whose title begins with the urgency word.
        Assert.StartsWith("عاجل", (await h.Api.GetSupervisorTodayAsync())!.Alerts.Single(a => a.Kind == "injury").Title);
    }

    [Fact]
    public async Task Notifications_ListedAndOpenGoesHome_SignedOutPagesGoToLogin()
    {
        await using var h = await SignedIn();
        // Navigation is set first, so moving to the root after opening a notification can be
        // observed.
        h.Nav.NavigateTo("/notifications");
        var cut = h.Ui.Render<Notifications>();
        cut.WaitForAssertion(() => Assert.Contains("تأخر متكرر", cut.Markup));
        await cut.Find(".minevo-card").ClickAsync(new());
        cut.WaitForAssertion(() => Assert.Equal("http://localhost/", h.Nav.Uri));

        // With the token cleared, rendering Gate redirects to the login page during the render
        // itself, so no wait is needed.
        await h.Get<ITokenStore>().ClearAsync();
        h.Ui.Render<Gate>();
        Assert.EndsWith("/login", h.Nav.Uri);
    }
}
