/*
 * Runs a Blazor page where a signed-in teacher has a lesson activity generated on the server,
 * edits it locally, saves it and approves it. The page first loads the lesson list, and `_draft`
 * then decides which view is shown: the generation form while it is null, the draft editor once a
 * draft is bound. `Generate`, `SaveEdits` and `Approve` each call the API and pass the returned
 * draft to `BindDraft`, which replaces the editable title, instructions and questions. `_busy`
 * disables the action buttons during calls. Failures become Arabic text through `Friendly` and
 * appear as a notice.
 */
using Minevo.Apps.ApiClient;
using Minevo.Apps.TeacherMaui.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Globalization;
using System.Net;

namespace Minevo.Apps.TeacherMaui.Components.Pages;

/// <summary>
/// تدفّق إنشاء نشاط AI للمعلم: إنشاء المسودة ثم تعديلات المعلم ثم الاعتماد.
/// </summary>
[Route("/ai/activity")]
public class AiActivity : ComponentBase
{
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private SelectedClassContext ClassCtx { get; set; } = null!;
    [Inject] private ITokenStore Tokens { get; set; } = null!;
    [Inject] private MinevoApiClient Api { get; set; } = null!;

    private bool _busy;
    private ActivityDraftDto? _draft;
    private string? _error;
    private string? _msg;

