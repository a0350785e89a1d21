/*
 * Runs each teaching page of the Teacher app end to end. Teacher signs in and selects the first
 * class. Each test then renders a page with bUnit, drives it by clicks and input changes, and
 * checks both the markup and what the API client reads back. Btn finds a button by its exact
 * trimmed text, PupilId finds a pupil by first name, and LoadedClasses exposes when the Classes
 * page has finished its first load. Each test disposes its own harness, but within a test later
 * steps depend on server state left by earlier ones, so their order matters.
 */
using IElement = AngleSharp.Dom.IElement;
using Bunit;
using Minevo.Apps.ApiClient;
using Minevo.Apps.SharedUi.Components;
using Minevo.Apps.TeacherMaui;
using Minevo.Apps.TeacherMaui.Components.Pages;
using Minevo.Apps.TeacherMaui.Services;

namespace Minevo.Tests;

/// <summary>The Teacher app's teaching pages, on the app's own services against the SchoolApi stand-in (TCH2026, السنة الثالثة أ).</summary>
public class TeacherTeachingTests
{
    static async Task<AppHarness> Teacher()
    {
        var h = await AppHarness.StartAsync(MauiProgram.CreateMauiApp);
        await h.Api.LoginWithCodeAsync("TCH2026");
        // Sign-in comes first because listing classes needs the token; the first class returned is
        // the one every test uses.
        h.Get<SelectedClassContext>().Select((await h.Api.GetClassesAsync())[0]);
        return h;
    }

    /// <summary>
    /// First throws when no button has exactly this trimmed text, so a renamed button fails the
    /// test at lookup.
    /// </summary>
    static IElement Btn<T>(IRenderedComponent<T> cut, string text) where T : Microsoft.AspNetCore.Components.IComponent =>
        cut.FindAll("button").First(b => b.TextContent.Trim() == text);

    /// <summary>The Classes page, telling when its load has ended: an answer already in when the page awaits it ends the load without a second render.</summary>
    sealed class LoadedClasses : Classes
    {
        public bool Loaded { get; private set; }
        /// <summary>
        /// Loaded is set only after the base initialization has completed, so WaitForState can see
        /// the end of a load that triggers no further render.
        /// </summary>
        protected override async Task OnInitializedAsync() { await base.OnInitializedAsync(); Loaded = true; }
    }

    static async Task<Guid> PupilId(AppHarness h, string first) => (await h.Api.GetStudentsAsync()).Single(p => p.FirstName == first).Id;

    [Fact]
    public async Task Classes_TodaysLessonsOpenTheLibrarySearchOfTheirSubject()
    {
        await using var h = await Teacher();
        var sched = await h.Api.GetChildScheduleAsync(await PupilId(h, "أمينة"));
        // The day's slots are taken from one pupil's schedule and matched on DayOfWeek as a
        // number, Sunday 0 to Saturday 6, in the start-time order the page lists them.
        var today = sched!.Slots.Where(x => x.DayOfWeek == (int)DateTime.Today.DayOfWeek).OrderBy(x => x.StartsAt).ToList();
        var ctx = h.Get<SelectedClassContext>();
        var cls = (await h.Api.GetClassesAsync())[0];
        // A copy with a new Id matches no pupils, so the page must show no rows rather than the
        // real class's lessons.
        ctx.Select(cls with { Id = Guid.NewGuid(), Name = "السنة الثالثة ب" });     // a class with no pupils yet shows no other class's lessons
        var none = h.Ui.Render<LoadedClasses>();
        none.WaitForState(() => none.Instance.Loaded);
        Assert.Empty(none.FindAll(".minevo-row"));
        ctx.Select(cls);
        var cut = h.Ui.Render<Classes>();
        // On a day with no lessons only the soft button to the lesson page is offered, so the test
        // checks that route and stops.
        if (today.Count == 0)
        {
            await cut.WaitForElement("button.soft").ClickAsync(new());
            Assert.EndsWith("/classes/lesson", h.Nav.Uri);
            return;
        }
        cut.WaitForAssertion(() => Assert.Equal(today.Count, cut.FindAll(".minevo-row").Count));
        await cut.FindAll(".minevo-row")[0].ClickAsync(new());
        // The subject is escaped here as the page builds the query, so names with spaces or Arabic
        // letters must match exactly.
        Assert.EndsWith("/classes/lesson?subject=" + Uri.EscapeDataString(today[0].SubjectName!), h.Nav.Uri);

        // Library reads the subject from the URI the click left in the navigation manager.
        var lib = h.Ui.Render<Library>();
        lib.WaitForAssertion(() => Assert.Contains($"نتائج «{today[0].SubjectName}»", lib.Markup));
        Assert.NotEmpty(lib.FindAll(".lib-item"));
    }

