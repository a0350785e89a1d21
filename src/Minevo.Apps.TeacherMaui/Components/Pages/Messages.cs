/*
 * A Blazor page, built by hand with RenderTreeBuilder, lets a teacher pick a grade, then a class
 * in that grade, then a student, and send a notebook message to that student's parent. On start it
 * checks for an access token, loads every student and class once, preselects the class held in
 * SelectedClassContext, and loads the inbox. Changes to the dropdowns only filter those cached
 * lists in memory through ApplyFilters; picking a student fetches that student's thread from the
 * API. A change at a higher level clears every choice below it, and a successful send reloads both
 * the thread and the inbox.
 */
using Minevo.Apps.ApiClient;
using Minevo.Apps.TeacherMaui.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Minevo.Apps.TeacherMaui.Components.Pages;

[Route("/messages")]
public class Messages : ComponentBase
{
    [Inject] NavigationManager Nav { get; set; } = null!;
    [Inject] SelectedClassContext ClassCtx { get; set; } = null!;
    [Inject] ITokenStore Tokens { get; set; } = null!;
    [Inject] MinevoApiClient Api { get; set; } = null!;

    /// <summary>
    /// _allStudents and _allClasses are fetched once at start; _students and _classesForGrade are
    /// filtered views that ApplyFilters rebuilds from them.
    /// </summary>
    List<StudentDto> _allStudents = new();
    List<StudentDto> _students = new();
    List<ClassRoomDto> _allClasses = new();
    List<ClassRoomDto> _classesForGrade = new();
    List<NotebookInboxItemDto> _inbox = new();
    List<NotebookMessageDto> _thread = new();
    /// <summary>
    /// The selections are strings because they are bound to select values; an empty string means
    /// nothing is chosen, and they are parsed to Guid only where used.
    /// </summary>
    string _grade = "";
    string _classId = "";
    string _studentId = "";
    string _body = "";
    /// <summary>
    /// While true, the send button is disabled, so a second click cannot start another request
    /// before the first ends.
    /// </summary>
    bool _busy;
    bool _important;
    string? _ok, _error;

