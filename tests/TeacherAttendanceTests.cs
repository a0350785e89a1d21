/*
 * Exercises the teacher app's attendance, scan, pupil list, homework, messaging, meetings and
 * navigation pages through AppHarness. Teacher signs in, selects the first class in
 * SelectedClassContext, which the pages read for the class id, and returns the pupils' ids keyed
 * by first name. Parent signs a guardian in on a separate client to check what parents receive.
 * Pages re-render at any time from background loads, so actions go through Act on the renderer's
 * dispatcher, and waits allow ten seconds. The offline tests stop and restart the school server to
 * drive OfflineAttendanceQueue, which keeps queued check-ins in Preferences.
 */
using IElement = AngleSharp.Dom.IElement;
using Microsoft.AspNetCore.Components;
using Minevo.Apps.ApiClient;
using Minevo.Apps.TeacherMaui;
using Minevo.Apps.TeacherMaui.Components;
using Minevo.Apps.TeacherMaui.Components.Pages;
using Minevo.Apps.TeacherMaui.Services;

namespace Minevo.Tests;

/// <summary>Teacher app, attendance and people: each page through the app's own services against the SchoolApi stand-in.</summary>
public sealed class TeacherAttendanceTests
{
    // TCH2026 teaches السنة الثالثة أ: أمينة (father 0550123456; arrived this morning), ياسين (STU-3002, mother 0661234567), سارة, أنس.
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);   // a busy 2-core machine

    /// <summary>
    /// The map is keyed by first name, so ToDictionary throws if two pupils in the class share one.
    /// </summary>
    private static async Task<(AppHarness h, Dictionary<string, Guid> pupil)> Teacher()
    {
        var h = await AppHarness.StartAsync(MauiProgram.CreateMauiApp);
        await h.Api.LoginWithCodeAsync("TCH2026");
        // The pages read the class from SelectedClassContext, so the first class is selected
        // before any of them renders.
        h.Get<SelectedClassContext>().Select((await h.Api.GetClassesAsync())[0]);
        return (h, (await h.Api.GetStudentsAsync()).ToDictionary(s => s.FirstName, s => s.Id));
    }

    private static async Task<MinevoApiClient> Parent(AppHarness h, string phone, string password)
    {
        // Each parent gets its own MemoryTokenStore, so several guardians and the teacher app can
        // be signed in at once.
        var api = new MinevoApiClient(new HttpClient { BaseAddress = new Uri(h.ApiBase) }, new MemoryTokenStore());
        await api.LoginAsync(phone, password);
        return api;
    }

    // Through the renderer's dispatcher: photos and late loads re-render the page at any time.
    private static void Act<T>(IRenderedComponent<T> cut, Action a) where T : IComponent => cut.InvokeAsync(a).Wait();

    /// <summary>
    /// Last picks the last matching button in the markup when several share a label, and Trim
    /// ignores whitespace around the text.
    /// </summary>
    private static void Tap<T>(IRenderedComponent<T> cut, string text) where T : IComponent =>
        Act(cut, () => cut.FindAll("button").Last(b => b.TextContent.Trim() == text).Click());

    /// <summary>
    /// Single fails if the name matches more than one row, so the lookup must use a name unique to
    /// the class.
    /// </summary>
    private static IElement Pill(IRenderedComponent<Attendance> cut, string name) =>
        cut.FindAll(".minevo-row").Single(r => r.TextContent.Contains(name)).QuerySelector(".minevo-pill")!;

    /// <summary>
    /// The result is null when the pupil has no record today, otherwise the status string. This
    /// assumes a class is selected.
    /// </summary>
    private static async Task<string?> Today(AppHarness h, Guid id) =>
        (await h.Api.GetClassAttendanceTodayAsync(h.Get<SelectedClassContext>().ClassId!.Value)).FirstOrDefault(a => a.StudentId == id)?.Status;

    [Fact]
    public async Task Attendance_tap_toggles_present_and_absent_late_counts_as_present_and_pdf_prints_the_report()
    {
        var (h, p) = await Teacher();
        await using var _ = h;
        // The late check-in is made before the page loads, so the pill shows it at once.
        await h.Api.CheckInAsync(p["ياسين"], "Qr", late: true);
        var cut = h.Ui.Render<Attendance>();
        cut.WaitForAssertion(() => Assert.Equal(4, cut.FindAll(".minevo-row").Count), Wait);
        string[] Stats() => cut.FindAll(".minevo-stats .s").Select(s => s.TextContent).ToArray();
        Assert.Equal("متأخر", Pill(cut, "ياسين").TextContent);
        // Each stat reads as number then label. A late pupil also counts as present, so one
        // arrival plus one late gives 2 present and 1 late.
        Assert.Equal(["2حاضر", "0غائب", "1متأخر"], Stats());   // أمينة arrived this morning

        // Tapping an unmarked pupil checks them in: present rises from 2 to 3.
        Act(cut, () => Pill(cut, "سارة").Click());
        cut.WaitForAssertion(() => Assert.Equal("حاضر", Pill(cut, "سارة").TextContent), Wait);
        Assert.Equal(["3حاضر", "0غائب", "1متأخر"], Stats());
        Act(cut, () => Pill(cut, "ياسين").Click());   // Late flips to absent as Present does
        cut.WaitForAssertion(() => Assert.Equal("غائب", Pill(cut, "ياسين").TextContent), Wait);
        // Moving the late pupil to absent leaves 3 − 1 = 2 present, 1 absent and 0 late.
        Assert.Equal(["2حاضر", "1غائب", "0متأخر"], Stats());
        Assert.Equal("Present", await Today(h, p["سارة"]));
        Assert.Equal("Absent", await Today(h, p["ياسين"]));
        Act(cut, () => Pill(cut, "ياسين").Click());   // and Absent back to a check-in
        cut.WaitForAssertion(() => Assert.Equal("حاضر", Pill(cut, "ياسين").TextContent), Wait);
        Assert.Equal("Present", await Today(h, p["ياسين"]));

        // The report is printed through the minevoPrintHtml JS call, whose first argument is the
        // HTML. bUnit's JSInterop records that call.
        Tap(cut, "تنزيل تقرير الحضور PDF");
        cut.WaitForAssertion(() => Assert.Contains("ياسين مرابط",
            (string)h.Ui.JSInterop.Invocations["minevoPrintHtml"].Single().Arguments[0]!), Wait);
    }

    [Fact]
    public async Task Offline_check_in_is_queued_and_home_sends_it_when_the_server_is_back()
    {
        var (h, p) = await Teacher();
        await using var _ = h;
        var cut = h.Ui.Render<Attendance>();
        cut.WaitForAssertion(() => Assert.Equal(4, cut.FindAll(".minevo-row").Count), Wait);
        await h.School.DisposeAsync();   // the server stops
        // The tap happens while the server is down, so the check-in goes to the queue.
        Act(cut, () => Pill(cut, "سارة").Click());
        cut.WaitForAssertion(() => Assert.Contains("حُفظ محلياً", cut.Find(".minevo-ok").TextContent), Wait);
        // The pill shows present at once, even though the server has no record yet.
        Assert.Equal("حاضر", Pill(cut, "سارة").TextContent);

        await h.School.StartAsync();     // restarted afresh: the sign-in the phone kept still holds
        // A server started afresh has no record of the queued check-in.
        Assert.Null(await Today(h, p["سارة"]));
        // Home sends the queued check-ins when it loads and reports how many were sent.
        var home = h.Ui.Render<Home>();
        home.WaitForAssertion(() => Assert.Contains("تمت مزامنة 1", home.Markup), Wait);
        Assert.Equal("Present", await Today(h, p["سارة"]));
    }

    [Fact]
    public async Task Offline_queue_keeps_what_failed_and_sends_the_rest()
    {
        var (h, p) = await Teacher();
        await using var _ = h;
        var q = h.Get<OfflineAttendanceQueue>();
        // Flushing an empty queue sends nothing and returns 0.
        Assert.Equal(0, await q.FlushAsync(h.Api));
        var stranger = Guid.NewGuid();
        // An unknown pupil id is refused by the server and stays queued, so the flush below counts
        // only the real pupil: 1.
        q.Enqueue(stranger, "Manual");
        q.Enqueue(p["أنس"], "Manual");
        Assert.Equal(1, await q.FlushAsync(h.Api));
        Assert.Equal("Present", await Today(h, p["أنس"]));
        // The queue is stored as text under this preferences key: the sent id is gone and the
        // refused one remains.
        var left = Preferences.Default.Get("minevo_offline_checkins", "");
        Assert.Contains(stranger.ToString(), left);
        Assert.DoesNotContain(p["أنس"].ToString(), left);
        // The refused entry is retried and fails again, so the count is 0 and it stays queued.
        Assert.Equal(0, await q.FlushAsync(h.Api));
        await h.School.DisposeAsync();   // the server is down: the flush waits on a new connection
        // The flush awaits the network while a new check-in is queued on the same thread. The test
        // requires that this new entry is still stored after the flush ends.
        Assert.Equal(0, await h.Ui.Renderer.Dispatcher.InvokeAsync(() =>   // on the UI thread, as the pages call them
        {
            var flush = q.FlushAsync(h.Api);   // the stranger fails again, over the network
            q.Enqueue(p["سارة"], "Manual");     // a check-in made meanwhile stays queued
            return flush;
        }));
        Assert.Contains(p["سارة"].ToString(), Preferences.Default.Get("minevo_offline_checkins", ""));
    }

    [Fact]
    public async Task Scan_typed_codes_open_class_and_pupil_and_every_action_reaches_the_server()
    {
        var (h, p) = await Teacher();
        await using var _ = h;
        var ctx = h.Get<SelectedClassContext>();
        // Clearing the selected class makes the scan page start with no class, so the typed class
        // code has to select it.
        ctx.Clear();
        var cut = h.Ui.Render<AttendanceScan>();
        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll("select option").Count), Wait);
        Tap(cut, "فتح الكاميرا");   // stops at the camera permission on this host
        cut.WaitForAssertion(() => Assert.NotEmpty(cut.FindAll(".minevo-err")), Wait);

        // Open sends a change event to the code field and taps the open button.
        void Open(string code) { Act(cut, () => cut.Find("input").Change(code)); Tap(cut, "فتح القسم / التلميذ"); }
        Open("NOPE-1");
        cut.WaitForAssertion(() => Assert.Contains("رمز غير معروف", cut.Find(".minevo-err").TextContent), Wait);
        // A class code opens that class with four pupil chips and fills the grade and name in the
        // shared context.
        Open("CLS-3A");
        cut.WaitForAssertion(() => Assert.Equal(4, cut.FindAll(".av-chip").Count), Wait);
        Assert.Contains("ولي: محمد بوزيد", cut.Markup);
        // Each chip's <img> first gets the photo's MediaUrl, which a web view loads with no bearer header.
        using var webView = new HttpClient();
        // A plain HttpClient with no token must be able to load the MediaUrl, just as a web view
        // loading the chip's image does.
        var photo = await webView.GetAsync(h.Api.MediaUrl($"/api/v1/students/{p["أمينة"]}/photo"));
        Assert.Equal("image/svg+xml", photo.EnsureSuccessStatusCode().Content.Headers.ContentType?.MediaType);
        // The grade, 3, is inferred from the class name by InferGrade.
        Assert.Equal((3, "السنة الثالثة أ"), (ctx.GradeLevel, ctx.ClassName));

        // A lowercase pupil code is still recognised.
        Open("stu-3002");
        cut.WaitForAssertion(() => Assert.Contains("تم التعرف على ياسين", cut.Find(".minevo-ok").TextContent), Wait);
        // Each tuple holds a button and a word its confirmation must contain. The buttons run in a
        // fixed order that fixes the day's event list.
        foreach (var (b, ok) in new[] { ("حاضر", "حاضر"), ("متأخر", "متأخر"), ("خرج من القسم", "خرج"), ("الحمام", "الحمام"), ("المطعم", "المطعم"), ("طبيب", "طبية") })
        {
            Tap(cut, b);
            cut.WaitForAssertion(() => Assert.Contains(ok, cut.Find(".minevo-ok").TextContent), Wait);
        }
        var day = await h.Api.GetChildDayAsync(p["ياسين"], DateOnly.FromDateTime(DateTime.Today));
        // Six taps give five events: the two status taps produce one Entered event, and the doctor
        // tap records a Note. Today's status stays Late, the last status given.
        Assert.Equal(["Entered", "Exited", "Bathroom", "Meal", "Note"], day.Events.Select(e => e.Type));
        Assert.Equal("Late", await Today(h, p["ياسين"]));
        Tap(cut, "غائب");
        cut.WaitForAssertion(() => Assert.Contains("ياسين مرابط — غائب", cut.Find(".minevo-ok").TextContent), Wait);
        Assert.Equal("Absent", await Today(h, p["ياسين"]));

        // Selecting all and marking the selection present turns all four chips to the ok state.
        Tap(cut, "تحديد الكل");
        Tap(cut, "حاضر للمحددين");
        cut.WaitForAssertion(() => Assert.Equal(4, cut.FindAll(".av-chip .st.ok").Count), Wait);
        foreach (var id in p.Values) Assert.Equal("Present", await Today(h, id));
        await h.School.DisposeAsync();   // the first bulk late mark fails, the server is back for the others
        // In one dispatcher call, the bulk late button is clicked and the server is restarted
        // synchronously. The first pupil's request fails, the other three succeed, and the error
        // stays on the page.
        Act(cut, () => { cut.FindAll("button").First(b => b.TextContent.Trim() == "متأخر").Click(); Task.Run(h.School.StartAsync).Wait(); });
        cut.WaitForAssertion(() => Assert.Equal(3, cut.FindAll(".av-chip .st.late").Count), Wait);
        Assert.NotEmpty(cut.FindAll(".minevo-err"));
        // The full file button navigates to the pupil's page by id.
        Tap(cut, "الملف الكامل للتلميذ");
        Assert.Matches("/students/[0-9a-f-]{36}$", h.Nav.Uri);
    }

    [Fact]
    public async Task Students_search_and_filters_then_the_file_opens_the_parent_thread()
    {
        var (h, p) = await Teacher();
        await using var _ = h;
        // One pupil checks in late and another is marked absent with a reason, so both filters
        // have exactly one match.
        await h.Api.CheckInAsync(p["أمينة"], "Qr", late: true);
        await h.Api.MarkAbsenceAsync(p["ياسين"], "مرض");
        var cut = h.Ui.Render<Students>();
        cut.WaitForAssertion(() => Assert.Single(cut.FindAll(".minevo-badge.danger")), Wait);   // today's statuses are in: the pupils may show before them
        Assert.Equal(4, cut.FindAll(".minevo-row").Count);
        // Names keeps the first word of each row's bold name.
        string[] Names() => cut.FindAll(".minevo-row strong").Select(s => s.TextContent.Split(' ')[0]).ToArray();
        // The present filter keeps only the late pupil: late counts as present, and pupils with no
        // record today are not present.
        Tap(cut, "حاضر");
        Assert.Equal(["أمينة"], Names());
        Tap(cut, "غائب");
        Assert.Equal(["ياسين"], Names());
        Tap(cut, "الكل");
        // Search filters by the typed prefix on input, without a button.
        Act(cut, () => cut.Find("input").Input("سار"));
        Assert.Equal(["سارة"], Names());
        // Clicking a row opens that pupil's file.
        Act(cut, () => cut.Find(".minevo-row").Click());
        Assert.EndsWith($"/students/{p["سارة"]}", h.Nav.Uri);

        var file = h.Ui.Render<StudentDetail>(x => x.Add(d => d.Id, p["أمينة"]));
        file.WaitForAssertion(() => Assert.Contains("STU-3001", file.Markup), Wait);
        // The message button opens that pupil's thread with the guardian.
        Tap(file, "رسالة للولي");
        Assert.EndsWith($"/messages/{p["أمينة"]}", h.Nav.Uri);

        await h.School.DisposeAsync();   // a failed pupil load is shown, the page stays
        var down = h.Ui.Render<Students>();
        down.WaitForAssertion(() => Assert.NotEmpty(down.Find(".minevo-err").TextContent), Wait);
    }

    [Fact]
    public async Task Homework_for_the_class_and_for_one_pupil_is_what_their_parents_see()
    {
        var (h, p) = await Teacher();
        await using var _ = h;
        var cut = h.Ui.Render<Homework>();
        // The pupil select offers the whole class plus one option per pupil, 1 + 4 = 5.
        cut.WaitForAssertion(() => Assert.Equal(5, cut.FindAll("select")[1].QuerySelectorAll("option").Length), Wait);
        void Assign(string title, string? pupil)
        {
            // Assign chooses a pupil only when one is named, and otherwise leaves the whole-class
            // option selected.
            if (pupil is not null) Act(cut, () => cut.FindAll("select")[1].Change(p[pupil].ToString()));
            Act(cut, () => cut.FindAll("input, textarea")[0].Change(title));
            Tap(cut, "تعيين الواجب");
            // The confirmation wording differs between a whole-class task and a task for one
            // pupil.
            cut.WaitForAssertion(() => Assert.Contains(pupil is null ? "لكل الفوج" : "للتلميذ", cut.Find(".minevo-ok").TextContent), Wait);
        }
        Assign("قراءة النص", null);
        Assign("جدول الضرب في 5", "أمينة");

        // The targeted pupil's guardian sees both titles, while the other guardian sees only the
        // whole-class task.
        var mother = (await (await Parent(h, "0661234567", "5678")).GetMyHomeworkAsync()).Select(x => x.Title).ToList();
        var father = (await (await Parent(h, "0550123456", "1234")).GetMyHomeworkAsync()).Select(x => x.Title).ToList();
        Assert.Contains("قراءة النص", mother);
        Assert.DoesNotContain("جدول الضرب في 5", mother);
        Assert.Contains("قراءة النص", father);
        Assert.Contains("جدول الضرب في 5", father);

        // A random id stands for a class the server does not know, so it has no pupils.
        h.Get<SelectedClassContext>().Select(Guid.NewGuid(), "السنة الثالثة ب");   // a new class with no pupils yet
        var none = h.Ui.Render<Homework>();
        none.WaitForAssertion(() => Assert.Equal(2, none.FindAll("select")[0].QuerySelectorAll("option").Length), Wait);
        Assert.Single(none.FindAll("select")[1].QuerySelectorAll("option"));   // the whole class, no pupil of another
    }

    [Fact]
    public async Task Notification_opens_the_pupils_thread_and_messages_reach_the_parent()
    {
        var (h, p) = await Teacher();
        await using var _ = h;
        var list = h.Ui.Render<Notifications>();
        list.WaitForAssertion(() => Assert.Contains("رسالة من ولي", list.Markup), Wait);
        // Opening a notification about a parent's message navigates to that pupil's thread.
        Act(list, () => list.FindAll(".minevo-card").First(c => c.TextContent.Contains("رسالة من ولي")).Click());
        Assert.EndsWith($"/messages/{p["ياسين"]}", h.Nav.Uri);

        var thread = h.Ui.Render<MessageThread>(x => x.Add(t => t.Id, p["ياسين"]));
        thread.WaitForAssertion(() => Assert.Contains("كان مريضاً", thread.Markup), Wait);
        Act(thread, () => thread.Find("textarea").Change("شفاه الله، نراه غداً."));
        Tap(thread, "إرسال");
        thread.WaitForAssertion(() => Assert.Contains("شفاه الله", thread.Markup), Wait);
        var mother = await Parent(h, "0661234567", "5678");
        // The last notebook entry the guardian sees is the message just sent.
        Assert.Equal("شفاه الله، نراه غداً.", (await mother.GetNotebookAsync(p["ياسين"]))[^1].Body);

        var page = h.Ui.Render<Messages>();
        // The third select lists the class's four pupils plus one more option.
        page.WaitForAssertion(() => Assert.Equal(5, page.FindAll("select")[2].QuerySelectorAll("option").Length), Wait);
        Act(page, () => page.FindAll("select")[2].Change(p["أمينة"].ToString()));
        Act(page, () => page.Find("textarea").Change("أمينة تحتاج مراجعة القسمة."));
        // Ticking the checkbox marks the message important. This sets IsImportant on the note and
        // gives the notification a distinct title.
        Act(page, () => page.Find("input[type=checkbox]").Change(true));
        Tap(page, "إرسال للولي");
        page.WaitForAssertion(() => Assert.Contains("أُرسلت للولي", page.Markup), Wait);
        var father = await Parent(h, "0550123456", "1234");
        var note = (await father.GetNotebookAsync(p["أمينة"]))[^1];
        Assert.True(note.IsImportant);
        Assert.Contains(await father.GetMyNotificationsAsync(), n => n.Title == "هام: رسالة من المعلم");
        // Clicking a sent row opens that pupil's thread.
        Act(page, () => page.FindAll(".minevo-row").First(r => r.TextContent.Contains("أمينة")).Click());
        Assert.EndsWith($"/messages/{p["أمينة"]}", h.Nav.Uri);
    }

    [Fact]
    public async Task Meeting_reply_absence_notice_and_assistant_draft_reach_parents_and_pupil()
    {
        var (h, p) = await Teacher();
        await using var _ = h;
        var meetings = h.Ui.Render<Meetings>();
        meetings.WaitForAssertion(() => Assert.Contains("أمينة بوزيد", meetings.Markup), Wait);
        // Accepting a request sends a fixed reply, which the guardian then reads as StaffReply.
        Tap(meetings, "قبول");
        // Once the request is accepted, no accept button is left.
        meetings.WaitForAssertion(() => Assert.Empty(meetings.FindAll("button").Where(b => b.TextContent == "قبول")), Wait);
        var father = await Parent(h, "0550123456", "1234");
        var m = (await father.GetMeetingsAsync()).Single(x => x.StudentId == p["أمينة"]);
        Assert.Equal(("Accepted", "نرحّب بكم في الموعد المقترح."), (m.Status, m.StaffReply));

        var absence = h.Ui.Render<TeacherAbsence>();
        Act(absence, () => absence.Find("textarea").Change("عطلة مرضية"));
        // The absence notice goes to the class's guardians, and the earlier acceptance also
        // reached the father as a notification.
        Tap(absence, "إشعار أولياء القسم");
        absence.WaitForAssertion(() => Assert.Contains("أُرسل الإشعار", absence.Markup), Wait);
        var mother = await Parent(h, "0661234567", "5678");
        Assert.Contains(await mother.GetMyNotificationsAsync(), n => n.Title == "غياب المعلم" && n.Body.Contains("عطلة مرضية"));
        Assert.Contains(await father.GetMyNotificationsAsync(), n => n.Title == "تم قبول موعدكم");

        var ai = h.Ui.Render<Assistant>();
        // The only select lists four pupils plus one more option, five in all.
        ai.WaitForAssertion(() => Assert.Equal(5, ai.FindAll("option").Count), Wait);
        Act(ai, () => ai.Find("select").Change(p["سارة"].ToString()));
        Act(ai, () => ai.Find("textarea").Change("تقدّم في القراءة"));
        Tap(ai, "توليد مسودة");
        // The generated draft, shown in a pre element, includes the pupil's name and the typed
        // point.
        ai.WaitForAssertion(() => Assert.Contains("سارة", ai.Find("pre").TextContent), Wait);
        Assert.Contains("تقدّم في القراءة", ai.Find("pre").TextContent);
    }

    [Fact]
    public async Task More_lists_exactly_its_three_pages_and_an_unknown_address_shows_not_found()
    {
        var (h, _) = await Teacher();
        await using var __ = h;
        var more = h.Ui.Render<More>();
        // The page holds exactly these three buttons, in this order.
        Assert.Equal(["لقاءات", "نشاط AI", "إعدادات"], more.FindAll("button").Select(b => b.TextContent));
        foreach (var (b, to) in new[] { ("لقاءات", "/meetings"), ("نشاط AI", "/ai/activity"), ("إعدادات", "/monitoring/settings") })
        {
            Tap(more, b);
            Assert.EndsWith(to, h.Nav.Uri);
        }
        // An unknown address renders Not Found inside the layout, so the navigation bar is still
        // there.
        h.Nav.NavigateTo("/no-such-page");
        var app = h.Ui.Render<Routes>();
        Assert.Contains("Not Found", app.Markup);
        Assert.NotEmpty(app.FindAll("nav.minevo-nav"));
    }

    /// <summary>
    /// InferGrade returns a grade from 0 to 5 or null. A grade word is preferred over a digit, and
    /// only the first digit is read: "فوج 12" gives 1. A digit outside 0 to 5, or no usable word or
    /// digit, gives null.
    /// </summary>
    [Theory]
    [InlineData("السنة الثالثة أ", 3)]
    [InlineData("تحضيري ب", 0)]
    [InlineData("أولى 4", 1)]    // a grade word wins over a digit
    [InlineData("فوج 5", 5)]
    [InlineData("فوج 12", 1)]    // only the first digit counts
    [InlineData("7ب", null)]     // outside 0..5
    [InlineData("قسم أ", null)]
    [InlineData(" ", null)]
    public void InferGrade_reads_the_grade_from_a_class_name(string name, int? grade) =>
        Assert.Equal(grade, SelectedClassContext.InferGrade(name));
}