    [Fact]
    public async Task Grades_TermSearchEditAndReport()
    {
        await using var h = await Teacher();
        var cls = h.Get<SelectedClassContext>().ClassId!.Value;
        var cut = h.Ui.Render<Grades>();
        // Four rows, one for each pupil of the first class.
        cut.WaitForAssertion(() => Assert.Equal(4, cut.FindAll("tbody tr").Count));
        // The grade book opens on the term that DefaultTermKey computes.
        Assert.Contains(MinevoApiClient.DefaultTermKey(), cut.Markup);

        await cut.Find(".lib-search input").InputAsync(new() { Value = "سارة" });
        // Filtering runs on input, so a single row remains without waiting.
        Assert.Single(cut.FindAll("tbody tr"));
        // The second grade input in the filtered row is the exam score.
        await cut.FindAll("input.grade-in")[1].ChangeAsync(new() { Value = "18" });   // سارة: quiz 14, no exam yet
        cut.WaitForAssertion(() => Assert.Contains("تم الحفظ", cut.Markup));
        var row = (await h.Api.GetGradeBookAsync(cls))!.Rows.Single(r => r.FirstName == "سارة");
        Assert.Equal(18m, row.ExamScore);
        // The average is the mean of continuous mark, quiz and exam rounded to two places; with a
        // continuous mark of 10, (10 + 14 + 18) / 3 = 14, shown as 14.00.
        Assert.Equal(Math.Round((row.ContinuousMark + 14 + 18) / 3, 2), row.Average);
        cut.WaitForAssertion(() => Assert.Contains(row.Average!.Value.ToString("0.00"), cut.Markup));

        await Btn(cut, "تنزيل تقرير التنقيط PDF").ClickAsync(new());
        // The report goes out through the minevoPrintHtml JS call, whose first argument is the
        // HTML and must include the filtered pupil.
        cut.WaitForAssertion(() => Assert.Contains("سارة", (string)h.Ui.JSInterop.Invocations["minevoPrintHtml"].Single().Arguments[0]!));
    }

