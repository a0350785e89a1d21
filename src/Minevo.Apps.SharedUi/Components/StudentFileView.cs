/*
 * Shows one student's file: a header with photo or initials, name, grade and class, a stats strip,
 * and a tab bar of six tabs (bio, family, medical, files, QR, day), of which only the one named in
 * _tab renders. OnParametersSetAsync fills the private fields from MinevoApiClient, and
 * BuildRenderTree only reads them, so every section depends on that load having set _student. The
 * student lookup is the one required step. Photo, guardians, today's events and month attendance
 * are fetched after it, each guarded on its own, so a failure there blanks that part without
 * dropping the record. Tab buttons and the photo error handler only change local state, and the
 * optional staff button forwards to OnMessage.
 */
using Minevo.Apps.ApiClient;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Minevo.Apps.SharedUi.Components;

/// <summary>تحميل بيانات التلميذ من الخادم.</summary>
public class StudentFileView : ComponentBase
{
    /// <summary>
    /// Client for every server call in this component; the framework injects it when the component
    /// is created, so it is set before OnParametersSetAsync runs.
    /// </summary>
    [Inject] private MinevoApiClient Api { get; set; } = null!;
    /// <summary>
    /// A different id here triggers a full reload in OnParametersSetAsync; the same id with a
    /// loaded record does not.
    /// </summary>
    [Parameter] public Guid StudentId { get; set; }
    /// <summary>
    /// When true, the bio tab adds a button that raises OnMessage; nothing else in the rendering
    /// depends on it.
    /// </summary>
    [Parameter] public bool StaffMode { get; set; }
    /// <summary>
    /// Raised with no arguments by the staff button; what happens next is up to the parent.
    /// </summary>
    [Parameter] public EventCallback OnMessage { get; set; }

    /// <summary>
    /// These start empty rather than null so the bio and family tabs can read Count at any time;
    /// the load also replaces them with an empty list on failure.
    /// </summary>
    private List<GuardianDto> _guardians = new();
    private List<ChildDayEventDto> _today = new();
    /// <summary>
    /// Key of the visible tab, starting on bio; only the six tab buttons change it, each to one of
    /// the values tested by the if/else chain below.
    /// </summary>
    private string _tab = "bio";

