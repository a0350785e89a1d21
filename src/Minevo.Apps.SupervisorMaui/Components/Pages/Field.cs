/*
 * A hand-built Blazor page for a supervisor, with three cards: today's meal count, a per-class
 * study-hall attendance form, and a guardian pickup check. OnInitializedAsync checks for a stored
 * access token and redirects to /login if there is none. Otherwise it loads the daily summary and
 * the class list, ignoring any load failure so the page still renders. BuildRenderTree only reads
 * the private fields. SaveHall, Lookup and Visit call the API and write those fields, and the page
 * re-renders after each handler. Visit does something only after a Lookup has filled _pickup.
 */
using System.Globalization;
using Minevo.Apps.ApiClient;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Minevo.Apps.SupervisorMaui.Components.Pages;

[Route("/field")]
public class Field : ComponentBase
{
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private ITokenStore Tokens { get; set; } = null!;
    [Inject] private MinevoApiClient Api { get; set; } = null!;

    /// <summary>
    /// Stays null until the summary loads, or for good if that call throws; while null, the
    /// meal-count row is left out.
    /// </summary>
    private SupervisorTodayDto? _today;
    /// <summary>
    /// Starts empty so the class select renders with no options when the class list fails to load.
    /// </summary>
    private List<ClassRoomDto> _classes = new();
    /// <summary>
    /// Guid.Empty means no class is chosen, and SaveHall then returns without calling the API.
    /// </summary>
    private Guid _classId;
    private int _present;
    private int _absent;
    /// <summary>
    /// An empty string hides the confirmation div under the attendance button.
    /// </summary>
    private string _hallMsg = "";
    private string _pickupQuery = "";
    /// <summary>
    /// Set by Lookup and reset to null when the search finds nothing; while null, the guardian rows
    /// and both visit buttons are not rendered.
    /// </summary>
    private SupervisorPickupLookupDto? _pickup;
    private string _visitMsg = "";

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        // Sequence numbers are fixed per source position, and Blazor's diff compares them between
        // renders. They must stay constant and increasing when this tree is edited. The loops
        // reuse the same numbers for every item.
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "minevo-page");
        b.AddMarkupContent(2, "<h1 class=\"minevo-hello\">الميدان</h1>\r\n    ");
        b.AddMarkupContent(3, "<p class=\"minevo-sub\">مطعم · مداومة · استقبال أولياء — بلا دروس أو مكتبة منهاج</p>\r\n\r\n    ");

        // Canteen card
        b.OpenElement(4, "div");
        b.AddAttribute(5, "class", "minevo-card");
        b.AddMarkupContent(6, "<h2>المطعم</h2>");
        if (_today is not null)
        {
            b.OpenElement(7, "div");
            b.AddAttribute(8, "class", "minevo-row");
            b.AddMarkupContent(9, "<span>وجبات اليوم</span>");
            b.OpenElement(10, "strong");
            b.AddContent(11, _today.MealsEaten);
            b.CloseElement();
            b.CloseElement();
        }
        b.AddMarkupContent(12, "<p class=\"minevo-sub\">سجّل الوجبة بمسح بطاقة التلميذ من شاشة البوابة عند باب المطعم (إجراء الدخول لا يكفي).</p>");
        b.CloseElement();
        b.AddMarkupContent(13, "\r\n\r\n    ");

        // Study hall card
        b.OpenElement(14, "div");
        b.AddAttribute(15, "class", "minevo-card");
        b.AddMarkupContent(16, "<h2>المداومة / المذاكرة</h2>\r\n        ");

        b.OpenElement(17, "div");
        b.AddAttribute(18, "class", "minevo-field");
        b.AddMarkupContent(19, "<label>القسم</label>\r\n            ");
        b.OpenElement(20, "select");
        // The value is formatted from _classId, and the onchange binder parses the chosen option's
        // value back to a Guid. SetUpdatesAttributeName then keeps the rendered value in step with
        // the field.
        b.AddAttribute(21, "value", BindConverter.FormatValue<Guid>(_classId, null));
        b.AddAttribute(22, "onchange", EventCallback.Factory.CreateBinder<Guid>(this, v => _classId = v, _classId, null));
        b.SetUpdatesAttributeName("value");
        foreach (var c in _classes)
        {
            b.OpenElement(23, "option");
            // Each option carries the class Id, which is the text the binder parses into _classId.
            b.AddAttribute(24, "value", c.Id);
            b.AddContent(25, c.Name);
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseElement();
        b.AddMarkupContent(26, "\r\n        ");

        b.OpenElement(27, "div");
        b.AddAttribute(28, "class", "minevo-field");
        b.AddMarkupContent(29, "<label>حاضرون</label>");
        b.OpenElement(30, "input");
        b.AddAttribute(31, "type", "number");
        // InvariantCulture is used both to format and to parse, so the device locale cannot change
        // how the count is written or read.
        b.AddAttribute(32, "value", BindConverter.FormatValue(_present, CultureInfo.InvariantCulture));
        b.AddAttribute(33, "onchange", EventCallback.Factory.CreateBinder(this, (int v) => _present = v, _present, CultureInfo.InvariantCulture));
        b.SetUpdatesAttributeName("value");
        b.CloseElement();
        b.CloseElement();
        b.AddMarkupContent(34, "\r\n        ");

        b.OpenElement(35, "div");
        b.AddAttribute(36, "class", "minevo-field");
        b.AddMarkupContent(37, "<label>غائبون</label>");
        b.OpenElement(38, "input");
        b.AddAttribute(39, "type", "number");
        b.AddAttribute(40, "value", BindConverter.FormatValue(_absent, CultureInfo.InvariantCulture));
        b.AddAttribute(41, "onchange", EventCallback.Factory.CreateBinder(this, (int v) => _absent = v, _absent, CultureInfo.InvariantCulture));
        b.SetUpdatesAttributeName("value");
        b.CloseElement();
        b.CloseElement();
        b.AddMarkupContent(42, "\r\n        ");

        b.OpenElement(43, "button");
        b.AddAttribute(44, "class", "minevo-btn");
        // SaveHall reads _classId, _present and _absent as the binders last set them.
        b.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveHall));
        b.AddMarkupContent(46, "تسجيل الحضور");
        b.CloseElement();
        if (!string.IsNullOrEmpty(_hallMsg))
        {
            b.OpenElement(47, "div");
            b.AddAttribute(48, "class", "minevo-ok");
            b.AddContent(49, _hallMsg);
            b.CloseElement();
        }
        b.CloseElement();
        b.AddMarkupContent(50, "\r\n\r\n    ");

        // Parent reception card
        b.OpenElement(51, "div");
        b.AddAttribute(52, "class", "minevo-card");
        b.AddMarkupContent(53, "<h2>استقبال ولي</h2>\r\n        ");
        b.AddMarkupContent(54, "<p class=\"minevo-sub\">لا تظهر كل بيانات الطفل — الاسم، القسم، هل يحق له الاستلام.</p>\r\n        ");

        b.OpenElement(55, "div");
        b.AddAttribute(56, "class", "minevo-field");
        b.OpenElement(57, "input");
        b.AddAttribute(58, "placeholder", "اسم التلميذ");
        b.AddAttribute(59, "value", BindConverter.FormatValue(_pickupQuery, null));
        // The query is stored on change, so the text is committed when the input loses focus,
        // before the search button's click runs.
        b.AddAttribute(60, "onchange", EventCallback.Factory.CreateBinder(this, (string v) => _pickupQuery = v, _pickupQuery, null));
        b.SetUpdatesAttributeName("value");
        b.CloseElement();
        b.CloseElement();
        b.AddMarkupContent(61, "\r\n        ");

        b.OpenElement(62, "button");
        b.AddAttribute(63, "class", "minevo-btn ghost");
        b.AddAttribute(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Lookup));
        b.AddMarkupContent(65, "بحث");
        b.CloseElement();

        if (_pickup is not null)
        {
            b.OpenElement(66, "strong");
            b.AddContent(67, _pickup.StudentName);
            b.CloseElement();
            b.AddMarkupContent(68, "\r\n            ");
            b.OpenElement(69, "div");
            b.AddAttribute(70, "class", "minevo-sub");
            // A missing class name renders as empty text.
            b.AddContent(71, _pickup.ClassName ?? "");
            b.CloseElement();

            // A null People list is treated as empty, so only the name and class show.
            foreach (var person in _pickup.People ?? new List<SupervisorGuardianDto>())
            {
                b.OpenElement(72, "div");
                b.AddAttribute(73, "class", "minevo-row");
                b.OpenElement(74, "span");
                b.AddContent(75, person.Name);
                b.CloseElement();
                b.AddMarkupContent(76, "\r\n                    ");
                b.OpenElement(77, "span");
                // The badge class ends in "ok" or "warn" depending on CanPickup, and the label
                // follows the same flag.
                b.AddAttribute(78, "class", "minevo-badge " + (person.CanPickup ? "ok" : "warn"));
                b.AddContent(79, person.CanPickup ? "يحق له الاستلام" : "لا يُسلَّم له");
                b.CloseElement();
                b.CloseElement();
            }

            b.OpenElement(80, "div");
            b.AddAttribute(81, "class", "minevo-actions");
            b.OpenElement(82, "button");
            b.AddAttribute(83, "class", "minevo-btn sm");
            // Each lambda passes a fixed action string to Visit. Visit sends "received" or
            // "redirected" as given.
            b.AddAttribute(84, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Visit("received")));
            b.AddMarkupContent(85, "تم استقبال الولي");
            b.CloseElement();
            b.AddMarkupContent(86, "\r\n                ");
            b.OpenElement(87, "button");
            b.AddAttribute(88, "class", "minevo-btn sm ghost");
            b.AddAttribute(89, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Visit("redirected")));
            b.AddMarkupContent(90, "توجيه إلى الإدارة");
            b.CloseElement();
            b.CloseElement();
        }

        if (!string.IsNullOrEmpty(_visitMsg))
        {
            b.OpenElement(91, "div");
            b.AddAttribute(92, "class", "minevo-ok");
            b.AddContent(93, _visitMsg);
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // The token is checked before any API call, and the return skips both loads after the
        // redirect.
        if (string.IsNullOrEmpty(await Tokens.GetAccessTokenAsync()))
        {
            Nav.NavigateTo("/login");
            return;
        }
        // A failure here leaves _today null, which only hides the meal row.
        try { _today = await Api.GetSupervisorTodayAsync(); } catch { }
        try
        {
            _classes = await Api.GetClassesAsync();
            // Selecting the first class keeps _classId matching the option the select shows first;
            // an empty list leaves Guid.Empty.
            _classId = _classes.FirstOrDefault()?.Id ?? Guid.Empty;
        }
        catch { }
    }

    private async Task SaveHall()
    {
        // This blocks saving when no class exists.
        if (_classId == Guid.Empty) return;
        // An exception from this call is not caught here, so _hallMsg is set only after the save
        // completes.
        await Api.SaveStudyHallAsync(_classId, _present, _absent);
        _hallMsg = "سُجّلت المداومة";
    }

    private async Task Lookup()
    {
        // Only the first search result is used. If a query matches three students, the page shows
        // the first one's pickup details.
        var rows = await Api.SearchSupervisorStudentsAsync(_pickupQuery);
        var hit = rows.FirstOrDefault();
        // Clearing _pickup removes the previous student's guardians and buttons when a new search
        // finds nobody.
        if (hit is null) { _pickup = null; return; }
        // The second call fetches the guardian details by the matched row's Id.
        _pickup = await Api.GetSupervisorPickupAsync(hit.Id);
    }

    private async Task Visit(string action)
    {
        // This guards against a click arriving after _pickup was cleared.
        if (_pickup is null) return;
        await Api.SaveParentVisitAsync(_pickup.StudentId, action);
        // Any action other than "received" gets the redirected message, so a new action string
        // also needs its own message here.
        _visitMsg = action == "received" ? "سُجّل الاستقبال" : "وُجّه إلى الإدارة";
    }
}