    [Fact]
    public async Task Journal_WeeksSlotsAndSessionTypes()
    {
        await using var h = await Teacher();
        var today = DateOnly.FromDateTime(DateTime.Today);
        // Subtracting the DayOfWeek number lands on the Sunday that starts this week; on a
        // Wednesday, 3, it goes three days back.
        var sunday = today.AddDays(-(int)today.DayOfWeek);
        var cut = h.Ui.Render<Journal>();
        void Week(DateOnly d) => cut.WaitForAssertion(() =>      // the grid shows once the week, types and today's plan are in
        {
            // The header spans Sunday to Thursday, d to d + 4, and the fourth column heading is
            // Wednesday, d + 3.
            Assert.Contains($"{d:dd/MM} — {d.AddDays(4):dd/MM}", cut.Find(".att-head strong").TextContent);
            Assert.Equal(d.AddDays(3).ToString("dd/MM"), cut.FindAll("thead small")[3].TextContent);
        });
        Week(sunday);
        // Forty cells are 8 periods by 5 days, ordered period by period, so a cell's index is
        // (period − 1) × 5 + day.
        Assert.Equal(40, cut.FindAll("button.journal-cell").Count);
        // The day's plan is shown only from Sunday to Thursday.
        Assert.Equal(today.DayOfWeek is not (DayOfWeek.Friday or DayOfWeek.Saturday), cut.Markup.Contains("حصص اليوم"));

        await h.School.DisposeAsync();                  // the types list and next week fail to load: an error shows, the grid stays on this week
        await Btn(cut, "أنواع الحصص").ClickAsync(new());
        Assert.NotEmpty(cut.Find(".minevo-err").TextContent);
        await Btn(cut, "›").ClickAsync(new());
        // The failed load must leave both header and grid on the current week.
        Week(sunday);
        // The server is restarted before the next click, so next week loads normally.
        await h.School.StartAsync();

        await Btn(cut, "›").ClickAsync(new());
        var next = sunday.AddDays(7);
        Week(next);

        await cut.FindAll("button.journal-cell")[4 * 5 + 3].ClickAsync(new());   // period 5, Wednesday of next week (empty)
        await cut.FindAll(".minevo-modal select")[0].ChangeAsync(new() { Value = "TD" });
        await cut.FindAll(".minevo-modal select")[2].ChangeAsync(new() { Value = "week" });
        await Btn(cut, "حفظ").ClickAsync(new());
        // Cell 23 is the cell just edited, and the asterisk marks a change for this week only.
        cut.WaitForAssertion(() => Assert.Contains("TD *", cut.FindAll("button.journal-cell")[23].TextContent));
        Assert.Contains("هذا الأسبوع فقط", cut.Find(".minevo-ok").TextContent);
        var week = await h.Api.GetJournalWeekAsync(next);
        // The API confirms it as an override dated Wednesday of next week with the chosen type.
        Assert.Contains(week!.Slots, x => x.PeriodNumber == 5 && x.CalendarDate == next.AddDays(3) && x.IsOverride && x.SessionType == "TD");

        await Btn(cut, "‹").ClickAsync(new());
        Week(sunday);
        // Back on the current week the same cell is empty, so the override stayed within its own
        // week.
        Assert.Contains("+ إضافة", cut.FindAll("button.journal-cell")[23].TextContent);
        await cut.FindAll("button.journal-cell")[5 * 5 + 4].ClickAsync(new());   // period 6, Thursday: every week
        await cut.FindAll(".minevo-modal select")[0].ChangeAsync(new() { Value = "Remediation" });
        await Btn(cut, "حفظ").ClickAsync(new());
        // Cell 29 is 5 × 5 + 4, period 6 on Thursday.
        cut.WaitForAssertion(() => Assert.Contains("استدراك", cut.FindAll("button.journal-cell")[29].TextContent));
        // A slot saved for every week shows up two weeks ahead without being an override; next +
        // 11 is Thursday of the week after next.
        Assert.Contains((await h.Api.GetJournalWeekAsync(next.AddDays(7)))!.Slots, x => x.PeriodNumber == 6 && x.CalendarDate == next.AddDays(11) && !x.IsOverride);

        await Btn(cut, "أنواع الحصص").ClickAsync(new());
        // Four type cards are listed before the new one is added.
        cut.WaitForAssertion(() => Assert.Equal(4, cut.FindAll(".minevo-modal .mon-card").Count));
        await cut.FindAll(".minevo-modal input")[0].ChangeAsync(new() { Value = "Club" });
        await cut.FindAll(".minevo-modal input")[1].ChangeAsync(new() { Value = "نادي القراءة" });
        await Btn(cut, "إضافة نوع").ClickAsync(new());
        cut.WaitForAssertion(() => Assert.Contains("نادي القراءة", cut.Find(".minevo-modal").TextContent));
        // The new type must both appear in the modal and be stored under its code.
        Assert.Contains(await h.Api.GetSessionTypesAsync(), t => t.Code == "Club");
    }