    /// <summary>
    /// Each sequence number passed to the builder is a fixed constant tied to its position in the
    /// markup, which Blazor's diff uses to match old and new frames, so a new element needs its own
    /// unused number rather than a computed one. The numbers inside the foreach loops repeat on
    /// every iteration, so those rows are matched by position.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Until a student record is loaded only this placeholder renders. It shows the last load
        // error if there is one, otherwise the loading text. No section below runs while _student is
        // null.
        if (_student is null)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "minevo-empty");
            __builder.AddContent(2, _error ?? "جاري التحميل...");
            __builder.CloseElement();
            return;
        }

        // The header, stats strip and tab bar render for every tab; only the block after the tab
        // bar depends on _tab.
        __builder.OpenElement(3, "div");
        __builder.AddAttribute(4, "class", "sf-head");
        __builder.OpenElement(5, "div");
        __builder.AddAttribute(6, "class", "sf-av");
        // Any non-blank _photo, whether a data URL or a media URL from the load, becomes the image
        // source; null or blank falls back to the initials span.
        if (!string.IsNullOrWhiteSpace(_photo))
        {
            __builder.OpenElement(7, "img");
            __builder.AddAttribute(8, "src", _photo);
            __builder.AddAttribute(9, "alt", "");
            // If the browser cannot load the image, ClearPhoto nulls _photo and the re-render
            // after the callback swaps in the initials; the files tab uses the same handler, so
            // both places fall back together.
            __builder.AddAttribute(10, "onerror", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.ErrorEventArgs>(this, ClearPhoto));
            __builder.CloseElement();
        }
        else
        {
            __builder.OpenElement(11, "span");
            // _initials is set in OnParametersSetAsync as soon as the student is found, so it is
            // ready whenever this branch renders.
            __builder.AddContent(12, _initials);
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.AddMarkupContent(13, "\r\n        ");
        __builder.OpenElement(14, "div");
        __builder.OpenElement(15, "h1");
        __builder.AddAttribute(16, "class", "minevo-hello");
        __builder.AddAttribute(17, "style", "margin:0");
        __builder.AddContent(18, _student.FirstName);
        __builder.AddContent(19, " ");
        __builder.AddContent(20, _student.LastName);
        __builder.CloseElement();
        __builder.AddMarkupContent(21, "\r\n            ");
        __builder.OpenElement(22, "p");
        __builder.AddAttribute(23, "class", "minevo-sub");
        // GradeLabel gives a label for grades 0 through 5 and a dash for anything else.
        __builder.AddContent(24, GradeLabel(_student.GradeLevel));
        __builder.AddMarkupContent(25, " · ");
        // A student with no class gets a not-assigned text here but a dash in the stats strip
        // below.
        __builder.AddContent(26, _student.ClassName ?? "غير معيّن");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();

        __builder.OpenElement(27, "div");
        __builder.AddAttribute(28, "class", "sf-stats");
        __builder.OpenElement(29, "div");
        __builder.AddMarkupContent(30, "<label>الميلاد</label>");
        __builder.OpenElement(31, "b");
        // In a .NET custom format the '/' stands for the current culture's date separator, so the
        // output is day, month and four-digit year joined by that culture's separator.
        __builder.AddContent(32, _student.DateOfBirth.ToString("dd/MM/yyyy"));
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(33, "\r\n        ");
        __builder.OpenElement(34, "div");
        __builder.AddMarkupContent(35, "<label>الفوج</label>");
        __builder.OpenElement(36, "b");
        __builder.AddContent(37, _student.ClassName ?? "—");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(38, "\r\n        ");
        __builder.OpenElement(39, "div");
        __builder.AddMarkupContent(40, "<label>المستوى</label>");
        __builder.OpenElement(41, "b");
        __builder.AddContent(42, GradeLabel(_student.GradeLevel));
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(43, "\r\n        ");
        __builder.OpenElement(44, "div");
        __builder.AddMarkupContent(45, "<label>QR</label>");
        __builder.OpenElement(46, "b");
        __builder.AddAttribute(47, "style", "font-size:.78rem");
        // The QR code is only shown as text, small here and larger in the QR tab; this component
        // draws no image for it.
        __builder.AddContent(48, _student.QrCode);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();

        __builder.OpenElement(49, "div");
        __builder.AddAttribute(50, "class", "sf-tabs");
        __builder.OpenElement(51, "button");
        // On returns "on" only for the tab matching _tab, so exactly one button carries that class
        // at a time.
        __builder.AddAttribute(52, "class", On("bio"));
        // An EventCallback created with this component as receiver re-renders it after the handler
        // runs, so setting _tab is enough to switch sections; nothing is refetched.
        __builder.AddAttribute(53, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _tab = "bio"; }));
        __builder.AddMarkupContent(54, "السيرة");
        __builder.CloseElement();
        __builder.AddMarkupContent(55, "\r\n        ");
        __builder.OpenElement(56, "button");
        __builder.AddAttribute(57, "class", On("family"));
        __builder.AddAttribute(58, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _tab = "family"; }));
        __builder.AddMarkupContent(59, "العائلة");
        __builder.CloseElement();
        __builder.AddMarkupContent(60, "\r\n        ");
        __builder.OpenElement(61, "button");
        __builder.AddAttribute(62, "class", On("medical"));
        __builder.AddAttribute(63, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _tab = "medical"; }));
        __builder.AddMarkupContent(64, "طبي");
        __builder.CloseElement();
        __builder.AddMarkupContent(65, "\r\n        ");
        __builder.OpenElement(66, "button");
        __builder.AddAttribute(67, "class", On("files"));
        __builder.AddAttribute(68, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _tab = "files"; }));
        __builder.AddMarkupContent(69, "ملفات");
        __builder.CloseElement();
        __builder.AddMarkupContent(70, "\r\n        ");
        __builder.OpenElement(71, "button");
        __builder.AddAttribute(72, "class", On("qr"));
        __builder.AddAttribute(73, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _tab = "qr"; }));
        __builder.AddContent(74, "QR");
        __builder.CloseElement();
        __builder.AddMarkupContent(75, "\r\n        ");
        __builder.OpenElement(76, "button");
        __builder.AddAttribute(77, "class", On("day"));
        __builder.AddAttribute(78, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _tab = "day"; }));
        __builder.AddMarkupContent(79, "يوميات");
        __builder.CloseElement();
        __builder.CloseElement();

        // Only one branch of this chain renders per pass, chosen by _tab.
        if (_tab == "bio")
        {
            __builder.OpenElement(80, "div");
            __builder.AddAttribute(81, "class", "minevo-card");
            __builder.AddMarkupContent(82, "<h2>بيانات الطالب</h2>\r\n            ");
            __builder.OpenElement(83, "div");
            __builder.AddAttribute(84, "class", "minevo-list");
            __builder.OpenElement(85, "div");
            __builder.AddAttribute(86, "class", "row");
            __builder.AddMarkupContent(87, "<span>الاسم</span>");
            __builder.OpenElement(88, "strong");
            __builder.AddContent(89, _student.FirstName);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(90, "\r\n                ");
            __builder.OpenElement(91, "div");
            __builder.AddAttribute(92, "class", "row");
            __builder.AddMarkupContent(93, "<span>العائلة</span>");
            __builder.OpenElement(94, "strong");
            __builder.AddContent(95, _student.LastName);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(96, "\r\n                ");
            __builder.OpenElement(97, "div");
            __builder.AddAttribute(98, "class", "row");
            __builder.AddMarkupContent(99, "<span>المفضّل</span>");
            __builder.OpenElement(100, "strong");
            __builder.AddContent(101, _student.PreferredName ?? "—");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(102, "\r\n                ");
            __builder.OpenElement(103, "div");
            __builder.AddAttribute(104, "class", "row");
            __builder.AddMarkupContent(105, "<span>الجنس</span>");
            __builder.OpenElement(106, "strong");
            __builder.AddContent(107, _student.Gender ?? "—");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(108, "\r\n                ");
            __builder.OpenElement(109, "div");
            __builder.AddAttribute(110, "class", "row");
            __builder.AddMarkupContent(111, "<span>الهاتف للطوارئ</span>");
            __builder.OpenElement(112, "strong");
            __builder.AddContent(113, _student.EmergencyPhone ?? "—");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(114, "\r\n        ");
            __builder.OpenElement(115, "div");
            __builder.AddAttribute(116, "class", "minevo-card");
            __builder.AddMarkupContent(117, "<h2>يوم الطفل — اليوم</h2>");
            // _today holds events for the machine's current local date only; an empty list,
            // including one left by a failed fetch, shows the hint.
            if (_today.Count == 0)
            {
                __builder.AddMarkupContent(118, "<p class=\"hint\">لا أحداث لهذا اليوم بعد</p>");
            }
            else
            {
                __builder.OpenElement(119, "div");
                __builder.AddAttribute(120, "class", "minevo-timeline");
                // Events render in the order the API returned them; this code does not sort them.
                foreach (var ev in _today)
                {
                    __builder.OpenElement(121, "div");
                    __builder.AddAttribute(122, "class", "row");
                    __builder.OpenElement(123, "div");
                    __builder.AddAttribute(124, "class", "time");
                    // ToLocalTime converts to the time zone of the machine running the component
                    // before formatting as 24-hour hours and minutes, e.g. 14:05.
                    __builder.AddContent(125, ev.OccurredAt.ToLocalTime().ToString("HH:mm"));
                    __builder.CloseElement();
                    __builder.AddMarkupContent(126, "\r\n                            ");
                    __builder.OpenElement(127, "div");
                    __builder.AddAttribute(128, "class", "body");
                    __builder.OpenElement(129, "strong");
                    __builder.AddContent(130, ev.Title);
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            __builder.CloseElement();
            // The message button sits below both cards and appears only in the bio tab.
            if (StaffMode)
            {
                __builder.OpenElement(131, "button");
                __builder.AddAttribute(132, "class", "minevo-btn");
                __builder.AddAttribute(133, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoMsg));
                __builder.AddMarkupContent(134, "رسالة للولي");
                __builder.CloseElement();
            }
        }
        else if (_tab == "family")
        {
            __builder.OpenElement(135, "div");
            __builder.AddAttribute(136, "class", "minevo-card");
            __builder.AddMarkupContent(137, "<h2>العائلة</h2>");
            // An empty list covers both no linked guardians and a failed guardian fetch; the two
            // look the same here.
            if (_guardians.Count == 0)
            {
                __builder.AddMarkupContent(138, "<div class=\"minevo-empty\" style=\"padding:12px\">لا أولياء مرتبطون</div>");
            }
            else
            {
                foreach (var g in _guardians)
                {
                    __builder.OpenElement(139, "div");
                    __builder.AddAttribute(140, "class", "minevo-row");
                    __builder.OpenElement(141, "div");
                    __builder.OpenElement(142, "strong");
                    __builder.AddContent(143, g.FirstName);
                    __builder.AddContent(144, " ");
                    __builder.AddContent(145, g.LastName);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(146, "\r\n                            ");
                    __builder.OpenElement(147, "div");
                    __builder.AddAttribute(148, "class", "minevo-sub");
                    // A guardian without a phone shows a dash.
                    __builder.AddContent(149, g.Phone ?? "—");
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
            }
            __builder.CloseElement();
        }
        else if (_tab == "medical")
        {
            __builder.OpenElement(150, "div");
            __builder.AddAttribute(151, "class", "minevo-card");
            __builder.AddMarkupContent(152, "<h2>الملف الطبي</h2>\r\n            ");
            __builder.OpenElement(153, "div");
            __builder.AddAttribute(154, "class", "minevo-list");
            __builder.OpenElement(155, "div");
            __builder.AddAttribute(156, "class", "row");
            __builder.AddMarkupContent(157, "<span>حساسية</span>");
            __builder.OpenElement(158, "strong");
            __builder.AddContent(159, _student.Allergies ?? "—");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(160, "\r\n                ");
            __builder.OpenElement(161, "div");
            __builder.AddAttribute(162, "class", "row");
            __builder.AddMarkupContent(163, "<span>ملاحظات</span>");
            __builder.OpenElement(164, "strong");
            // Missing notes show a none text instead of the dash used for the other empty fields.
            __builder.AddContent(165, _student.MedicalNotes ?? "لا توجد");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(166, "\r\n                ");
            __builder.OpenElement(167, "div");
            __builder.AddAttribute(168, "class", "row");
            __builder.AddMarkupContent(169, "<span>طوارئ</span>");
            __builder.OpenElement(170, "strong");
            // Same field as the emergency phone row in the bio tab.
            __builder.AddContent(171, _student.EmergencyPhone ?? "—");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
        else if (_tab == "files")
        {
            __builder.OpenElement(172, "div");
            __builder.AddAttribute(173, "class", "minevo-card");
            __builder.AddMarkupContent(174, "<h2>ملفات الطفل</h2>");
            // Same photo source and fallback rule as the header, at a larger fixed size.
            if (!string.IsNullOrWhiteSpace(_photo))
            {
                __builder.OpenElement(175, "img");
                __builder.AddAttribute(176, "src", _photo);
                __builder.AddAttribute(177, "alt", "");
                __builder.AddAttribute(178, "style", "width:160px;height:160px;border-radius:18px;object-fit:cover;background:#ccfbf1");
                __builder.AddAttribute(179, "onerror", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.ErrorEventArgs>(this, ClearPhoto));
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenElement(180, "div");
                __builder.AddAttribute(181, "style", "width:160px;height:160px;border-radius:18px;background:#ccfbf1;display:grid;place-items:center;font-weight:900;font-size:2rem");
                __builder.AddContent(182, _initials);
                __builder.CloseElement();
                __builder.AddMarkupContent(183, "\r\n                ");
                __builder.AddMarkupContent(184, "<p class=\"hint\">لا توجد صورة بعد — تظهر الأحرف الأولى حتى تُرفع صورة من الإدارة</p>");
            }
            // This note renders whether or not a photo exists.
            __builder.AddMarkupContent(185, "<p class=\"hint\" style=\"margin-top:10px\">الشهادات والمستندات الإضافية قريباً</p>");
            __builder.CloseElement();
        }
        else if (_tab == "qr")
        {
            __builder.OpenElement(186, "div");
            __builder.AddAttribute(187, "class", "minevo-card");
            __builder.AddAttribute(188, "style", "text-align:center");
            __builder.AddMarkupContent(189, "<h2>بطاقة QR</h2>\r\n            ");
            __builder.OpenElement(190, "code");
            __builder.AddAttribute(191, "style", "font-size:1.1rem;font-weight:900");
            __builder.AddContent(192, _student.QrCode);
            __builder.CloseElement();
            __builder.AddMarkupContent(193, "\r\n            ");
            __builder.AddMarkupContent(194, "<p class=\"hint\">رمز فريد للمسح عند الحضور والمطعم</p>");
            __builder.CloseElement();
        }
        else if (_tab == "day")
        {
            __builder.OpenElement(195, "div");
            __builder.AddAttribute(196, "class", "minevo-card");
            __builder.AddMarkupContent(197, "<h2>يوميات الحضور</h2>");
            // _month is null when the attendance fetch threw or returned null; both cases show the
            // no-data hint.
            if (_month is null)
            {
                __builder.AddMarkupContent(198, "<p class=\"hint\">لا بيانات لهذا الشهر</p>");
            }
            else
            {
                __builder.OpenElement(199, "div");
                __builder.AddAttribute(200, "class", "minevo-list");
                __builder.OpenElement(201, "div");
                __builder.AddAttribute(202, "class", "row");
                __builder.AddMarkupContent(203, "<span>نسبة الحضور</span>");
                __builder.OpenElement(204, "strong");
                // The "0" format rounds to a whole number, e.g. 87.6 displays as 88%.
                __builder.AddContent(205, _month.PresenceRate.ToString("0"));
                __builder.AddContent(206, "%");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(207, "\r\n                    ");
                __builder.OpenElement(208, "div");
                __builder.AddAttribute(209, "class", "row");
                __builder.AddMarkupContent(210, "<span>حاضر</span>");
                __builder.OpenElement(211, "strong");
                // Day counts are shown as returned; this code does not check them against the
                // rate.
                __builder.AddContent(212, _month.PresentDays);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(213, "\r\n                    ");
                __builder.OpenElement(214, "div");
                __builder.AddAttribute(215, "class", "row");
                __builder.AddMarkupContent(216, "<span>متأخر</span>");
                __builder.OpenElement(217, "strong");
                __builder.AddContent(218, _month.LateDays);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(219, "\r\n                    ");
                __builder.OpenElement(220, "div");
                __builder.AddAttribute(221, "class", "row");
                __builder.AddMarkupContent(222, "<span>غائب</span>");
                __builder.OpenElement(223, "strong");
                __builder.AddContent(224, _month.AbsentDays);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
    }

    /// <summary>
    /// Runs on first render and whenever the parent sets parameters. It finds the student by
    /// scanning the whole list from GetStudentsAsync, and a null list counts as empty, which leads
    /// to the not-found message. The later fetches run one after another, not in parallel, and the
    /// component renders again when this task completes.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // The same student id with a loaded record skips the reload. A failed or not-found load
        // leaves _student null, so the next parameter set tries again.
        if (_loaded == StudentId && _student is not null) return;
        // Recorded before fetching, so the guard above compares against the id last attempted.
        _loaded = StudentId;
        // Nulling _student first brings back the placeholder while the fetches below are pending.
        _student = null;
        try
        {
            var all = await Api.GetStudentsAsync() ?? new List<StudentDto>();
            _student = all.FirstOrDefault(x => x.Id == StudentId);
            // Returning here skips every later fetch, and the placeholder shows this message
            // because _student stays null.
            if (_student is null) { _error = "التلميذ غير موجود"; return; }
            // Takes the first char of each name and upper-cases the pair, e.g. names starting with
            // 's' and 'k' give "SK".
            _initials = (_student.FirstName.FirstOrDefault() +
                "" + _student.LastName.FirstOrDefault()).ToUpperInvariant();
                     // Cleared before the fetch so a photo from a previously shown student cannot
                     // carry over if the new fetch fails.
                     _photo = null;
            try
            {
                // The first choice is the photo as a data URL from the API; an exception is
                // treated the same as no photo.
                _photo = await Api.GetStudentPhotoDataUrlAsync(StudentId);
            }
            catch { _photo = null; }
            // Fallback when no data URL came back: a PhotoUrl containing "/avatars/" is ignored so
            // initials show, a PhotoUrl already containing "/photo" goes to MediaUrl unchanged,
            // and any other non-blank PhotoUrl is replaced by this student's photo endpoint. E.g.
            // "/uploads/a.jpg" becomes MediaUrl of "/api/v1/students/{StudentId}/photo".
            if (_photo is null && !string.IsNullOrWhiteSpace(_student.PhotoUrl)
                && !_student.PhotoUrl.Contains("/avatars/", StringComparison.OrdinalIgnoreCase))
                _photo = Api.MediaUrl(_student.PhotoUrl.Contains("/photo", StringComparison.OrdinalIgnoreCase)
                    ? _student.PhotoUrl : $"/api/v1/students/{StudentId}/photo");
// Each remaining fetch has its own catch, so a failure leaves only its own section empty or null
// and never reaches the outer catch.
try { _guardians = await Api.GetGuardiansAsync(StudentId) ?? new(); } catch { _guardians = new(); }
            // Asks for the machine's local calendar date; a null Events collection becomes an
            // empty list.
            try { var cd = await Api.GetChildDayAsync(StudentId, DateOnly.FromDateTime(DateTime.Today)); _today = cd.Events?.ToList() ?? new(); } catch { _today = new(); }
            // Year and month come from the same local date, so the day tab always covers the
            // current month.
            try { var now=DateTime.Today; _month = await Api.GetMonthAttendanceAsync(StudentId,now.Year,now.Month); } catch { _month=null; }
        }
        catch (Exception ex) { _error = ex.Message; }
    }

    private StudentDto? _student;
    private MonthAttendanceDto? _month;
    /// <summary>
    /// Set when the student is not found or the student fetch throws, and shown only in the
    /// placeholder.
    /// </summary>
    private string? _error;
    /// <summary>
    /// Holds either a data URL or a media URL; null or blank means show initials.
    /// </summary>
    private string? _photo;
    private string? _initials;
    /// <summary>
    /// Id of the last load attempt, compared with StudentId by the guard in OnParametersSetAsync.
    /// </summary>
    private Guid _loaded;
    private string On(string t) => _tab == t ? "on" : "";

    /// <summary>
    /// onerror handler for both img elements; after it runs the initials show until the next load
    /// sets _photo again.
    /// </summary>
    private void ClearPhoto() => _photo = null;

    /// <summary>
    /// Returns the callback's task, so the framework awaits the parent's handler before
    /// re-rendering.
    /// </summary>
    private Task GoMsg() => OnMessage.InvokeAsync();

    /// <summary>
    /// Grade 0 gets its own label and grades 1 through 5 a year label carrying the number; any
    /// other value, negatives included, gives a dash.
    /// </summary>
    private static string GradeLabel(int g) => g switch
    {
        0 => "تحضيري", 1 => "سنة 1", 2 => "سنة 2", 3 => "سنة 3", 4 => "سنة 4", 5 => "سنة 5", _ => "—"
    };
}
