/*
 * Signs a parent in: it resolves and normalizes the API base URL, applies and saves it, and logs
 * in with the trimmed phone. It navigates to child selection only once a token is stored. Any
 * exception becomes a friendly message in _error.
 */
using Minevo.Apps.ApiClient;
using Microsoft.AspNetCore.Components;

namespace Minevo.Apps.ParentMaui.Components.Pages
{
    public partial class Login
    {
        [Inject] protected NavigationManager Nav { get; set; } = default!;
        [Inject] protected ITokenStore Tokens { get; set; } = default!;
        [Inject] protected MinevoApiClient Api { get; set; } = default!;

        string _phone = "", _password = "";
        string? _error; bool _busy;

        async Task DoLogin()
        {
            _busy = true; _error = null;
            try
            {
                var baseUrl = MinevoLanUrl.Normalize(MauiProgram.ResolveApiBase());
                Api.SetBaseUrl(baseUrl);
                Preferences.Default.Set("api_base", baseUrl); // persist good URL for restarts
                await Api.LoginAsync(_phone.Trim(), _password);
                // A blank stored token throws, so the catch shows an error instead of navigating.
                if (string.IsNullOrWhiteSpace(await Tokens.GetAccessTokenAsync()))
                    throw new InvalidOperationException("لم يُحفظ التوكن");
                Nav.NavigateTo("/select-child", forceLoad: true);
            }
            catch (Exception ex) { _error = MinevoLanUrl.FriendlyError(ex); }
            finally { _busy = false; }
        }
    }
}