    [Fact]
    public async Task Learning_InsightsOpenThePupilOrAnActivity()
    {
        await using var h = await Teacher();
        var cut = h.Ui.Render<Learning>();
        cut.WaitForAssertion(() => Assert.Contains("قد يستفيد من مراجعة: الجمع بالاحتفاظ", cut.Markup));
        var row = cut.FindAll(".minevo-row").First(r => r.TextContent.Contains("ياسين"));
        // The row's first button leads to that pupil's page at /students/{id}.
        await row.QuerySelector("button")!.ClickAsync(new());
        Assert.EndsWith($"/students/{await PupilId(h, "ياسين")}", h.Nav.Uri);
        await Btn(cut, "إنشاء نشاط دعم").ClickAsync(new());
        Assert.EndsWith("/ai/activity", h.Nav.Uri);
    }

    [Fact]
    public async Task Library_BrowseReadSendAndSearch()
    {
        await using var h = await Teacher();
        var cut = h.Ui.Render<Library>();
        cut.WaitForAssertion(() => Assert.Contains("رياضيات", cut.Markup));
        await cut.FindAll(".minevo-row").First(r => r.TextContent.Contains("رياضيات")).ClickAsync(new());
        // Browsing goes from a subject to its lessons folder, which holds two items.
        await cut.FindAll(".minevo-row").First(r => r.TextContent.Contains("دروس")).ClickAsync(new());
        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll(".lib-item").Count));

        await Btn(cut, "اقرأ").ClickAsync(new());
        // Single also proves that reading made no other JS call before the media viewer opened.
        cut.WaitForAssertion(() => Assert.Equal("MinevoMediaViewer.open", h.Ui.JSInterop.Invocations.Single().Identifier));
        var open = h.Ui.JSInterop.Invocations.Single().Arguments;
        // The first argument holds the file bytes, whose first four must be the PDF header, and
        // the third argument is the MIME type.
        Assert.StartsWith("%PDF", System.Text.Encoding.ASCII.GetString((byte[])open[0]!)[..4]);
        Assert.Equal("application/pdf", open[2]);

        await Btn(cut, "أرسل للقسم").ClickAsync(new());
        cut.WaitForAssertion(() => Assert.Contains("تم إرسال المحتوى", cut.Markup));
        // Sending the same file to the class a second time is refused with its own message rather
        // than sent again.
        await Btn(cut, "أرسل للقسم").ClickAsync(new());
        cut.WaitForAssertion(() => Assert.Contains("سبق إرسال هذا الملف", cut.Markup));

        await Btn(cut, "أرسل لولي").ClickAsync(new());
        var yacine = await PupilId(h, "ياسين");
        // The parent picker uses the pupil id as its option value.
        await cut.Find(".minevo-modal select").ChangeAsync(new() { Value = yacine.ToString() });
        await Btn(cut, "إرسال").ClickAsync(new());
        cut.WaitForAssertion(() => Assert.Contains("أُرسل إلى ولي ياسين", cut.Markup));
        // The send must also leave a note in that pupil's notebook.
        Assert.Contains(await h.Api.GetNotebookAsync(yacine), n => n.Body.Contains("إلى مكتبتكم"));

        await cut.Find(".minevo-input").InputAsync(new() { Value = "بطاقة" });
        // Search runs on Enter rather than on each keystroke, and its first page holds 20 items.
        await cut.Find(".minevo-input").KeyDownAsync(new Microsoft.AspNetCore.Components.Web.KeyboardEventArgs { Key = "Enter" });
        cut.WaitForAssertion(() => Assert.Equal(20, cut.FindAll(".lib-item").Count));
        await Btn(cut, "عرض المزيد").ClickAsync(new());
        cut.WaitForAssertion(() => Assert.True(cut.FindAll(".lib-item").Count > 20));
        // The more button disappears once every result is loaded, so the second page held the
        // rest.
        Assert.DoesNotContain("عرض المزيد", cut.Markup);
    }

    [Fact]
    public async Task Monitoring_PointsChangeTheMark_SettingsAndItemsSaved()
    {
        await using var h = await Teacher();
        var cls = h.Get<SelectedClassContext>().ClassId!.Value;
        var cut = h.Ui.Render<Monitoring>();
        cut.WaitForAssertion(() => Assert.Contains("سارة", cut.Markup));
        await cut.FindAll("tbody tr").First(r => r.TextContent.Contains("سارة")).QuerySelector("button")!.ClickAsync(new());
        Assert.Contains("10.25", cut.Find(".minevo-modal").TextContent);        // 10 + 0.25 × (2 − 1)
        // With a base of 10 and a step of 0.25 per net point, one more positive gives 10 + 0.25 ×
        // (3 − 1) = 10.50, and the negative on the next item brings it back to 10.25.
        await cut.FindAll(".mon-btn.plus")[0].ClickAsync(new());
        cut.WaitForAssertion(() => Assert.Contains("10.50", cut.Find(".minevo-modal").TextContent));
        await cut.FindAll(".mon-btn.minus")[1].ClickAsync(new());
        cut.WaitForAssertion(() => Assert.Contains("10.25", cut.Find(".minevo-modal").TextContent));
        var row = (await h.Api.GetClassMonitoringAsync(cls))!.Students.Single(s => s.FirstName == "سارة");
        // Totals read from the API confirm both clicks were saved, not only shown.
        Assert.Equal((3, 2, 10.25m), (row.TotalPositive, row.TotalNegative, row.ContinuousMark));

        var set = h.Ui.Render<MonitoringSettings>();
        // Seven numeric settings are shown, and the read-back below shows the first is the base
        // mark.
        set.WaitForAssertion(() => Assert.Equal(7, set.FindAll("input[type=number]").Count));
        await set.FindAll("input[type=number]")[0].ChangeAsync(new() { Value = "12" });
        await Btn(set, "حفظ الإعدادات").ClickAsync(new());
        set.WaitForAssertion(() => Assert.Contains("تم حفظ الإعدادات", set.Markup));
        Assert.Equal(12m, (await h.Api.GetMonitoringSettingsAsync())!.BaseMark);

        await Btn(set, "+ بند").ClickAsync(new());
        // The modal's first and third inputs hold the title and the negative label, as the item
        // read back below confirms.
        foreach (var (i, v) in new[] { (0, "النظافة"), (1, "نظيف"), (2, "غير مرتب") }) await set.FindAll(".minevo-modal input")[i].ChangeAsync(new() { Value = v });
        await Btn(set, "حفظ").ClickAsync(new());
        // Adding an item brings the three cards to four.
        set.WaitForAssertion(() => Assert.Equal(4, set.FindAll(".mon-card").Count));
        // The last card's button reopens the new item for editing.
        await set.FindAll(".mon-card").Last().QuerySelector("button")!.ClickAsync(new());
        await set.FindAll(".minevo-modal input")[0].ChangeAsync(new() { Value = "النظام" });
        await Btn(set, "حفظ").ClickAsync(new());
        set.WaitForAssertion(() => Assert.Contains("النظام", set.FindAll(".mon-card").Last().TextContent));
        Assert.Contains(await h.Api.GetMonitoringItemsAsync(), i => i.TitleAr == "النظام" && i.NegativeLabelAr == "غير مرتب");
        await set.FindAll(".mon-card").Last().QuerySelector("button")!.ClickAsync(new());
        await Btn(set, "حذف").ClickAsync(new());
        // Deleting brings the list back to three, on the page and in the API.
        set.WaitForAssertion(() => Assert.Equal(3, set.FindAll(".mon-card").Count));
        Assert.Equal(3, (await h.Api.GetMonitoringItemsAsync()).Count);
    }

    [Fact]
    public async Task MonitoringMark_BaseAndCoefficient_CappedByTheNegativesCeilingAndTheRange()
    {
        await using var h = await Teacher();
        var cls = h.Get<SelectedClassContext>().ClassId!.Value;
        var anas = await PupilId(h, "أنس");
        var item = (await h.Api.GetMonitoringItemsAsync())[0].Id;
        async Task<decimal> Mark() => (await h.Api.GetClassMonitoringAsync(cls))!.Students.Single(s => s.StudentId == anas).ContinuousMark;
        // Points records n points of sign d for the same pupil and item, one request at a time.
        async Task Points(int n, int d) { for (var i = 0; i < n; i++) await h.Api.RecordMonitoringPointAsync(cls, anas, item, d); }

        // With a coefficient of 1 each net point moves the mark by one; the comments below show
        // the last three values acting as ceilings as negatives build up.
        await h.Api.SaveMonitoringSettingsAsync(new(10, 18, 1, 20, 15, 12, 8));
        Assert.Equal(10m, await Mark());
        await Points(12, 1);
        Assert.Equal(18m, await Mark());          // 10 + 12 = 22, capped by the highest mark 18
        await Points(4, -1);
        Assert.Equal(15m, await Mark());          // 10 + 8, ceiling of 4–7 negatives
        await Points(4, -1);
        Assert.Equal(12m, await Mark());          // 10 + 4, ceiling of 8–11
        await Points(4, -1);
        Assert.Equal(8m, await Mark());           // 10 + 0, ceiling of 12 and more
        await Points(11, -1);
        Assert.Equal(0m, await Mark());           // 10 − 11, never below 0
    }

    [Fact]
    public async Task Seating_EditGridMoveAndSwap_SavedAndReloaded()
    {
        await using var h = await Teacher();
        var cls = h.Get<SelectedClassContext>().ClassId!.Value;
        var cut = h.Ui.Render<Seating>();
        // Seat positions are indexed by row, table and seat.
        cut.WaitForAssertion(() => Assert.Equal(8, cut.FindAll(".seat").Count));   // 2 rows × 2 tables × 2 seats
        await Btn(cut, "تعديل").ClickAsync(new());
        await Btn(cut, "+ صف").ClickAsync(new());
        // Adding a row in edit mode adds four seats.
        cut.WaitForAssertion(() => Assert.Equal(12, cut.FindAll(".seat").Count));

        var chart = cut.FindComponent<SeatingChartView>();
        // Tap calls the chart's OnSeat callback on the renderer's dispatcher, as a click on that
        // seat would.
        async Task Tap(int r, int t, int s) => await cut.InvokeAsync(() => chart.Instance.OnSeat.InvokeAsync((r, t, s)));
        // At returns the occupant's id, or null for an empty seat, and throws if no seat has those
        // indices.
        Guid? At(ClassSeatingDto c, int r, int t, int s) => c.Seats.Single(x => (x.RowIndex, x.TableIndex, x.SeatIndex) == (r, t, s)).Occupant?.StudentId;
        var before = (await h.Api.GetClassSeatingAsync(cls))!;
        var (amina, yacine, sara) = (At(before, 0, 0, 0), At(before, 0, 0, 1), At(before, 1, 1, 0));

        await Tap(0, 0, 0); await Tap(2, 1, 1);          // move أمينة to an empty seat of the new row
        await Tap(0, 0, 1); await Tap(1, 1, 0);          // swap ياسين and سارة
        await Tap(2, 0, 0);                              // a tap on an empty seat picks no one
        // The API already shows the moves, so each pair of taps was saved without any save button.
        var after = (await h.Api.GetClassSeatingAsync(cls))!;
        Assert.Equal(3, after.RowCount);
        Assert.Equal((null, amina, sara, yacine), (At(after, 0, 0, 0), At(after, 2, 1, 1), At(after, 0, 0, 1), At(after, 1, 1, 0)));

        var anas = after.Unassigned.Single().StudentId;     // from the unassigned list onto سارة's seat: سارة loses hers
        // The first chip in the unassigned row picks that pupil for the next tap.
        await cut.FindAll(".chip-row .minevo-chip")[0].ClickAsync(new());
        await Tap(0, 0, 1);
        after = (await h.Api.GetClassSeatingAsync(cls))!;
        Assert.Equal(anas, At(after, 0, 0, 1));
        Assert.Equal(sara, after.Unassigned.Single().StudentId);

        await Btn(cut, "− صف").ClickAsync(new());                               // rows 3 → 1: the pupils of rows 2 and 3 lose their seats
        cut.WaitForAssertion(() => Assert.Equal(8, cut.FindAll(".seat").Count));
        await Btn(cut, "− صف").ClickAsync(new());
        cut.WaitForAssertion(() => Assert.Equal(4, cut.FindAll(".seat").Count));
        await Btn(cut, "إنهاء التعديل").ClickAsync(new());
        // A new render after ending edit mode proves the one-row layout was stored.
        var reload = h.Ui.Render<Seating>();
        reload.WaitForAssertion(() => Assert.Equal(4, reload.FindAll(".seat").Count));
        // Three pupils are unassigned: the one displaced earlier plus those seated on the removed
        // rows.
        Assert.Equal(3, (await h.Api.GetClassSeatingAsync(cls))!.Unassigned.Count);
    }

    [Fact]
    public async Task AiActivity_GenerateEditSaveApprove()
    {
        await using var h = await Teacher();
        var cut = h.Ui.Render<AiActivity>();
        cut.WaitForAssertion(() => Assert.Equal(6, cut.FindAll("select")[0].QuerySelectorAll("option").Length));   // — اختر — + the five grade-3 lessons
        // The lesson is looked up by title in the curriculum library so its id can be chosen in
        // the page's select.
        var lesson = (await h.Api.GetCurriculumLibraryAsync("2026-2027")).Single(l => l.TitleAr == "الجمع بالاحتفاظ");
        await cut.FindAll("select")[0].ChangeAsync(new() { Value = lesson.Id.ToString() });
        // The first numeric input sets the number of questions, and each question appears as a
        // three-row textarea.
        await cut.FindAll("input[type=number]")[0].ChangeAsync(new() { Value = "3" });
        await Btn(cut, "إنشاء المسودة").ClickAsync(new());
        cut.WaitForAssertion(() => Assert.Equal(3, cut.FindAll("textarea[rows='3']").Count));
        Assert.Contains("الجمع بالاحتفاظ", cut.Markup);

        await cut.Find(".minevo-field input").ChangeAsync(new() { Value = "نشاط الجمع" });
        // The instructions use the four-row textarea, which keeps them apart from the questions.
        await cut.Find("textarea[rows='4']").ChangeAsync(new() { Value = "أجب عن الأسئلة في الكراس." });
        await Btn(cut, "+ سؤال جديد").ClickAsync(new());
        // The new question is the fourth three-row textarea.
        await cut.FindAll("textarea[rows='3']")[3].ChangeAsync(new() { Value = "كم يساوي 45 + 38؟" });
        await Btn(cut, "حفظ التعديلات").ClickAsync(new());
        cut.WaitForAssertion(() => Assert.Contains("تم حفظ التعديلات", cut.Markup));
        // After saving, the page still shows four questions and the edited title.
        Assert.Equal(4, cut.FindAll("textarea[rows='3']").Count);
        Assert.Equal("نشاط الجمع", cut.Find(".minevo-field input").GetAttribute("value"));

        await Btn(cut, "اعتماد").ClickAsync(new());
        cut.WaitForAssertion(() => Assert.Contains("تم الاعتماد", cut.Markup));
        Assert.Equal("Approved", cut.Find(".minevo-badge").TextContent);
        // Approval publishes the activity as homework under its title.
        Assert.Contains(await h.Api.GetHomeworkAsync(), x => x.Title == "نشاط الجمع");

        await cut.Find(".minevo-field input").ChangeAsync(new() { Value = "نشاط الجمع 2" });   // the server refuses edits of an approved draft
        await Btn(cut, "اعتماد").ClickAsync(new());
        cut.WaitForAssertion(() => Assert.Contains("اعتُمدت هذه المسودة من قبل", cut.Find(".minevo-err").TextContent));
        // The refused edit stays in the field and no approval message appears.
        Assert.Equal("نشاط الجمع 2", cut.Find(".minevo-field input").GetAttribute("value"));
        Assert.DoesNotContain("تم الاعتماد", cut.Markup);
    }
}
