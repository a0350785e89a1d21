/*
 * Renders a teacher's weekly journal page: a grid of eight periods by five days, Sunday to
 * Thursday, a card with today's sessions, and two modals, one to edit a slot and one to manage
 * session types. The render tree is built by hand from private fields, and every piece of data
 * comes from MinevoApiClient. OnInitializedAsync checks for an access token, picks a default
 * class, computes the Sunday that starts the current week and calls Load. The arrow buttons move
 * _weekStart by seven days and reload. Clicking a cell runs EditSlot, which fills the _edit fields
 * that SaveSlot then sends to the API before reloading.
 */
using Minevo.Apps.ApiClient;
using Minevo.Apps.TeacherMaui.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Minevo.Apps.TeacherMaui.Components.Pages;

[Route("/journal")]
public class Journal : ComponentBase
{
    /// <summary>
    /// The framework sets these injected services before OnInitializedAsync runs, so the null!
    /// initializers only silence nullable warnings.
    /// </summary>
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private SelectedClassContext ClassCtx { get; set; } = null!;
    [Inject] private ITokenStore Tokens { get; set; } = null!;
    [Inject] private MinevoApiClient Api { get; set; } = null!;

    /// <summary>
    /// Starts true so the first render shows the placeholder and not the load-failed message,
    /// because _week is still null until Load finishes.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// True while an upsert is in flight. It disables the modal's Save button so the same slot is
    /// not submitted twice.
    /// </summary>
    private bool _saving;
    /// <summary>
    /// Each flag renders one modal. They are independent, so both can be open at once.
    /// </summary>
    private bool _editOpen;
    private bool _typesOpen;
    /// <summary>
    /// _week holds the grid for the loaded week. _today is always today's plan, whatever week the
    /// grid is showing.
    /// </summary>
    private TeacherJournalWeekDto? _week;
    private TeacherDayPlanDto? _today;
    /// <summary>
    /// Feeds both the slot editor's type select and the session types modal. Both leave out the
    /// code "Empty".
    /// </summary>
    private List<TeacherSessionTypeDto> _sessionTypes = [];
    private List<ClassRoomDto> _classes = [];
    /// <summary>
    /// The Sunday the user asked for. It can differ from _week.WeekStart while a newer load is
    /// pending.
    /// </summary>
    private DateOnly _weekStart;
    /// <summary>
    /// Both are shown at the bottom of the page. Only a successful Load clears _error.
    /// </summary>
    private string? _error;
    private string? _msg;

    /// <summary>
    /// Describes the cell being edited. EditSlot sets these fields and SaveSlot reads them.
    /// _editClassId also keeps the default class chosen in OnInitializedAsync, which EditSlot falls
    /// back to.
    /// </summary>
    private Guid _editClassId;
    private DayOfWeek _editDay;
    private int _editPeriod;
    private DateOnly _editCal;
    private string _editTitle = "";
    private string _editType = "Lesson";
    /// <summary>
    /// Either "recurring" or "week". SaveSlot compares against "recurring" to decide whether a
    /// calendar date is sent.
    /// </summary>
    private string _editScope = "recurring";
    /// <summary>
    /// Bound to the two inputs in the session types modal. They are cleared after a type is
    /// created.
    /// </summary>
    private string _newTypeCode = "", _newTypeLabel = "";

    /// <summary>
    /// Sets the column order. Each value is also cast to int and used as a day offset from
    /// WeekStart, so the array must only hold days whose number matches that offset.
    /// </summary>
    private static readonly DayOfWeek[] WeekDays =
    [
        DayOfWeek.Sunday, DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday,
    ];

