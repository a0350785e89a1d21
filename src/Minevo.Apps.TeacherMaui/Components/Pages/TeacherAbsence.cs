/*
 * Lets a teacher tell the parents of a class that the teacher will be absent on a chosen day, with
 * an optional reason. On start the page sends visitors with no access token to the login page;
 * otherwise it loads the selected class context. Send posts the date, the reason and the selected
 * class id, which may be null, through the API client. It shows a success or error message, and a
 * busy flag disables the button while the call runs.
 */
using System.Globalization;
using Minevo.Apps.ApiClient;
using Minevo.Apps.TeacherMaui.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Minevo.Apps.TeacherMaui.Components.Pages;

[Route("/absence")]
public class TeacherAbsence : ComponentBase
{
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private SelectedClassContext ClassCtx { get; set; } = default!;
    [Inject] private ITokenStore Tokens { get; set; } = default!;
    [Inject] private MinevoApiClient Api { get; set; } = default!;

    /// <summary>
    /// The picker opens on today's date, and that date is sent if the teacher never changes it.
    /// </summary>
    private DateTime _date = DateTime.Today;
    private string _reason = "";
    private bool _busy;
    private string? _ok;
    private string? _error;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "minevo-page");

        builder.OpenElement(2, "button");
        builder.AddAttribute(3, "class", "minevo-btn ghost sm");
        builder.AddAttribute(4, "style", "margin-bottom:12px");
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Nav.NavigateTo("/")));
        builder.AddMarkupContent(6, "رجوع");
        builder.CloseElement();
        builder.AddMarkupContent(7, "\r\n    ");
        builder.AddMarkupContent(8, "<h1 class=\"minevo-hello\">غياب المعلم</h1>\r\n    ");
        builder.AddMarkupContent(9, "<p class=\"minevo-sub\">يُرسل لأولياء القسم عبر التطبيق وواتساب</p>\r\n\r\n    ");

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "minevo-card");

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "minevo-field");
        builder.AddMarkupContent(14, "<label>اليوم</label>\r\n            ");
        builder.OpenElement(15, "input");
        builder.AddAttribute(16, "type", "date");
        // The HTML date input exchanges values as yyyy-MM-dd, so the same format and the invariant
        // culture are used both to write and to parse the value.
        builder.AddAttribute(17, "value", BindConverter.FormatValue(_date, "yyyy-MM-dd", CultureInfo.InvariantCulture));
        builder.AddAttribute(18, "onchange", EventCallback.Factory.CreateBinder(this, (DateTime v) => _date = v, _date, "yyyy-MM-dd", CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(19, "\r\n        ");

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "minevo-field");
        builder.AddMarkupContent(22, "<label>السبب (اختياري)</label>\r\n            ");
        builder.OpenElement(23, "textarea");
        builder.AddAttribute(24, "rows", "2");
        builder.AddAttribute(25, "placeholder", "مثال: عطلة مرضية — الحصص مؤجّلة");
        builder.AddAttribute(26, "value", BindConverter.FormatValue(_reason, (CultureInfo?)null));
        // Bound on onchange, so _reason is updated when the textarea loses focus, not on each
        // keystroke.
        builder.AddAttribute(27, "onchange", EventCallback.Factory.CreateBinder(this, (string v) => _reason = v, _reason, (CultureInfo?)null));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(28, "\r\n        ");

        builder.OpenElement(29, "button");
        builder.AddAttribute(30, "class", "minevo-btn warn");
        // While a send is running the button is disabled, which stops a second tap from posting
        // the notice twice.
        builder.AddAttribute(31, "disabled", _busy);
        // For an async handler the component re-renders once the synchronous part finishes and
        // again when the task completes, so the disabled state shows during the call and the
        // result shows after it.
        builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Send));
        builder.AddMarkupContent(33, "إشعار أولياء القسم");
        builder.CloseElement();

        if (!string.IsNullOrEmpty(_ok))
        {
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "minevo-ok");
            builder.AddContent(36, _ok);
            builder.CloseElement();
        }
        if (!string.IsNullOrEmpty(_error))
        {
            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "minevo-err");
            builder.AddContent(39, _error);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // The else means the class context is loaded only for a signed-in user.
        if (string.IsNullOrEmpty(await Tokens.GetAccessTokenAsync()))
            Nav.NavigateTo("/login");
        else
            ClassCtx.Load();
    }

    private async Task Send()
    {
        _busy = true;
        // Both messages are cleared on each attempt, so an earlier success never stands beside a
        // new error.
        _error = _ok = null;
        try
        {
            // DateOnly.FromDateTime keeps only the calendar day of _date.
            await Api.NotifyTeacherAbsenceAsync(DateOnly.FromDateTime(_date), _reason, ClassCtx.ClassId);
            _ok = "أُرسل الإشعار للأولياء";
        }
        catch (Exception e) { _error = e.Message; }
        finally { _busy = false; }
    }
}
