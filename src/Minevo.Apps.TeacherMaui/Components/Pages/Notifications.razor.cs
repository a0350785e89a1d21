/*
 * Loads the page's data: without a stored access token it redirects to /login, otherwise it
 * fetches the user's notifications. Open routes a clicked card to a student's messages or to the
 * general messages view.
 */
using Minevo.Apps.ApiClient;
using Microsoft.AspNetCore.Components;

namespace Minevo.Apps.TeacherMaui.Components.Pages;

public partial class Notifications
{
    [Inject] private NavigationManager Nav { get; set; } = default!;

    [Inject] private ITokenStore Tokens { get; set; } = default!;

    [Inject] private MinevoApiClient Api { get; set; } = default!;

    private List<NotificationDto> _list = new();

    protected override async Task OnInitializedAsync()
    {
        var token = await Tokens.GetAccessTokenAsync();
        if (string.IsNullOrEmpty(token))
        {
            Nav.NavigateTo("/login");
            return;
        }

        // Failures and null results both become an empty list, so the page shows its placeholder
        // rather than an error.
        try
        {
            _list = await Api.GetMyNotificationsAsync() ?? new List<NotificationDto>();
        }
        catch
        {
            _list = new List<NotificationDto>();
        }
    }

    private void Open(NotificationDto n)
    {
        if (n.StudentId is { } sid)
            Nav.NavigateTo($"/messages/{sid}");
        else
            Nav.NavigateTo("/messages");
    }
}
