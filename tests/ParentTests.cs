/*
 * Drives the parent app's Blazor pages with bUnit inside a harness that also runs the school
 * server. A typical test signs a seeded parent in through the real API client, picks a child in
 * the shared selected-child context, renders a page and waits for its asynchronous load.
 * Separately signed-in staff clients then change server data, such as a gate exit, a meeting
 * answer or a notebook message, and a fresh render must show the change. Some tests stop the
 * server partway through to check that a failed load shows an error, not an empty or absent state.
 */
using Bunit;
using Minevo.Apps.ApiClient;
using Minevo.Apps.ParentMaui;
using Minevo.Apps.ParentMaui.Services;
using Minevo.Apps.SharedUi;
using SchoolApi;
using P = Minevo.Apps.ParentMaui.Components.Pages;

namespace Minevo.Tests;

public class ParentTests
{

    /// <summary>
    /// Seeded pupils are named by their seed ids. State.Key maps each id to a fixed Guid, so these
    /// match the ids the server hands out.
    /// </summary>
    static readonly Guid Amina = State.Key("s1"), Youssef = State.Key("s5"), Yacine = State.Key("s2");

    /// <summary>The app with محمد بوزيد signed in (or ليلى مرابط for ياسين) and <paramref name="child"/> picked.</summary>
    static async Task<AppHarness> Parent(Guid? child = null, AppHarness? h = null)
    {
        // Passing an existing harness reuses it, which lets one test switch to the other parent
        // without starting a second app and server.
        h ??= await AppHarness.StartAsync(MauiProgram.CreateMauiApp);
        // Only the s2 pupil's key signs in the second parent. Any other key, and null, signs in
        // the first parent, who has two children.
        await (child == Yacine ? h.Api.LoginAsync("0661234567", "5678") : h.Api.LoginAsync("0550123456", "1234"));
        // Single throws if the requested child is not among the signed-in parent's students, so a
        // wrong key fails here, not later on a page.
        if (child is { } id) h.Get<SelectedChildContext>().Select((await h.Api.GetStudentsAsync()).Single(s => s.Id == id));
        return h;
    }

    /// <summary>
    /// This picks the first button whose whole text equals the given text, so surrounding
    /// whitespace or an extra icon in the button would make the match fail.
    /// </summary>
    static Task Click<T>(IRenderedComponent<T> cut, string text) where T : Microsoft.AspNetCore.Components.IComponent =>
        cut.FindAll("button").First(b => b.TextContent == text).ClickAsync(new());

    static async Task<MinevoApiClient> Staff(AppHarness h, string code)
    {
        // Each staff client gets its own HttpClient and token store, so signing in as staff does
        // not replace the parent's token held by the harness.
        var api = new MinevoApiClient(new HttpClient { BaseAddress = new Uri(h.ApiBase) }, new MemoryTokenStore());
        await api.LoginWithCodeAsync(code);
        return api;
    }

    /// <summary>What was printed (the phone stand-in's text-to-speech prints what it says).</summary>
    static async Task<string> Printed(Func<Task> run)
    {
        // The console writer is swapped for the whole run. Anything else written to the console
        // meanwhile ends up in the result, and finally restores the old writer even when run
        // throws.
        var old = Console.Out; var w = new StringWriter();
        Console.SetOut(w);
        try { await run(); } finally { Console.SetOut(old); }
        return w.ToString();
    }

    [Fact]
    public async Task Login_WrongPasswordFriendly_RightSavesTokenAndApiBase()
    {
        await using var h = await AppHarness.StartAsync(MauiProgram.CreateMauiApp);
        var cut = h.Ui.Render<P.Login>();
        // The phone number is given with spaces around it, yet the later sign-in succeeds, so the
        // page must trim it before sending.
        await cut.FindAll("input")[0].ChangeAsync(new() { Value = " 0550123456 " });
        await cut.FindAll("input")[1].ChangeAsync(new() { Value = "0000" });
        await cut.Find("button").ClickAsync(new());
        // The error appears only after the failed request returns, so the check retries until the
        // rendered markup catches up.
        cut.WaitForAssertion(() => Assert.Equal("الرمز أو كلمة المرور غير صحيحة", cut.Find(".minevo-err").TextContent));
        await cut.FindAll("input")[1].ChangeAsync(new() { Value = "1234" });
        await cut.Find("button").ClickAsync(new());
        cut.WaitForAssertion(() => Assert.EndsWith("/select-child", h.Nav.Uri));
        Assert.False(string.IsNullOrEmpty(await h.Get<ITokenStore>().GetAccessTokenAsync()));
        // The server address is saved in preferences under "api_base", so it must equal the
        // harness's address after a successful sign-in.
        Assert.Equal(h.ApiBase, Preferences.Default.Get("api_base", ""));
        Assert.False(Preferences.Default.ContainsKey("minevo_access")); // the session token is kept in secure storage only
        Assert.Equal(await h.Get<ITokenStore>().GetAccessTokenAsync(), await SecureStorage.Default.GetAsync("minevo_access"));
    }

