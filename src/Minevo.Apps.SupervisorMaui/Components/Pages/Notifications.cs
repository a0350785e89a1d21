/*
 * Shows the current user's notifications as clickable cards once it confirms that an access token
 * is stored, and redirects to /login if none is. The list is fetched once on initialization. A
 * null result or any exception leaves the list empty, which renders the empty-state message
 * instead of cards. The back button and each card both navigate to the root page.
 */
using Minevo.Apps.ApiClient;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Minevo.Apps.SupervisorMaui.Components.Pages;

[Route("/notifications")]
public class Notifications : ComponentBase
{
    [Inject] NavigationManager Nav { get; set; } = default!;
    [Inject] ITokenStore Tokens { get; set; } = default!;
    [Inject] MinevoApiClient Api { get; set; } = default!;
    private List<NotificationDto> _list = new();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "minevo-page");

        builder.OpenElement(2, "button");
        builder.AddAttribute(3, "class", "minevo-btn ghost sm");
        builder.AddAttribute(4, "style", "margin-bottom:12px");
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Nav.NavigateTo("/")));
        builder.AddContent(6, "رجوع");
        builder.CloseElement();

        builder.AddMarkupContent(7, "<h1 class=\"minevo-hello\">الإشعارات</h1>");

        if (_list.Count == 0)
        {
            builder.AddMarkupContent(8, "<div class=\"minevo-empty\">لا إشعارات</div>");
        }
        else
        {
            foreach (var n in _list)
            {
                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "minevo-card");
                builder.AddAttribute(11, "style", "cursor:pointer");
                // Each foreach iteration gets its own n, so each card's lambda passes its own
                // notification to Open.
                builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Open(n)));

                builder.OpenElement(13, "strong");
                builder.AddContent(14, n.Title);
                builder.CloseElement();

                builder.OpenElement(15, "p");
                builder.AddAttribute(16, "class", "hint");
                builder.AddContent(17, n.Body);
                builder.CloseElement();

                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "minevo-sub");
                // Converts the timestamp to the device's local zone, then formats it with the
                // current culture's general short date and short time pattern.
                builder.AddContent(20, n.CreatedAtNotify.ToLocalTime().ToString("g"));
                builder.CloseElement();

                builder.CloseElement();
            }
        }

        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        if (string.IsNullOrEmpty(await Tokens.GetAccessTokenAsync()))
        {
            Nav.NavigateTo("/login");
            return;
        }
        // Any exception, including a network failure, is swallowed here, and the page then looks
        // the same as one with no notifications.
        try
        {
            // Falls back to an empty list when the API returns null, so the Count check in
            // rendering never meets null.
            _list = await Api.GetMyNotificationsAsync() ?? new();
        }
        catch
        {
            _list = new();
        }
    }

    /// <summary>
    /// Navigates to the root page whichever notification was clicked.
    /// </summary>
    private void Open(NotificationDto n)
    {
        Nav.NavigateTo("/");
    }
}
