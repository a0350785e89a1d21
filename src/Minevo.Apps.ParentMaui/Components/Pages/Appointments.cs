/*
 * A Blazor page, built by hand with a render tree, where a signed-in parent asks the selected
 * child's teacher for a meeting and sees their earlier requests. On init it checks for an access
 * token and a selected child, redirecting otherwise, then loads the request list. The form fields
 * bind to private state, and Send posts that state through the API client, then reloads the list.
 * Rendering reads only the fields, so each event handler changes state and Blazor re-renders from
 * it.
 */
using System.Globalization;
using Minevo.Apps.ApiClient;
using Minevo.Apps.ParentMaui.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Minevo.Apps.ParentMaui.Components.Pages;

[Route("/appointments")]
public class Appointments : ComponentBase
{
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private SelectedChildContext Child { get; set; } = default!;
    [Inject] private ITokenStore Tokens { get; set; } = default!;
    [Inject] private MinevoApiClient Api { get; set; } = default!;

    /// <summary>
    /// The date starts at tomorrow, and the time field starts with a default value rather than
    /// empty. _mine is never null: every assignment falls back to a new list.
    /// </summary>
    private DateTime _date = DateTime.Today.AddDays(1);
    private string _time = "16:00";
    private string _note = "";
    private bool _busy;
    private string? _ok, _error;
    private List<MeetingRequestDto> _mine = new();

    /// <summary>
    /// Sequence numbers are fixed per source position, and the diff uses them to match frames
    /// between renders. A new element needs numbers not used elsewhere, or updates can be applied
    /// to the wrong nodes. The loop below reuses its numbers on each pass, which is allowed.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "minevo-page");

