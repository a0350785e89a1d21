/*
 * Blazor page at /monitoring that shows a class's continuous-monitoring board, listing each
 * student's positive and negative totals and mark, with a modal for adding or removing points per
 * item. On start it checks for an access token and then for a selected class, and sends the user
 * to login or class selection if either is missing; otherwise it loads the board through the API
 * client. Typing in the search box filters the loaded rows locally, while the search button
 * fetches the board again. Recording a point sends the change, fetches the whole board again and
 * finds the open student again by id. The private fields hold all the state that BuildRenderTree
 * reads.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Minevo.Apps.ApiClient;
using Minevo.Apps.TeacherMaui.Services;

namespace Minevo.Apps.TeacherMaui.Components.Pages;

[Route("/monitoring")]
public class Monitoring : ComponentBase
{
    /// <summary>
    /// The framework fills these injected services before OnInitializedAsync runs, so the null!
    /// defaults are never read.
    /// </summary>
    [Inject] NavigationManager Nav { get; set; } = null!;
    [Inject] SelectedClassContext ClassCtx { get; set; } = null!;
    [Inject] ITokenStore Tokens { get; set; } = null!;
    [Inject] MinevoApiClient Api { get; set; } = null!;

    /// <summary>
    /// Starts true so the first render, which happens before the awaited load finishes, shows the
    /// loading text instead of the load-failed message.
    /// </summary>
    bool _loading = true;
    /// <summary>
    /// True while a point request is in flight; it feeds the disabled attribute of every +1/−1
    /// button in the modal.
    /// </summary>
    bool _busy;
    ClassMonitoringBoardDto? _board;
    /// <summary>
    /// The row whose modal is open, or null when the modal is closed; Point replaces it with the
    /// matching row from each newly fetched board.
    /// </summary>
    StudentMonitoringRowDto? _picked;
    string _search = "";
    /// <summary>
    /// Message of the last failed load or point request, shown below the table; a successful call
    /// clears it.
    /// </summary>
    string? _error;

    /// <summary>
    /// Computed again on every read. A null board gives an empty list, and a query that is blank
    /// after trimming returns all rows. Otherwise it matches case-insensitively against "First
    /// Last", so "ali b" matches a row with first name "Ali" and last name "Ben".
    /// </summary>
    List<StudentMonitoringRowDto> FilteredStudents
    {
        get
        {
            var list = _board?.Students ?? new List<StudentMonitoringRowDto>();
            var q = _search.Trim();
            if (string.IsNullOrWhiteSpace(q)) return list;
            return list.Where(r => (r.FirstName + " " + r.LastName).Contains(q, StringComparison.OrdinalIgnoreCase)).ToList();
        }
    }

    /// <summary>
    /// Sequence numbers are fixed per source position so the diff can match elements across
    /// renders, and every table row reuses the same numbers. The modal is emitted after the page
    /// div closes, as its sibling.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "minevo-page");

        b.OpenElement(2, "div");
        b.AddAttribute(3, "style", "display:flex;justify-content:space-between;align-items:flex-start;gap:8px");
        b.OpenElement(4, "div");
        b.AddMarkupContent(5, "<h1 class=\"minevo-hello\" style=\"margin:0\">المراقبة المستمرة</h1>\r\n            ");
        b.OpenElement(6, "p");
        b.AddAttribute(7, "class", "minevo-sub");
        // Shows a default label when the context has no class name.
        b.AddContent(8, ClassCtx.ClassName ?? "القسم");
        b.CloseElement();
        b.CloseElement();
        b.AddMarkupContent(9, "\r\n        ");
        b.OpenElement(10, "button");
        b.AddAttribute(11, "type", "button");
        b.AddAttribute(12, "class", "minevo-btn ghost sm");
        b.AddAttribute(13, "style", "width:auto");
        b.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Nav.NavigateTo("/monitoring/settings")));
        b.AddMarkupContent(15, "⚙ إعدادات");
        b.CloseElement();
        b.CloseElement();
        b.AddMarkupContent(16, "\r\n\r\n    ");

        b.OpenElement(17, "div");
        b.AddAttribute(18, "class", "lib-search");
        b.OpenElement(19, "input");
        b.AddAttribute(20, "placeholder", "ابحث عن تلميذ...");
        b.AddAttribute(21, "value", BindConverter.FormatValue(_search));
        // The binder writes _search on each keystroke, and the re-render after the event applies
        // the filter at once. SetUpdatesAttributeName keeps the value attribute in sync with what
        // the user typed.
        b.AddAttribute(22, "oninput", EventCallback.Factory.CreateBinder(this, v => _search = v, _search));
        b.SetUpdatesAttributeName("value");
        b.CloseElement();
        b.AddMarkupContent(23, "\r\n        ");
        b.OpenElement(24, "button");
        b.AddAttribute(25, "type", "button");
        b.AddAttribute(26, "class", "minevo-btn sm");
        b.AddAttribute(27, "style", "width:auto;min-width:72px");
        // Reloads the board from the server; the search text is not sent and only filters what
        // comes back.
        b.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Load));
        b.AddMarkupContent(29, "بحث");
        b.CloseElement();
        b.CloseElement();

        // The order of these checks matters. While loading (including reloads) the table is
        // hidden, a null board means the load failed, and an empty filter result shows the
        // no-match text.
        if (_loading)
        {
            b.AddMarkupContent(30, "<div class=\"minevo-empty\">جاري التحميل...</div>");
        }
        else if (_board is null)
        {
            b.AddMarkupContent(31, "<div class=\"minevo-err\">تعذّر تحميل اللوحة</div>");
        }
        else if (FilteredStudents.Count == 0)
        {
            b.AddMarkupContent(32, "<div class=\"minevo-empty\">لا تلاميذ مطابقين</div>");
        }
        else
        {
            b.OpenElement(33, "div");
            b.AddAttribute(34, "class", "grades-scroll");
            b.OpenElement(35, "table");
            b.AddAttribute(36, "class", "grades-table");
            b.AddMarkupContent(37, "<thead><tr><th>التلميذ</th>\r\n                        <th>+</th>\r\n                        <th>−</th>\r\n                        <th>العلامة</th>\r\n                        <th></th></tr></thead>\r\n                ");
            b.OpenElement(38, "tbody");
            // The property is evaluated again here, rebuilding the filtered list.
            foreach (var st in FilteredStudents)
            {
                b.OpenElement(39, "tr");

                b.OpenElement(40, "td");
                b.AddAttribute(41, "style", "text-align:right");
                b.OpenElement(42, "strong");
                b.AddContent(43, st.FirstName);
                b.AddContent(44, " ");
                b.AddContent(45, st.LastName);
                b.CloseElement();
                b.CloseElement();
                b.AddMarkupContent(46, "\r\n                            ");

                b.OpenElement(47, "td");
                b.AddContent(48, st.TotalPositive);
                b.CloseElement();
                b.AddMarkupContent(49, "\r\n                            ");

                b.OpenElement(50, "td");
                b.AddContent(51, st.TotalNegative);
                b.CloseElement();
                b.AddMarkupContent(52, "\r\n                            ");

                b.OpenElement(53, "td");
                b.OpenElement(54, "span");
                b.AddAttribute(55, "class", "grade-pill");
                // Two fixed decimals, so 12.5 is shown as "12.50".
                b.AddContent(56, st.ContinuousMark.ToString("0.00"));
                b.CloseElement();
                b.CloseElement();
                b.AddMarkupContent(57, "\r\n                            ");

                b.OpenElement(58, "td");
                b.OpenElement(59, "button");
                b.AddAttribute(60, "type", "button");
                b.AddAttribute(61, "class", "minevo-btn sm");
                b.AddAttribute(62, "style", "width:auto;min-width:64px");
                // Each iteration's lambda captures its own row, so each button opens the modal for
                // that student.
                b.AddAttribute(63, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenStudent(st)));
                b.AddMarkupContent(64, "+/−");
                b.CloseElement();
                b.CloseElement();

                b.CloseElement();
            }
            b.CloseElement();
            b.CloseElement();
            b.CloseElement();
        }

        // Shown alongside any content, for example when a point update fails and the previous
        // board stays on screen.
        if (!string.IsNullOrEmpty(_error))
        {
            b.OpenElement(65, "div");
            b.AddAttribute(66, "class", "minevo-err");
            b.AddContent(67, _error);
            b.CloseElement();
        }
        b.CloseElement();

        // The modal needs both values; if a refetched board lacks the picked student, _picked
        // becomes null and the modal disappears.
        if (_picked is not null && _board is not null)
        {
            b.OpenElement(68, "div");
            b.AddAttribute(69, "class", "minevo-modal open");
            b.OpenElement(70, "div");
            b.AddAttribute(71, "class", "minevo-modal-body");

            b.OpenElement(72, "div");
            b.AddAttribute(73, "class", "mon-head");
            b.OpenElement(74, "h2");
            b.AddAttribute(75, "style", "margin:0");
            b.AddContent(76, _picked.FirstName);
            b.AddContent(77, " ");
            b.AddContent(78, _picked.LastName);
            b.CloseElement();
            b.AddMarkupContent(79, "\r\n                ");
            b.OpenElement(80, "button");
            b.AddAttribute(81, "type", "button");
            b.AddAttribute(82, "class", "minevo-btn ghost sm");
            b.AddAttribute(83, "style", "width:auto");
            b.AddAttribute(84, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseModal));
            b.AddMarkupContent(85, "✕");
            b.CloseElement();
            b.CloseElement();
            b.AddMarkupContent(86, "\r\n            ");

            b.OpenElement(87, "p");
            b.AddAttribute(88, "class", "hint");
            b.AddMarkupContent(89, "العلامة: ");
            b.OpenElement(90, "strong");
            b.AddContent(91, _picked.ContinuousMark.ToString("0.00"));
            b.AddContent(92, " / 20");
            b.CloseElement();
            b.AddMarkupContent(93, " · +");
            b.AddContent(94, _picked.TotalPositive);
            b.AddMarkupContent(95, " · −");
            b.AddContent(96, _picked.TotalNegative);
            b.CloseElement();

            // Iterates the board's item definitions rather than the student's scores, so every
            // item gets a card even when the student has no score for it yet.
            foreach (var it in _board.Items)
            {
                // A missing score makes the counts and balance below fall back to 0.
                var score = _picked.Items.FirstOrDefault(x => x.ItemId == it.Id);

                b.OpenElement(97, "div");
                b.AddAttribute(98, "class", "mon-card");
                b.OpenElement(99, "strong");
                b.AddContent(100, it.TitleAr);
                b.CloseElement();
                b.AddMarkupContent(101, "\r\n                    ");

                b.OpenElement(102, "div");
                b.AddAttribute(103, "class", "mon-meta");
                b.OpenElement(104, "span");
                b.AddAttribute(105, "class", "p");
                b.AddContent(106, "+ ");
                b.AddContent(107, score?.Positive ?? 0);
                b.AddContent(108, " ");
                b.AddContent(109, it.PositiveLabelAr);
                b.CloseElement();
                b.OpenElement(110, "span");
                b.AddAttribute(111, "class", "n");
                b.AddMarkupContent(112, "− ");
                b.AddContent(113, score?.Negative ?? 0);
                b.AddContent(114, " ");
                b.AddContent(115, it.NegativeLabelAr);
                b.CloseElement();
                b.CloseElement();
                b.AddMarkupContent(116, "\r\n                    ");

                b.OpenElement(117, "div");
                b.AddAttribute(118, "style", "display:flex;gap:10px;margin-top:10px;align-items:center;justify-content:center");
                b.OpenElement(119, "button");
                b.AddAttribute(120, "type", "button");
                b.AddAttribute(121, "class", "mon-btn minus");
                b.AddAttribute(122, "disabled", _busy);
                // Sends a delta of −1 for this item; the +1 button below sends 1.
                b.AddAttribute(123, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Point(it.Id, -1)));
                b.AddMarkupContent(124, "−1");
                b.CloseElement();
                b.AddMarkupContent(125, "\r\n                        ");
                b.OpenElement(126, "span");
                b.AddAttribute(127, "class", "minevo-badge");
                b.AddContent(128, score?.Balance ?? 0);
                b.CloseElement();
                b.AddMarkupContent(129, "\r\n                        ");
                b.OpenElement(130, "button");
                b.AddAttribute(131, "type", "button");
                b.AddAttribute(132, "class", "mon-btn plus");
                b.AddAttribute(133, "disabled", _busy);
                b.AddAttribute(134, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Point(it.Id, 1)));
                b.AddContent(135, "+1");
                b.CloseElement();
                b.CloseElement();

                b.CloseElement();
            }

            b.OpenElement(136, "button");
            b.AddAttribute(137, "type", "button");
            b.AddAttribute(138, "class", "minevo-btn ghost");
            b.AddAttribute(139, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseModal));
            b.AddMarkupContent(140, "إغلاق");
            b.CloseElement();

            b.CloseElement();
            b.CloseElement();
        }
    }

    protected override async Task OnInitializedAsync()
    {
        // An empty or missing access token redirects to login before any class or API work
        // happens.
        if (string.IsNullOrEmpty(await Tokens.GetAccessTokenAsync()))
        {
            Nav.NavigateTo("/login", forceLoad: false);
            return;
        }

        // Load is called before HasClass is read. Without a selected class the page redirects
        // instead of loading, which is what lets Load use ClassId!.Value.
        ClassCtx.Load();
        if (!ClassCtx.HasClass)
        {
            Nav.NavigateTo("/select-class", forceLoad: false);
            return;
        }
        await Load();
    }

    /// <summary>
    /// On success it replaces the board and clears the error. On failure it keeps whatever board
    /// was loaded before and records the message. The finally block resets _loading in both cases.
    /// </summary>
    async Task Load()
    {
        _loading = true;
        try
        {
            _board = await Api.GetClassMonitoringAsync(ClassCtx.ClassId!.Value);
            _error = null;
        }
        catch (Exception ex)
        {
            _error = ex.Message;
        }
        finally
        {
            _loading = false;
        }
    }

    /// <summary>
    /// Setting the row is enough to open the modal, because the event callback triggers a
    /// re-render.
    /// </summary>
    void OpenStudent(StudentMonitoringRowDto st)
    {
        _picked = st;
    }

    /// <summary>
    /// Clearing the picked row hides the modal on the next render.
    /// </summary>
    void CloseModal() => _picked = null;

    /// <summary>
    /// Records one point change for the open student and then refreshes everything from the server
    /// instead of adjusting counts locally, so totals, balance and mark always come from the
    /// server.
    /// </summary>
    async Task Point(Guid itemId, int delta)
    {
        // Does nothing when no modal is open or no class is selected.
        if (_picked is null || !ClassCtx.HasClass) return;
        _busy = true;
        try
        {
            // The id is kept in a local because _picked is replaced below.
            var sid = _picked.StudentId;
            await Api.RecordMonitoringPointAsync(ClassCtx.ClassId!.Value, sid, itemId, delta);
            _board = await Api.GetClassMonitoringAsync(ClassCtx.ClassId!.Value);
            // The modal now points at the fresh row from the new board, matched by student id, so
            // it shows the updated numbers.
            _picked = _board?.Students.FirstOrDefault(s => s.StudentId == sid);
            _error = null;
        }
        catch (Exception ex)
        {
            // On failure neither _board nor _picked is changed, so the modal keeps its previous
            // values and the error appears below the table.
            _error = ex.Message;
        }
        finally
        {
            _busy = false;
        }
    }
}
