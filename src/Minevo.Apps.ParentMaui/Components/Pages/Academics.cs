/*
 * Renders a read-only page of one child's academic results and monthly attendance, building the
 * markup by hand with RenderTreeBuilder. OnInitializedAsync sends the user to login or to child
 * selection when there is no token or no selected child. Otherwise it sets the current month and
 * calls Load, which fetches the academics summary into _acad and that month's attendance into
 * _month. BuildRenderTree shows a placeholder until Load finishes, then draws every section from
 * those two fields. The month arrows call ShiftMonth, which moves _year/_monthNum and reloads both
 * datasets, and the header button fetches a report as HTML and passes it to a JavaScript print
 * function.
 */
using Minevo.Apps.ApiClient;
using Minevo.Apps.ParentMaui.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Minevo.Apps.ParentMaui.Components.Pages;

/* ===================== التنقيط + الحضور ===================== */

[Route("/academics")]
public class Academics : ComponentBase
{
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private SelectedChildContext Child { get; set; } = default!;
    [Inject] private ITokenStore Tokens { get; set; } = default!;
    [Inject] private MinevoApiClient Api { get; set; } = default!;

    /// <summary>
    /// Starts true so the first render, which Blazor runs while OnInitializedAsync is awaiting,
    /// shows the placeholder. It stays true after a redirect because Load is never reached.
    /// </summary>
    private bool _loading = true;
    private string? _error;
    /// <summary>
    /// Both stay null until Load succeeds, and every render path reads them with ?. and falls back
    /// to a dash or zero.
    /// </summary>
    private ParentStudentAcademicsDto? _acad;
    private MonthAttendanceDto? _month;
    /// <summary>
    /// Zero until OnInitializedAsync sets them. MonthLabel and BuildCalendar would throw on month
    /// zero, but they are only reached once _loading is false.
    /// </summary>
    private int _year, _monthNum;

    /// <summary>
    /// Headers run Saturday-first to match the padding formula in BuildCalendar; changing one
    /// without the other shifts every day into the wrong column.
    /// </summary>
    private static readonly string[] WeekDayHeaders = { "س", "أ", "إ", "ث", "أ", "خ", "ج" };

    /// <summary>
    /// One calendar square: the day number, the CSS class chosen from its attendance status, and
    /// the tooltip text.
    /// </summary>
    private sealed record CalCell(int Day, string Css, string Title);