    /// <summary>
    /// Each sequence number is a fixed literal tied to one position in this method, and loop bodies
    /// reuse the same numbers, so Blazor's diff matches elements by position; giving two different
    /// elements the same number would confuse the diff.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "minevo-page");
        builder.AddMarkupContent(2, "<h1 class=\"minevo-hello\">رسائل الأولياء</h1>");
        builder.AddMarkupContent(3, "<p class=\"minevo-sub\">اختر القسم ثم الفوج ثم ولي التلميذ</p>");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "minevo-card");

        // المستوى
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "minevo-field");
        builder.AddMarkupContent(8, "<label>القسم</label>");
        builder.OpenElement(9, "select");
        builder.AddAttribute(10, "value", BindConverter.FormatValue(_grade));
        // The binder stores the new grade first, then OnGradeChanged clears the class, student and
        // thread that depended on the old grade.
        builder.AddAttribute(11, "onchange", EventCallback.Factory.CreateBinder(this, v => { _grade = v; OnGradeChanged(); }, _grade));
        builder.SetUpdatesAttributeName("value");
        builder.OpenElement(12, "option");
        builder.AddAttribute(13, "value");
        builder.AddMarkupContent(14, "— اختر القسم —");
        builder.CloseElement();
        // Six options, 0 through 5, with 0 given its own label; the values are compared as text
        // with GradeLevel.ToString() in ApplyFilters, so option "3" matches classes whose
        // GradeLevel is 3.
        for (var grade = 0; grade <= 5; grade++)
        {
            builder.OpenElement(15, "option");
            builder.AddAttribute(16, "value", grade.ToString());
            builder.AddContent(17, grade == 0 ? "تحضيري" : $"سنة {grade}");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        // الفوج
        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "minevo-field");
        builder.AddMarkupContent(20, "<label>الفوج</label>");
        builder.OpenElement(21, "select");
        // The class list stays disabled until a grade is chosen, and the student list below stays
        // disabled until a class is chosen.
        builder.AddAttribute(22, "disabled", string.IsNullOrEmpty(_grade));
        builder.AddAttribute(23, "value", BindConverter.FormatValue(_classId));
        builder.AddAttribute(24, "onchange", EventCallback.Factory.CreateBinder(this, v => { _classId = v; OnClassChanged(); }, _classId));
        builder.SetUpdatesAttributeName("value");
        builder.OpenElement(25, "option");
        builder.AddAttribute(26, "value");
        builder.AddMarkupContent(27, "— اختر الفوج —");
        builder.CloseElement();
        foreach (var cls in _classesForGrade)
        {
            builder.OpenElement(28, "option");
            builder.AddAttribute(29, "value", cls.Id);
            builder.AddContent(30, cls.Name);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        // ولي التلميذ
        builder.OpenElement(31, "div");
        builder.AddAttribute(32, "class", "minevo-field");
        builder.AddMarkupContent(33, "<label>ولي التلميذ</label>");
        builder.OpenElement(34, "select");
        builder.AddAttribute(35, "disabled", string.IsNullOrEmpty(_classId));
        builder.AddAttribute(36, "value", BindConverter.FormatValue(_studentId));
        // The lambda returns LoadThread's task, so Blazor re-renders once the thread has arrived,
        // not only when the event starts.
        builder.AddAttribute(37, "onchange", EventCallback.Factory.CreateBinder(this, v => { _studentId = v; return LoadThread(); }, _studentId));
        builder.SetUpdatesAttributeName("value");
        builder.OpenElement(38, "option");
        builder.AddAttribute(39, "value");
        builder.AddMarkupContent(40, "— اختر ولي التلميذ —");
        builder.CloseElement();
        foreach (var st in _students)
        {
            builder.OpenElement(41, "option");
            builder.AddAttribute(42, "value", st.Id);
            builder.AddContent(43, $"ولي {st.FirstName} {st.LastName}");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        // الرسالة
        builder.OpenElement(44, "div");
        builder.AddAttribute(45, "class", "minevo-field");
        builder.AddMarkupContent(46, "<label>الرسالة</label>");
        builder.OpenElement(47, "textarea");
        builder.AddAttribute(48, "rows", "3");
        builder.AddAttribute(49, "placeholder", "مثال: أحمد يحتاج مراجعة حرف الباء في البيت");
        builder.AddAttribute(50, "value", BindConverter.FormatValue(_body));
        // The text is copied into _body only on the change event, not on each keystroke.
        builder.AddAttribute(51, "onchange", EventCallback.Factory.CreateBinder(this, v => { _body = v; }, _body));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(52, "label");
        builder.AddAttribute(53, "class", "minevo-field");
        builder.AddAttribute(54, "style", "display:flex;gap:8px;align-items:center");
        builder.OpenElement(55, "input");
        builder.AddAttribute(56, "type", "checkbox");
        builder.AddAttribute(57, "style", "width:auto");
        builder.AddAttribute(58, "checked", BindConverter.FormatValue(_important));
        builder.AddAttribute(59, "onchange", EventCallback.Factory.CreateBinder(this, v => { _important = v; }, _important));
        builder.SetUpdatesAttributeName("checked");
        builder.CloseElement();
        builder.AddMarkupContent(60, " مهمة ");
        builder.CloseElement();

        builder.OpenElement(61, "button");
        builder.AddAttribute(62, "class", "minevo-btn");
        builder.AddAttribute(63, "disabled", _busy);
        builder.AddAttribute(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Send));
        builder.AddMarkupContent(65, "إرسال للولي");
        builder.CloseElement();

        if (!string.IsNullOrEmpty(_ok))
        {
            builder.OpenElement(66, "div");
            builder.AddAttribute(67, "class", "minevo-ok");
            builder.AddContent(68, _ok);
            builder.CloseElement();
        }
        if (!string.IsNullOrEmpty(_error))
        {
            builder.OpenElement(69, "div");
            builder.AddAttribute(70, "class", "minevo-err");
            builder.AddContent(71, _error);
            builder.CloseElement();
        }
        builder.CloseElement();

        // المحادثة
        if (_thread.Count > 0)
        {
            // The conversation card is rendered only when a thread with at least one message has
            // been loaded.
            builder.OpenElement(72, "div");
            builder.AddAttribute(73, "class", "minevo-card");
            builder.AddMarkupContent(74, "<h2>المحادثة</h2>");
            foreach (var msg in _thread)
            {
                builder.OpenElement(75, "div");
                builder.AddAttribute(76, "style", "padding:10px 0;border-bottom:1px solid #eef2f0");
                builder.OpenElement(77, "strong");
                builder.AddContent(78, string.IsNullOrWhiteSpace(msg.AuthorName) ? "—" : msg.AuthorName);
                builder.CloseElement();
                builder.OpenElement(79, "div");
                builder.AddAttribute(80, "class", "hint");
                builder.AddContent(81, msg.Body);
                builder.CloseElement();
                builder.OpenElement(82, "div");
                builder.AddAttribute(83, "class", "minevo-sub");
                // SentAt is converted to the device's local time and shown with the "g" format, a
                // short date plus short time in the current culture.
                builder.AddContent(84, msg.SentAt.ToLocalTime().ToString("g"));
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        // آخر المراسلات
        builder.OpenElement(85, "div");
        builder.AddAttribute(86, "class", "minevo-card");
        builder.AddMarkupContent(87, "<h2>آخر المراسلات</h2>");
        if (_inbox.Count == 0)
        {
            builder.AddMarkupContent(88, "<div class=\"minevo-empty\" style=\"padding:12px\">لا رسائل بعد</div>");
        }
        else
        {
            foreach (var item in _inbox)
            {
                builder.OpenElement(89, "div");
                builder.AddAttribute(90, "class", "minevo-row");
                builder.AddAttribute(91, "style", "cursor:pointer");
                // Each row's lambda captures its own item, so clicking a row navigates to that
                // row's student and not to the last one in the loop.
                builder.AddAttribute(92, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoThread(item.StudentId)));
                builder.OpenElement(93, "div");
                builder.OpenElement(94, "strong");
                builder.AddContent(95, item.StudentName);
                builder.CloseElement();
                builder.OpenElement(96, "div");
                builder.AddAttribute(97, "class", "minevo-sub");
                builder.AddContent(98, item.LastBody);
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(99, "span");
                builder.AddAttribute(100, "class", "minevo-badge");
                builder.AddContent(101, item.Count);
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // بلا جلسة دخول تفشل النداءات كلها؛ نحيل إلى شاشة الدخول.
        if (string.IsNullOrEmpty(await Tokens.GetAccessTokenAsync()))
        {
            Nav.NavigateTo("/login", forceLoad: false);
            return;
        }
        // Load must run before HasClass and ClassId are read below.
        ClassCtx.Load();
        try
        {
            // A null response is replaced by an empty list, so the filters and loops never see
            // null.
            _allStudents = await Api.GetStudentsAsync() ?? new();
            _allClasses = await Api.GetClassesAsync() ?? new();
            if (ClassCtx.HasClass)
            {
                // The stored class is preselected only if it is present in the fetched list;
                // otherwise grade and class stay empty.
                var cls = _allClasses.FirstOrDefault(c => c.Id == ClassCtx.ClassId);
                if (cls != null)
                {
                    _grade = cls.GradeLevel.ToString();
                    _classId = cls.Id.ToString();
                }
            }
            // Filtering runs after the preselection, so a remembered class fills both the class
            // list and the student list on first render.
            ApplyFilters();
            // If any earlier call throws, the inbox is not loaded and the exception message is
            // shown instead.
            _inbox = await Api.GetNotebookInboxAsync() ?? new();
        }
        catch (Exception ex) { _error = ex.Message; }
    }

    void OnGradeChanged()
    {
        _classId = "";
        _studentId = "";
        _thread = new();
        ApplyFilters();
    }
    void OnClassChanged()
    {
        _studentId = "";
        _thread = new();
        ApplyFilters();
    }

    /// <summary>
    /// Example: with _grade "2" and _classId empty, the class list holds only grade-2 classes and
    /// the student list is empty, because an empty string fails Guid.TryParse.
    /// </summary>
    void ApplyFilters()
    {
        _classesForGrade = string.IsNullOrEmpty(_grade)
            ? new()
            : _allClasses.Where(c => c.GradeLevel.ToString() == _grade).ToList();
        _students = Guid.TryParse(_classId, out var cid)
            ? _allStudents.Where(s => s.ClassRoomId == cid).ToList()
            : new();
    }

    /// <summary>
    /// Goes to the per-student route instead of loading the thread on this page.
    /// </summary>
    void GoThread(Guid id) => Nav.NavigateTo($"/messages/{id}");

    /// <summary>
    /// Rebuilds the whole selection from the student's record, then loads the thread; if the id is
    /// not in the cache, grade and class keep their current values but the student id is still set.
    /// </summary>
    async Task Open(Guid id)
    {
        var st = _allStudents.FirstOrDefault(s => s.Id == id);
        if (st != null)
        {
            _grade = st.GradeLevel.ToString();
            // A student with no class gives an empty class id, which leaves the student list empty
            // after filtering.
            _classId = st.ClassRoomId?.ToString() ?? "";
            ApplyFilters();
        }
        _studentId = id.ToString();
        await LoadThread();
    }

    async Task LoadThread()
    {
        // An empty or malformed id clears the thread instead of calling the API.
        if (!Guid.TryParse(_studentId, out var sid)) { _thread = new(); return; }
        // Any failure is swallowed and leaves an empty thread without setting _error.
        try { _thread = await Api.GetNotebookAsync(sid) ?? new(); }
        catch { _thread = new(); }
    }

    async Task Send()
    {
        // Sending needs a valid student id and a body that is not blank; otherwise only the
        // guidance message is set.
        if (!Guid.TryParse(_studentId, out var sid) || string.IsNullOrWhiteSpace(_body))
        {
            _error = "اختر القسم والفوج ثم ولي التلميذ واكتب الرسالة"; return;
        }
        // The old error is cleared before the attempt, so only a failure from this send is shown.
        _busy = true; _error = null;
        try
        {
            // The body is trimmed and sent with a fixed title string and the state of the
            // importance checkbox.
            await Api.SendNotebookAsync(sid, "مراسلة", _body.Trim(), _important);
            _ok = "أُرسلت للولي";
            // The text is cleared only after a successful send, so a failed send keeps what was
            // typed.
            _body = "";
            // Thread and inbox are reloaded so the new message and the updated counts appear.
            _thread = await Api.GetNotebookAsync(sid) ?? new();
            _inbox = await Api.GetNotebookInboxAsync() ?? new();
        }
        catch (Exception ex) { _error = ex.Message; }
        finally { _busy = false; }
    }
}
