/*
 * Renders a page where a teacher assigns homework to a whole class or group, or to one student in
 * it. On load it checks for an access token, fetches every class and every student once, and picks
 * the class remembered in SelectedClassContext, or else the first class. OnClass then rebuilds the
 * student list for that class, and it runs again whenever the class select changes. The selects
 * and inputs write straight into the private fields. Create reads those fields, sends one request
 * and shows either a success message or the error message.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Minevo.Apps.ApiClient;
using Minevo.Apps.TeacherMaui.Services;

namespace Minevo.Apps.TeacherMaui.Components.Pages;

[Route("/homework")]
public class Homework : ComponentBase
{
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private SelectedClassContext ClassCtx { get; set; } = default!;
    [Inject] private ITokenStore Tokens { get; set; } = default!;
    [Inject] private MinevoApiClient Api { get; set; } = default!;

    /// <summary>
    /// _all holds every fetched student. _roster is the subset that OnClass derives from it for the
    /// chosen class.
    /// </summary>
    private List<ClassRoomDto> _classes = [];
    private List<StudentDto> _all = [];
    private List<StudentDto> _roster = [];
    /// <summary>
    /// Ids are kept as strings because select values bind as strings. An empty string means no
    /// class, or the whole group for _studentId.
    /// </summary>
    private string _classId = "";
    private string _studentId = "";
    private string _title = "", _instr = "";
    /// <summary>
    /// While true, the assign button is disabled, so a second click cannot send a duplicate request
    /// during the API call.
    /// </summary>
    private bool _busy;
    private string? _msg, _error;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "minevo-page");
        builder.AddMarkupContent(2, "<h1 class=\"minevo-hello\">واجب منزلي</h1>\r\n    ");
        builder.AddMarkupContent(3, "<p class=\"minevo-sub\">اختر القسم ثم كل الفوج أو تلميذاً معيّناً</p>\r\n\r\n    ");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "minevo-card");

        // class / group
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "minevo-field");
        builder.AddMarkupContent(8, "<label>القسم / الفوج</label>\r\n            ");
        builder.OpenElement(9, "select");
        builder.AddAttribute(10, "value", BindConverter.FormatValue(_classId));
        // The new value is stored before OnClass runs, because OnClass parses _classId to reset
        // the student choice and rebuild the roster.
        builder.AddAttribute(11, "onchange", EventCallback.Factory.CreateBinder(this, value =>
        {
            _classId = value;
            OnClass();
        }, _classId));
        builder.SetUpdatesAttributeName("value");
        builder.OpenElement(12, "option");
        // This option's empty value fails Guid.TryParse, which leaves the roster empty and makes
        // Create refuse to submit.
        builder.AddAttribute(13, "value");
        builder.AddMarkupContent(14, "— اختر —");
        builder.CloseElement();
        // Each loop iteration reuses the same sequence numbers, as the renderer expects for
        // repeated content. Options are matched by position because there is no key.
        foreach (var cls in _classes)
        {
            builder.OpenElement(15, "option");
            builder.AddAttribute(16, "value", cls.Id);
            builder.AddContent(17, cls.Name);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(18, "\r\n        ");

        // target: whole group or one student
        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "minevo-field");
        builder.AddMarkupContent(21, "<label>المستهدف</label>\r\n            ");
        builder.OpenElement(22, "select");
        builder.AddAttribute(23, "value", BindConverter.FormatValue(_studentId));
        builder.AddAttribute(24, "onchange", EventCallback.Factory.CreateBinder(this, value => _studentId = value, _studentId));
        builder.SetUpdatesAttributeName("value");
        builder.OpenElement(25, "option");
        // The empty value here makes Create send a null student id, which assigns the homework to
        // the whole class.
        builder.AddAttribute(26, "value");
        builder.AddMarkupContent(27, "كل القسم / الفوج");
        builder.CloseElement();
        foreach (var st in _roster)
        {
            builder.OpenElement(28, "option");
            builder.AddAttribute(29, "value", st.Id);
            builder.AddContent(30, st.FirstName);
            builder.AddContent(31, " ");
            builder.AddContent(32, st.LastName);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(33, "\r\n        ");

        // title
        builder.OpenElement(34, "div");
        builder.AddAttribute(35, "class", "minevo-field");
        builder.AddMarkupContent(36, "<label>العنوان</label>");
        builder.OpenElement(37, "input");
        builder.AddAttribute(38, "placeholder", "قراءة قصيرة");
        builder.AddAttribute(39, "value", BindConverter.FormatValue(_title));
        // onchange fires when the input is committed, such as on blur, not on each keystroke.
        builder.AddAttribute(40, "onchange", EventCallback.Factory.CreateBinder(this, value => _title = value, _title));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(41, "\r\n        ");

        // instructions
        builder.OpenElement(42, "div");
        builder.AddAttribute(43, "class", "minevo-field");
        builder.AddMarkupContent(44, "<label>التعليمات</label>");
        builder.OpenElement(45, "textarea");
        builder.AddAttribute(46, "rows", "3");
        builder.AddAttribute(47, "placeholder", "اقرأوا الصفحة من الكتاب");
        builder.AddAttribute(48, "value", BindConverter.FormatValue(_instr));
        builder.AddAttribute(49, "onchange", EventCallback.Factory.CreateBinder(this, value => _instr = value, _instr));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(50, "\r\n        ");

        builder.OpenElement(51, "button");
        builder.AddAttribute(52, "class", "minevo-btn");
        builder.AddAttribute(53, "disabled", _busy);
        builder.AddAttribute(54, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Create));
        builder.AddMarkupContent(55, "تعيين الواجب");
        builder.CloseElement();

        if (!string.IsNullOrEmpty(_msg))
        {
            builder.OpenElement(56, "div");
            builder.AddAttribute(57, "class", "minevo-ok");
            builder.AddContent(58, _msg);
            builder.CloseElement();
        }
        if (!string.IsNullOrEmpty(_error))
        {
            builder.OpenElement(59, "div");
            builder.AddAttribute(60, "class", "minevo-err");
            builder.AddContent(61, _error);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // Without a token the page redirects to login and fetches nothing.
        if (string.IsNullOrEmpty(await Tokens.GetAccessTokenAsync())) { Nav.NavigateTo("/login"); return; }
        // The stored class is loaded before HasClass is read below.
        ClassCtx.Load();
        try
        {
            // A null API result becomes an empty list, so the rendering loops and LINQ filters
            // never see null.
            _classes = await Api.GetClassesAsync() ?? [];
            _all = await Api.GetStudentsAsync() ?? [];
            // A remembered class wins even if it is not among the fetched classes. In that case
            // OnClass skips Select but still filters students by that id.
            if (ClassCtx.HasClass) _classId = ClassCtx.ClassId!.Value.ToString();
            else if (_classes.Count > 0) _classId = _classes[0].Id.ToString();
            OnClass();
        }
        catch (Exception ex) { _error = ex.Message; }
    }

    private void OnClass()
    {
        // The student choice is cleared so a student from the previous class is never submitted
        // with the new class.
        _studentId = "";
        if (!Guid.TryParse(_classId, out var cid))
        {
            _roster = new List<StudentDto>();
            return;
        }
        var cls = _classes.FirstOrDefault(x => x.Id == cid);
        // Select stores the choice in the shared context, so other pages start from the same
        // class.
        if (cls != null) ClassCtx.Select(cls);
        _roster = _all.Where(s => s.ClassRoomId == cid).ToList();
        // If no student carries this class id, only students with no class id are listed, never
        // another class's.
        if (_roster.Count == 0) _roster = _all.Where(s => s.ClassRoomId == null).ToList();
    }

    private async Task Create()
    {
        // Submitting needs a parsable class id and a title that is not blank. A title of only
        // spaces fails here.
        if (!Guid.TryParse(_classId, out var cid) || string.IsNullOrWhiteSpace(_title)) { _error = "اختر القسم وأدخل العنوان"; return; }
        _busy = true; _error = _msg = null;
        try
        {
            // An empty or unparsable student id becomes null, which means the whole group.
            Guid? sid = Guid.TryParse(_studentId, out var s) ? s : null;
            // Title and instructions are trimmed. Blank instructions are replaced by the title, so
            // "Read p.12" with no instructions sends "Read p.12" for both.
            await Api.CreateHomeworkAsync(cid, _title.Trim(), string.IsNullOrWhiteSpace(_instr) ? _title.Trim() : _instr.Trim(), sid);
            _msg = sid == null ? "تم تعيين الواجب لكل الفوج" : "تم تعيين الواجب للتلميذ المحدد";
            _title = _instr = ""; // keep class selected for the next one
        }
        catch (Exception ex) { _error = ex.Message; }
        finally { _busy = false; }
    }
}
