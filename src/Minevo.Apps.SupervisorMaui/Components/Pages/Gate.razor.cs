/*
 * Supervisor gate page that finds students from a typed query or a scanned QR code and records
 * gate actions for them. Every path ends in Search, which reloads _hits for the current _q, so the
 * list shows the new status after an action. _err is cleared when each operation starts and is set
 * from any exception's message.
 */
using Microsoft.AspNetCore.Components;
using Minevo.Apps.ApiClient;
using Minevo.Apps.SupervisorMaui.Services;

namespace Minevo.Apps.SupervisorMaui.Components.Pages;

public partial class Gate
{
    private const string enter = "enter";
    private const string late = "late";
    private const string exit = "exit";
    private const string exceptionExit = "exception-exit";
    private const string pickup = "pickup";

    private string _q = "";
    private List<SupervisorStudentHitDto> _hits = new();
    private string? _msg, _err;

    protected override async Task OnInitializedAsync()
    {
        // Without an access token the page goes to login and skips the first search. With a token,
        // the first search runs with an empty query.
        if (string.IsNullOrEmpty(await Tokens.GetAccessTokenAsync()))
        {
            Nav.NavigateTo("/login", false, false);
            return;
        }
        await Search();
    }

    private async Task OnQ(ChangeEventArgs e)
    {
        // A null change value becomes an empty query, and the search still runs.
        _q = e.Value?.ToString() ?? "";
        await Search();
    }

    private async Task Search()
    {
        // Any failure empties the list and shows the error.
        _err = null;
        try { _hits = await Api.SearchSupervisorStudentsAsync(_q); }
        catch (Exception ex) { _hits = new(); _err = ex.Message; }
    }

    private async Task Scan()
    {
        _err = null;
        try
        {
            var code = await Qr.ScanAsync();
            // A cancelled or blank scan leaves the query and the list unchanged.
            if (string.IsNullOrWhiteSpace(code)) return;
            _q = code.Trim();
            await Search();
        }
        catch (Exception ex) { _err = ex.Message; }
    }

    private async Task Act(Guid id, string action)
    {
        _err = null; _msg = null;
        try
        {
            await Api.SupervisorGateAsync(id, action);
            // An action that matches none of the five constants still succeeds, with the generic
            // message.
            _msg = action switch
            {
                enter => "سُجّل الدخول",
                late => "سُجّل التأخر",
                exit => "سُجّل الخروج",
                exceptionExit => "خروج استثنائي — أُعلم الولي",
                pickup => "تم الاستلام",
                _ => "تم",
            };
            await Search();
        }
        catch (Exception ex) { _err = ex.Message; }
    }

    /// <summary>
    /// Matching ignores case, so "LeftEarly" maps the same as "leftearly". Any other status gets
    /// the last label.
    /// </summary>
    private static string StatusAr(string s) => s.ToLowerInvariant() switch
    {
        "present" => "في المدرسة",
        "leftearly" => "خروج استثنائي",
        "out" => "خرج",
        "late" => "متأخر",
        "absent" => "غائب",
        _ => "لم يُسجَّل",
    };
}
