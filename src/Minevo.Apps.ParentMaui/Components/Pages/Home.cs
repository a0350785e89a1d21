/*
 * Serves as the parent app's home page at "/". On initialization it checks for an access token and
 * a selected child and redirects to login or child selection if either is missing. Otherwise it
 * fetches today's attendance events, the day's period progress, the weekly schedule, homework and
 * notifications from the API client, each in its own try so one failed call leaves the rest. The
 * results become plain fields: a status line, lists and counts. BuildRenderTree draws a loading
 * placeholder while _booting is true, then builds the cards from those fields with a hand-written
 * render tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Minevo.Apps.ApiClient;
using Minevo.Apps.ParentMaui.Services;

namespace Minevo.Apps.ParentMaui.Components.Pages;

[Route("/")]
public class Home : ComponentBase
{
    [Inject] NavigationManager Nav { get; set; } = default!;
    /// <summary>
    /// Holds the selected child; it must be filled by LoadFromPreferences before HasChild, ChildId
    /// or DisplayName are read.
    /// </summary>
    [Inject] SelectedChildContext Child { get; set; } = default!;
    [Inject] ITokenStore Tokens { get; set; } = default!;
    [Inject] MinevoApiClient Api { get; set; } = default!;

    /// <summary>
    /// Starts true so the first render shows only the loading placeholder; the finally block clears
    /// it, so even a thrown exception lets the full page render.
    /// </summary>
    bool _booting = true;
    /// <summary>
    /// Default greeting, replaced from the current hour before any data is fetched.
    /// </summary>
    string _greeting = "صباح الخير";
    string _statusTitle = "جاري التحقق...";
    string _statusSub = "";
    string _statusCss = "";
    List<ScheduleSlotDto> _todaySlots = new();
    List<DayPeriodStepDto> _progress = new();
    List<ChildDayEventDto> _events = new();
    /// <summary>
    /// Carries only the latest exception message: a homework failure overwrites an earlier
    /// attendance failure, and a non-null value forces the attendance status into the failed-load
    /// branch.
    /// </summary>
    string? _error;
    /// <summary>
    /// All three stay zero when their source fails; _periodCount is set only after a successful
    /// schedule load.
    /// </summary>
    int _periodCount, _hwCount, _activityCount;
    /// <summary>
    /// The single homework shown on the page, picked by earliest due date; null when the list is
    /// empty or the call failed.
    /// </summary>
    ParentHomeworkDto? _hw;
    int _notifCount;

    /// <summary>
    /// Rendered in array order as quick-link buttons; Path goes to Go, while Icon, Title and Sub
    /// are spliced into raw markup without encoding.
    /// </summary>
    static readonly (string Path, string Icon, string Title, string Sub)[] QuickLinks =
    {
        ("/library", "📚", "مكتبة التعلم", "اقرأ الدروس PDF"),
        ("/academics", "📊", "التنقيط والحضور", "دفتر النتائج · الغياب · النسب"),
        ("/schedule", "📅", "جدول الدراسة", "الأسبوع أ و ب إن وُجدا"),
        ("/seating", "🪑", "مكان الجلوس", "صف وكرسي طفلك فقط"),
        ("/homework", "📝", "الواجبات", "ما طُلب اليوم"),
        ("/assistant", "✨", "المساعد", "اشرح الدرس ببساطة"),
        ("/chat", "💬", "الرسائل", "المعلم والإدارة"),
        ("/more", "📅", "المزيد", "موعد · الملف · خروج"),
    };

    protected override async Task OnInitializedAsync()
    {
        // Both redirects return before the try, so _booting stays true and the loading placeholder
        // remains until navigation takes over.
        if (string.IsNullOrEmpty(await Tokens.GetAccessTokenAsync()))
        { Nav.NavigateTo("/login"); return; }
        Child.LoadFromPreferences();
        if (!Child.HasChild) { Nav.NavigateTo("/select-child"); return; }

        // The hour picks the greeting: 9 gives the first, 14 the second, 19 the third.
        var h = DateTime.Now.Hour;
        _greeting = h < 12 ? "صباح الخير" : h < 18 ? "مساء الخير" : "مساء النور";
        try
        {
            // HasChild was checked above; if ChildId still has no value, .Value throws and the
            // outer catch records the message.
            var id = Child.ChildId!.Value;
            var date = DateOnly.FromDateTime(DateTime.Today);
            // DayOfWeek casts Sunday to 0 through Saturday to 6; schedule slots are compared
            // against this number.
            int dow = (int)DateTime.Today.DayOfWeek;

            // الحضور اليوم
            try
            {
                // Day.Events may be null, which becomes an empty list; a failure also sets _error,
                // which the status logic below reads.
                var day = await Api.GetChildDayAsync(id, date);
                _events = day.Events?.ToList() ?? new List<ChildDayEventDto>();
            }
            catch (Exception ex) { _events = new(); _error = ex.Message; }
            // Takes the first entry in list order, not by OccurredAt, matching either a Type
            // containing "Enter" in any case or a Title containing the Arabic keyword.
            var ent = _events.FirstOrDefault(e => e.Type.Contains("Enter", StringComparison.OrdinalIgnoreCase) || (e.Title?.Contains("دخول") ?? false));
            // Takes the last exit in list order. Example: Enter 08:00, Exit 12:00, Enter 13:00
            // leaves ext at 12:00 until the check below clears it, and the child shows as present.
            var ext = _events.LastOrDefault(e => e.Type.Contains("Exit", StringComparison.OrdinalIgnoreCase) || (e.Title?.Contains("خروج") ?? false));
            // An entry after the last exit means the child came back: that exit no longer counts.
            if (ext != null && _events.Any(e => e.OccurredAt > ext.OccurredAt && (e.Type.Contains("Enter", StringComparison.OrdinalIgnoreCase) || (e.Title?.Contains("دخول") ?? false))))
                ext = null;
            // A failed load says so. Entry with no exit means the child is present. Entry plus a
            // later exit means the child has left. No entry at all falls through to the danger
            // state, even when an exit exists.
            if (_error != null)
            { _statusCss = "danger"; _statusTitle = "تعذّر تحميل حضور اليوم"; _statusSub = ""; }
            else if (ent != null && ext == null)
            { _statusCss = ""; _statusTitle = $"{Child.DisplayName} موجود في المدرسة"; _statusSub = $"دخل {(ent.Title?.Contains("قسم") == true ? "القسم" : "المدرسة")} {ent.OccurredAt.ToLocalTime():HH:mm}"; }
            else if (ent != null && ext != null)
            { _statusCss = "warn"; _statusTitle = $"{Child.DisplayName} غادر المدرسة"; _statusSub = $"آخر تحديث {ext.OccurredAt.ToLocalTime():HH:mm}"; }
            else
            { _statusCss = "danger"; _statusTitle = $"لم يتم تسجيل حضور {Child.DisplayName} اليوم"; _statusSub = "حتى الآن لم يتم تسجيل دخوله"; }

            // مسار يوم الطفل (الحصص المنجزة)
            try
            {
                // A null result or any failure leaves an empty list, which renders the no-periods
                // message instead of the step line.
                var progress = await Api.GetChildDayProgressAsync(id);
                _progress = progress?.Periods ?? new List<DayPeriodStepDto>();
            }
            catch { _progress = new(); }

            // جدول اليوم
            try
            {
                // Fetches the whole week and keeps only today's slots, sorted by start time, so
                // the timeline card lists them in order.
                var sched = await Api.GetChildScheduleAsync(id);
                var all = sched?.Slots ?? new List<ScheduleSlotDto>();
                _todaySlots = all.Where(s => s.DayOfWeek == dow).OrderBy(s => s.StartsAt).ToList();
                // The glance counter comes from the filtered list, not from the progress steps.
                _periodCount = _todaySlots.Count;
            }
            catch { _todaySlots = new(); }

            // الواجبات
            try
            {
                // A null result counts as zero homework; unlike the other sections, a failure here
                // reaches the error banner.
                var hwList = await Api.GetMyHomeworkAsync(id) ?? new List<ParentHomeworkDto>();
                _hwCount = hwList.Count;
                // Missing due dates sort as DateOnly.MaxValue, so they come last: due dates of the
                // 5th and 3rd plus one with none give the 3rd.
                _hw = hwList.OrderBy(h => h.DueOn ?? DateOnly.MaxValue).FirstOrDefault();
            }
            catch (Exception ex) { _error = ex.Message; }

            // النشاطات
            _activityCount = _events.Count(e => e.Type.Contains("Activ", StringComparison.OrdinalIgnoreCase) || (e.Title?.Contains("نشاط") ?? false));
            // With no activity events, a single Meal-type event still makes the counter show 1
            // instead of 0.
            if (_activityCount == 0 && _events.Any(e => e.Type.Contains("Meal", StringComparison.OrdinalIgnoreCase)))
                _activityCount = 1;

            // الإشعارات
            try { var notifs = await Api.GetMyNotificationsAsync(); _notifCount = notifs?.Count ?? 0; }
            catch { }
        }
        catch (Exception ex) { _error = ex.Message; }
        finally { _booting = false; }
    }

    /// <summary>
    /// Creating the callback through EventCallback.Factory with this as receiver ties the click
    /// handler to this component so Blazor handles its re-render.
    /// </summary>
    EventCallback<MouseEventArgs> Go(string path) =>
        EventCallback.Factory.Create<MouseEventArgs>(this, () => Nav.NavigateTo(path));

    /// <summary>
    /// Sequence numbers are fixed literals so the renderer can match frames between renders; loop
    /// bodies reuse the same numbers on every iteration and carry no keys.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        if (_booting)
        {
            // Emitted as one markup block, and the early return skips every card until loading
            // ends.
            b.AddMarkupContent(0, "<div class=\"minevo-page\"><div class=\"minevo-empty\">جاري التحميل...</div></div>");
            return;
        }

        b.OpenElement(1, "div");
        b.AddAttribute(2, "class", "minevo-page");

        // الترويسة
        b.OpenElement(3, "div");
        b.AddAttribute(4, "class", "minevo-top");
        b.OpenElement(5, "div");
        b.OpenElement(6, "p");
        b.AddAttribute(7, "class", "minevo-sub");
        b.AddAttribute(8, "style", "margin-bottom:2px");
        b.AddContent(9, _greeting);
        b.CloseElement();
        b.AddMarkupContent(10, " ");
        b.OpenElement(11, "h1");
        b.AddAttribute(12, "class", "minevo-hello");
        // Falls back to the Arabic default name when the child has no display name.
        b.AddContent(13, Child.DisplayName ?? "طفلي");
        b.CloseElement();
        b.CloseElement();
        b.AddMarkupContent(14, " ");
        b.OpenElement(15, "div");
        b.AddAttribute(16, "style", "display:flex;gap:8px;align-items:center");
        b.OpenElement(17, "button");
        b.AddAttribute(18, "class", "minevo-bell");
        b.AddAttribute(19, "onclick", Go("/notifications"));
        b.AddMarkupContent(20, " 🔔 ");
        // The badge span is added only for a positive count, so zero or a failed notification load
        // shows the bare bell.
        if (_notifCount > 0)
        {
            b.OpenElement(21, "span");
            b.AddAttribute(22, "class", "n");
            b.AddContent(23, _notifCount);
            b.CloseElement();
        }
        b.CloseElement();
        b.AddMarkupContent(24, " ");
        b.OpenElement(25, "button");
        b.AddAttribute(26, "class", "minevo-btn ghost sm");
        b.AddAttribute(27, "onclick", Go("/select-child"));
        b.AddMarkupContent(28, "تبديل");
        b.CloseElement();
        b.CloseElement();
        b.CloseElement();
        b.AddMarkupContent(29, " ");

        // حالة الحضور
        b.OpenElement(30, "div");
        // The CSS suffix is empty for the present state, "warn" after leaving and "danger" for no
        // entry or a failed load; an empty suffix leaves a trailing space in the class.
        b.AddAttribute(31, "class", "minevo-status " + _statusCss);
        b.AddAttribute(32, "style", "cursor:pointer");
        // The whole status block is clickable and leads to the presence page.
        b.AddAttribute(33, "onclick", Go("/presence"));
        b.AddMarkupContent(34, "<span class=\"dot\"></span> ");
        b.OpenElement(35, "div");
        b.OpenElement(36, "strong");
        b.AddContent(37, _statusTitle);
        b.CloseElement();
        b.AddMarkupContent(38, " ");
        b.OpenElement(39, "span");
        b.AddContent(40, _statusSub);
        b.CloseElement();
        b.CloseElement();
        b.CloseElement();
        b.AddMarkupContent(41, " ");

        // مراحل اليوم
        b.OpenElement(42, "div");
        b.AddAttribute(43, "class", "minevo-card");
        b.AddMarkupContent(44, "<h2>مراحل اليوم</h2> <p class=\"hint\">كل حصة تُصبح خضراء بعد تسجيل حضور طفلك. إن انتهى وقت الحصة دون حضور يصلك تنبيه.</p>");
        // An empty list covers both a failed call and a day without periods; the two cases look
        // the same.
        if (_progress.Count == 0)
        {
            b.AddMarkupContent(45, "<div class=\"minevo-empty\" style=\"padding:8px\">لا حصص في جدول اليوم</div>");
        }
        else
        {
            b.OpenElement(46, "div");
            b.AddAttribute(47, "class", "period-line");
            foreach (var step in _progress)
            {
                b.OpenElement(48, "div");
                // The step's Status text is appended to the class; only "done" replaces the period
                // number in the bubble with a check mark.
                b.AddAttribute(49, "class", "period-step " + step.Status);
                b.OpenElement(50, "span");
                b.AddAttribute(51, "class", "bubble");
                b.AddContent(52, step.Status == "done" ? "✓" : step.PeriodNumber.ToString());
                b.CloseElement();
                b.AddMarkupContent(53, " ");
                b.OpenElement(54, "strong");
                b.AddContent(55, step.SubjectName);
                b.CloseElement();
                b.AddMarkupContent(56, " ");
                b.OpenElement(57, "span");
                // Start and end are added as content as they come from the DTO, with no formatting
                // here, unlike the timeline card.
                b.AddContent(58, step.StartsAt);
                b.AddMarkupContent(59, " – ");
                b.AddContent(60, step.EndsAt);
                b.CloseElement();
                b.CloseElement();
            }
            b.CloseElement();
        }
        b.CloseElement();
        b.AddMarkupContent(61, " ");

        // يوم طفلي
        b.OpenElement(62, "div");
        b.AddAttribute(63, "class", "minevo-card");
        b.AddMarkupContent(64, "<h2>يوم طفلي</h2> ");
        b.OpenElement(65, "div");
        b.AddAttribute(66, "class", "minevo-glance");
        // Each GlanceItem call gets its own distinct sequence number (67, 69, 71) for the region
        // it opens.
        GlanceItem(b, 67, _periodCount, "حصص اليوم");
        b.AddMarkupContent(68, " ");
        GlanceItem(b, 69, _hwCount, "واجبات");
        b.AddMarkupContent(70, " ");
        GlanceItem(b, 71, _activityCount, "نشاط");
        b.CloseElement();
        b.CloseElement();
        b.AddMarkupContent(72, " ");

        // جدول اليوم
        b.OpenElement(73, "div");
        b.AddAttribute(74, "class", "minevo-card");
        b.AddMarkupContent(75, "<h2>اليوم</h2>");
        // The timeline is drawn only from the filtered, sorted slots, so a failed schedule load
        // also shows the empty message.
        if (_todaySlots.Count == 0)
        {
            b.AddMarkupContent(76, "<div class=\"minevo-empty\" style=\"padding:12px\">لا حصص مجدولة لهذا اليوم</div>");
        }
        else
        {
            b.OpenElement(77, "div");
            b.AddAttribute(78, "class", "minevo-timeline");
            foreach (var slot in _todaySlots)
            {
                b.OpenElement(79, "div");
                b.AddAttribute(80, "class", "row");
                b.OpenElement(81, "div");
                b.AddAttribute(82, "class", "time");
                // Start times are shown as 24-hour hours and minutes.
                b.AddContent(83, slot.StartsAt.ToString("HH:mm"));
                b.CloseElement();
                b.AddMarkupContent(84, " ");
                b.OpenElement(85, "div");
                b.AddAttribute(86, "class", "body");
                b.OpenElement(87, "strong");
                // Slots with no subject name fall back to the generic Arabic label.
                b.AddContent(88, slot.SubjectName ?? "حصة");
                b.CloseElement();
                b.CloseElement();
                b.CloseElement();
            }
            b.CloseElement();
        }
        b.CloseElement();
        b.AddMarkupContent(89, " ");

        // واجب اليوم
        b.OpenElement(90, "div");
        b.AddAttribute(91, "class", "minevo-card");
        b.AddMarkupContent(92, "<h2>واجب اليوم</h2>");
        // A null homework shows the hint text; otherwise the earliest-due item's title and
        // instructions appear with a button to the assistant.
        if (_hw == null)
        {
            b.AddMarkupContent(93, "<p class=\"hint\">لا واجب عاجل اليوم</p>");
        }
        else
        {
            b.OpenElement(94, "p");
            b.AddAttribute(95, "style", "font-weight:800;margin:0 0 6px");
            b.AddContent(96, _hw.Title);
            b.CloseElement();
            b.AddMarkupContent(97, " ");
            b.OpenElement(98, "p");
            b.AddAttribute(99, "class", "hint");
            b.AddContent(100, _hw.Instructions);
            b.CloseElement();
            b.AddMarkupContent(101, " ");
            b.OpenElement(102, "button");
            b.AddAttribute(103, "class", "minevo-btn");
            b.AddAttribute(104, "style", "margin-top:8px");
            b.AddAttribute(105, "onclick", Go("/assistant"));
            b.AddMarkupContent(106, "ساعدني في شرح الدرس");
            b.CloseElement();
        }
        b.CloseElement();
        b.AddMarkupContent(107, " ");

        // اختصارات
        b.OpenElement(108, "div");
        b.AddAttribute(109, "class", "minevo-card");
        b.AddMarkupContent(110, "<h2>اختصارات</h2> ");
        b.OpenElement(111, "div");
        b.AddAttribute(112, "class", "quick-grid");
        for (int i = 0; i < QuickLinks.Length; i++)
        {
            // A spacer goes only between buttons, never before the first.
            if (i > 0) b.AddMarkupContent(113, " ");
            var link = QuickLinks[i];
            b.OpenElement(114, "button");
            b.AddAttribute(115, "class", "quick-card");
            b.AddAttribute(116, "onclick", Go(link.Path));
            // Interpolated as raw markup, so any markup inside a QuickLinks value is rendered, not
            // escaped.
            b.AddMarkupContent(117, $"<span class=\"ico\">{link.Icon}</span><strong>{link.Title}</strong><span>{link.Sub}</span>");
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseElement();
        b.AddMarkupContent(118, " ");

        // المساعدة
        b.OpenElement(119, "div");
        b.AddAttribute(120, "class", "minevo-card");
        b.AddMarkupContent(121, "<h2>هل تحتاج مساعدة؟</h2> <p class=\"hint\">اشرح لي درس اليوم بطريقة بسيطة</p> ");
        b.OpenElement(122, "button");
        b.AddAttribute(123, "class", "minevo-btn soft");
        b.AddAttribute(124, "onclick", Go("/assistant"));
        b.AddMarkupContent(125, "مساعدتي");
        b.CloseElement();
        b.CloseElement();

        // Set when the outer try, today's attendance or the homework fails. The other per-section
        // failures are swallowed and never reach this banner.
        if (!string.IsNullOrEmpty(_error))
        {
            b.OpenElement(126, "div");
            b.AddAttribute(127, "class", "minevo-err");
            b.AddContent(128, _error);
            b.CloseElement();
        }
        b.CloseElement();
    }

    /// <summary>
    /// OpenRegion starts a fresh sequence space, so the inner numbers 0 to 4 can repeat on each
    /// call without clashing with the caller's numbers; seq must differ between calls within the
    /// same parent.
    /// </summary>
    static void GlanceItem(RenderTreeBuilder b, int seq, int count, string label)
    {
        b.OpenRegion(seq);
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "item");
        b.OpenElement(2, "b");
        b.AddContent(3, count);
        b.CloseElement();
        // The label goes into raw markup; the count above goes in as content.
        b.AddMarkupContent(4, $"<span>{label}</span>");
        b.CloseElement();
        b.CloseRegion();
    }
}