    /// <summary>
    /// Each sequence number is a constant tied to its place in the source, not a running counter,
    /// so Blazor's diff can match frames between renders. Frames inside loops reuse their number on
    /// every pass.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "minevo-page");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "style", "display:flex;justify-content:space-between;align-items:flex-start;gap:8px");
        builder.AddMarkupContent(4, "<h1 class=\"minevo-hello\" style=\"margin:0\">الكراس اليومي</h1> ");
        builder.OpenElement(5, "button");
        builder.AddAttribute(6, "type", "button");
        builder.AddAttribute(7, "class", "minevo-btn ghost sm");
        builder.AddAttribute(8, "style", "width:auto");
        // Opens the types modal through OpenSessionTypes, which fetches the list again first.
        builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenSessionTypes));
        builder.AddMarkupContent(10, "أنواع الحصص");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "att-head");
        builder.AddAttribute(13, "style", "margin:12px 0");
        builder.OpenElement(14, "button");
        builder.AddAttribute(15, "type", "button");
        builder.AddAttribute(16, "class", "minevo-btn ghost sm");
        // Moves the grid back one week. The next arrow moves it forward.
        builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShiftWeek(-7)));
        builder.AddMarkupContent(18, "‹");
        builder.CloseElement();
        builder.AddMarkupContent(19, " ");
        builder.OpenElement(20, "strong");
        // Shows the server's WeekStart and WeekEnd, not _weekStart, so the header always names the
        // week whose slots are on screen. Shows "—" before the first load.
        builder.AddContent(21, _week?.WeekStart.ToString("dd/MM") ?? "—");
        builder.AddMarkupContent(22, " — ");
        builder.AddContent(23, _week?.WeekEnd.ToString("dd/MM") ?? "");
        builder.CloseElement();
        builder.AddMarkupContent(24, " ");
        builder.OpenElement(25, "button");
        builder.AddAttribute(26, "type", "button");
        builder.AddAttribute(27, "class", "minevo-btn ghost sm");
        builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShiftWeek(7)));
        builder.AddMarkupContent(29, "›");
        builder.CloseElement();
        builder.CloseElement();

        var today = _today;
        // A lifted comparison against a null Count is false, so the card is skipped when today or
        // its Sessions list is null, and also when the list is empty.
        if (today?.Sessions?.Count > 0)
        {
            builder.OpenElement(30, "div");
            builder.AddAttribute(31, "class", "minevo-card");
            builder.OpenElement(32, "h2");
            builder.AddMarkupContent(33, "حصص اليوم (");
            builder.AddContent(34, today.DayNameAr);
            builder.AddContent(35, ")");
            builder.CloseElement();
            foreach (var session in today.Sessions)
            {
                builder.OpenElement(36, "div");
                builder.AddAttribute(37, "class", "today-sess");
                builder.OpenElement(38, "span");
                builder.AddAttribute(39, "class", "n");
                builder.AddContent(40, session.PeriodNumber);
                builder.CloseElement();
                builder.AddMarkupContent(41, " ");
                builder.OpenElement(42, "div");
                builder.OpenElement(43, "strong");
                // Known codes map to Arabic labels. Any other code, including a custom type, is
                // shown as it is.
                builder.AddContent(44, Label(session.SessionType));
                builder.CloseElement();
                builder.OpenElement(45, "div");
                builder.AddAttribute(46, "class", "minevo-sub");
                builder.AddContent(47, session.ClassName ?? "—");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        // Three states: loading placeholder, failed first load (no week yet), or the grid. After a
        // failed later load, _week still holds the previous week, so the grid stays up.
        if (_loading)
        {
            builder.AddMarkupContent(48, "<div class=\"minevo-empty\">...</div>");
        }
        else if (_week is null)
        {
            builder.AddMarkupContent(49, "<div class=\"minevo-err\">تعذّر التحميل</div>");
        }
        else
        {
            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "sf-stats");
            builder.AddAttribute(52, "style", "margin-bottom:12px");
            builder.OpenElement(53, "div");
            builder.AddMarkupContent(54, "<label>حصص</label>");
            builder.OpenElement(55, "b");
            // Totals come straight from the server DTO and are not recounted from Slots.
            builder.AddContent(56, _week.TotalSessions);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(57, " ");
            builder.OpenElement(58, "div");
            builder.AddMarkupContent(59, "<label>أيام عمل</label>");
            builder.OpenElement(60, "b");
            builder.AddContent(61, _week.WorkingDays);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(62, "div");
            builder.AddAttribute(63, "class", "journal-table-wrap");
            builder.OpenElement(64, "table");
            builder.AddAttribute(65, "class", "journal-table");
            builder.OpenElement(66, "thead");
            builder.OpenElement(67, "tr");
            builder.AddMarkupContent(68, "<th>حصة</th>");
            foreach (var day in WeekDays)
            {
                // The loaded week always starts on a Sunday and Sunday is 0, so adding the enum
                // value gives the column's date. For example, Thursday (4) is the start plus 4 days.
                var date = _week.WeekStart.AddDays((int)day);
                builder.OpenElement(69, "th");
                builder.AddContent(70, DayName(day));
                builder.AddMarkupContent(71, "<br>");
                builder.OpenElement(72, "small");
                builder.AddContent(73, date.ToString("dd/MM"));
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(74, "tbody");
            // Rows are fixed to periods 1 through 8, so slots with any other PeriodNumber are
            // never shown.
            for (var p = 1; p <= 8; p++)
            {
                // A for loop shares one variable across all its iterations, so the click lambda
                // would see p after the loop ends (9). The copy gives each row its own period. The
                // foreach variable dow needs no copy.
                var period = p;
                builder.OpenElement(75, "tr");
                builder.OpenElement(76, "td");
                builder.AddAttribute(77, "class", "jp");
                builder.AddContent(78, period.ToString("00"));
                builder.CloseElement();
                foreach (var dow in WeekDays)
                {
                    var cal = _week.WeekStart.AddDays((int)dow);
                    // Matches by period and calendar date. A cell with no slot gets null, and the
                    // type then falls back to "Empty".
                    var slot = FindSlot(period, cal);
                    var type = slot?.SessionType ?? "Empty";
                    builder.OpenElement(79, "td");
                    builder.OpenElement(80, "button");
                    builder.AddAttribute(81, "type", "button");
                    // Any code outside the four known ones, including custom types, gets the
                    // sess-empty class.
                    builder.AddAttribute(82, "class", "journal-cell " + SessionCss(type));
                    // Captures this iteration's day, period, date and slot, which may be null, so
                    // the editor opens prefilled for exactly this cell.
                    builder.AddAttribute(83, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditSlot(dow, period, cal, slot)));
                    if (type == "Empty")
                    {
                        builder.AddMarkupContent(84, "<span>+ إضافة</span>");
                    }
                    else
                    {
                        builder.OpenElement(85, "span");
                        builder.AddContent(86, Label(type));
                        // Marks week-only overrides, which the hint line under the table explains.
                        builder.AddContent(87, slot?.IsOverride == true ? " *" : "");
                        builder.CloseElement();
                        // In this branch slot is never null, since a null slot gives the type
                        // "Empty". The class line is skipped only when ClassName is blank.
                        if (!string.IsNullOrWhiteSpace(slot?.ClassName))
                        {
                            builder.OpenElement(88, "small");
                            builder.AddContent(89, slot.ClassName);
                            builder.CloseElement();
                        }
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(90, "<p class=\"hint\">* = تعديل خاص بهذا الأسبوع فقط</p>");
        }

        // The success message and the error are separate blocks, so both show if both are set.
        if (!string.IsNullOrEmpty(_msg))
        {
            builder.OpenElement(91, "div");
            builder.AddAttribute(92, "class", "minevo-ok");
            builder.AddContent(93, _msg);
            builder.CloseElement();
        }
        if (!string.IsNullOrEmpty(_error))
        {
            builder.OpenElement(94, "div");
            builder.AddAttribute(95, "class", "minevo-err");
            builder.AddContent(96, _error);
            builder.CloseElement();
        }
        builder.CloseElement();

        // The modals are emitted after the page container closes, so they sit outside
        // minevo-page in the markup.
        if (_editOpen)
        {
            builder.OpenElement(97, "div");
            builder.AddAttribute(98, "class", "minevo-modal open");
            builder.OpenElement(99, "div");
            builder.AddAttribute(100, "class", "minevo-modal-body");
            builder.OpenElement(101, "h2");
            builder.AddAttribute(102, "style", "margin:0 0 10px");
            builder.AddContent(103, _editTitle);
            builder.CloseElement();

            builder.OpenElement(104, "div");
            builder.AddAttribute(105, "class", "minevo-field");
            builder.AddMarkupContent(106, "<label>نوع الحصة</label> ");
            builder.OpenElement(107, "select");
            // Value, change binder and SetUpdatesAttributeName together do what @bind does,
            // keeping _editType in sync with the select.
            builder.AddAttribute(108, "value", BindConverter.FormatValue(_editType));
            builder.AddAttribute(109, "onchange", EventCallback.Factory.CreateBinder(this, value => _editType = value, _editType));
            builder.SetUpdatesAttributeName("value");
            // The options come from _sessionTypes. "Empty" is left out because a slot cannot be
            // saved as empty from here.
            foreach (var type in _sessionTypes.Where(x => x.Code != "Empty"))
            {
                builder.OpenElement(110, "option");
                builder.AddAttribute(111, "value", type.Code);
                builder.AddContent(112, type.LabelAr);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(113, "div");
            builder.AddAttribute(114, "class", "minevo-field");
            builder.AddMarkupContent(115, "<label>القسم</label> ");
            builder.OpenElement(116, "select");
            // Binds a Guid. If _editClassId is Guid.Empty, no option matches it, and SaveSlot
            // sends no class.
            builder.AddAttribute(117, "value", BindConverter.FormatValue(_editClassId));
            builder.AddAttribute(118, "onchange", EventCallback.Factory.CreateBinder(this, (Guid value) => _editClassId = value, _editClassId));
            builder.SetUpdatesAttributeName("value");
            foreach (var cls in _classes)
            {
                builder.OpenElement(119, "option");
                builder.AddAttribute(120, "value", cls.Id);
                builder.AddContent(121, cls.Name);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(122, "div");
            builder.AddAttribute(123, "class", "minevo-field");
            builder.AddMarkupContent(124, "<label>النطاق</label> ");
            builder.OpenElement(125, "select");
            builder.AddAttribute(126, "value", BindConverter.FormatValue(_editScope));
            builder.AddAttribute(127, "onchange", EventCallback.Factory.CreateBinder(this, value => _editScope = value, _editScope));
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(128, "option");
            builder.AddAttribute(129, "value", "recurring");
            builder.AddMarkupContent(130, "كل الأسابيع (ثابت)");
            builder.CloseElement();
            builder.AddMarkupContent(131, " ");
            builder.OpenElement(132, "option");
            builder.AddAttribute(133, "value", "week");
            builder.AddMarkupContent(134, "هذا الأسبوع فقط");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(135, "button");
            builder.AddAttribute(136, "type", "button");
            builder.AddAttribute(137, "class", "minevo-btn");
            // Bound to _saving, so the button stays disabled until SaveSlot's finally runs.
            builder.AddAttribute(138, "disabled", _saving);
            builder.AddAttribute(139, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveSlot));
            builder.AddMarkupContent(140, "حفظ");
            builder.CloseElement();
            builder.AddMarkupContent(141, " ");
            builder.OpenElement(142, "button");
            builder.AddAttribute(143, "type", "button");
            builder.AddAttribute(144, "class", "minevo-btn ghost");
            // Cancel only hides the modal. The _edit fields stay as they are until the next
            // EditSlot overwrites them.
            builder.AddAttribute(145, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _editOpen = false; }));
            builder.AddMarkupContent(146, "إلغاء");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        if (_typesOpen)
        {
            builder.OpenElement(147, "div");
            builder.AddAttribute(148, "class", "minevo-modal open");
            builder.OpenElement(149, "div");
            builder.AddAttribute(150, "class", "minevo-modal-body");
            builder.AddMarkupContent(151, "<h2 style=\"margin:0 0 10px\">أنواع الحصص</h2>");
            foreach (var type in _sessionTypes.Where(x => x.Code != "Empty"))
            {
                builder.OpenElement(152, "div");
                builder.AddAttribute(153, "class", "mon-card");
                builder.OpenElement(154, "strong");
                builder.AddContent(155, type.LabelAr);
                builder.CloseElement();
                builder.OpenElement(156, "div");
                builder.AddAttribute(157, "class", "hint");
                builder.AddContent(158, type.Code);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(159, "div");
            builder.AddAttribute(160, "class", "minevo-field");
            builder.AddMarkupContent(161, "<label>رمز جديد</label>");
            builder.OpenElement(162, "input");
            builder.AddAttribute(163, "dir", "ltr");
            builder.AddAttribute(164, "placeholder", "Lesson");
            builder.AddAttribute(165, "value", BindConverter.FormatValue(_newTypeCode));
            // Binding on onchange commits the text when the input changes and loses focus, not on
            // every keystroke.
            builder.AddAttribute(166, "onchange", EventCallback.Factory.CreateBinder(this, value => _newTypeCode = value, _newTypeCode));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(167, "div");
            builder.AddAttribute(168, "class", "minevo-field");
            builder.AddMarkupContent(169, "<label>الاسم</label>");
            builder.OpenElement(170, "input");
            builder.AddAttribute(171, "placeholder", "حصة درس");
            builder.AddAttribute(172, "value", BindConverter.FormatValue(_newTypeLabel));
            builder.AddAttribute(173, "onchange", EventCallback.Factory.CreateBinder(this, value => _newTypeLabel = value, _newTypeLabel));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(174, "button");
            builder.AddAttribute(175, "type", "button");
            builder.AddAttribute(176, "class", "minevo-btn");
            // AddSessionType returns without a request when either field is blank.
            builder.AddAttribute(177, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddSessionType));
            builder.AddMarkupContent(178, "إضافة نوع");
            builder.CloseElement();
            builder.AddMarkupContent(179, " ");
            builder.OpenElement(180, "button");
            builder.AddAttribute(181, "type", "button");
            builder.AddAttribute(182, "class", "minevo-btn ghost");
            builder.AddAttribute(183, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _typesOpen = false; }));
            builder.AddMarkupContent(184, "إغلاق");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    protected override async Task OnInitializedAsync()
    {
        // Without a token the page goes to /login and skips all loading. _loading stays true, so
        // only the placeholder renders meanwhile.
        if (string.IsNullOrEmpty(await Tokens.GetAccessTokenAsync()))
        {
            Nav.NavigateTo("/login", forceLoad: false);
            return;
        }

        // ClassCtx is loaded before HasClass and ClassId are read below.
        ClassCtx.Load();
        // Example: a Wednesday goes back 3 days to its Sunday. A Friday goes back 5 days, so on
        // Fridays and Saturdays the grid shows the week just ended.
        _weekStart = StartOfWeek(DateOnly.FromDateTime(DateTime.Today));
        // A null result becomes an empty list, so the class select and the Count check below stay
        // safe.
        _classes = await Api.GetClassesAsync() ?? [];
        // Default class order: the context's class, then the first class returned. With neither,
        // _editClassId stays Guid.Empty.
        if (ClassCtx.HasClass)
            _editClassId = ClassCtx.ClassId!.Value;
        else if (_classes.Count > 0)
            _editClassId = _classes[0].Id;
        await Load();
    }

    /// <summary>
    /// Fetches the session types, the week and today's plan one after another. Any exception is
    /// caught here and shown, so callers never see one.
    /// </summary>
    private async Task Load()
    {
        _loading = true;
        // Captured before the awaits so the result can be checked against _weekStart once the week
        // arrives.
        var start = _weekStart;
        try
        {
            _sessionTypes = await Api.GetSessionTypesAsync();
            var week = await Api.GetJournalWeekAsync(start);
            // An arrow tapped meanwhile asked for another week, which its own load shows.
            if (start != _weekStart) return;
            _week = week;
            // Always today's date, so the today card does not follow the arrows. It is fetched
            // again on every load.
            _today = await Api.GetJournalDayPlanAsync(DateOnly.FromDateTime(DateTime.Today));
            _error = null;
        }
        catch (Exception ex)
        {
            _error = ex.Message;
            // The grid stays on the week it shows, so its dates, its slots and the next arrow tap
            // agree.
            if (start == _weekStart && _week is not null) _weekStart = _week.WeekStart;
        }
        finally
        {
            // Runs on the early return as well as after success or failure.
            _loading = false;
        }
    }

    private async Task ShiftWeek(int days)
    {
        // _weekStart changes before Load starts, so a load still in flight for the old week sees
        // the mismatch and drops its result. Two quick taps forward cause two loads, and only the
        // second one updates _week.
        _weekStart = _weekStart.AddDays(days);
        await Load();
    }

    /// <summary>
    /// A linear search run once per cell, so a full render does 40 searches.
    /// </summary>
    private TeacherJournalSlotDto? FindSlot(int period, DateOnly cal) =>
        _week?.Slots.FirstOrDefault(s => s.PeriodNumber == period && s.CalendarDate == cal);

    private void EditSlot(DayOfWeek dow, int period, DateOnly cal, TeacherJournalSlotDto? slot)
    {
        _editDay = dow;
        _editPeriod = period;
        _editCal = cal;
        // Example: period 3 on a Monday dated 14/10 gives a title with "03", the Monday name and
        // "(14/10)".
        _editTitle = $"الحصة {period:00} — {DayName(dow)} ({cal:dd/MM})";
        // Uses the slot's own type unless there is no slot or its type is "Empty". In those cases
        // it defaults to "Lesson".
        _editType = slot?.SessionType is { } st and not "Empty" ? st : "Lesson";
        // Class order: the slot's class, then the context's class, then whatever _editClassId
        // already holds.
        _editClassId = slot?.ClassRoomId ?? ClassCtx.ClassId ?? _editClassId;
        // A week-only override opens with the week scope preselected, and every other cell opens
        // as recurring.
        _editScope = slot?.IsOverride == true ? "week" : "recurring";
        _editOpen = true;
    }

    private async Task SaveSlot()
    {
        _saving = true;
        try
        {
            var recurring = _editScope == "recurring";
            await Api.UpsertJournalSlotAsync(
                _editDay, _editPeriod, _editType,
                _editClassId == Guid.Empty ? null : _editClassId,
                isRecurring: recurring,
                calendarDate: recurring ? null : _editCal);
            // The modal closes only after the upsert succeeds. On failure it stays open and the
            // error shows below the page.
            _editOpen = false;
            _msg = recurring ? "تم — ينطبق كل الأسابيع" : "تم — هذا الأسبوع فقط";
            // Reloads so the grid and the override markers show the saved slot.
            await Load();
        }
        catch (Exception ex)
        {
            _error = ex.Message;
        }
        finally
        {
            _saving = false;
        }
    }

    private async Task OpenSessionTypes()
    {
        // Session types are refetched on every open so the list is current. This also replaces the
        // list used by the slot editor's type select. A failed fetch shows its error instead.
        try
        {
            _sessionTypes = await Api.GetSessionTypesAsync();
            _typesOpen = true;
        }
        catch (Exception ex)
        {
            _error = ex.Message;
        }
    }

    private async Task AddSessionType()
    {
        if (string.IsNullOrWhiteSpace(_newTypeCode) || string.IsNullOrWhiteSpace(_newTypeLabel))
            return;
        try
        {
            // Code and label are trimmed before they are sent, and the fields are cleared only
            // after the create succeeds.
            await Api.CreateSessionTypeAsync(_newTypeCode.Trim(), _newTypeLabel.Trim());
            _newTypeCode = _newTypeLabel = "";
            // Fetched again so both the modal list and the slot editor's select include the new
            // type.
            _sessionTypes = await Api.GetSessionTypesAsync();
            _msg = "أُضيف النوع";
        }
        catch (Exception ex)
        {
            _error = ex.Message;
        }
    }

    /// <summary>
    /// Moves back by the day's enum value, with Sunday as 0. Example: a Thursday (4) goes back 4
    /// days, and a Sunday stays where it is.
    /// </summary>
    private static DateOnly StartOfWeek(DateOnly d) => d.AddDays(-(int)d.DayOfWeek);

    /// <summary>
    /// Only Sunday to Thursday have Arabic names, matching WeekDays. Any other day falls back to
    /// its enum name.
    /// </summary>
    private static string DayName(DayOfWeek dow) => dow switch
    {
        DayOfWeek.Sunday => "الأحد",
        DayOfWeek.Monday => "الإثنين",
        DayOfWeek.Tuesday => "الثلاثاء",
        DayOfWeek.Wednesday => "الأربعاء",
        DayOfWeek.Thursday => "الخميس",
        _ => dow.ToString(),
    };

    private static string Label(string code) => code switch
    {
        "Lesson" => "حصة",
        "TD" => "TD",
        "Remediation" => "استدراك",
        "Reception" => "استقبال",
        _ => code,
    };

    /// <summary>
    /// The CSS class for each known code. Every other code, including "Empty" and custom types,
    /// gets sess-empty.
    /// </summary>
    private static string SessionCss(string code) => code switch
    {
        "Lesson" => "sess-lesson",
        "TD" => "sess-td",
        "Remediation" => "sess-rem",
        "Reception" => "sess-rec",
        _ => "sess-empty",
    };
}
