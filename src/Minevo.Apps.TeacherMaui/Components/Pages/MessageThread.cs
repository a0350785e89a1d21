/*
 * Renders one notebook conversation, chosen by the route Guid, as message bubbles followed by a
 * text box and a send button. Each time parameters are set, it checks for a stored access token,
 * sends the user to /login when there is none, and otherwise loads the thread through the API
 * client. Sending posts the trimmed text and then reloads the whole thread so the new message
 * appears. The _busy, _ok and _error fields control the button state and the status lines on the
 * next render.
 */
using Minevo.Apps.ApiClient;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Minevo.Apps.TeacherMaui.Components.Pages;

[Route("/messages/{Id:guid}")]
public class MessageThread : ComponentBase
{
    [Inject] private NavigationManager Nav { get; set; }
    [Inject] private ITokenStore Tokens { get; set; }
    [Inject] private MinevoApiClient Api { get; set; }

    [Parameter] public Guid Id { get; set; }

    /// <summary>
    /// Starts as an empty list so the first render, which happens before loading finishes, shows
    /// the empty-thread hint.
    /// </summary>
    private List<NotebookMessageDto> _thread = new List<NotebookMessageDto>();
    private string _body = "";
    private bool _busy;
    private string _ok;
    private string _error;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "minevo-page");

        builder.OpenElement(2, "button");
        builder.AddAttribute(3, "class", "minevo-btn ghost sm");
        builder.AddAttribute(4, "style", "margin-bottom:12px");
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Nav.NavigateTo("/messages")));
        builder.AddMarkupContent(6, "رجوع");
        builder.CloseElement();

        builder.AddMarkupContent(8, "<h1 class=\"minevo-hello\">محادثة الولي</h1>");

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "minevo-card");
        foreach (var message in _thread)
        {
            // Teacher and Admin authors get the "me" bubble, and any other role, including null,
            // gets "them".
            var mine = message.AuthorRole == "Teacher" || message.AuthorRole == "Admin";
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "bubble " + (mine ? "me" : "them"));
            builder.OpenElement(13, "strong");
            builder.AddContent(14, message.AuthorName ?? "—");
            builder.CloseElement();
            builder.OpenElement(16, "div");
            builder.AddContent(17, message.Body);
            builder.CloseElement();
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "minevo-sub");
            // Converts SentAt to device local time and formats it with the current culture's short
            // "g" pattern.
            builder.AddContent(21, message.SentAt.ToLocalTime().ToString("g"));
            builder.CloseElement();
            builder.CloseElement();
        }
        if (_thread.Count == 0)
        {
            builder.AddMarkupContent(22, "<div class=\"minevo-empty\" style=\"padding:8px\">ابدأ الرسالة أدناه</div>");
        }
        builder.CloseElement();

        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "minevo-field");
        builder.AddMarkupContent(26, "<label>رسالة للولي</label>");
        builder.OpenElement(27, "textarea");
        builder.AddAttribute(28, "rows", "3");
        builder.AddAttribute(29, "placeholder", "مثال: يحتاج مراجعة الدرس في البيت");
        builder.AddAttribute(30, "value", BindConverter.FormatValue(_body));
        // The binder writes the textarea into _body on the change event, not on every keystroke,
        // and SetUpdatesAttributeName marks value as the attribute this binding updates.
        builder.AddAttribute(31, "onchange", EventCallback.Factory.CreateBinder(this, value => _body = value, _body));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(33, "button");
        builder.AddAttribute(34, "class", "minevo-btn");
        // Keeps the button disabled while a send is in progress, and SendAsync's finally block
        // enables it again.
        builder.AddAttribute(35, "disabled", _busy);
        builder.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SendAsync));
        builder.AddMarkupContent(37, "إرسال");
        builder.CloseElement();

        if (!string.IsNullOrEmpty(_ok))
        {
            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "minevo-ok");
            builder.AddContent(40, _ok);
            builder.CloseElement();
        }
        if (!string.IsNullOrEmpty(_error))
        {
            builder.OpenElement(41, "div");
            builder.AddAttribute(42, "class", "minevo-err");
            builder.AddContent(43, _error);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    protected override async Task OnParametersSetAsync()
    {
        // A null or empty token stops here after redirecting, so no notebook request is made
        // without a session.
        if (string.IsNullOrEmpty(await Tokens.GetAccessTokenAsync()))
        {
            Nav.NavigateTo("/login");
            return;
        }
        try
        {
            // A null result or any exception leaves an empty list, so the page shows the hint
            // instead of failing.
            _thread = await Api.GetNotebookAsync(Id) ?? new List<NotebookMessageDto>();
        }
        catch { _thread = new List<NotebookMessageDto>(); }
    }

    private async Task SendAsync()
    {
        // Empty or whitespace-only text returns early and leaves every status field unchanged.
        if (string.IsNullOrWhiteSpace(_body)) return;
        _busy = true;
        _error = null;
        try
        {
            // If this call throws, _body keeps the typed text and only _error is set, so the user
            // can retry.
            await Api.SendNotebookAsync(Id, "مراسلة", _body.Trim(), false, null);
            _ok = "أُرسلت للولي";
            _body = "";
            _thread = await Api.GetNotebookAsync(Id) ?? new List<NotebookMessageDto>();
        }
        catch (Exception ex) { _error = ex.Message; }
        finally { _busy = false; }
    }
}
