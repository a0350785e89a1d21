/*
 * Code-based sign-in. It fixes the API base URL and stores it, normalises the typed code, and logs
 * in. It continues only if the returned roles include Supervisor, GateStaff or SchoolAdmin (in any
 * letter case); otherwise it clears the stored tokens. _busy is reset in finally whatever the
 * outcome.
 */
using Minevo.Apps.ApiClient;
using Microsoft.AspNetCore.Components;

namespace Minevo.Apps.SupervisorMaui.Components.Pages;

public partial class Login : ComponentBase
{
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private ITokenStore Tokens { get; set; } = default!;
    [Inject] private MinevoApiClient Api { get; set; } = default!;

    private string _code = "";
    private bool _busy;
    private string? _error;

    private async Task DoLogin()
    {
        _busy = true;
        _error = null;
        try
        {
            var baseUrl = MinevoLanUrl.Normalize(MauiProgram.ResolveApiBase());
            Api.SetBaseUrl(baseUrl);
            // The base URL is applied to the client before any request and saved under "api_base".
            Microsoft.Maui.Storage.Preferences.Default.Set("api_base", baseUrl);
            var code = (_code ?? "").Trim().ToUpperInvariant();
            // For example " z2026 " becomes "Z2026" and is written back to the input field.
            _code = code;
            // Codes shorter than four characters are rejected locally without calling the server.
            if (string.IsNullOrWhiteSpace(code) || code.Length < 4) { _error = "اكتب رمز البطاقة كاملاً كما في الإدارة، مثال: Z2026"; return; }
            var r = await Api.LoginWithCodeAsync(code);
            var roles = r.Me.Roles ?? new List<string>();
            var isField = roles.Any(x => string.Equals(x, "Supervisor", StringComparison.OrdinalIgnoreCase)
                || string.Equals(x, "GateStaff", StringComparison.OrdinalIgnoreCase)
                || string.Equals(x, "SchoolAdmin", StringComparison.OrdinalIgnoreCase));
            if (!isField)
            {
                // With the tokens cleared, Home's token check sends this account back to login.
                await Tokens.ClearAsync();
                _error = "هذا الرمز لتطبيق الأستاذ أو ولي الأمر";
                return;
            }
            Nav.NavigateTo("/", true);
        }
        catch (Exception e) { _error = MinevoLanUrl.FriendlyError(e); }
        finally { _busy = false; }
    }
}
