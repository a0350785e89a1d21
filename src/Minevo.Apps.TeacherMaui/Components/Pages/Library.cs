/*
 * Renders a teacher's curriculum library page where the user drills from grade to subject to
 * content kind and then to a paged file list, or runs a text search that replaces the browse view.
 * The page can open a file in a viewer, assign it to the selected class, or assign it and send a
 * notebook message to one student's parent through a picker modal. Private fields hold the whole
 * navigation and paging state. BuildRenderTree picks one view from which of these fields are set,
 * and each handler changes the fields before Blazor re-renders. Initialization checks for a token,
 * loads the class context, then the scope and tree, and then applies the grade filter, which can
 * auto-open levels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Minevo.Apps.ApiClient;
using Minevo.Apps.TeacherMaui.Services;
using Minevo.Apps.SharedUi;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace Minevo.Apps.TeacherMaui.Components.Pages;

/// <summary>مكتبة الدروس: مستوى → مادة → نوع → ملفات، مع البحث والإرسال للقسم أو لولي التلميذ.</summary>
[Route("/library")]
[Route("/classes/lesson")]
public class Library : ComponentBase
{
    /// <summary>
    /// When this query value is non-blank at startup, it is copied into the search box and searched
    /// as free text. A one-character value therefore only produces the "at least two letters"
    /// error.
    /// </summary>
    [SupplyParameterFromQuery(Name = "subject")] public string? Subject { get; set; }
    [Inject] private IJSRuntime Js { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private SelectedClassContext ClassCtx { get; set; } = default!;
    [Inject] private ITokenStore Tokens { get; set; } = default!;
    [Inject] private MinevoApiClient Api { get; set; } = default!;

    /// <summary>
    /// Set for the length of each API call. While true it shows the loading line, disables the
    /// modal's send button and holds back the empty-scope card.
    /// </summary>
    private bool _busy;
    private string? _error;
    /// <summary>
    /// When Empty is true, the search box is hidden and SummaryAr replaces every other view. While
    /// the scope is still null the search box is shown.
    /// </summary>
    private TeacherLibraryScopeDto? _scope;
    private CurriculumBrowseTreeDto? _tree;
    private List<CurriculumBrowseGradeDto> _grades = new();
    private List<CurriculumBrowseSubjectDto> _subjects = new();
    private List<CurriculumBrowseKindCountDto> _kinds = new();
    /// <summary>
    /// The chosen grade, subject and kind form the browse path. Which of them are null decides
    /// whether grades, subjects, kinds or files are listed.
    /// </summary>
    private int? _grade;
    private CurriculumBrowseSubjectDto? _subject;
    private string? _kind;
    /// <summary>
    /// Shared by search results and the per-kind file list. _total is the server's total count from
    /// the latest response and drives the "show more" button.
    /// </summary>
    private List<CurriculumBrowseItemDto> _items = new();
    private int _total;
    private string _query = "";
    /// <summary>
    /// The trimmed text that was actually searched, kept apart from the text-box binding _query.
    /// While it is non-blank the results view wins over browsing, and LoadMore and Back act on the
    /// search.
    /// </summary>
    private string? _activeQuery;
    private string? _ok;
    /// <summary>
    /// While false and the class has an effective grade level, only that grade is listed, and Back
    /// from inside it leaves the page.
    /// </summary>
    private bool _showAllGrades;
    /// <summary>
    /// Parent-picker modal state: whether it is open, the item being sent, the selected student id
    /// as a string (empty means none) and the students offered.
    /// </summary>
    private bool _pickOpen;
    private CurriculumBrowseItemDto? _pickItem;
    private string _pickStudentId = "";
    private List<StudentDto> _pickStudents = new();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "minevo-page");

        builder.OpenElement(2, "button");
        builder.AddAttribute(3, "class", "minevo-btn ghost sm");
        builder.AddAttribute(4, "style", "margin-bottom:12px");
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Back));
        builder.AddMarkupContent(6, "رجوع");
        builder.CloseElement();
        builder.AddMarkupContent(7, "\n    ");
        builder.AddMarkupContent(8, "<h1 class=\"minevo-hello\">مكتبة الدروس</h1>\n    ");

        builder.OpenElement(9, "p");
        builder.AddAttribute(10, "class", "minevo-sub");
        builder.AddContent(11, ClassCtx.ClassName ?? "اختر قسماً");
        builder.AddMarkupContent(12, " — ");
        builder.AddContent(13, ClassGradeHint());
        builder.CloseElement();

        // Uses != true so the box also shows before the scope has loaded.
        if (_scope?.Empty != true)
        {
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "minevo-card");
            builder.AddAttribute(16, "style", "display:flex;gap:8px;align-items:center");
            builder.OpenElement(17, "input");
            builder.AddAttribute(18, "class", "minevo-input");
            builder.AddAttribute(19, "style", "flex:1");
            builder.AddAttribute(20, "placeholder", "ابحث عن درس أو ملف...");
            builder.AddAttribute(21, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnSearchKey));
            builder.AddAttribute(22, "value", BindConverter.FormatValue(_query));
            // The binder writes _query on every input event. Pressing Enter does not change the
            // text, so OnSearchKey already sees the typed query.
            builder.AddAttribute(23, "oninput", EventCallback.Factory.CreateBinder(this, __value => _query = __value, _query));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(24, "\n            ");
            builder.OpenElement(25, "button");
            builder.AddAttribute(26, "class", "minevo-btn");
            builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RunSearch));
            builder.AddMarkupContent(28, "بحث");
            builder.CloseElement();
            builder.CloseElement();
        }

        if (!string.IsNullOrEmpty(_ok))
        {
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "minevo-ok");
            builder.AddContent(31, _ok);
            builder.CloseElement();
        }

        if (!string.IsNullOrEmpty(_error))
        {
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "minevo-err");
            builder.AddContent(34, _error);
            builder.CloseElement();
        }

        if (_busy)
            builder.AddMarkupContent(35, "<div class=\"minevo-empty\">جاري التحميل...</div>");

        // Empty being true implies _scope is non-null, which is what the ! below relies on. The
        // card waits until loading has finished.
        if ((_scope?.Empty ?? false) && !_busy)
        {
            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "minevo-card");
            builder.OpenElement(38, "p");
            builder.AddAttribute(39, "class", "hint");
            builder.AddContent(40, _scope!.SummaryAr);
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (!string.IsNullOrWhiteSpace(_activeQuery))
        {
            builder.OpenElement(41, "div");
            builder.AddAttribute(42, "class", "minevo-card");
            builder.OpenElement(43, "h2");
            builder.AddMarkupContent(44, "نتائج «");
            builder.AddContent(45, _activeQuery);
            builder.AddMarkupContent(46, "»");
            builder.CloseElement();
            foreach (var it in _items)
            {
                // Each row gets its own region so RenderItem can reuse sequence numbers from 0
                // without clashing with this method's numbers.
                builder.OpenRegion(47);
                RenderItem(builder, it, $"{it.SubjectNameAr} · {GradeLabel(it.GradeLevel)}");
                builder.CloseRegion();
            }
            if (_items.Count == 0 && !_busy)
                builder.AddMarkupContent(48, "<p class=\"hint\">لا نتائج</p>");
            // Example: total 45 with 20 loaded shows the button, and LoadMore then asks for skip
            // 20.
            if (_items.Count < _total)
            {
                builder.OpenElement(49, "button");
                builder.AddAttribute(50, "class", "minevo-btn");
                builder.AddAttribute(51, "style", "margin-top:10px");
                builder.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadMore));
                builder.AddMarkupContent(53, "عرض المزيد");
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else if (_kind == null && _items.Count == 0)
        {
            builder.OpenElement(54, "div");
            builder.AddAttribute(55, "class", "minevo-card");
            if (_grade == null)
            {
                builder.AddMarkupContent(56, "<h2>المستويات</h2>\n                ");
                builder.AddMarkupContent(57, "<p class=\"hint\">تظهر فقط سنة القسم الذي اخترته. التحضيري لا يظهر داخل السنة الأولى.</p>");
                foreach (var g in _grades)
                {
                    builder.OpenRegion(58);
                    RenderRow(builder, GradeLabel(g.GradeLevel), g.Count,
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenGrade(g)));
                    builder.CloseRegion();
                }
                if (_grades.Count == 0)
                    builder.AddMarkupContent(59, "<p class=\"hint\">لا ملفات لمستوى هذا القسم</p>");
            }
            else if (_subject == null)
            {
                builder.OpenElement(60, "h2");
                builder.AddContent(61, GradeLabel(_grade.Value));
                builder.CloseElement();
                foreach (var s in _subjects)
                {
                    builder.OpenRegion(62);
                    RenderRow(builder, s.NameAr, s.Count,
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenSubject(s)));
                    builder.CloseRegion();
                }
            }
            else
            {
                builder.OpenElement(63, "h2");
                builder.AddContent(64, _subject.NameAr);
                builder.CloseElement();
                foreach (var k in _kinds)
                {
                    builder.OpenRegion(65);
                    RenderRow(builder, KindLabel(k.Kind), k.Count,
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenKind(k)));
                    builder.CloseRegion();
                }
            }
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(66, "div");
            builder.AddAttribute(67, "class", "minevo-card");
            builder.OpenElement(68, "h2");
            builder.AddContent(69, KindLabel(_kind!));
            builder.CloseElement();
            foreach (var it in _items)
            {
                builder.OpenRegion(70);
                RenderItem(builder, it, it.OriginalFileName ?? it.SubjectNameAr);
                builder.CloseRegion();
            }
            if (_items.Count < _total)
            {
                builder.OpenElement(71, "button");
                builder.AddAttribute(72, "class", "minevo-btn");
                builder.AddAttribute(73, "style", "margin-top:10px");
                builder.AddAttribute(74, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadMore));
                builder.AddMarkupContent(75, "عرض المزيد");
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.CloseElement();

        // Drawn after the page div closes, so the modal is a sibling of the page content.
        if (_pickOpen)
        {
            builder.OpenElement(76, "div");
            builder.AddAttribute(77, "class", "minevo-modal open");
            builder.OpenElement(78, "div");
            builder.AddAttribute(79, "class", "minevo-modal-body");
            builder.AddMarkupContent(80, "<h2 style=\"margin:0 0 10px\">أرسل لولي تلميذ</h2>\n            ");
            builder.OpenElement(81, "p");
            builder.AddAttribute(82, "class", "hint");
            builder.AddContent(83, _pickItem?.TitleAr);
            builder.CloseElement();
            builder.AddMarkupContent(84, "\n            ");
            builder.OpenElement(85, "div");
            builder.AddAttribute(86, "class", "minevo-field");
            builder.AddMarkupContent(87, "<label>ولي التلميذ</label>\n                ");
            builder.OpenElement(88, "select");
            builder.AddAttribute(89, "value", BindConverter.FormatValue(_pickStudentId));
            builder.AddAttribute(90, "onchange", EventCallback.Factory.CreateBinder(this, __value => _pickStudentId = __value, _pickStudentId));
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(91, "option");
            // The empty-value option makes Guid.TryParse fail in SendToParent, which then reports
            // that a parent must be chosen.
            builder.AddAttribute(92, "value");
            builder.AddMarkupContent(93, "— اختر —");
            builder.CloseElement();
            foreach (var c in _pickStudents)
            {
                builder.OpenElement(94, "option");
                builder.AddAttribute(95, "value", c.Id);
                builder.AddMarkupContent(96, "ولي ");
                builder.AddContent(97, c.FirstName);
                builder.AddContent(98, " ");
                builder.AddContent(99, c.LastName);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(100, "\n            ");
            builder.OpenElement(101, "button");
            builder.AddAttribute(102, "type", "button");
            builder.AddAttribute(103, "class", "minevo-btn");
            // Disabled while a call is running so a second click cannot send twice.
            builder.AddAttribute(104, "disabled", _busy);
            builder.AddAttribute(105, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SendToParent));
            builder.AddMarkupContent(106, "إرسال");
            builder.CloseElement();
            builder.AddMarkupContent(107, "\n            ");
            builder.OpenElement(108, "button");
            builder.AddAttribute(109, "type", "button");
            builder.AddAttribute(110, "class", "minevo-btn ghost");
            builder.AddAttribute(111, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _pickOpen = false));
            builder.AddMarkupContent(112, "إلغاء");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Draws one clickable row with a title and a count followed by a files suffix. It is shared by
    /// the grade, subject and kind lists, and the caller supplies the click callback.
    /// </summary>
    private void RenderRow(RenderTreeBuilder builder, string? title, object count, EventCallback<MouseEventArgs> onClick)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "minevo-row");
        builder.AddAttribute(2, "style", "cursor:pointer");
        builder.AddAttribute(3, "onclick", onClick);
        builder.OpenElement(4, "div");
        builder.OpenElement(5, "strong");
        builder.AddContent(6, title);
        builder.CloseElement();
        builder.AddMarkupContent(7, "\n                            ");
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "minevo-sub");
        builder.AddContent(10, count);
        builder.AddMarkupContent(11, " ملف");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(12, "\n                        ");
        builder.AddMarkupContent(13, "<span>←</span>");
        builder.CloseElement();
    }

    /// <summary>
    /// Draws one file with its tidied title, a caller-chosen sub-line and three actions (read, send
    /// to class, send to parent). Each lambda captures this item.
    /// </summary>
    private void RenderItem(RenderTreeBuilder builder, CurriculumBrowseItemDto it, string? subLine)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "lib-item");
        builder.OpenElement(2, "div");
        builder.OpenElement(3, "strong");
        builder.AddContent(4, Tidy(it.TitleAr));
        builder.CloseElement();
        builder.AddMarkupContent(5, "\n                        ");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "minevo-sub");
        builder.AddContent(8, subLine);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(9, "\n                    ");
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "lib-actions");

        builder.OpenElement(12, "button");
        builder.AddAttribute(13, "type", "button");
        builder.AddAttribute(14, "class", "minevo-btn sm");
        builder.AddAttribute(15, "style", "width:auto");
        builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenItem(it)));
        builder.AddMarkupContent(17, "اقرأ");
        builder.CloseElement();
        builder.AddMarkupContent(18, "\n                        ");

        builder.OpenElement(19, "button");
        builder.AddAttribute(20, "type", "button");
        builder.AddAttribute(21, "class", "minevo-btn ghost sm");
        builder.AddAttribute(22, "style", "width:auto");
        builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AssignToClass(it)));
        builder.AddMarkupContent(24, "أرسل للقسم");
        builder.CloseElement();
        builder.AddMarkupContent(25, "\n                        ");

        builder.OpenElement(26, "button");
        builder.AddAttribute(27, "type", "button");
        builder.AddAttribute(28, "class", "minevo-btn ghost sm");
        builder.AddAttribute(29, "style", "width:auto");
        builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenParentPick(it)));
        builder.AddMarkupContent(31, "أرسل لولي");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Without a token it redirects to login and loads nothing. ClassCtx.Load runs before LoadTree
    /// because ApplyGradeFilter reads the class's effective grade level.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        var tok = await Tokens.GetAccessTokenAsync();
        if (string.IsNullOrEmpty(tok))
        {
            Nav.NavigateTo("/login");
            return;
        }
        ClassCtx.Load();
        await LoadTree();
        if (!string.IsNullOrWhiteSpace(Subject)) { _query = Subject; await RunSearch(); }
    }

    private async Task LoadTree()
    {
        _busy = true;
        _error = null;
        try
        {
            // The two calls run one after the other. If the scope call throws, the tree is not
            // fetched, the grade filter is not applied and only the error is shown.
            _scope = await Api.GetTeacherLibraryScopeAsync();
            _tree = await Api.GetTeacherLibraryBrowseTreeAsync();
            ApplyGradeFilter();
        }
        catch (Exception ex) { _error = ex.Message; }
        finally { _busy = false; }
    }

    /// <summary>
    /// Clears subject, kind and items so no earlier listing stays visible. A grade with exactly one
    /// subject opens it at once, so a single-grade tree lands directly on that subject's kind list.
    /// </summary>
    private void OpenGrade(CurriculumBrowseGradeDto g)
    {
        _grade = g.GradeLevel;
        _subjects = g.Subjects ?? new();
        // دروس المستوى تبقى على تنقلات أدناه (مادة / نوع) — لا عرض تلقائي
        _subject = null;
        _kind = null;
        _items = new();
        if (_subjects.Count == 1)
            OpenSubject(_subjects[0]);
    }

    /// <summary>
    /// Only sets the path. Files load when a kind is chosen, not here.
    /// </summary>
    private void OpenSubject(CurriculumBrowseSubjectDto s)
    {
        _subject = s;
        _kinds = s.Kinds ?? new();
        _kind = null;
        _items = new();
    }

    /// <summary>
    /// _total is reset before loading so a stale total from an earlier list cannot show "show more"
    /// if the request fails.
    /// </summary>
    private async Task OpenKind(CurriculumBrowseKindCountDto k)
    {
        _kind = k.Kind;
        _items = new();
        _total = 0;
        await LoadItems(false);
    }

    /// <summary>
    /// Pages whichever list is on screen: search results while a query is active, otherwise the
    /// current kind's files.
    /// </summary>
    private async Task LoadMore()
    {
        if (!string.IsNullOrWhiteSpace(_activeQuery))
            await LoadSearch(loadMore: true);
        else
            await LoadItems(loadMore: true);
    }

    private async Task OnSearchKey(KeyboardEventArgs e)
    {
        if (e.Key == "Enter") await RunSearch();
    }

    /// <summary>
    /// Example: "  a " trims to "a", which sets the error and keeps the current results. An
    /// all-space query also clears the active query and items, which returns to browsing. A valid
    /// query clears _kind so that leaving the results falls back to the subject's kind list.
    /// </summary>
    private async Task RunSearch()
    {
        var q = _query.Trim();
        if (q.Length < 2)
        {
            _error = "اكتب حرفين على الأقل";
            if (q.Length == 0)
            {
                _activeQuery = null;
                _items = new();
            }
            return;
        }

        _activeQuery = q;
        _kind = null;
        _items = new();
        await LoadSearch(loadMore: false);
    }

    /// <summary>
    /// The search is limited to the class's effective grade level, which may be null. A null
    /// response yields zero total and an empty list. The first page replaces _items and later pages
    /// append to it.
    /// </summary>
    private async Task LoadSearch(bool loadMore)
    {
        if (string.IsNullOrWhiteSpace(_activeQuery))
            return;
        _busy = true;
        _error = null;
        try
        {
            // The offset is the number of items already held. Example: 20 shown means the next
            // page starts at 20.
            var skip = loadMore ? _items.Count : 0;
            var r = await Api.SearchTeacherLibraryAsync(
                _activeQuery!,
                gradeLevel: ClassCtx.EffectiveGradeLevel,
                skip: skip);
            _total = r?.Total ?? 0;
            var more = r?.Items ?? new List<CurriculumBrowseItemDto>();
            if (loadMore)
                _items.AddRange(more);
            else
                _items = more;
        }
        catch (Exception ex) { _error = ex.Message; }
        finally { _busy = false; }
    }

    /// <summary>
    /// Needs the full grade, subject and kind path and quietly does nothing otherwise. The subject
    /// is sent by its Code, and paging works as in LoadSearch.
    /// </summary>
    private async Task LoadItems(bool loadMore)
    {
        if (_grade == null || _subject == null || string.IsNullOrEmpty(_kind)) return;
        _busy = true;
        _error = null;
        try
        {
            var skip = loadMore ? _items.Count : 0;
            var r = await Api.GetTeacherLibraryBrowseItemsAsync(_grade.Value, _subject.Code, _kind!, skip: skip);
            _total = r?.Total ?? 0;
            var more = r?.Items ?? new List<CurriculumBrowseItemDto>();
            if (loadMore) _items.AddRange(more);
            else _items = more;
        }
        catch (Exception ex) { _error = ex.Message; }
        finally { _busy = false; }
    }

    /// <summary>
    /// Items without a MediaId report "no attached file". The file name comes from the server name,
    /// then the original name, then the title, then a default PDF name.
    /// </summary>
    private async Task OpenItem(CurriculumBrowseItemDto it)
    {
        if (it.MediaId is not { } mediaId) { _error = "لا ملف مرفق"; return; }
        _busy = true; _error = null;
        try
        {
            var (bytes, mime, serverFileName) = await Api.GetCurriculumMediaAsync(mediaId);
            var name = serverFileName ?? it.OriginalFileName ?? it.TitleAr ?? "مستند.pdf";
            // Example: the name "x.pdf" with "application/octet-stream" becomes "application/pdf".
            // For a non-PDF name the server's value is kept, and a null value then falls back to
            // PDF below.
            if (string.IsNullOrWhiteSpace(mime) || mime.Contains("octet-stream", StringComparison.OrdinalIgnoreCase))
                mime = name.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase) ? "application/pdf" : mime;
            await MediaViewerJs.OpenAsync(Js, bytes, name, mime ?? "application/pdf");
        }
        catch (Exception ex) { _error = ex.Message; }
        finally { _busy = false; }
    }

    /// <summary>
    /// Unwinds one step per click in priority order: active search, then kind, then subject, then
    /// grade, and finally home. Clearing the subject shows the subject list even when that subject
    /// was opened automatically.
    /// </summary>
    private void Back()
    {
        if (!string.IsNullOrWhiteSpace(_activeQuery))
        {
            _activeQuery = null;
            _query = "";
            _items = new();
            return;
        }
        if (_kind != null) { _kind = null; _items = new(); return; }
        if (_subject != null) { _subject = null; return; }
        if (_grade != null)
        {
            // من المنخل مع سنة القسم: لا يعود إلى كل المستويات
            if (!_showAllGrades && ClassCtx.EffectiveGradeLevel != null)
            {
                Nav.NavigateTo("/");
                return;
            }
            _grade = null;
            return;
        }
        Nav.NavigateTo("/");
    }

    /// <summary>
    /// Requires a selected class. The returned already flag only picks which confirmation text is
    /// shown. _ok is cleared first so an earlier message does not linger.
    /// </summary>
    private async Task AssignToClass(CurriculumBrowseItemDto it)
    {
        if (!ClassCtx.HasClass)
        {
            _error = "اختر قسماً أولاً من «تبديل القسم»";
            return;
        }

        _busy = true;
        _error = null;
        _ok = null;
        try
        {
            var (_, already) = await Api.AssignLibraryToClassAsync(
                ClassCtx.ClassId!.Value, it.LessonId, it.ContentId);
            _ok = already
                ? $"سبق إرسال هذا الملف إلى «{ClassCtx.ClassName}»"
                : $"تم إرسال المحتوى إلى «{ClassCtx.ClassName}» — يظهر لأولياء القسم في مكتبتهم";
        }
        catch (Exception ex) { _error = ex.Message; }
        finally { _busy = false; }
    }

    /// <summary>
    /// Lists students whose class matches the selected class or who have no class, and falls back
    /// to every student when none match. The modal opens only after the list has loaded, so on an
    /// error it stays closed. The previous selection is reset.
    /// </summary>
    private async Task OpenParentPick(CurriculumBrowseItemDto it)
    {
        if (!ClassCtx.HasClass)
        {
            _error = "اختر قسماً أولاً";
            return;
        }

        _pickItem = it;
        _pickStudentId = "";
        _busy = true;
        _error = null;
        try
        {
            var all = await Api.GetStudentsAsync() ?? new List<StudentDto>();
            _pickStudents = all
                .Where(s => s.ClassRoomId == ClassCtx.ClassId || s.ClassRoomId == null)
                .ToList();
            if (_pickStudents.Count == 0) _pickStudents = all;
            _pickOpen = true;
        }
        catch (Exception ex) { _error = ex.Message; }
        finally { _busy = false; }
    }

    /// <summary>
    /// Needs a picked item and a parseable student id. The item is first assigned to the selected
    /// class, with any already-assigned result ignored, and then a notebook message with the tidied
    /// title goes to that student. If the assignment throws, no message is sent and the modal stays
    /// open. Success closes the modal.
    /// </summary>
    private async Task SendToParent()
    {
        if (_pickItem == null || !Guid.TryParse(_pickStudentId, out var sid))
        {
            _error = "اختر ولي التلميذ";
            return;
        }

        _busy = true;
        _error = null;
        _ok = null;
        try
        {
            // أولاً للقسم ثم تنبيه للولي
            if (ClassCtx.HasClass)
                await Api.AssignLibraryToClassAsync(
                    ClassCtx.ClassId!.Value, _pickItem.LessonId, _pickItem.ContentId);

            var title = Tidy(_pickItem.TitleAr);
            await Api.SendNotebookAsync(
                sid,
                "ملف من المكتبة",
                $"تم إرسال الملف «{title}» إلى مكتبتكم. افتحوا مكتبة التعلم لقراءته.",
                asAnnouncement: false);

            // The name is looked up in the picker list and falls back to a generic word when the
            // student is not found.
            var target = _pickStudents.FirstOrDefault(s => s.Id == sid);
            _ok = "أُرسل إلى ولي " + (target == null ? "التلميذ" : $"{target.FirstName} {target.LastName}");
            _pickOpen = false;
        }
        catch (Exception ex) { _error = ex.Message; }
        finally { _busy = false; }
    }

    /// <summary>إظهار سنة القسم المفعّلة فقط.</summary>
    private void ApplyGradeFilter()
    {
        // Example: the class grade is 3 and the tree has grades 0 to 5, so only grade 3 remains
        // and is opened automatically. If grade 3 is missing from the tree the list is empty and
        // the "no files" hint shows. Without a class grade, all grades are listed and auto-open
        // happens only when there is just one.
        var all = _tree?.Grades ?? new List<CurriculumBrowseGradeDto>();
        var active = ClassCtx.EffectiveGradeLevel;
        if (!_showAllGrades && active != null)
            _grades = all.Where(x => x.GradeLevel == active.Value).ToList();
        else
            _grades = all;
        if (_grades.Count == 1)
            OpenGrade(_grades[0]);
    }

    /// <summary>
    /// Adds the grade name to the subtitle only when the class has an effective grade level.
    /// </summary>
    private string ClassGradeHint() =>
        ClassCtx.EffectiveGradeLevel is { } g
            ? $"ملفات {GradeLabel(g)} فقط — اقرأ PDF أو أرسله للقسم / ولي التلميذ"
            : "اقرأ PDF أو أرسله للقسم / ولي التلميذ";

    /// <summary>
    /// Grades 0 to 5 have fixed names. Any other value falls back to a generic label carrying the
    /// number, for example 6 gives "سنة 6".
    /// </summary>
    private static string GradeLabel(int g) => g switch
    {
        0 => "التحضيري",
        1 => "السنة الأولى",
        2 => "السنة الثانية",
        3 => "السنة الثالثة",
        4 => "السنة الرابعة",
        5 => "السنة الخامسة",
        _ => $"سنة {g}",
    };

    /// <summary>
    /// Known kind codes map to Arabic labels and unknown codes are shown unchanged. The ?? covers a
    /// null passed in despite the non-nullable type, as with _kind! in the render code.
    /// </summary>
    private static string KindLabel(string k) => k switch
    {
        "Lesson" => "دروس",
        "Explanation" => "شروح / مذكرات",
        "Exercise" => "تمارين",
        "Homework" => "واجبات",
        "Exam" => "اختبارات",
        "Assessment" => "تقويم",
        "Activity" => "أنشطة",
        "QA" => "أسئلة",
        "Attachment" => "مرفقات",
        _ => k ?? "محتوى",
    };

    /// <summary>
    /// Blank input gives a no-title placeholder. Otherwise it trims, strips trailing hyphens and
    /// trims again: " Lesson 1 - " becomes "Lesson 1".
    /// </summary>
    private static string Tidy(string? s)
    {
        if (string.IsNullOrWhiteSpace(s)) return "بدون عنوان";
        return s.Trim().TrimEnd('-').Trim();
    }
}