    [Fact]
    public async Task SelectChild_TwoCardsPick_OneChildForwards_LogoutClears()
    {
        await using var h = await Parent();
        var child = h.Get<SelectedChildContext>();
        var cut = h.Ui.Render<P.SelectChild>();
        // The first parent has two children, so the page must show a choice and not forward on its
        // own.
        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll(".minevo-child-card").Count));
        await cut.FindAll(".minevo-child-card").Single(c => c.TextContent.Contains("يوسف")).ClickAsync(new());
        Assert.Equal(Youssef, child.ChildId);
        // Picking a card sets the shared child and navigates to the app's root page.
        Assert.Equal("http://localhost/", h.Nav.Uri);

        await Click(cut, "خروج");
        cut.WaitForAssertion(() => Assert.EndsWith("/login", h.Nav.Uri));
        Assert.Null(await h.Get<ITokenStore>().GetAccessTokenAsync());
        Assert.False(child.HasChild);

        await h.Api.LoginAsync("0661234567", "5678"); // ليلى مرابط: one child, no choice to make
        // With a single child, the page selects that child and goes to the root on render, without
        // any click.
        h.Ui.Render<P.SelectChild>().WaitForAssertion(() => Assert.Equal(("http://localhost/", Yacine), (h.Nav.Uri, child.ChildId)));
    }

    [Fact]
    public async Task Home_ShowsTheDay_PresenceInThenLeftThenNotIn()
    {
        await using var h = await Parent(Amina);
        var cut = h.Ui.Render<P.Home>();
        cut.WaitForAssertion(() => Assert.Contains("أمينة بوزيد موجود في المدرسة", cut.Markup));
        // The expected entry time is read from the day's events and shown in local time as HH:mm,
        // the same format the page must print.
        var entered = (await h.Api.GetChildDayAsync(Amina, DateOnly.FromDateTime(DateTime.Today))).Events.First(e => e.Type == "Entered").OccurredAt;
        Assert.Contains($"دخل القسم {entered.ToLocalTime():HH:mm}", cut.Markup);
        // DayOfWeek is cast to its integer (Sunday 0), and the slots are counted the same way to
        // get the number the page shows for today.
        var today = (await h.Api.GetChildScheduleAsync(Amina))!.Slots.Count(s => s.DayOfWeek == (int)DateTime.Today.DayOfWeek);
        Assert.Equal([$"{today}", "2", "1"], cut.FindAll(".minevo-glance b").Select(b => b.TextContent));
        Assert.Equal(today, cut.FindAll(".minevo-timeline .row").Count);
        Assert.Equal((await h.Api.GetChildDayProgressAsync(Amina))!.Periods.Count, cut.FindAll(".period-step").Count);
        PastPeriods(cut, "done");   // she came in at `entered`
        Assert.Contains("تمارين الجمع بالاحتفاظ", cut.Find(".minevo-card p[style]").TextContent); // due tomorrow, before the one due in 3 days
        // The bell count matches the eight notification cards expected in the notifications test
        // for the same child.
        Assert.Equal("8", cut.Find(".minevo-bell .n").TextContent);

        // The exit is recorded through a staff client. Pages load their data when they render, so
        // the page is rendered again to see the change.
        await (await Staff(h, "SUP2026")).SupervisorGateAsync(Amina, "exit");
        cut = h.Ui.Render<P.Home>();
        cut.WaitForAssertion(() => Assert.Contains("أمينة بوزيد غادر المدرسة", cut.Markup));
        Assert.Contains("warn", cut.Find(".minevo-status").ClassList);

        // Passing the same harness signs in the second parent and selects the s2 pupil, who was
        // not checked in today.
        await Parent(Yacine, h);
        cut = h.Ui.Render<P.Home>();
        cut.WaitForAssertion(() => Assert.Contains("لم يتم تسجيل حضور ياسين مرابط اليوم", cut.Markup));
        Assert.Contains("danger", cut.Find(".minevo-status").ClassList);
        PastPeriods(cut, "absent");   // no check-in today: no period of his turns green

        await h.School.DisposeAsync(); // a failed load is shown as such, not as an absence
        cut = h.Ui.Render<P.Home>();
        // With the server stopped, the status must say today's attendance could not be loaded, and
        // the next line makes sure it is not shown as an absence.
        cut.WaitForAssertion(() => Assert.Contains("تعذّر تحميل حضور اليوم", cut.Find(".minevo-status").TextContent));
        Assert.DoesNotContain("لم يتم تسجيل حضور", cut.Markup);
    }

    /// <summary>Each period line step whose end («HH:mm – HH:mm») has passed carries <paramref name="status"/>.</summary>
    static void PastPeriods(IRenderedComponent<P.Home> cut, string status)
    {
        // The end time is the text after the en dash. For example, "08:00 – 09:00" gives " 09:00",
        // which TimeOnly.Parse accepts despite the leading space. Only periods that have ended are
        // checked, so before the first one ends the loop asserts nothing.
        foreach (var step in cut.FindAll(".period-step").Where(e => TimeOnly.Parse(e.QuerySelector("span:last-child")!.TextContent.Split('–')[1]) <= TimeOnly.FromDateTime(DateTime.Now)))
        {
            Assert.Contains(status, step.ClassList);
            // A period's bubble shows the check mark exactly when its status is "done", and shows
            // it for no other status.
            Assert.Equal(status == "done", step.QuerySelector(".bubble")!.TextContent == "✓");
        }
    }

    [Fact]
    public async Task ChildDayPages_Presence_Profile_Activities_Homework_More()
    {
        await using var h = await Parent(Amina);
        var presence = h.Ui.Render<P.Presence>();
        presence.WaitForAssertion(() => Assert.Contains("حاضر", presence.Find(".minevo-status").TextContent));
        // SkipLast(1) leaves out the last row, and the remaining rows must be the entry followed
        // by the workshop, in that order.
        Assert.Equal(["دخول القسم", "نشاط: ورشة الرسم"], presence.FindAll(".row strong").SkipLast(1).Select(s => s.TextContent));
        await Click(presence, "عرض سجل الحضور");
        Assert.EndsWith("/profile", h.Nav.Uri);
        await h.School.DisposeAsync(); // a failed load is shown as such, not as an absence
        presence = h.Ui.Render<P.Presence>();
        presence.WaitForAssertion(() => Assert.NotEmpty(presence.FindAll(".minevo-err")));
        Assert.DoesNotContain("لم يتم تسجيل حضور", presence.Markup);
        // The server is started again so the pages rendered after this point can load.
        await h.School.StartAsync();

        var profile = h.Ui.Render<P.Profile>();
        profile.WaitForAssertion(() => Assert.Contains("أمينة", profile.Find(".sf-head").TextContent));

        var acts = h.Ui.Render<P.Activities>();
        acts.WaitForAssertion(() => Assert.Contains("رسمت أمينة فصل الخريف", acts.Markup));
        // The activities page lists activities but not the gate and class entry events shown on
        // the presence page.
        Assert.DoesNotContain("دخول القسم", acts.Markup);

        var hw = h.Ui.Render<P.Homework>();
        hw.WaitForAssertion(() => Assert.Equal(2, hw.FindAll(".minevo-badge").Count));
        Assert.Contains("مراجعة جدول الضرب في 4", hw.Markup);
        await Click(hw, "ساعدني");
        Assert.EndsWith("/assistant", h.Nav.Uri);

        var more = h.Ui.Render<P.More>();
        // The cards are matched by position: the first must open appointments and the second the
        // profile, and the page's only button signs out.
        await more.FindAll(".minevo-card")[0].ClickAsync(new());
        Assert.EndsWith("/appointments", h.Nav.Uri);
        await more.FindAll(".minevo-card")[1].ClickAsync(new());
        Assert.EndsWith("/profile", h.Nav.Uri);
        await more.Find("button").ClickAsync(new());
        more.WaitForAssertion(() => Assert.EndsWith("/login", h.Nav.Uri));
        Assert.Null(await h.Get<ITokenStore>().GetAccessTokenAsync());
        Assert.False(h.Get<SelectedChildContext>().HasChild);
    }

    [Fact]
    public async Task Schedule_SplitsWeeksAB_CycleSlotsOnlyInTheirWeek()
    {
        await using var h = await Parent(Amina);
        var cut = h.Ui.Render<P.Schedule>();
        cut.WaitForAssertion(() => Assert.Equal(["الأسبوع أ", "الأسبوع ب"], cut.FindAll(".minevo-card h2").Select(x => x.TextContent)));
        var wed = cut.FindAll("table").Select(t => t.QuerySelectorAll("td")[3].TextContent).ToList(); // Wednesday: science in A, islamic in B at 13:30
        Assert.Contains("تربية علمية", wed[0]); Assert.DoesNotContain("تربية إسلامية", wed[0]);
        Assert.Contains("تربية إسلامية", wed[1]); Assert.DoesNotContain("تربية علمية", wed[1]);
        // TextContent joins the cell's parts without spaces, hence the subject and time run
        // together. Both week tables must start their first column this way.
        Assert.All(cut.FindAll("table"), t => Assert.Contains("رياضيات08:00–09:00", t.QuerySelectorAll("td")[0].TextContent));
        await h.School.DisposeAsync(); // a failed load is shown as such, not as an empty schedule
        cut = h.Ui.Render<P.Schedule>();
        cut.WaitForAssertion(() => Assert.NotEmpty(cut.FindAll(".minevo-err")));
        Assert.DoesNotContain("لا جدول بعد", cut.Markup);
    }

    [Fact]
    public async Task Academics_MarksMonthShiftAndPdfReport()
    {
        await using var h = await Parent(Amina);
        var cut = h.Ui.Render<P.Academics>();
        cut.WaitForAssertion(() => Assert.Contains("السنة الثالثة أ", cut.Find(".acad-hero").TextContent));
        Assert.Contains("المشاركة", cut.Markup);
        var head = cut.Find(".att-head").TextContent;
        // The first header button changes the shown month. Only the header text changing is
        // checked, not which way it moved.
        await cut.FindAll(".att-head button")[0].ClickAsync(new());
        cut.WaitForAssertion(() => Assert.NotEqual(head, cut.Find(".att-head").TextContent));
        await Click(cut, "تقرير PDF");
        // VerifyInvoke fails unless the page called the print function. Its first argument is the
        // HTML report, which must name the child.
        cut.WaitForAssertion(() => Assert.Contains("ملخص التلميذ(ة) أمينة بوزيد",
            h.Ui.JSInterop.VerifyInvoke("minevoPrintHtml").Arguments[0] as string));
    }

    [Fact]
    public async Task Library_SubjectsKindsAndPdfInViewer()
    {
        await using var h = await Parent(Amina);
        var cut = h.Ui.Render<P.Library>();
        cut.WaitForAssertion(() => Assert.NotEmpty(cut.FindAll(".subject-card")));
        await cut.FindAll(".subject-card").Single(c => c.TextContent.Contains("رياضيات")).ClickAsync(new());
        cut.WaitForAssertion(() => Assert.NotEmpty(cut.FindAll(".lesson-card")));
        var all = cut.FindAll(".lesson-card").Count;
        await cut.FindAll(".minevo-chip").Single(c => c.TextContent == "تمارين").ClickAsync(new());
        // The filter must keep at least one card and drop at least one, so a filter that kept
        // everything or nothing would fail.
        cut.WaitForAssertion(() => Assert.InRange(cut.FindAll(".lesson-card").Count, 1, all - 1));
        Assert.All(cut.FindAll(".lesson-card .hint:first-of-type"), p => Assert.EndsWith("تمرين", p.TextContent));
        // The first chip clears the filter, bringing back the full count taken before filtering.
        await cut.FindAll(".minevo-chip")[0].ClickAsync(new());
        cut.WaitForAssertion(() => Assert.Equal(all, cut.FindAll(".lesson-card").Count));
        await Click(cut, "اقرأ PDF");
        cut.WaitForAssertion(() => h.Ui.JSInterop.VerifyInvoke("MinevoMediaViewer.open"));
        // Every PDF file starts with the bytes "%PDF", so this checks that real PDF bytes reached
        // the viewer.
        Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(MediaViewerJs.LastBytes!, 0, 4));
    }

    [Fact]
    public async Task Seating_NamesOnlyTheOwnChild()
    {
        await using var h = await Parent(Amina);
        var cut = h.Ui.Render<P.Seating>();
        cut.WaitForAssertion(() => Assert.NotEmpty(cut.FindAll(".seat-banner")));
        // Seats without a shown name have empty text and are dropped, so the only name left must
        // be the selected child's.
        Assert.Equal(["أمينة بوزيد"], cut.FindAll(".seat").Select(x => x.TextContent.Trim()).Where(x => x != ""));
    }

    [Fact]
    public async Task Appointments_RequestPendingThenTeachersAnswer()
    {
        await using var h = await Parent(Amina);
        var cut = h.Ui.Render<P.Appointments>();
        // Two meetings are seeded for this child before the new request adds a third row.
        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll(".minevo-row").Count));
        await cut.Find("textarea").ChangeAsync(new() { Value = "متابعة الإملاء" });
        await Click(cut, "إرسال الطلب");
        cut.WaitForAssertion(() => Assert.Contains("أُرسل طلب الموعد", cut.Markup));
        // Mine finds the new request by its note. Single fails if the note is missing or appears
        // twice.
        string Mine() => cut.FindAll(".minevo-row").Single(r => r.TextContent.Contains("متابعة الإملاء")).TextContent;
        Assert.Contains("قيد الانتظار", Mine());

        var teacher = await Staff(h, "TCH2026");
        var m = (await teacher.GetMeetingsAsync()).Single(x => x.Note == "متابعة الإملاء");
        // The teacher's client declines the request. The page is rendered again because it reads
        // meetings only when it loads.
        await teacher.RespondMeetingAsync(m.Id, "Declined", "نقترح يوماً آخر");
        cut = h.Ui.Render<P.Appointments>();
        cut.WaitForAssertion(() => Assert.Contains("معتذَر", Mine()));
    }

    [Fact]
    public async Task Chat_InboxThreadSendAndTeachersReply()
    {
        await using var h = await Parent(Amina);
        var inbox = h.Ui.Render<P.Chat>();
        // The inbox starts with two conversation rows for this child.
        inbox.WaitForAssertion(() => Assert.Equal(2, inbox.FindAll(".minevo-list .row").Count));
        await inbox.FindAll("button").Single(b => b.TextContent.StartsWith("مراسلة الإدارة")).ClickAsync(new());
        inbox.WaitForAssertion(() => Assert.EndsWith($"/chat/{Amina}", h.Nav.Uri)); // the bell may still be loading

        var cut = h.Ui.Render<P.ChatThread>(p => p.Add(x => x.Id, Amina));
        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll(".bubble").Count));
        await cut.Find("textarea").ChangeAsync(new() { Value = "هل تغيّر مكانها؟" });
        await Click(cut, "إرسال");
        // The last "me" bubble must hold the message just sent, so an older bubble matching would
        // not pass.
        cut.WaitForAssertion(() => Assert.Contains("هل تغيّر مكانها؟", cut.FindAll(".bubble.me")[^1].TextContent));

        await (await Staff(h, "TCH2026")).SendNotebookAsync(Amina, "مراسلة", "نعم، سأنقلها.");
        cut = h.Ui.Render<P.ChatThread>(p => p.Add(x => x.Id, Amina));
        // The teacher's notebook message must appear as the newest "them" bubble in the same
        // thread.
        cut.WaitForAssertion(() => Assert.Contains("سأنقلها", cut.FindAll(".bubble.them")[^1].TextContent));
    }

    [Fact]
    public async Task Assistant_CatalogExplainHintsFinal_ReadAloud()
    {
        await using var h = await Parent(Amina);
        var cut = h.Ui.Render<P.FamilyAssistant>();
        cut.WaitForAssertion(() => Assert.Contains("رياضيات", cut.Find("select").TextContent));
        await cut.Find("select").ChangeAsync(new() { Value = "رياضيات" });
        await cut.FindAll("select")[1].ChangeAsync(new() { Value = "الجمع بالاحتفاظ" });
        var spoken = await Printed(() => Ask(cut, "اشرح لي الدرس", "الفكرة: عشر آحاد")); // read aloud at once (auto-read on)
        Assert.StartsWith("[speak ar] درس «الجمع بالاحتفاظ»", spoken);
        // Asking to read aloud again must speak exactly the text spoken with the explanation.
        Assert.Equal(spoken, await Printed(() => Ask(cut, "اقرأ لي بصوت عالٍ", "الفكرة")));
        // Each hint request moves on one step: the first click shows hint 1, the next shows hint
        // 2.
        await Ask(cut, "طفلي لم يفهم — تلميح", "تلميح 1: ابدأ");
        await Ask(cut, "طفلي لم يفهم — تلميح", "تلميح 2: لا تنسَ");
        await Ask(cut, "أعطني مثالاً", "مثال من الدرس: 47 + 38");
        await cut.Find("input[type=checkbox]").ChangeAsync(new() { Value = true });
        await Ask(cut, "إظهار الحل النهائي", "الحل والشرح: نجمع");
    }

    /// <summary>Clicks, then waits for the answer and for the buttons to be free again.</summary>
    static async Task Ask(IRenderedComponent<P.FamilyAssistant> cut, string button, string expect)
    {
        await Click(cut, button);
        cut.WaitForAssertion(() =>
        {
            Assert.Contains(expect, cut.Find(".fa-answer").TextContent);
            // The enabled read-aloud button marks the end of the previous request. Waiting for it
            // stops the next click from landing while an answer is still loading.
            Assert.Equal("اقرأ لي بصوت عالٍ", cut.Find(".minevo-speak-bar button:not([disabled])").TextContent);
        });
    }

    [Fact]
    public async Task Notifications_RouteByKind_OtherChildSwitchesChild()
    {
        await using var h = await Parent(Amina);
        var child = h.Get<SelectedChildContext>();
        var cut = h.Ui.Render<P.Notifications>();
        cut.WaitForAssertion(() => Assert.Equal(8, cut.FindAll("button.minevo-card").Count));
        async Task Open(string title, string path)
        {
            await cut.FindAll("button.minevo-card").Single(b => b.QuerySelector("strong")!.TextContent == title).ClickAsync(new());
            // Only the path is compared, so a query string added during navigation does not fail
            // the check.
            cut.WaitForAssertion(() => Assert.Equal(path, new Uri(h.Nav.Uri).AbsolutePath));
        }
        await Open("واجب جديد: تمارين الجمع بالاحتفاظ", "/homework");
        await Open("رسالة من المعلم", $"/chat/{Amina}");
        await Open("دخول المدرسة", "/presence");
        await Open("بداية حصة الرياضيات", "/");
        await Open("زيارة طبية", "/presence");
        // The child has not changed yet: every notification opened so far is about the selected
        // child.
        Assert.Equal(Amina, child.ChildId);
        await Open("تم قبول موعدكم", "/appointments"); // about يوسف: the selected child switches first
        Assert.Equal(Youssef, child.ChildId);
        Assert.Equal("يوسف بوزيد", child.DisplayName);
        await Open("غياب المعلم", "/schedule");
        await Open("غياب", "/presence");
    }

    [Fact]
    public async Task Speech_DropsMarkdownAndEmoji_CutsAt1800()
    {
        await using var h = await AppHarness.StartAsync(MauiProgram.CreateMauiApp);
        var speech = h.Get<ISpeechService>();
        var said = await Printed(() => speech.SpeakAsync("## **الجمع** 😀 [مثال](x) `47+38`\n⚠\uFE0F انتبه ✏\uFE0F"));
        // Markdown marks, emoji and backticks are removed and the link keeps its text and target
        // as words. The warning sign becomes a spoken word with a colon, and the pencil sign is
        // dropped.
        Assert.Equal("[speak ar] الجمع مثال x 47+38 تنبيه: انتبه", said.Trim());
        said = await Printed(() => speech.SpeakAsync(new string('ب', 2000)));
        // A 2000-letter text is cut to 1800 letters after the "[speak ar] " prefix.
        Assert.Equal(1800, said.Trim().Length - "[speak ar] ".Length);
        // Text that is only markup and emoji prints nothing at all, not even the prefix.
        Assert.Empty(await Printed(() => speech.SpeakAsync("** 😀 **")));
        Assert.False(speech.IsSpeaking);
    }
}