        b.OpenElement(2, "button");
        b.AddAttribute(3, "class", "minevo-btn ghost sm");
        b.AddAttribute(4, "style", "margin-bottom:12px");
        b.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Nav.NavigateTo("/more")));
        b.AddMarkupContent(6, "رجوع");
        b.CloseElement();
        b.AddMarkupContent(7, "\r\n    ");
        b.AddMarkupContent(8, "<h1 class=\"minevo-hello\">موعد مع المعلم</h1>\r\n    ");
        b.AddMarkupContent(9, "<p class=\"minevo-sub\">طلب لقاء مهذّب يصل للمعلم والتطبيق وواتساب</p>\r\n\r\n    ");

        b.OpenElement(10, "div");
        b.AddAttribute(11, "class", "minevo-card");

        b.OpenElement(12, "div");
        b.AddAttribute(13, "class", "minevo-field");
        b.AddMarkupContent(14, "<label>اليوم المفضّل</label>\r\n            ");
        b.OpenElement(15, "input");
        b.AddAttribute(16, "type", "date");
        // The date input works on invariant "yyyy-MM-dd" text, the format the HTML date control
        // exchanges. For example, a value of 5 March 2025 renders as "2025-03-05", and the binder
        // parses that back into _date on change.
        b.AddAttribute(17, "value", BindConverter.FormatValue(_date, "yyyy-MM-dd", CultureInfo.InvariantCulture));
        b.AddAttribute(18, "onchange", EventCallback.Factory.CreateBinder(this, v => _date = v, _date, "yyyy-MM-dd", CultureInfo.InvariantCulture));
        // This tells the renderer that onchange updates "value", so the DOM value stays in step
        // with the field after the user edits it.
        b.SetUpdatesAttributeName("value");
        b.CloseElement();
        b.CloseElement();
        b.AddMarkupContent(19, "\r\n        ");

        b.OpenElement(20, "div");
        b.AddAttribute(21, "class", "minevo-field");
        b.AddMarkupContent(22, "<label>الوقت المقترح</label>\r\n            ");
        b.OpenElement(23, "input");
        b.AddAttribute(24, "placeholder", "مثال: بعد الدوام 16:00");
        b.AddAttribute(25, "value", BindConverter.FormatValue(_time, (CultureInfo?)null));
        b.AddAttribute(26, "onchange", EventCallback.Factory.CreateBinder(this, v => _time = v!, _time, (CultureInfo?)null));
        b.SetUpdatesAttributeName("value");
        b.CloseElement();
        b.CloseElement();
        b.AddMarkupContent(27, "\r\n        ");

        b.OpenElement(28, "div");
        b.AddAttribute(29, "class", "minevo-field");
        b.AddMarkupContent(30, "<label>موضوع اللقاء</label>\r\n            ");
        b.OpenElement(31, "textarea");
        b.AddAttribute(32, "rows", "3");
        b.AddAttribute(33, "placeholder", "مثال: متابعة قراءة أحمد");
        b.AddAttribute(34, "value", BindConverter.FormatValue(_note, (CultureInfo?)null));
        b.AddAttribute(35, "onchange", EventCallback.Factory.CreateBinder(this, v => _note = v!, _note, (CultureInfo?)null));
        b.SetUpdatesAttributeName("value");
        b.CloseElement();
        b.CloseElement();
        b.AddMarkupContent(36, "\r\n        ");

        b.OpenElement(37, "button");
        b.AddAttribute(38, "class", "minevo-btn");
        // A false boolean leaves the disabled attribute out. The button is disabled only while
        // Send is running.
        b.AddAttribute(39, "disabled", _busy);
        b.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Send));
        b.AddMarkupContent(41, "إرسال الطلب");
        b.CloseElement();

        if (!string.IsNullOrEmpty(_ok))
        {
            b.OpenElement(42, "div");
            b.AddAttribute(43, "class", "minevo-ok");
            b.AddContent(44, _ok);
            b.CloseElement();
        }
        if (!string.IsNullOrEmpty(_error))
        {
            b.OpenElement(45, "div");
            b.AddAttribute(46, "class", "minevo-err");
            b.AddContent(47, _error);
            b.CloseElement();
        }
        b.CloseElement();
        b.AddMarkupContent(48, "\r\n\r\n    ");

        b.OpenElement(49, "div");
        b.AddAttribute(50, "class", "minevo-card");
        b.AddMarkupContent(51, "<h2>طلباتي</h2>");
        // With no requests, or after a failed load, a single empty-state line replaces the rows.
        if (_mine.Count == 0)
        {
            b.AddMarkupContent(52, "<div class=\"minevo-empty\" style=\"padding:12px\">لا طلبات بعد</div>");
        }
        else
        {
            foreach (var d in _mine)
            {
                b.OpenElement(53, "div");
                b.AddAttribute(54, "class", "minevo-row");
                b.OpenElement(55, "div");
                b.OpenElement(56, "strong");
                // In a custom format string, "/" stands for the current culture's date separator,
                // so the printed separator follows the device culture.
                b.AddContent(57, d.PreferredDate.ToString("dd/MM/yyyy"));
                b.AddContent(58, " ");
                b.AddContent(59, d.PreferredTime);
                b.CloseElement();
                b.AddMarkupContent(60, "\r\n                        ");
                b.OpenElement(61, "div");
                b.AddAttribute(62, "class", "minevo-sub");
                b.AddContent(63, d.Note);
                b.CloseElement();
                b.CloseElement();
                b.AddMarkupContent(64, "\r\n                    ");
                b.OpenElement(65, "span");
                b.AddAttribute(66, "class", "minevo-badge");
                b.AddContent(67, StatusAr(d.Status));
                b.CloseElement();
                b.CloseElement();
            }
        }
        b.CloseElement();
        b.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // Without a stored token, the page goes to login and loads nothing else. The child check
        // comes after this, reading saved preferences.
        if (string.IsNullOrEmpty(await Tokens.GetAccessTokenAsync()))
        { Nav.NavigateTo("/login"); return; }
        Child.LoadFromPreferences();
        if (!Child.HasChild) { Nav.NavigateTo("/select-child"); return; }
        // Any load failure is swallowed, and the page shows an empty list instead of an error.
        try { _mine = await Api.GetMeetingsAsync() ?? new(); }
        catch { _mine = new(); }
    }

    /// <summary>
    /// Blazor re-renders when this task first yields and again when it completes. That is how the
    /// disabled button and the cleared messages appear before the API call returns.
    /// </summary>
    private async Task Send()
    {
        // With no selected child, nothing is sent and no message appears.
        if (Child.ChildId is null) return;
        _busy = true; _ok = _error = null;
        try
        {
            // Only the date part of _date is sent. The time and note go as free text, so an empty
            // note is passed as it is.
            await Api.CreateMeetingAsync(Child.ChildId.Value,
                DateOnly.FromDateTime(_date), _time, _note);
            _ok = "أُرسل طلب الموعد";
            // This reload runs only after a successful create. If the reload throws, _ok is
            // already set, so both the success and error messages show.
            _mine = await Api.GetMeetingsAsync() ?? new();
        }
        catch (Exception ex) { _error = ex.Message; }
        finally { _busy = false; }
    }

    /// <summary>
    /// The wire status strings map to display labels. "Accepted" and "Declined" get their own
    /// labels, and every other value falls to the default label.
    /// </summary>
    private static string StatusAr(string s) => s switch
    {
        "Accepted" => "مقبول",
        "Declined" => "معتذَر",
        _ => "قيد الانتظار",
    };
}
