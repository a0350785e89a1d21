/*
 * Renders two shared components, the teacher assistant panel and the seating chart, plus one
 * teacher app page, and checks their markup and callbacks. The component tests build their own
 * BunitContext, pass parameters and callback lambdas, click elements, and check what the lambdas
 * captured. Both seating tests use the fixed chart from Chart, so each seat's position in the
 * rendered list can be computed. The student-file test starts the whole teacher app through
 * AppHarness instead. It writes data through the API client first, then renders the page and waits
 * for its asynchronous loads.
 */
using Bunit;
using Minevo.Apps.ApiClient;
using Minevo.Apps.SharedUi.Components;

namespace Minevo.Tests;

public class SharedUiTests
{
    [Fact]
    public void AssistantPanel_ActionPassesKey_DraftShowsPublish_WhitespaceShowsNone()
    {
        using var ctx = new BunitContext();
        // Both start as null or false, so the assertions show the callbacks really ran rather than
        // holding a default.
        string? key = null; var published = false;
        var cut = ctx.Render<TeacherAssistantPanel>(p => p
            .Add(x => x.OnAction, (string k) => key = k)
            .Add(x => x.OnPublish, () => published = true)
            .Add(x => x.Draft, "  "));
        // A draft that is only whitespace counts as no draft: neither the text area nor the
        // publish button is rendered.
        Assert.Empty(cut.FindAll("textarea"));
        Assert.DoesNotContain("نشر بعد المراجعة", cut.Markup);

        // Single fails unless exactly one action button carries this label, so the test also pins
        // that each action key appears once and is passed back unchanged through OnAction.
        cut.FindAll(".actions button").Single(b => b.TextContent == "WriteParentMessage").Click();
        Assert.Equal("WriteParentMessage", key);

        // The second render changes only Draft; the callbacks set at the first render stay in
        // place, and the text area shows the draft exactly as given.
        cut.Render(p => p.Add(x => x.Draft, "نشاط: عدّ الأصابع"));
        Assert.Equal("نشاط: عدّ الأصابع", cut.Find("textarea").TextContent);
        cut.FindAll("button").Single(b => b.TextContent == "نشر بعد المراجعة").Click();
        Assert.True(published);
    }

    /// <summary>
    /// The ids are fresh on every run, and the assertions compare them with what the callbacks
    /// return.
    /// </summary>
    private static readonly Guid Amina = Guid.NewGuid(), Yacine = Guid.NewGuid(), Sara = Guid.NewGuid();

    // 2 rows × 2 tables × 2 seats; seats render row by row, table by table: index = r*4 + t*2 + s.
    private static ClassSeatingDto Chart(bool parent) => new(Guid.NewGuid(), "1A", 2, 2, 2,
        [
            new(0, 0, 0, new SeatOccupantDto(Amina, "أمينة", "بن علي", IsMine: parent, Presence: "Present")),
            new(1, 0, 1, new SeatOccupantDto(Yacine, "ياسين", "مراد", Presence: "Absent")),
        ],
        [new UnassignedStudentDto(Sara, "سارة", "قاسم")]);

    [Fact]
    public void SeatingChart_EditClickGivesIndices_UnassignedListedAndPicked()
    {
        using var ctx = new BunitContext();
        (int, int, int)? seat = null; Guid? picked = null;
        var cut = ctx.Render<SeatingChartView>(p => p
            .Add(x => x.Chart, Chart(false)).Add(x => x.EditMode, true).Add(x => x.SelectedStudentId, Yacine)
            .Add(x => x.OnSeat, ((int, int, int) s) => seat = s)
            .Add(x => x.OnUnassigned, (Guid id) => picked = id));
        var seats = cut.FindAll(".seat");
        // The chart has 2 rows × 2 tables × 2 seats = 8, and empty seats are rendered too.
        Assert.Equal(8, seats.Count);
        // The occupant at row 1, table 0, seat 1 lands at index 1*4 + 0*2 + 1 = 5. Because that
        // pupil is SelectedStudentId, the seat also carries the sel class.
        Assert.Contains("ياسين", seats[5].TextContent);
        Assert.Contains("sel", seats[5].ClassList);
        seats[5].Click();
        Assert.Equal((1, 0, 1), seat);
        // Index 3 = 0*4 + 1*2 + 1, so clicking it must report row 0, table 1, seat 1 even though
        // no one sits there.
        cut.FindAll(".seat")[3].Click(); // an empty seat: the target of a move
        Assert.Equal((0, 1, 1), seat);
        // Unassigned pupils appear as chips, and clicking a chip reports the pupil through
        // OnUnassigned, not OnSeat.
        cut.FindAll(".minevo-chip").Single(c => c.TextContent.Contains("سارة")).Click();
        Assert.Equal(Sara, picked);
    }

