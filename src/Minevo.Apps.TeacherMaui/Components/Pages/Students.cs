/*
 * Shows the pupils a signed-in teacher can see, each with today's attendance status, and lets the
 * teacher narrow the list by name and by status. On start the page sends visitors with no access
 * token to the login page. Otherwise it loads the selected class context and fetches every pupil,
 * keeping those in the selected class or with no class. It then fills a status map from today's
 * class attendance. Every render lists the pupils that pass the name search and the status filter,
 * and tapping a row opens that pupil's page.
 */
using System.Globalization;
using Minevo.Apps.ApiClient;
using Minevo.Apps.TeacherMaui.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Minevo.Apps.TeacherMaui.Components.Pages;

[Route("/students")]
public class Students : ComponentBase
{
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private SelectedClassContext ClassCtx { get; set; } = default!;
    [Inject] private ITokenStore Tokens { get; set; } = default!;
    [Inject] private MinevoApiClient Api { get; set; } = default!;

    private List<StudentDto> _students = [];
    /// <summary>
    /// Status per pupil id for today, filled only when a class is selected; a pupil with no entry
    /// is treated as "None".
    /// </summary>
    private Dictionary<Guid, string> _status = new();
    private string _q = "";
    private string _filter = "all";
    private string? _error;

    /// <summary>
    /// Search is a case-insensitive substring match on "First Last", so "li b" matches "Ali Ben".
    /// The "Present" filter also passes "Late". A pupil with no record only shows under "all".
    /// </summary>
    private IEnumerable<StudentDto> Filtered => _students.Where(s =>
        (string.IsNullOrWhiteSpace(_q) || (s.FirstName + " " + s.LastName).Contains(_q, StringComparison.OrdinalIgnoreCase)) &&
        (_filter == "all" || _status.GetValueOrDefault(s.Id, "None") == _filter ||
         (_filter == "Present" && _status.GetValueOrDefault(s.Id) is "Present" or "Late")));

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "minevo-page");
        builder.AddMarkupContent(2, "<h1 class=\"minevo-hello\">تلاميذي</h1>\r\n    ");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "minevo-field");
        builder.OpenElement(5, "input");
        builder.AddAttribute(6, "placeholder", "ابحث عن تلميذ");
        builder.AddAttribute(7, "value", BindConverter.FormatValue(_q, (CultureInfo?)null));
        // Binding on oninput updates _q on every keystroke, and the re-render that follows
        // recomputes Filtered, so the list narrows while the teacher types.
        builder.AddAttribute(8, "oninput", EventCallback.Factory.CreateBinder(this, (string v) => _q = v, _q, (CultureInfo?)null));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(9, "\r\n    ");

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "filters");

        builder.OpenElement(12, "button");
        builder.AddAttribute(13, "type", "button");
        builder.AddAttribute(14, "class", _filter == "all" ? "on" : "");
        // An EventCallback bound to this component re-renders it after the handler runs, which is
        // how the "on" class and the list follow the new filter.
        builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _filter = "all"));
        builder.AddMarkupContent(16, "الكل");
        builder.CloseElement();
        builder.AddMarkupContent(17, "\r\n        ");

        builder.OpenElement(18, "button");
        builder.AddAttribute(19, "type", "button");
        builder.AddAttribute(20, "class", _filter == "Present" ? "on" : "");
        builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _filter = "Present"));
        builder.AddMarkupContent(22, "حاضر");
        builder.CloseElement();
        builder.AddMarkupContent(23, "\r\n        ");

        builder.OpenElement(24, "button");
        builder.AddAttribute(25, "type", "button");
        builder.AddAttribute(26, "class", _filter == "Absent" ? "on" : "");
        builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _filter = "Absent"));
        builder.AddMarkupContent(28, "غائب");
        builder.CloseElement();

        builder.CloseElement();
        builder.AddMarkupContent(29, "\r\n    ");

        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "minevo-card");
        foreach (var s in Filtered)
        {
            // The same "None" default as in Filtered gives unrecorded pupils the dash label and a
            // badge with no tone.
            var st = _status.GetValueOrDefault(s.Id, "None");
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "minevo-row");
            builder.AddAttribute(34, "style", "cursor:pointer");
            // The foreach variable is fresh on each pass, so each row's lambda opens its own
            // pupil.
            builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Open(s.Id)));

            builder.OpenElement(36, "div");
            builder.OpenElement(37, "strong");
            builder.AddContent(38, s.FirstName);
            builder.AddContent(39, " ");
            builder.AddContent(40, s.LastName);
            builder.CloseElement();
            builder.AddMarkupContent(41, "\r\n                    ");
            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "minevo-sub");
            // Pupils sent without a class name show the selected class's name.
            builder.AddContent(44, s.ClassName ?? ClassCtx.ClassName);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(45, "\r\n                ");

            builder.OpenElement(46, "span");
            // "Absent" gets "danger", "Present" and "Late" get "ok", and any other status gets
            // neither.
            builder.AddAttribute(47, "class", "minevo-badge " + (st == "Absent" ? "danger" : st is "Present" or "Late" ? "ok" : ""));
            builder.AddContent(48, Label(st));
            builder.CloseElement();

            builder.CloseElement();
        }
        builder.CloseElement();
        if (!string.IsNullOrEmpty(_error))
        {
            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "class", "minevo-err");
            builder.AddContent(51, _error);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // A missing or blank token ends setup here, so nothing is fetched.
        if (string.IsNullOrEmpty(await Tokens.GetAccessTokenAsync()))
        {
            Nav.NavigateTo("/login");
            return;
        }
        // Load runs before HasClass and ClassId are read below.
        ClassCtx.Load();
        List<StudentDto> all;
        // A failed pupil load shows its error instead of ending the page.
        try { all = await Api.GetStudentsAsync() ?? []; }
        catch (Exception ex) { _error = ex.Message; return; }
        // With class A selected, pupils in A and pupils with no class are kept, and pupils in
        // class B are dropped.
        _students = ClassCtx.HasClass
            ? all.Where(s => s.ClassRoomId == ClassCtx.ClassId || s.ClassRoomId == null).ToList()
            : all;
        // If that leaves no one, the full list is shown instead of an empty page.
        if (_students.Count == 0) _students = all;

        // A failed attendance call sets _error but keeps the pupils already loaded; they all show
        // as "None".
        if (ClassCtx.HasClass)
        {
            try
            {
                var att = await Api.GetClassAttendanceTodayAsync(ClassCtx.ClassId!.Value) ?? [];
                // If a pupil has more than one record, the last one wins.
                foreach (var r in att)
                    _status[r.StudentId] = r.Status;
            }
            catch (Exception ex) { _error = ex.Message; }
        }
    }

    private static string Label(string st) => st switch
    {
        "Present" => "حاضر",
        "Absent" => "غائب",
        "Late" => "متأخر",
        _ => "—"
    };

    private void Open(Guid id) => Nav.NavigateTo($"/students/{id}");
}
