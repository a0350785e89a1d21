/*
 * Guards the profile page by redirecting to /login without a token and to /select-child when
 * preferences hold no child. It fetches nothing itself, because StudentFileView receives the id
 * from the render.
 */
using Minevo.Apps.ApiClient;
using Microsoft.AspNetCore.Components;

namespace Minevo.Apps.ParentMaui.Components.Pages;

public partial class Profile
{
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private global::Minevo.Apps.ParentMaui.Services.SelectedChildContext Child { get; set; } = default!;
    [Inject] private ITokenStore Tokens { get; set; } = default!;

    protected override async Task OnInitializedAsync()
    {
        if (string.IsNullOrEmpty(await Tokens.GetAccessTokenAsync()))
        {
            Nav.NavigateTo("/login");
            return;
        }

        Child.LoadFromPreferences();
        if (!Child.HasChild)
        {
            Nav.NavigateTo("/select-child");
        }
    }
}