    [Fact]
    public void SeatingChart_ParentViewNamesOnlyOwnChild_NoSeatClickable()
    {
        using var ctx = new BunitContext();
        var raised = false;
        // Chart(true) sets IsMine only on the first occupant. A parent therefore sees that one
        // name, while the other occupant and the unassigned list stay hidden.
        var cut = ctx.Render<SeatingChartView>(p => p
            .Add(x => x.Chart, Chart(true)).Add(x => x.ParentView, true)
            .Add(x => x.OnSeat, ((int, int, int) _) => raised = true));
        Assert.Contains("أمينة", cut.Markup);
        Assert.DoesNotContain("ياسين", cut.Markup);
        Assert.DoesNotContain("سارة", cut.Markup);
        // bUnit throws MissingEventHandlerException when an element has no click handler, so every
        // seat throwing proves that parent view attaches no handler at all.
        foreach (var s in cut.FindAll(".seat"))
            Assert.Throws<MissingEventHandlerException>(() => s.Click());
        Assert.False(raised);
    }
}

public class StudentFileTests
{
    [Fact]
    public async Task TeacherStudentFile_TabsShowPupilGuardiansTodayAndMonth()
    {
        // The note is posted before the page renders, so the page's first load already contains it
        // and the test only has to wait for the markup.
        await using var h = await AppHarness.StartAsync(Minevo.Apps.TeacherMaui.MauiProgram.CreateMauiApp);
        await h.Api.LoginWithCodeAsync("TCH2026");
        var s = (await h.Api.GetStudentsAsync()).Single(x => x.QrCode == "STU-3001");
        var g = (await h.Api.GetGuardiansAsync(s.Id))[0];
        await h.Api.PostChildDayEventAsync(s.Id, "Note", "زيارة الممرضة", null, "health");
        // The month is fetched directly so its PresenceRate can be compared with what the diary
        // tab shows.
        var month = await h.Api.GetMonthAttendanceAsync(s.Id, DateTime.Today.Year, DateTime.Today.Month);

        var cut = h.Ui.Render<Minevo.Apps.TeacherMaui.Components.Pages.StudentDetail>(p => p.Add(x => x.Id, s.Id));
        cut.WaitForAssertion(() => Assert.Contains("زيارة الممرضة", cut.Markup));
        // The avatar is embedded as a data URI rather than linked.
        Assert.StartsWith("data:image/", cut.Find(".sf-av img").GetAttribute("src"));
        Assert.Contains(s.QrCode, cut.Markup);

        await cut.FindAll(".sf-tabs button").Single(b => b.TextContent == "العائلة").ClickAsync(new());
        Assert.Contains(g.Phone, cut.Markup);
        await cut.FindAll(".sf-tabs button").Single(b => b.TextContent == "يوميات").ClickAsync(new());
        // The rate is formatted with no decimals, e.g. 92.3 becomes "92%". The diary tab loads the
        // month asynchronously, so this is a wait and not a plain assertion.
        cut.WaitForAssertion(() => Assert.Contains($"{month!.PresenceRate:0}%", cut.Markup)); // the month loads last
    }
}
