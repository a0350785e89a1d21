/*
 * Renders the teacher sign-in page and exchanges the typed card code for a session. The page draws
 * a code input and a button, and DoLogin runs when the button is clicked. DoLogin first points the
 * API client at the resolved base URL, then normalizes and checks the code, then logs in and
 * checks the roles before going to class selection. The fields _code, _busy and _error are shared
 * between the render and DoLogin, and each change shows up on the next render.
 */
using Minevo.Apps.ApiClient;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Maui.Storage;

namespace Minevo.Apps.TeacherMaui.Components.Pages;

[Route("/login")]
public class Login : ComponentBase
{
    [Inject]
    private NavigationManager Nav { get; set; } = null!;

    [Inject]
    private ITokenStore Tokens { get; set; } = null!;

    [Inject]
    private MinevoApiClient Api { get; set; } = null!;

    /// <summary>
    /// Two-way bound to the input; DoLogin overwrites it with the trimmed, uppercased form.
    /// </summary>
    private string _code = "";
    private bool _busy;
    private string? _error;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "login-stage");
        builder.AddMarkupContent(2,
            "<div class=\"login-hero-pro teacher\"><div class=\"minevo-brand\">IC</div>\r\n" +
            "        <h1>MINEVO أستاذ</h1>\r\n" +
            "        <p>أنجز عملك بسرعة، وافهم تلاميذك بشكل أفضل</p></div>\r\n    ");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "minevo-page");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "minevo-card login-card-pro");

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "minevo-field");
        builder.AddMarkupContent(9, "<label>رمز دخول البوابة</label>\r\n                ");
        builder.OpenElement(10, "input");
        builder.AddAttribute(11, "dir", "ltr");
        builder.AddAttribute(12, "placeholder", "مثال: A7K3M9");
        builder.AddAttribute(13, "style",
            "letter-spacing:.14em;font-weight:800;text-transform:uppercase;text-align:center;font-size:1.15rem");
        // The value is formatted from _code and the onchange binder writes the text back.
        // SetUpdatesAttributeName lets the renderer know the browser changes "value" itself, so
        // later diffs compare against what is really in the box.
        builder.AddAttribute(14, "value", BindConverter.FormatValue(_code));
        builder.AddAttribute(15, "onchange",
            EventCallback.Factory.CreateBinder(this, value => _code = value, _code));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(16, "\r\n            ");
        builder.OpenElement(17, "button");
        builder.AddAttribute(18, "class", "minevo-btn");
        // While a login is in flight, the button is disabled and shows "..." so a second click
        // cannot start a parallel DoLogin.
        builder.AddAttribute(19, "disabled", _busy);
        builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DoLogin()));
        builder.AddContent(21, _busy ? "..." : "دخول");
        builder.CloseElement();

        if (!string.IsNullOrEmpty(_error))
        {
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "minevo-err");
            builder.AddContent(24, _error);
            builder.CloseElement();
        }

        builder.AddMarkupContent(25,
            "<p class=\"minevo-sub\" style=\"text-align:center;margin-top:14px\">الرمز من بطاقة المعلم في الإدارة</p>");

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private async Task DoLogin()
    {
        _busy = true;
        _error = null;
        try
        {
            // The base URL is resolved and set on the client on every attempt, before any request.
            // It is saved under "api_base" even when the code check below fails.
            var baseUrl = MinevoLanUrl.Normalize(MauiProgram.ResolveApiBase());
            Api.SetBaseUrl(baseUrl);
            Preferences.Default.Set("api_base", baseUrl);

            // Example: " a7k3m9 " becomes "A7K3M9". Writing it back makes the input show that
            // normalized form.
            var code = (_code ?? "").Trim().ToUpperInvariant();
            _code = code;
            // A code shorter than four characters, such as "AB1", never reaches the server.
            if (string.IsNullOrWhiteSpace(code) || code.Length < 4)
            {
                _error = "اكتب رمز البطاقة كاملاً كما في الإدارة، مثال: ZIN2026";
                return;
            }

            var auth = await Api.LoginWithCodeAsync(code);
            var roles = auth.Me.Roles ?? new List<string>();
            // A role set such as Supervisor with no Teacher is turned away, and the token store is
            // cleared. Supervisor together with Teacher passes, and role names match without
            // regard to case.
            if (roles.Any(r => string.Equals(r, "Supervisor", StringComparison.OrdinalIgnoreCase) ||
                                string.Equals(r, "GateStaff", StringComparison.OrdinalIgnoreCase)) &&
                !roles.Any(r => string.Equals(r, "Teacher", StringComparison.OrdinalIgnoreCase)))
            {
                await Tokens.ClearAsync();
                _error = "هذا الرمز لتطبيق المراقب";
                return;
            }

            // forceLoad reloads the app, so the next page starts fresh with the new session.
            Nav.NavigateTo("/select-class", forceLoad: true);
        }
        catch (Exception ex)
        {
            _error = MinevoLanUrl.FriendlyError(ex);
        }
        finally
        {
            // This runs on the early returns too, so the button is always enabled again.
            _busy = false;
        }
    }
}
