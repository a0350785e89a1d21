/*
 * Renders the /grades page: the selected class's grade book as a table with editable quiz and exam
 * scores, a live name filter and a report download. OnInitializedAsync redirects to /login without
 * a token and to /select-class without a class, then Load fetches the book into _book. Each score
 * input's change goes through ParseScore into SaveRow. SaveRow merges the new score with the other
 * stored one, updates _book locally, sends the entry and reloads the whole book. BuildRenderTree
 * reads _loading, _book, _search, _msg and _error, which these handlers set.
 */
using Minevo.Apps.ApiClient;
using Minevo.Apps.TeacherMaui.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Minevo.Apps.TeacherMaui.Components.Pages;

[Route("/grades")]
public class Grades : ComponentBase
{
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private SelectedClassContext ClassCtx { get; set; } = default!;
    [Inject] private ITokenStore Tokens { get; set; } = default!;
    [Inject] private MinevoApiClient Api { get; set; } = default!;

    /// <summary>
    /// Starts true, so the first render shows the loading text rather than the no-match message
    /// before the book arrives.
    /// </summary>
    private bool _loading = true;
    private GradeBookDto? _book;
    private string _search = "";
    private string? _error;
    private string? _msg;

    /// <summary>
    /// Recomputed on every read from _book and _search. With no book it yields an empty list, which
    /// renders the no-match message.
    /// </summary>
    private List<GradeBookRowDto> FilteredRows
    {
        get
        {
            var rows = _book?.Rows ?? new List<GradeBookRowDto>();
            // The query is trimmed, so blank or whitespace-only input returns every row
            // unfiltered.
            var q = _search.Trim();
            if (string.IsNullOrWhiteSpace(q)) return rows;
            // Matches anywhere in the full name joined by one space, ignoring case, so a query can
            // span both parts. For example, "b c" matches first name "Ab" with last name "Cd".
            return rows.Where(r => (r.FirstName + " " + r.LastName).Contains(q, StringComparison.OrdinalIgnoreCase)).ToList();
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "minevo-page");
        builder.AddMarkupContent(2, "<h1 class=\"minevo-hello\">دفتر التنقيط</h1>\r\n    ");

        builder.OpenElement(3, "p");
        builder.AddAttribute(4, "class", "minevo-sub");
        builder.AddContent(5, ClassCtx.ClassName ?? "القسم");
        builder.AddMarkupContent(6, " · ");
        builder.AddContent(7, MinevoApiClient.DefaultTermKey());
        builder.CloseElement();
        builder.AddMarkupContent(8, "\r\n    ");

        builder.OpenElement(9, "button");
        builder.AddAttribute(10, "type", "button");
        builder.AddAttribute(11, "class", "minevo-btn ghost");
        builder.AddAttribute(12, "style", "margin-bottom:12px");
        builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DownloadGradesPdf));
        builder.AddMarkupContent(14, "تنزيل تقرير التنقيط PDF");
        builder.CloseElement();
        builder.AddMarkupContent(15, "\r\n\r\n    ");

        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "lib-search");
        builder.OpenElement(18, "input");
        builder.AddAttribute(19, "placeholder", "ابحث عن تلميذ...");
        builder.AddAttribute(20, "value", BindConverter.FormatValue(_search));
        // Rewrites _search on each keystroke and re-renders, so the table filters as the user
        // types without a server call.
        builder.AddAttribute(21, "oninput", EventCallback.Factory.CreateBinder(this, value => _search = value, _search));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.AddMarkupContent(22, "\r\n        ");
        builder.OpenElement(23, "button");
        builder.AddAttribute(24, "type", "button");
        builder.AddAttribute(25, "class", "minevo-btn sm");
        builder.AddAttribute(26, "style", "width:auto;min-width:72px");
        // This button reloads the grade book from the server; the name filter is already applied
        // from _search.
        builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Load));
        builder.AddMarkupContent(28, "بحث");
        builder.CloseElement();
        builder.CloseElement();

        // Loading takes precedence. The empty branch then covers an empty book, a search with no
        // match, and a failed first load that left _book null.
        if (_loading)
        {
            builder.AddMarkupContent(29, "<div class=\"minevo-empty\">جاري التحميل...</div>");
        }
        else if (FilteredRows.Count == 0)
        {
            builder.AddMarkupContent(30, "<div class=\"minevo-empty\">لا تلاميذ مطابقين</div>");
        }
        else
        {
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "grades-scroll");
            builder.OpenElement(33, "table");
            builder.AddAttribute(34, "class", "grades-table");
            builder.AddMarkupContent(35, "<thead><tr><th>#</th>\r\n                        <th>التلميذ</th>\r\n                        <th>مراقبة</th>\r\n                        <th>فرض</th>\r\n                        <th>اختبار</th>\r\n                        <th>معدل</th></tr></thead>\r\n                ");
            builder.OpenElement(36, "tbody");
            for (var i = 0; i < FilteredRows.Count; i++)
            {
                var row = FilteredRows[i];
                builder.OpenElement(37, "tr");

                builder.OpenElement(38, "td");
                // The number is the position in the filtered list, so it changes as the search
                // narrows the rows.
                builder.AddContent(39, i + 1);
                builder.CloseElement();
                builder.AddMarkupContent(40, "\r\n                            ");

                builder.OpenElement(41, "td");
                builder.AddAttribute(42, "style", "text-align:right");
                builder.OpenElement(43, "strong");
                builder.AddContent(44, row.FirstName);
                builder.AddContent(45, " ");
                builder.AddContent(46, row.LastName);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(47, "\r\n                            ");

                builder.OpenElement(48, "td");
                builder.OpenElement(49, "span");
                builder.AddAttribute(50, "class", "grade-pill");
                // The continuous mark is read-only here and formatted with two decimals in the
                // current culture.
                builder.AddContent(51, row.ContinuousMark.ToString("0.00"));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(52, "\r\n                            ");

                builder.OpenElement(53, "td");
                builder.OpenElement(54, "input");
                builder.AddAttribute(55, "type", "number");
                builder.AddAttribute(56, "min", "0");
                builder.AddAttribute(57, "max", "20");
                // These limits only guide the browser; ParseScore and SaveRow clamp to 0–20
                // themselves.
                builder.AddAttribute(58, "step", "0.5");
                builder.AddAttribute(59, "class", "grade-in");
                // Invariant culture keeps a dot as the decimal separator, the form a number
                // input's value uses. A null score leaves the box blank.
                builder.AddAttribute(60, "value", FormatScore(row.QuizScore));
                // Only the changed field is passed; SaveRow takes the other score from the book's
                // current row for this pupil.
                builder.AddAttribute(61, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SaveRow(row, ParseScore(e), null)));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(62, "\r\n                            ");

                builder.OpenElement(63, "td");
                builder.OpenElement(64, "input");
                builder.AddAttribute(65, "type", "number");
                builder.AddAttribute(66, "min", "0");
                builder.AddAttribute(67, "max", "20");
                builder.AddAttribute(68, "step", "0.5");
                builder.AddAttribute(69, "class", "grade-in");
                builder.AddAttribute(70, "value", FormatScore(row.ExamScore));
                // Mirrors the quiz input: quiz is passed as null, so SaveRow keeps the stored quiz
                // score.
                builder.AddAttribute(71, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SaveRow(row, null, ParseScore(e))));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(72, "\r\n                            ");

                builder.OpenElement(73, "td");
                builder.OpenElement(74, "strong");
                builder.AddContent(75, row.Average?.ToString("0.00") ?? "—");
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        if (!string.IsNullOrEmpty(_msg))
        {
            builder.OpenElement(76, "div");
            builder.AddAttribute(77, "class", "minevo-ok");
            builder.AddContent(78, _msg);
            builder.CloseElement();
        }
        if (!string.IsNullOrEmpty(_error))
        {
            builder.OpenElement(79, "div");
            builder.AddAttribute(80, "class", "minevo-err");
            builder.AddContent(81, _error);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        if (string.IsNullOrEmpty(await Tokens.GetAccessTokenAsync()))
        {
            Nav.NavigateTo("/login");
            return;
        }
        // The class context must be loaded before HasClass is checked, and Load later reads its
        // ClassId.
        ClassCtx.Load();
        if (!ClassCtx.HasClass)
        {
            Nav.NavigateTo("/select-class");
            return;
        }
        await Load();
    }

    /// <summary>
    /// Clears the error only on success. On failure the previous _book stays displayed with the
    /// exception message. _loading is reset in finally, so the table returns even after an error.
    /// </summary>
    private async Task Load()
    {
        _loading = true;
        try
        {
            // Assumes a selected class id, which OnInitializedAsync ensures before the first call.
            _book = await Api.GetGradeBookAsync(ClassCtx.ClassId!.Value);
            _error = null;
        }
        catch (Exception ex) { _error = ex.Message; }
        finally { _loading = false; }
    }

    private static string FormatScore(decimal? v) => v?.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "";

    private static decimal? ParseScore(ChangeEventArgs e)
    {
        // An empty box or unparseable text gives null, which SaveRow reads as unchanged. So
        // clearing a score keeps the stored value rather than erasing it.
        var s = e.Value?.ToString();
        if (string.IsNullOrWhiteSpace(s)) return null;
        // Parsed with invariant culture and then clamped: "25" becomes 20 and "-3" becomes 0.
        if (!decimal.TryParse(s, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var d)) return null;
        return Math.Clamp(d, 0, 20);
    }

    /// <summary>
    /// The row argument is the one captured at render; quiz or exam is null for the field that was
    /// not edited.
    /// </summary>
    private async Task SaveRow(GradeBookRowDto row, decimal? quiz, decimal? exam)
    {
        if (!ClassCtx.HasClass) return;
        _msg = null;
        _error = null;
        try
        {
            // The rendered row can be older than the book: an earlier save of this pupil may not
            // have reloaded yet, so the current row is read and given the scores sent here.
            var i = _book?.Rows.FindIndex(r => r.StudentId == row.StudentId) ?? -1;
            if (i >= 0) row = _book!.Rows[i];
            // Example: with a stored quiz of 12 and exam of 15, the user enters 18 as the exam.
            // Quiz arrives null, so q is 12 and e is 18, and both are sent.
            var q = quiz ?? row.QuizScore;
            var e = exam ?? row.ExamScore;
            // Clamped again because scores taken from the stored row did not pass through
            // ParseScore.
            if (q != null) q = Math.Clamp(q.Value, 0, 20);
            if (e != null) e = Math.Clamp(e.Value, 0, 20);
            // Updating the local book before the request lets a second edit of the same pupil,
            // made before the reload finishes, merge with this value.
            if (i >= 0) _book!.Rows[i] = row with { QuizScore = q, ExamScore = e };
            await Api.UpsertGradeEntryAsync(ClassCtx.ClassId!.Value, row.StudentId, q, e, null);
            _msg = "تم الحفظ";
            // Replaces the locally edited book with the server's rows. If the save throws, this
            // reload is skipped and the local edit stays shown with the error.
            await Load();
        }
        catch (Exception ex) { _error = ex.Message; }
    }

    /// <summary>
    /// Fetches the report as HTML and passes it to the JavaScript function minevoPrintHtml, which
    /// must be defined in the host page.
    /// </summary>
    private async Task DownloadGradesPdf()
    {
        // Does nothing without a selected class. Only _error is cleared, so an earlier save
        // message stays visible.
        if (!ClassCtx.HasClass) return;
        _error = null;
        try
        {
            // The class id is written into the report path; class 7 gives
            // api/v1/reports/classes/7/grades.html.
            var html = await Api.GetReportHtmlAsync($"api/v1/reports/classes/{ClassCtx.ClassId}/grades.html");
            await JS.InvokeVoidAsync("minevoPrintHtml", html);
        }
        catch (Exception ex) { _error = ex.Message; }
    }
}