    /// <summary>
    /// Without a stored access token the page goes to the login route and loads nothing. The class
    /// context is loaded before any API call, because `Generate` later sends its `ClassId`.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        if (string.IsNullOrEmpty(await Tokens.GetAccessTokenAsync()))
        {
            Nav.NavigateTo("/login", false);
            return;
        }
        ClassCtx.Load();
        try
        {
            // A null result is turned into an empty list, so the count checks below never see
            // null.
            _lessons = await Api.GetCurriculumLibraryAsync("2026-2027") ?? new();
        }
        catch (Exception ex)
        {
            // The error is kept for display while the list is emptied, which triggers the retry
            // below.
            _error = Friendly(ex);
            _lessons = new();
        }
        // One more attempt when the first call failed or returned nothing. A second failure keeps
        // whatever list is already there and the first error; a success clears that error.
        if (_lessons.Count == 0)
        {
            try { _lessons = await Api.GetCurriculumLibraryAsync("2026-2027") ?? new(); _error = null; } catch { /* تُركت القائمة المتوفّرة */ }
        }
        // Preselects the first lesson so Generate can run without a choice. With an empty list
        // `_lessonId` stays "", and Generate then rejects it.
        if (_lessons.Count > 0) _lessonId = _lessons[0].Id.ToString();
    }

    /// <summary>
    /// Form state for generation. The type and difficulty defaults match option values offered in
    /// `RenderGenerateForm`, so the selects open on a listed choice.
    /// </summary>
    private List<CurriculumLessonListDto> _lessons = new();
    private string _lessonId = "";
    private string _type = "Homework", _diff = "Medium", _title = "", _instr = "";
    private int _count = 5, _mins = 15;
    private List<EditableQuestion> _questions = new();

    /// <summary>
    /// Local editable copy of one draft question. It holds only the fields the editor shows or
    /// sends back in `SaveEdits`.
    /// </summary>
    private sealed class EditableQuestion
    {
        public Guid Id { get; set; }
        public string Type { get; set; } = "Open";
        public string Text { get; set; } = "";
        public string Answer { get; set; } = "";
        public string Difficulty { get; set; } = "Medium";
    }

    /// <summary>
    /// Draws the back button, headings, one of the two views, and then the error and success
    /// notices. Each helper opens its own region, so its sequence numbers start again at 0 without
    /// clashing with this method's numbers.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "minevo-page");
        AddButton(builder, 2, "minevo-btn ghost sm", "margin-bottom:12px", null,
            EventCallback.Factory.Create<MouseEventArgs>(this, () => Nav.NavigateTo("/more", false)), "رجوع");
        builder.AddMarkupContent(3, "<h1 class=\"minevo-hello\">نشاط AI</h1>");
        builder.AddMarkupContent(4, "<p class=\"minevo-sub\">يمكنك تعديل العنوان والتعليمات وكل سؤال قبل الاعتماد</p>");

        if (_draft is null)
        {
            builder.OpenRegion(5);
            RenderGenerateForm(builder);
            builder.CloseRegion();
        }
        else
        {
            builder.OpenRegion(6);
            RenderDraftEditor(builder);
            builder.CloseRegion();
        }

        AddNotice(builder, 7, "minevo-err", _error);
        AddNotice(builder, 8, "minevo-ok", _msg);
        builder.CloseElement();
    }

    /// <summary>
    /// Builds the generation form. The lesson select is bound by hand: the binder writes the chosen
    /// value into `_lessonId`, and `SetUpdatesAttributeName` links it to the element's value.
    /// </summary>
    private void RenderGenerateForm(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "minevo-card");

        b.OpenElement(2, "div");
        b.AddAttribute(3, "class", "minevo-field");
        b.AddMarkupContent(4, "<label>الدرس</label>");
        b.OpenElement(5, "select");
        b.AddAttribute(6, "value", BindConverter.FormatValue(_lessonId));
        b.AddAttribute(7, "onchange", EventCallback.Factory.CreateBinder(this, (string v) => _lessonId = v, _lessonId));
        b.SetUpdatesAttributeName("value");
        // The placeholder has an empty value. Choosing it makes `Guid.TryParse` fail in Generate,
        // which shows "choose a lesson" instead of calling the API.
        b.OpenElement(8, "option");
        b.AddAttribute(9, "value", "");
        b.AddContent(10, "— اختر درساً —");
        b.CloseElement();
        foreach (var c in _lessons)
        {
            b.OpenElement(11, "option");
            b.AddAttribute(12, "value", c.Id);
            b.AddContent(13, $"{c.SubjectNameAr} — {c.TitleAr} (سنة {c.GradeLevel})");
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseElement();
        if (_lessons.Count == 0)
            b.AddMarkupContent(14, "<p class=\"hint\">لا دروس منشورة بعد — تُستخدم دروس المساعد إن وُجدت. أضف دروساً من الإدارة أو من حصصي.</p>");

        AddSelectField(b, 15, "نوع النشاط", _type, v => _type = v,
            ("Homework", "واجب منزلي"),
            ("Quiz", "تقويم"),
            ("Remedial", "مراجعة / علاجي"),
            ("Support", "دعم"),
            ("Challenge", "تحدّي"));
        AddSelectField(b, 16, "الصعوبة", _diff, v => _diff = v,
            ("Easy", "سهل"),
            ("Medium", "متوسط"),
            ("Hard", "صعب"));
        // The min and max go out only as HTML input attributes. The setter receives whatever the
        // binder parses.
        AddNumberField(b, 17, "عدد الأسئلة", "1", "12", _count, v => _count = v);
        AddNumberField(b, 18, "المدة (دقيقة)", "5", "60", _mins, v => _mins = v);
        AddButton(b, 19, "minevo-btn", null, _busy,
            EventCallback.Factory.Create<MouseEventArgs>(this, Generate), "إنشاء المسودة");
        b.CloseElement();
    }

    /// <summary>
    /// Builds the draft editor. The title, instructions and each question's text and answer write
    /// straight into local fields on change. Nothing reaches the server until Save or Approve.
    /// </summary>
    private void RenderDraftEditor(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "minevo-card");

        b.OpenElement(2, "div");
        b.AddAttribute(3, "class", "minevo-field");
        b.AddMarkupContent(4, "<label>عنوان النشاط</label>");
        b.OpenElement(5, "input");
        b.AddAttribute(6, "value", BindConverter.FormatValue(_title));
        b.AddAttribute(7, "onchange", EventCallback.Factory.CreateBinder(this, (string v) => _title = v, _title));
        b.SetUpdatesAttributeName("value");
        b.CloseElement();
        b.CloseElement();

        b.OpenElement(8, "div");
        b.AddAttribute(9, "class", "minevo-field");
        b.AddMarkupContent(10, "<label>التعليمات</label>");
        b.OpenElement(11, "textarea");
        b.AddAttribute(12, "rows", "4");
        b.AddAttribute(13, "value", BindConverter.FormatValue(_instr));
        b.AddAttribute(14, "onchange", EventCallback.Factory.CreateBinder(this, (string v) => _instr = v, _instr));
        b.SetUpdatesAttributeName("value");
        b.CloseElement();
        b.CloseElement();

        b.OpenElement(15, "span");
        b.AddAttribute(16, "class", "minevo-badge");
        b.AddContent(17, _draft?.Status);
        b.CloseElement();

        for (var i = 0; i < _questions.Count; i++)
        {
            // A per-iteration copy is needed because the C# `for` variable is shared across
            // iterations. Without it, every binder lambda would later read `i` at its final value,
            // `_questions.Count`, and index out of range.
            var idx = i;
            b.OpenElement(18, "div");
            b.AddAttribute(19, "style", "margin-top:12px;padding-top:12px;border-top:1px solid #eef2f0");
            b.OpenElement(20, "strong");
            b.AddContent(21, $"السؤال {idx + 1}");
            b.CloseElement();
            b.OpenElement(22, "textarea");
            b.AddAttribute(23, "rows", "3");
            b.AddAttribute(24, "style", "width:100%;margin-top:6px;padding:10px;border-radius:12px;border:1.5px solid #cfdcd6;font:inherit;font-weight:700");
            b.AddAttribute(25, "value", BindConverter.FormatValue(_questions[idx].Text));
            b.AddAttribute(26, "onchange", EventCallback.Factory.CreateBinder(this, (string v) => _questions[idx].Text = v, _questions[idx].Text));
            b.SetUpdatesAttributeName("value");
            b.CloseElement();
            b.OpenElement(27, "div");
            b.AddAttribute(28, "class", "minevo-field");
            b.AddAttribute(29, "style", "margin-top:8px");
            b.AddMarkupContent(30, "<label>الإجابة المتوقعة (للمعلم)</label>");
            b.OpenElement(31, "input");
            b.AddAttribute(32, "value", BindConverter.FormatValue(_questions[idx].Answer));
            b.AddAttribute(33, "onchange", EventCallback.Factory.CreateBinder(this, (string v) => _questions[idx].Answer = v, _questions[idx].Answer));
            b.SetUpdatesAttributeName("value");
            b.CloseElement();
            b.CloseElement();
            b.CloseElement();
        }

        AddButton(b, 34, "minevo-btn ghost", "margin-top:12px", _busy,
            EventCallback.Factory.Create<MouseEventArgs>(this, AddQuestion), "+ سؤال جديد");
        AddButton(b, 35, "minevo-btn", "margin-top:8px", _busy,
            EventCallback.Factory.Create<MouseEventArgs>(this, SaveEdits), "حفظ التعديلات");
        AddButton(b, 36, "minevo-btn ok", "margin-top:8px", _busy,
            EventCallback.Factory.Create<MouseEventArgs>(this, Approve), "اعتماد");
        // Passes null for disabled, so "regenerate" stays clickable even while a call is running.
        AddButton(b, 37, "minevo-btn ghost", "margin-top:8px", null,
            EventCallback.Factory.Create<MouseEventArgs>(this, Reset), "إعادة إنشاء");
        b.CloseElement();
    }

    private void AddSelectField(RenderTreeBuilder b, int seq, string label, string value, Action<string> setter,
        params (string Value, string Text)[] options)
    {
        b.OpenRegion(seq);
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "minevo-field");
        b.AddMarkupContent(2, $"<label>{label}</label>");
        b.OpenElement(3, "select");
        b.AddAttribute(4, "value", BindConverter.FormatValue(value));
        // The binder takes the current value and, for a select, writes the picked option's value
        // string into the caller's field through `setter`.
        b.AddAttribute(5, "onchange", EventCallback.Factory.CreateBinder(this, setter, value));
        b.SetUpdatesAttributeName("value");
        foreach (var (optionValue, text) in options)
        {
            b.OpenElement(6, "option");
            b.AddAttribute(7, "value", optionValue);
            b.AddContent(8, text);
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseElement();
        b.CloseRegion();
    }

    private void AddNumberField(RenderTreeBuilder b, int seq, string label, string min, string max, int value, Action<int> setter)
    {
        b.OpenRegion(seq);
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "minevo-field");
        b.AddMarkupContent(2, $"<label>{label}</label>");
        b.OpenElement(3, "input");
        b.AddAttribute(4, "type", "number");
        b.AddAttribute(5, "min", min);
        b.AddAttribute(6, "max", max);
        b.AddAttribute(7, "value", BindConverter.FormatValue(value, CultureInfo.InvariantCulture));
        // Formats and parses with the invariant culture, so the number input's text and the int
        // agree whatever the device's locale.
        b.AddAttribute(8, "onchange", EventCallback.Factory.CreateBinder(this, setter, value, CultureInfo.InvariantCulture));
        b.SetUpdatesAttributeName("value");
        b.CloseElement();
        b.CloseElement();
        b.CloseRegion();
    }

    /// <summary>
    /// `disabled` has three states. Null leaves the attribute out entirely, while true or false is
    /// passed to Blazor, which drops a false boolean attribute from the rendered element.
    /// </summary>
    private static void AddButton(RenderTreeBuilder b, int seq, string cssClass, string? style, bool? disabled,
        EventCallback<MouseEventArgs> onClick, string text)
    {
        b.OpenRegion(seq);
        b.OpenElement(0, "button");
        b.AddAttribute(1, "class", cssClass);
        if (style is not null) b.AddAttribute(2, "style", style);
        if (disabled.HasValue) b.AddAttribute(3, "disabled", disabled.Value);
        b.AddAttribute(4, "onclick", onClick);
        b.AddContent(5, text);
        b.CloseElement();
        b.CloseRegion();
    }

    /// <summary>
    /// Renders nothing for null or empty text, so clearing `_error` or `_msg` removes its notice on
    /// the next render.
    /// </summary>
    private static void AddNotice(RenderTreeBuilder b, int seq, string cssClass, string? text)
    {
        if (string.IsNullOrEmpty(text)) return;
        b.OpenRegion(seq);
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", cssClass);
        b.AddContent(2, text);
        b.CloseElement();
        b.CloseRegion();
    }

    /// <summary>
    /// Replaces all editable state with the server's copy, so any unsaved local edits are
    /// discarded. Null title, instructions, text and answer become "", a blank type becomes "Open",
    /// and a null difficulty becomes "Medium". Setting `_draft` switches the page to the editor.
    /// </summary>
    private void BindDraft(ActivityDraftDto d)
    {
        _draft = d;
        _title = d.Title ?? "";
        _instr = d.Instructions ?? "";
        _questions = (d.Questions ?? new()).Select(q => new EditableQuestion
        {
            Id = q.Id,
            Type = string.IsNullOrWhiteSpace(q.Type) ? "Open" : q.Type,
            Text = q.Text ?? "",
            Answer = q.ExpectedAnswer ?? "",
            Difficulty = q.Difficulty ?? "Medium",
        }).ToList();
    }

    /// <summary>يوضّح سبب الخطأ بالعربية: 401 = انتهت الجلسة، تعذّر الاتصال، وإلا نص الخطأ.</summary>
    private static string Friendly(Exception ex)
    {
        // The HTTP status code is checked first. A 401 is also recognised when it appears only in
        // the message text, as "401" anywhere or "Unauthorized" in any case.
        if (ex is HttpRequestException hre && hre.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            return "انتهت الجلسة — سجّل الدخول مجدداً";
        var m = ex.Message ?? "";
        if (m.Contains("401") || m.Contains("Unauthorized", StringComparison.OrdinalIgnoreCase))
            return "انتهت الجلسة — سجّل الدخول مجدداً";
        // A message starting with "net_http" is treated as a connection failure. Any other message
        // is shown as it is, and an empty message gives an empty notice, which AddNotice hides.
        if (m.StartsWith("net_http", StringComparison.OrdinalIgnoreCase))
            return "تعذّر الاتصال بالسيرفر";
        return m;
    }

    /// <summary>
    /// Only an id that parses as a Guid reaches the API. The returned draft is bound, which swaps
    /// the form for the editor.
    /// </summary>
    private async Task Generate()
    {
        if (!Guid.TryParse(_lessonId, out var lid)) { _error = "اختر درساً"; return; }
        _busy = true; _error = null;
        try
        {
            // Sends the selected lesson, type, difficulty, question count and minutes, plus the
            // class loaded during initialisation.
            var d = await Api.GenerateTeacherActivityAsync(lid, _type, _diff, _count, _mins, ClassCtx.ClassId);
            BindDraft(d);
            _msg = "مسودة جاهزة — عدّل الأسئلة ثم احفظ واعتمد";
        }
        catch (Exception ex) { _error = Friendly(ex); }
        finally { _busy = false; }
    }

    private void AddQuestion()
    {
        // The new question gets its own id right away, so it stays distinct from the others. It
        // exists only locally until SaveEdits sends it.
        _questions.Add(new EditableQuestion { Id = Guid.NewGuid(), Type = "Open", Text = "", Answer = "", Difficulty = "Medium" });
    }

    private async Task SaveEdits()
    {
        if (_draft is null) return;
        // Both notices are cleared first, so afterwards only this call's outcome is shown. Approve
        // depends on that when it checks `_error`.
        _busy = true; _error = _msg = null;
        try
        {
            // Any empty id is replaced with a new Guid before sending. Fields the editor does not
            // hold go out as null.
            var dtos = _questions.Select(q => new ActivityQuestionDto(
                q.Id == Guid.Empty ? Guid.NewGuid() : q.Id, q.Type, q.Text, null, q.Answer, null, null, q.Difficulty)).ToList();
            // The server's reply is bound back. Ids, text and defaults on screen therefore follow
            // what was stored, not what was typed.
            var d = await Api.UpdateTeacherActivityAsync(_draft.Id, _title, _instr, dtos);
            BindDraft(d);
            _msg = "تم حفظ التعديلات";
        }
        catch (Exception ex) { _error = Friendly(ex); }
        finally { _busy = false; }
    }

    private async Task Approve()
    {
        if (_draft is null) return;
        // SaveEdits puts its own failures in _error and never throws, so control always comes back
        // here. Saving first sends the teacher's latest edits to the server before approval; a
        // failed save stops here with its error, so the older server copy is not approved.
        await SaveEdits();                      // اعتماد مسودة محفوظة المعلم
        if (_draft is null || _error is not null) return;
        // SaveEdits' finally has already cleared `_busy`, so it is set again to keep the buttons
        // disabled during approval.
        _busy = true; _error = null;
        try
        {
            // Approval acts on the draft id only. The content approved is the copy just saved
            // above.
            var d = await Api.ApproveTeacherActivityAsync(_draft.Id);
            BindDraft(d);
            _msg = "تم الاعتماد";
        }
        catch (Exception ex) { _error = Friendly(ex); }
        finally { _busy = false; }
    }

    /// <summary>
    /// Clearing `_draft` returns the page to the generation form. The lesson, type, difficulty,
    /// count and minutes stay as they were, and so does any `_error`. The title and instructions
    /// are overwritten by the next BindDraft.
    /// </summary>
    private void Reset()
    {
        _draft = null; _questions = new(); _msg = null;
    }
}
