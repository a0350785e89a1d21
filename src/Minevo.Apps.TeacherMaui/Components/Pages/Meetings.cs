/*
 * Shows a teacher's meeting requests and lets them accept or decline pending ones.
 * OnInitializedAsync sends the user to /login when there is no access token. Otherwise it loads
 * the list into _list, which the render walks to draw one card per request. Each Pending card has
 * two buttons that call Reply, which sends a fixed status and message and then reloads _list from
 * the server. Any failure during loading or replying is stored in _error and shown under the list.
 */
using Minevo.Apps.ApiClient;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Minevo.Apps.TeacherMaui.Components.Pages;

[Route("/meetings")]
public class Meetings : ComponentBase
{
    [Inject]
    private NavigationManager Nav { get; set; } = null!;

    [Inject]
    private ITokenStore Tokens { get; set; } = null!;

    [Inject]
    private MinevoApiClient Api { get; set; } = null!;

    /// <summary>
    /// Starts empty, so the first render, before the load finishes, shows the "no requests" text.
    /// </summary>
    private List<MeetingRequestDto> _list = [];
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
        builder.AddMarkupContent(8, "<h1 class=\"minevo-hello\">طلبات اللقاء</h1>");

        // This branch also shows when loading failed, with the error rendered below it.
        if (_list.Count == 0)
        {
            builder.AddMarkupContent(9, "<div class=\"minevo-empty\">لا طلبات</div>");
        }
        else
        {
            foreach (var item in _list)
            {
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "minevo-card");

                builder.OpenElement(12, "strong");
                builder.AddContent(13, item.StudentName ?? "تلميذ");
                builder.CloseElement();

                builder.AddMarkupContent(14, "\r\n                ");
                builder.OpenElement(15, "p");
                builder.AddAttribute(16, "class", "hint");
                builder.AddContent(17, item.PreferredDate.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture));
                builder.AddContent(18, " ");
                builder.AddContent(19, item.PreferredTime);
                builder.AddMarkupContent(20, " — ");
                builder.AddContent(21, item.Note);
                builder.CloseElement();

                builder.AddMarkupContent(22, "\r\n                ");
                builder.OpenElement(23, "span");
                builder.AddAttribute(24, "class", "minevo-badge");
                builder.AddContent(25, item.Status);
                builder.CloseElement();

                // Exact, case-sensitive match: a status such as "pending" gets no buttons.
                if (item.Status == "Pending")
                {
                    builder.OpenElement(26, "div");
                    builder.AddAttribute(27, "class", "minevo-actions");
                    builder.AddAttribute(28, "style", "margin-top:10px");

                    builder.OpenElement(29, "button");
                    builder.AddAttribute(30, "class", "minevo-btn ok sm");
                    // The lambda captures this iteration's item, so each button replies for its
                    // own request's Id.
                    builder.AddAttribute(31, "onclick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => Reply(item.Id, true)));
                    builder.AddMarkupContent(32, "قبول");
                    builder.CloseElement();

                    builder.AddMarkupContent(33, "\r\n                        ");
                    builder.OpenElement(34, "button");
                    builder.AddAttribute(35, "class", "minevo-btn danger sm");
                    builder.AddAttribute(36, "onclick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => Reply(item.Id, false)));
                    builder.AddMarkupContent(37, "اعتذار");
                    builder.CloseElement();

                    builder.CloseElement();
                }

                builder.CloseElement();
            }
        }

        if (!string.IsNullOrEmpty(_error))
        {
            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "minevo-err");
            builder.AddContent(40, _error);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Without a token, the page navigates to /login and returns before any API call. This
    /// navigation has no forceLoad, unlike the one in Login.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        var token = await Tokens.GetAccessTokenAsync();
        if (string.IsNullOrEmpty(token))
        {
            Nav.NavigateTo("/login");
            return;
        }
        try
        {
            // A null result becomes an empty list, so the render's Count check never sees null.
            _list = await Api.GetMeetingsAsync() ?? [];
        }
        catch (Exception ex)
        {
            // The raw exception message is shown as it is, without the friendly mapping used on
            // the login page.
            _error = ex.Message;
        }
    }

    /// <summary>
    /// ok chooses between "Accepted" and "Declined" and sends a matching fixed reply text. The
    /// choice cannot be edited in the page.
    /// </summary>
    private async Task Reply(Guid id, bool ok)
    {
        _error = null;
        try
        {
            await Api.RespondMeetingAsync(id, ok ? "Accepted" : "Declined",
                ok ? "نرحّب بكم في الموعد المقترح." : "نعتذر، الموعد غير مناسب. نقترح التنسيق لاحقاً.");
            // If the reply call throws, this reload is skipped and the list keeps its old state;
            // _error is cleared first, so an earlier message does not outlive a later success.
            _list = await Api.GetMeetingsAsync() ?? [];
        }
        catch (Exception ex)
        {
            // The page re-renders after the handler, so the card list stays as it was and the
            // error appears under it.
            _error = ex.Message;
        }
    }
}