    /// <summary>
    /// Sequence numbers are fixed per call site and Blazor's diff matches elements by them, so each
    /// must stay unique to its line; loop bodies reuse the same numbers on every pass. The header
    /// is drawn in both states, and the error block comes last so it sits below whatever data did
    /// load.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "minevo-page");
        RenderHeader(builder);
        if (_loading)
        {
            builder.AddMarkupContent(16, "<div class=\"minevo-empty\">جاري التحميل...</div>");
        }
        else
        {
            RenderHero(builder);
            RenderScores(builder);
            RenderSummary(builder);
            // A null _acad also fails this test, so a failed or missing summary shows the
            // not-enrolled hint instead of the gradebook and monitoring cards.
            if (_acad?.HasEnrollment != true)
            {
                builder.AddMarkupContent(70, "<div class=\"minevo-card\"><p class=\"hint\">لم يُسجَّل الطفل في قسم بعد.</p></div>");
            }
            else
            {
                RenderGradebook(builder);
                RenderMonitoring(builder);
            }
            // Attendance renders whether or not the child is enrolled, because it comes from the
            // separate _month data.
            RenderAttendance(builder);
            if (!string.IsNullOrEmpty(_error))
            {
                builder.OpenElement(176, "div");
                builder.AddAttribute(177, "class", "minevo-err");
                builder.AddContent(178, _error);
                builder.CloseElement();
            }
        }
        builder.CloseElement();
    }

    private void RenderHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "minevo-top");
        builder.OpenElement(4, "div");
        builder.AddMarkupContent(5, "<h1 class=\"minevo-hello\" style=\"margin:0\">التنقيط والحضور</h1>\n");
        builder.OpenElement(6, "p");
        builder.AddAttribute(7, "class", "minevo-sub");
        builder.AddContent(8, Child.DisplayName ?? "طفلي");
        builder.AddMarkupContent(9, " · للاطلاع فقط");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(10, "\n");
        builder.OpenElement(11, "button");
        builder.AddAttribute(12, "type", "button");
        builder.AddAttribute(13, "class", "minevo-btn ghost sm");
        builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DownloadChildPdf));
        builder.AddMarkupContent(15, "تقرير PDF");
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderHero(RenderTreeBuilder builder)
    {
        var hasAverage = _acad?.Average is not null;
        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "acad-hero");
        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "sub");
        builder.AddContent(21, _acad?.ClassName ?? "—");
        builder.AddMarkupContent(22, " · ");
        builder.AddContent(23, _acad?.TermKey ?? "");
        builder.CloseElement();
        builder.AddMarkupContent(24, "\n");
        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "avg");
        // The hero shows the overall average when one exists and otherwise falls back to the
        // continuous mark. The caption below is picked by the same test so the label matches the
        // number shown.
        builder.AddContent(27, Fmt(_acad?.Average ?? _acad?.ContinuousMark));
        builder.CloseElement();
        builder.AddMarkupContent(28, "\n");
        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", "sub");
        builder.AddContent(31, hasAverage ? "المعدل العام" : "المراقبة المستمرة");
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderScores(RenderTreeBuilder builder)
    {
        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "acad-scores");

        builder.OpenElement(34, "div");
        builder.AddAttribute(35, "class", "acad-score");
        builder.AddMarkupContent(36, "<div class=\"lbl\">المراقبة</div>");
        builder.OpenElement(37, "div");
        builder.AddAttribute(38, "class", "val");
        builder.AddContent(39, Fmt(_acad?.ContinuousMark));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(40, "\n");

        builder.OpenElement(41, "div");
        builder.AddAttribute(42, "class", "acad-score");
        builder.AddMarkupContent(43, "<div class=\"lbl\">الفرض</div>");
        builder.OpenElement(44, "div");
        // Adds the muted class only when the score is null, in which case Fmt shows a dash.
        builder.AddAttribute(45, "class", $"val {(_acad?.QuizScore is null ? "muted" : "")}");
        builder.AddContent(46, Fmt(_acad?.QuizScore));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(47, "\n");

        builder.OpenElement(48, "div");
        builder.AddAttribute(49, "class", "acad-score");
        builder.AddMarkupContent(50, "<div class=\"lbl\">الاختبار</div>");
        builder.OpenElement(51, "div");
        builder.AddAttribute(52, "class", $"val {(_acad?.ExamScore is null ? "muted" : "")}");
        builder.AddContent(53, Fmt(_acad?.ExamScore));
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    private void RenderSummary(RenderTreeBuilder builder)
    {
        builder.OpenElement(54, "div");
        builder.AddAttribute(55, "class", "sf-stats");
        builder.AddAttribute(56, "style", "margin-bottom:14px");

        builder.OpenElement(57, "div");
        builder.AddAttribute(58, "class", "green");
        builder.AddMarkupContent(59, "<label>نسبة الحضور</label>");
        builder.OpenElement(60, "b");
        // PresenceRate is rounded to a whole number. When _month is null the dash is shown and the
        // % suffix still follows.
        builder.AddContent(61, _month?.PresenceRate.ToString("0") ?? "—");
        builder.AddContent(62, "%");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(63, "\n");

        builder.OpenElement(64, "div");
        builder.AddMarkupContent(65, "<label>حاضر · غائب</label>");
        builder.OpenElement(66, "b");
        // Late days count as attended here, so 15 present and 2 late shows 17, while the
        // attendance card below lists the two figures separately.
        builder.AddContent(67, (_month?.PresentDays ?? 0) + (_month?.LateDays ?? 0));
        builder.AddMarkupContent(68, " · ");
        builder.AddContent(69, _month?.AbsentDays ?? 0);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    private void RenderGradebook(RenderTreeBuilder builder)
    {
        builder.OpenElement(71, "div");
        builder.AddAttribute(72, "class", "minevo-card");
        builder.AddMarkupContent(73, "<h2>دفتر التنقيط</h2>\n");
        builder.OpenElement(74, "div");
        builder.AddAttribute(75, "class", "sf-stats");

        builder.OpenElement(76, "div");
        builder.AddAttribute(77, "class", "green");
        builder.OpenElement(78, "label");
        builder.AddContent(79, "+");
        // Missing totals show as 0 rather than a dash.
        builder.AddContent(80, _acad?.TotalPositive ?? 0);
        builder.CloseElement();
        builder.AddMarkupContent(81, "<b>إيجابي</b>");
        builder.CloseElement();
        builder.AddMarkupContent(82, "\n");

        builder.OpenElement(83, "div");
        builder.AddAttribute(84, "class", "danger");
        builder.OpenElement(85, "label");
        builder.AddMarkupContent(86, "−");
        builder.AddContent(87, _acad?.TotalNegative ?? 0);
        builder.CloseElement();
        builder.AddMarkupContent(88, "<b>سلبي</b>");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderMonitoring(RenderTreeBuilder builder)
    {
        builder.OpenElement(89, "div");
        builder.AddAttribute(90, "class", "minevo-card");
        builder.AddMarkupContent(91, "<h2>بنود المراقبة المستمرة</h2>");
        var items = _acad?.MonitoringItems;
        // Both a null list and an empty list show the same hint.
        if (items is null || items.Count == 0)
        {
            builder.AddMarkupContent(92, "<p class=\"hint\">لا بنود بعد</p>");
        }
        else
        {
            foreach (var item in items)
            {
                // Math.Max keeps the divisor at least 1, so an item with no marks yields 0% for
                // both bars instead of dividing by zero. For example, 3 positive and 1 negative
                // gives a total of 4, so the bars are 75% and 25%.
                var total = Math.Max(1, item.Positive + item.Negative);
                var posPct = (int)Math.Round(100d * item.Positive / total);
                var negPct = (int)Math.Round(100d * item.Negative / total);

                builder.OpenElement(93, "div");
                builder.AddAttribute(94, "class", "mon-card");

                builder.OpenElement(95, "div");
                builder.AddAttribute(96, "class", "mon-head");
                builder.OpenElement(97, "strong");
                builder.AddContent(98, item.TitleAr);
                builder.CloseElement();
                builder.OpenElement(99, "span");
                builder.AddAttribute(100, "class", "minevo-badge");
                // Only non-negative balances get an explicit "+", so zero shows as "+0". A
                // negative balance already carries its own minus sign from the number.
                builder.AddContent(101, item.Balance >= 0 ? "+" : "");
                builder.AddContent(102, item.Balance);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(103, "\n");

                builder.OpenElement(104, "div");
                builder.AddAttribute(105, "class", "mon-bar");
                builder.OpenElement(106, "div");
                builder.AddAttribute(107, "class", "pos");
                builder.AddAttribute(108, "style", $"width:{posPct}%");
                builder.CloseElement();
                builder.OpenElement(109, "div");
                builder.AddAttribute(110, "class", "neg");
                builder.AddAttribute(111, "style", $"width:{negPct}%");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(112, "\n");

                builder.OpenElement(113, "div");
                builder.AddAttribute(114, "class", "mon-meta");
                builder.OpenElement(115, "span");
                builder.AddAttribute(116, "class", "p");
                builder.AddContent(117, "+ ");
                builder.AddContent(118, item.Positive);
                builder.CloseElement();
                builder.OpenElement(119, "span");
                builder.AddAttribute(120, "class", "n");
                builder.AddMarkupContent(121, "− ");
                builder.AddContent(122, item.Negative);
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }
        }
        builder.CloseElement();
    }

    private void RenderAttendance(RenderTreeBuilder builder)
    {
        builder.OpenElement(123, "div");
        builder.AddAttribute(124, "class", "minevo-card");

        builder.OpenElement(125, "div");
        builder.AddAttribute(126, "class", "att-head");
        builder.OpenElement(127, "button");
        builder.AddAttribute(128, "type", "button");
        builder.AddAttribute(129, "class", "minevo-btn ghost sm");
        // The handler awaits ShiftMonth, and Blazor re-renders both when Load yields (showing the
        // placeholder) and when it completes.
        builder.AddAttribute(130, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShiftMonth(-1)));
        builder.AddMarkupContent(131, "‹");
        builder.CloseElement();
        builder.AddMarkupContent(132, "\n");
        builder.OpenElement(133, "strong");
        builder.AddContent(134, MonthLabel(_year, _monthNum));
        builder.CloseElement();
        builder.AddMarkupContent(135, "\n");
        builder.OpenElement(136, "button");
        builder.AddAttribute(137, "type", "button");
        builder.AddAttribute(138, "class", "minevo-btn ghost sm");
        builder.AddAttribute(139, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShiftMonth(1)));
        builder.AddMarkupContent(140, "›");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(141, "\n");

        builder.OpenElement(142, "div");
        builder.AddAttribute(143, "class", "sf-stats");
        builder.AddAttribute(144, "style", "margin-bottom:10px");

        builder.OpenElement(145, "div");
        builder.AddAttribute(146, "class", "green");
        builder.AddMarkupContent(147, "<label>حاضر</label>");
        builder.OpenElement(148, "b");
        builder.AddContent(149, _month?.PresentDays ?? 0);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(150, "\n");

        builder.OpenElement(151, "div");
        builder.AddAttribute(152, "class", "danger");
        builder.AddMarkupContent(153, "<label>غائب</label>");
        builder.OpenElement(154, "b");
        builder.AddContent(155, _month?.AbsentDays ?? 0);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(156, "\n");

        builder.OpenElement(157, "div");
        builder.AddMarkupContent(158, "<label>متأخر</label>");
        builder.OpenElement(159, "b");
        builder.AddContent(160, _month?.LateDays ?? 0);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(161, "\n");

        builder.OpenElement(162, "div");
        builder.AddMarkupContent(163, "<label>أيام دراسية</label>");
        builder.OpenElement(164, "b");
        builder.AddContent(165, _month?.SchoolDays ?? 0);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        // The grid is drawn only when the attendance data includes a Days list; the four counters
        // above still show without it.
        if (_month?.Days is { } days)
        {
            builder.OpenElement(166, "div");
            builder.AddAttribute(167, "class", "att-cal");
            foreach (var dow in WeekDayHeaders)
            {
                builder.OpenElement(168, "div");
                builder.AddAttribute(169, "class", "dow");
                builder.AddContent(170, dow);
                builder.CloseElement();
            }
            foreach (var cell in BuildCalendar(days, _year, _monthNum))
            {
                // Null cells are the leading blanks that push day 1 under its weekday column.
                if (cell is null)
                {
                    builder.AddMarkupContent(171, "<div></div>");
                    continue;
                }
                builder.OpenElement(172, "div");
                builder.AddAttribute(173, "class", $"cell {cell.Css}");
                builder.AddAttribute(174, "title", cell.Title);
                builder.AddContent(175, cell.Day);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // The token is checked before anything else, so no child preference is read and no API
        // call is made for a signed-out user.
        if (string.IsNullOrEmpty(await Tokens.GetAccessTokenAsync()))
        { Nav.NavigateTo("/login", false, false); return; }
        Child.LoadFromPreferences();
        if (!Child.HasChild)
        { Nav.NavigateTo("/select-child", false, false); return; }

        // DateTime.Today uses the device's local date, so the page opens on the local current
        // month.
        var now = DateTime.Today;
        _year = now.Year; _monthNum = now.Month;
        await Load();
    }

    private async Task Load()
    {
        // Clearing _error on each load means a successful month switch removes an earlier error
        // message.
        _loading = true; _error = null;
        try
        {
            // Value throws InvalidOperationException if ChildId is null, and the catch below then
            // shows that message.
            var id = Child.ChildId!.Value;
            _acad = await Api.GetChildAcademicsAsync(id);
            // The calls run in sequence, so if the academics call throws, the month call is
            // skipped and _month keeps the data it held before.
            _month = await Api.GetMonthAttendanceAsync(id, _year, _monthNum);
        }
        catch (Exception ex) { _error = ex.Message; }
        finally { _loading = false; }
    }

    private async Task ShiftMonth(int delta)
    {
        // AddMonths handles year wrap: month 1 shifted by -1 becomes month 12 of the previous
        // year.
        var d = new DateTime(_year, _monthNum, 1).AddMonths(delta);
        _year = d.Year; _monthNum = d.Month;
        await Load();
    }

    /// <summary>
    /// Formats with two decimals in the current culture, so 14.5 becomes "14.50"; null becomes a
    /// dash.
    /// </summary>
    private static string Fmt(decimal? v) => v?.ToString("0.00") ?? "—";

    private async Task DownloadChildPdf()
    {
        // Without a selected child the click does nothing and sets no error.
        if (Child.ChildId is not { } id) return;
        try
        {
            var html = await Api.GetReportHtmlAsync($"api/v1/reports/students/{id}/summary.html");
            // Depends on a JavaScript function named minevoPrintHtml being present on the host
            // page. A failure of either the fetch or the JS call is shown through _error.
            await JS.InvokeVoidAsync("minevoPrintHtml", html);
        }
        catch (Exception ex) { _error = ex.Message; }
    }

    /// <summary>
    /// Uses Arabic (Algeria) month names regardless of the device culture.
    /// </summary>
    private static string MonthLabel(int y, int m) =>
        new DateTime(y, m, 1).ToString("MMMM yyyy", new System.Globalization.CultureInfo("ar-DZ"));

    private static IEnumerable<CalCell?> BuildCalendar(List<MonthDaySummaryDto> days, int y, int m)
    {
        // Dates must be unique, because ToDictionary throws on a duplicate key. The call runs
        // during rendering, outside Load's try/catch.
        var byDate = days.ToDictionary(d => d.Date);
        var first = new DateTime(y, m, 1);
        // DayOfWeek counts Sunday as 0, so adding 1 mod 7 maps Saturday to 0 and Friday to 6. A
        // month starting on Tuesday (2) gets 3 leading blanks, for Saturday, Sunday and Monday.
        var pad = ((int)first.DayOfWeek + 1) % 7; // Sat=0 for Arabic timetable grid
        for (var i = 0; i < pad; i++) yield return null;
        var dim = DateTime.DaysInMonth(y, m);
        for (var day = 1; day <= dim; day++)
        {
            var d = new DateOnly(y, m, day);
            // A day with no entry leaves e null, so it gets status "None", class "none" and a dash
            // as its title.
            byDate.TryGetValue(d, out var e);
            var st = e?.Status ?? "None";
            // The weekend class needs both IsSchoolDay explicitly false and status "Weekend". A
            // "Weekend" status with IsSchoolDay true or null falls through to "none".
            var css = e?.IsSchoolDay == false && st == "Weekend" ? "weekend"
                : st switch { "Present" => "present", "Late" => "late", "Absent" => "absent", _ => "none" };
            // The title depends on status alone, so such a day still gets the holiday tooltip even
            // when its class is "none".
            var title = st switch
            { "Present" => "حاضر", "Absent" => "غائب", "Late" => "متأخر", "Weekend" => "عطلة", _ => "—" };
            yield return new CalCell(day, css, title);
        }
    }
}
