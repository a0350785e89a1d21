/*
 * Renders the teacher's home dashboard and loads its data once when the page opens.
 * OnInitializedAsync first checks for an access token and a stored class, and redirects to login
 * or class selection if either is missing. It then syncs queued offline attendance, loads the
 * profile and class list, and confirms that the stored class is still among the teacher's classes.
 * RefreshCounts then fills the student, homework and notification figures. BuildRenderTree reads
 * only these fields and the shared class context, so every value shown comes from that sequence or
 * from its defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Minevo.Apps.ApiClient;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Minevo.Apps.TeacherMaui.Services;

namespace Minevo.Apps.TeacherMaui.Components.Pages;

/// <summary>
/// الرئيسية:
/// شريط علوي: شعار IC + جرس تنبيهات + التاريخ · تحية + اسم القسم (تبديل القسم) ·
/// بطاقة الحصة الحالية (حضور + مسح QR) · شريط إحصاء (3) · شبكة
/// الاختصارات · آخر التنبيهات.
/// </summary>
[Route("/")]
public class Home : ComponentBase
{
    [Inject] private NavigationManager Nav { get; set; } = default!;
    /// <summary>
    /// Used only once per page load, to push attendance that was recorded while offline.
    /// </summary>
    [Inject] private OfflineAttendanceQueue OfflineQ { get; set; } = default!;
    /// <summary>
    /// Selected-class state shared with other pages. It is loaded from storage, checked against the
    /// server's class list, and read by the header for the class name.
    /// </summary>
    [Inject] private SelectedClassContext ClassCtx { get; set; } = default!;
    [Inject] private ITokenStore Tokens { get; set; } = default!;
    [Inject] private MinevoApiClient Api { get; set; } = default!;

    /// <summary>
    /// Stays null until the profile call succeeds. If it is null, the greeting line shows only the
    /// greeting text.
    /// </summary>
    private MeDto? _me;
    /// <summary>
    /// Starts true so the first render shows only the placeholder. It is cleared only in the
    /// finally block of OnInitializedAsync, so the early redirects before that try block leave the
    /// placeholder showing while navigation happens.
    /// </summary>
    private bool _loading = true;

    private List<ClassRoomDto> _classes = new();
    /// <summary>
    /// String form of the selected class id, set after validation on load. OnClass parses it back
    /// into a Guid.
    /// </summary>
    private string _classIdStr = "";

    /// <summary>
    /// RefreshCounts always resets this to null, so the current-session card takes its no-session
    /// branch.
    /// </summary>
    private ScheduleSlotDto? _current;
    /// <summary>
    /// _alertCount is the total number of notifications, not the number of rows listed. It feeds
    /// both the bell badge and the third stat.
    /// </summary>
    private int _studentCount, _hwCount, _alertCount;
    /// <summary>
    /// Default greeting until OnInitializedAsync picks one from the hour. It is also what shows
    /// when the page is reached without going through that code.
    /// </summary>
    private string _greeting = "صباح الخير";
    /// <summary>
    /// Set only when the offline flush reports at least one synced record. It is shown as a banner
    /// at the bottom of the page.
    /// </summary>
    private string? _msg;

    /// <summary>
    /// Builds every navigation handler on the page. Binding the callback to this component makes
    /// the click go through the component's event handling, which also triggers a re-render.
    /// </summary>
    private EventCallback<MouseEventArgs> Go(string path) =>
        EventCallback.Factory.Create<MouseEventArgs>(this, () => Nav.NavigateTo(path));

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Returns before any other markup is built, so none of the counters or the class name are
        // read while loading.
        if (_loading)
        {
            builder.AddMarkupContent(0, "<div class=\"minevo-page\"><div class=\"minevo-empty\">جاري التحميل...</div></div>");
            return;
        }

        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "minevo-page");

        // الشريط العلوي
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "style", "display:flex;justify-content:space-between;align-items:center;margin-bottom:8px");
        builder.AddMarkupContent(5, "<div class=\"minevo-brand\">IC</div>\r\n            ");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "style", "display:flex;gap:8px;align-items:center");
        builder.OpenElement(8, "button");
        builder.AddAttribute(9, "class", "minevo-bell");
        builder.AddAttribute(10, "onclick", Go("/notifications"));
        builder.AddMarkupContent(11, "\r\n                    🔔\r\n");
        // The badge element is emitted only for a positive count. With zero notifications the bell
        // shows no number.
        if (_alertCount > 0)
        {
            builder.OpenElement(12, "span");
            builder.AddAttribute(13, "class", "n");
            builder.AddContent(14, _alertCount);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(15, "\r\n                ");
        builder.OpenElement(16, "span");
        builder.AddAttribute(17, "class", "minevo-sub");
        // Today's local date, rendered through the value's default string conversion.
        builder.AddContent(18, DateOnly.FromDateTime(DateTime.Today));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // التحية والقسم
        builder.AddMarkupContent(19, "\r\n        ");
        builder.OpenElement(20, "h1");
        builder.AddAttribute(21, "class", "minevo-hello");
        builder.AddContent(22, _greeting);
        builder.AddContent(23, " ");
        builder.AddContent(24, _me?.DisplayName);
        builder.CloseElement();
        builder.AddMarkupContent(25, "\r\n        ");
        builder.OpenElement(26, "p");
        builder.AddAttribute(27, "class", "minevo-sub");
        // Falls back to a prompt when the context has no class name.
        builder.AddContent(28, ClassCtx.ClassName ?? "اختر قسماً");
        builder.AddMarkupContent(29, "\r\n            ");
        builder.OpenElement(30, "button");
        builder.AddAttribute(31, "class", "minevo-btn ghost sm");
        builder.AddAttribute(32, "style", "display:inline-flex;width:auto;min-height:32px;padding:4px 10px;margin-inline-start:8px");
        builder.AddAttribute(33, "onclick", Go("/select-class"));
        builder.AddMarkupContent(34, "تبديل القسم");
        builder.CloseElement();
        builder.CloseElement();

        // الحصة الحالية
        builder.AddMarkupContent(35, "\r\n\r\n        ");
        builder.OpenElement(36, "div");
        builder.AddAttribute(37, "class", "minevo-card");
        builder.AddMarkupContent(38, "<h2>الحصة الحالية</h2>");
        // Null means no session is in progress. The hint links to the classes page instead of
        // showing subject and times.
        if (_current == null)
        {
            builder.AddMarkupContent(39, "<p class=\"hint\">لا حصة جارية الآن — راجع جدولك في «<a href=\"/classes\">حصصي</a>»</p>");
        }
        else
        {
            builder.OpenElement(40, "p");
            builder.AddAttribute(41, "style", "font-weight:800;margin:0");
            builder.AddContent(42, _current.SubjectName);
            builder.CloseElement();
            builder.AddMarkupContent(43, "\r\n                ");
            builder.OpenElement(44, "p");
            builder.AddAttribute(45, "class", "hint");
            // 24-hour format, so a slot from 14:05 to 14:55 shows as "14:05 — 14:55".
            builder.AddContent(46, _current.StartsAt.ToString("HH:mm"));
            builder.AddMarkupContent(47, " — ");
            builder.AddContent(48, _current.EndsAt.ToString("HH:mm"));
            builder.CloseElement();
        }
        builder.OpenElement(49, "button");
        builder.AddAttribute(50, "class", "minevo-btn");
        builder.AddAttribute(51, "style", "margin-top:8px");
        builder.AddAttribute(52, "onclick", Go("/attendance"));
        builder.AddMarkupContent(53, "بدء الحصة / الحضور");
        builder.CloseElement();
        builder.AddMarkupContent(54, "\r\n            ");
        builder.OpenElement(55, "button");
        builder.AddAttribute(56, "class", "minevo-btn ghost");
        builder.AddAttribute(57, "style", "margin-top:8px");
        builder.AddAttribute(58, "onclick", Go("/attendance/scan"));
        builder.AddMarkupContent(59, "مسح QR القسم كاملاً");
        builder.CloseElement();
        builder.CloseElement();

        // شريط الإحصاء
        builder.AddMarkupContent(60, "\r\n\r\n        ");
        // Three stat tiles: students in the class, homework count and total notifications. Their
        // values come from RefreshCounts, and each stays 0 if its call failed.
        builder.OpenElement(61, "div");
        builder.AddAttribute(62, "class", "minevo-stats");
        builder.OpenElement(63, "div");
        builder.AddAttribute(64, "class", "s g");
        builder.OpenElement(65, "b");
        builder.AddContent(66, _studentCount);
        builder.CloseElement();
        builder.AddMarkupContent(67, "تلميذ");
        builder.CloseElement();
        builder.AddMarkupContent(68, "\r\n            ");
        builder.OpenElement(69, "div");
        builder.AddAttribute(70, "class", "s w");
        builder.OpenElement(71, "b");
        builder.AddContent(72, _hwCount);
        builder.CloseElement();
        builder.AddMarkupContent(73, "واجب");
        builder.CloseElement();
        builder.AddMarkupContent(74, "\r\n            ");
        builder.OpenElement(75, "div");
        builder.AddAttribute(76, "class", "s r");
        builder.OpenElement(77, "b");
        builder.AddContent(78, _alertCount);
        builder.CloseElement();
        builder.AddMarkupContent(79, "تنبيه");
        builder.CloseElement();
        builder.CloseElement();

        // الاختصارات
        builder.AddMarkupContent(80, "\r\n\r\n        ");
        builder.OpenElement(81, "div");
        builder.AddAttribute(82, "class", "minevo-card");
        builder.AddMarkupContent(83, "<h2>اختصارات</h2>\r\n            ");
        // Fixed grid of shortcut buttons. Each one only navigates through Go and carries no state
        // of its own.
        builder.OpenElement(84, "div");
        builder.AddAttribute(85, "class", "quick-grid");

        builder.OpenElement(86, "button");
        builder.AddAttribute(87, "class", "quick-card");
        builder.AddAttribute(88, "onclick", Go("/attendance"));
        builder.AddMarkupContent(89, "<span class=\"ico\">📷</span>");
        builder.AddMarkupContent(90, "<strong>الحضور</strong>");
        builder.AddMarkupContent(91, "<span>قائمة القسم</span>");
        builder.CloseElement();
        builder.AddMarkupContent(92, "\r\n                ");

        builder.OpenElement(93, "button");
        builder.AddAttribute(94, "class", "quick-card");
        builder.AddAttribute(95, "onclick", Go("/monitoring"));
        builder.AddMarkupContent(96, "<span class=\"ico\">📋</span>");
        builder.AddMarkupContent(97, "<strong>المراقبة</strong>");
        builder.AddMarkupContent(98, "<span>+/− نقاط التلاميذ</span>");
        builder.CloseElement();
        builder.AddMarkupContent(99, "\r\n                ");

        builder.OpenElement(100, "button");
        builder.AddAttribute(101, "class", "quick-card");
        builder.AddAttribute(102, "onclick", Go("/grades"));
        builder.AddMarkupContent(103, "<span class=\"ico\">📊</span>");
        builder.AddMarkupContent(104, "<strong>دفتر التنقيط</strong>");
        builder.AddMarkupContent(105, "<span>جدول + بحث</span>");
        builder.CloseElement();
        builder.AddMarkupContent(106, "\r\n                ");

        builder.OpenElement(107, "button");
        builder.AddAttribute(108, "class", "quick-card");
        builder.AddAttribute(109, "onclick", Go("/journal"));
        builder.AddMarkupContent(110, "<span class=\"ico\">📓</span>");
        builder.AddMarkupContent(111, "<strong>الكراس اليومي</strong>");
        builder.AddMarkupContent(112, "<span>تعديل الحصص</span>");
        builder.CloseElement();
        builder.AddMarkupContent(113, "\r\n                ");

        builder.OpenElement(114, "button");
        builder.AddAttribute(115, "class", "quick-card");
        builder.AddAttribute(116, "onclick", Go("/students"));
        builder.AddMarkupContent(117, "<span class=\"ico\">👥</span>");
        builder.AddMarkupContent(118, "<strong>تلاميذي</strong>");
        builder.AddMarkupContent(119, "<span>قائمة + بحث</span>");
        builder.CloseElement();
        builder.AddMarkupContent(120, "\r\n                ");

        builder.OpenElement(121, "button");
        builder.AddAttribute(122, "class", "quick-card");
        builder.AddAttribute(123, "onclick", Go("/seating"));
        builder.AddMarkupContent(124, "<span class=\"ico\">🪑</span>");
        builder.AddMarkupContent(125, "<strong>مخطط الجلوس</strong>");
        builder.AddMarkupContent(126, "<span>ترتيب المقاعد</span>");
        builder.CloseElement();
        builder.AddMarkupContent(127, "\r\n                ");

        builder.OpenElement(128, "button");
        builder.AddAttribute(129, "class", "quick-card");
        builder.AddAttribute(130, "onclick", Go("/homework"));
        builder.AddMarkupContent(131, "<span class=\"ico\">📝</span>");
        builder.AddMarkupContent(132, "<strong>واجب جديد</strong>");
        builder.AddMarkupContent(133, "<span>يُشعر الولي</span>");
        builder.CloseElement();
        builder.AddMarkupContent(134, "\r\n                ");

        builder.OpenElement(135, "button");
        builder.AddAttribute(136, "class", "quick-card");
        builder.AddAttribute(137, "onclick", Go("/messages"));
        builder.AddMarkupContent(138, "<span class=\"ico\">💬</span>");
        builder.AddMarkupContent(139, "<strong>رسالة لولي</strong>");
        builder.AddMarkupContent(140, "<span>دفتر المراسلات</span>");
        builder.CloseElement();
        builder.AddMarkupContent(141, "\r\n                ");

        builder.OpenElement(142, "button");
        builder.AddAttribute(143, "class", "quick-card");
        builder.AddAttribute(144, "onclick", Go("/library"));
        builder.AddMarkupContent(145, "<span class=\"ico\">📚</span>");
        builder.AddMarkupContent(146, "<strong>مكتبة الدروس</strong>");
        builder.AddMarkupContent(147, "<span>اقرأ PDF · أرسل للقسم</span>");
        builder.CloseElement();
        builder.AddMarkupContent(148, "\r\n                ");

        builder.OpenElement(149, "button");
        builder.AddAttribute(150, "class", "quick-card");
        builder.AddAttribute(151, "onclick", Go("/assistant"));
        builder.AddMarkupContent(152, "<span class=\"ico\">✨</span>");
        builder.AddMarkupContent(153, "<strong>المساعد</strong>");
        builder.AddMarkupContent(154, "<span>مسودة ملاحظة</span>");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(155, "\r\n            ");
        builder.OpenElement(156, "button");
        builder.AddAttribute(157, "class", "minevo-btn ghost");
        builder.AddAttribute(158, "style", "margin-top:8px");
        builder.AddAttribute(159, "onclick", Go("/attendance/scan"));
        builder.AddMarkupContent(160, "مسح QR القسم");
        builder.CloseElement();
        builder.AddMarkupContent(161, "\r\n            ");
        builder.OpenElement(162, "button");
        builder.AddAttribute(163, "class", "minevo-btn warn");
        builder.AddAttribute(164, "style", "margin-top:8px");
        builder.AddAttribute(165, "onclick", Go("/absence"));
        builder.AddMarkupContent(166, "المعلم غائب اليوم");
        builder.CloseElement();
        builder.AddMarkupContent(167, "\r\n            ");
        builder.OpenElement(168, "button");
        builder.AddAttribute(169, "class", "minevo-btn ghost");
        builder.AddAttribute(170, "style", "margin-top:8px");
        builder.AddAttribute(171, "onclick", Go("/more"));
        builder.AddMarkupContent(172, "المزيد: لقاءات · نشاط AI · إعدادات");
        builder.CloseElement();
        builder.CloseElement();

        // آخر التنبيهات
        builder.AddMarkupContent(173, "\r\n\r\n        ");
        builder.OpenElement(174, "div");
        builder.AddAttribute(175, "class", "minevo-card");
        builder.AddMarkupContent(176, "<h2>آخر التنبيهات</h2>");
        // _alerts holds at most five titles, so this list never grows past five rows even when
        // _alertCount is higher.
        if (_alerts.Count == 0)
        {
            builder.AddMarkupContent(177, "<p class=\"hint\">لا تنبيهات حالياً</p>");
        }
        else
        {
            // Every iteration reuses sequence numbers 178–181. That is allowed because they
            // identify the code position, but without keys the renderer matches rows by their
            // order.
            foreach (var alert in _alerts)
            {
                builder.OpenElement(178, "div");
                builder.AddAttribute(179, "class", "minevo-row");
                builder.OpenElement(180, "span");
                builder.AddContent(181, alert);
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        builder.OpenElement(182, "button");
        builder.AddAttribute(183, "class", "minevo-btn soft");
        builder.AddAttribute(184, "style", "margin-top:8px");
        builder.AddAttribute(185, "onclick", Go("/learning"));
        builder.AddMarkupContent(186, "ذكاء التعلم");
        builder.CloseElement();
        builder.CloseElement();

        if (!string.IsNullOrEmpty(_msg))
        {
            builder.OpenElement(187, "div");
            builder.AddAttribute(188, "class", "minevo-ok");
            builder.AddContent(189, _msg);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // No stored access token means the user is sent to login before any API call is made.
        if (string.IsNullOrEmpty(await Tokens.GetAccessTokenAsync()))
        {
            Nav.NavigateTo("/login");
            return;
        }

        // قسم مختار من الحفظ ثم نؤكّد من الخادم
        ClassCtx.Load();
        // ClassCtx.Load restores the class chosen earlier from storage. With no stored class the
        // teacher must pick one first, and no server data is requested.
        if (!ClassCtx.HasClass)
        {
            Nav.NavigateTo("/select-class");
            return;
        }

        var h = DateTime.Now.Hour;
        // Hours 0–11 give the morning greeting and 12–23 the evening one, so 11:59 is morning and
        // 12:00 is evening.
        _greeting = h < 12 ? "صباح الخير" : "مساء الخير";

        // Any failure from the profile, classes or counts calls is swallowed here. The page still
        // renders its full layout with whatever fields were already filled.
        try
        {
            // مزامنة الحضور المؤجّل
            try
            {
                // Runs before the other calls so that the counts fetched afterwards already
                // include the synced records. A failure here is caught separately so that it does
                // not stop the rest of the load.
                var s = await OfflineQ.FlushAsync(Api);
                if (s > 0)
                    _msg = $"تمت مزامنة {s} حضور مؤجّل";
            }
            catch { }

            // بروفايل المعلم (الاسم يظهر في التحيّة)
            _me = await Api.GetMeAsync();

            // أقسام المعلم
            _classes = await Api.GetClassesAsync() ?? new();
            // Checks that the stored class id is still one of the teacher's classes. If it is
            // missing, for example because the class list came back empty, the teacher is sent to
            // pick again. The finally block still clears _loading.
            var saved = _classes.FirstOrDefault(c => c.Id == ClassCtx.ClassId);
            if (saved == null)
            {
                Nav.NavigateTo("/select-class");
                return;
            }
            // Re-selects from the server's copy so the context holds current class details, not
            // only the stored ones.
            ClassCtx.Select(saved);
            _classIdStr = saved.Id.ToString();

            // Must follow the Select call, because RefreshCounts filters students by
            // ClassCtx.ClassId.
            await RefreshCounts();
        }
        catch { }                          // شاشة بهيكل ظاهر حتى لو فشل الخادم
        finally { _loading = false; }
    }

    /// <summary>تغيير القسم حسب المعرّف المختار.</summary>
    private async Task OnClass()
    {
        // An unparsable id or an id not in _classes leaves the selection and counts unchanged.
        if (!Guid.TryParse(_classIdStr, out var cid)) return;
        var c = _classes.FirstOrDefault(x => x.Id == cid);
        if (c == null) return;
        ClassCtx.Select(c);
        await RefreshCounts();
    }

    /// <summary>
    /// Titles of the latest notifications, rebuilt from scratch by each RefreshCounts call.
    /// </summary>
    private List<string> _alerts = new();

    /// <summary>
    /// Recomputes the stat figures and the alert list for the class now in ClassCtx. The homework
    /// and notification calls each have their own catch, so one failing does not block the other. A
    /// failure in the students call propagates to the caller.
    /// </summary>
    private async Task RefreshCounts()
    {
        // Cleared before the class check, so switching to no class leaves an empty alert list
        // rather than the previous class's one.
        _alerts = new List<string>();
        if (!ClassCtx.HasClass) return;

        var students = await Api.GetStudentsAsync() ?? new();
        // عدد تلاميذ القسم المختار: نطابق ClassRoomId مع معرّف القسم (مع بديل تقريبي عند تعذّر البيانات)
        var inClass = students.Where(s => s.ClassRoomId == ClassCtx.ClassId || s.ClassRoomId == null).ToList();
        // Counts students whose ClassRoomId matches, plus those with no class set. If that gives
        // zero, it uses all students instead. With 30 students, 12 matching and 3 with no class,
        // the count is 15. With 30 students, none matching and none unassigned, it is 30.
        _studentCount = inClass.Count == 0 ? students.Count : inClass.Count;
        // A failed or null homework response shows as 0.
        try { var hw = await Api.GetHomeworkAsync(); _hwCount = hw?.Count ?? 0; } catch { _hwCount = 0; }
        try
        {
            // Keeps only the first five titles in the order the server returns them, but counts
            // all of them. With 8 notifications, 5 rows are listed and the badge shows 8.
            var nots = await Api.GetMyNotificationsAsync() ?? new();
            foreach (var n in nots.Take(5))
                _alerts.Add(n.Title);
            // Not reached if the call throws, so the previous count stays in place.
            _alertCount = nots.Count;
        }
        catch { }
        _current = null;
    }
}
