/*
 * Supervisor dashboard logic that first checks for a stored access token, then loads the
 * supervisor's profile and class roster, and finally loads statistics for a date range. Class and
 * student selections and the period kind are held in fields. Each change updates those fields and
 * requests the statistics again. Any API failure is shown through _err as the exception message
 * instead of being rethrown.
 */
using Minevo.Apps.ApiClient;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System.Linq;

namespace Minevo.Apps.SupervisorMaui.Components.Pages;

public partial class Home : ComponentBase
{
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private ITokenStore Tokens { get; set; } = default!;
    [Inject] private MinevoApiClient Api { get; set; } = default!;

    private SupervisorProfileDto? _profile;
    private SupervisorStatsDto? _stats;
    private List<SupervisorRosterClassDto> _roster = new();
    /// <summary>
    /// Period kind read by Range; "day" and "week" have their own cases, and any other value is
    /// treated as the current month.
    /// </summary>
    private string _kind = "month";
    private Guid? _classId;
    private Guid? _studentId;
    private string? _err;
    private string _newCode = "";
    private string? _codeMsg;

    protected override async Task OnInitializedAsync()
    {
        // With no token there is nothing to load, so the page sends the user to login and returns
        // before any API call.
        if (string.IsNullOrEmpty(await Tokens.GetAccessTokenAsync())) { Nav.NavigateTo("/login"); return; }
        await Reload();
    }

    private IEnumerable<SupervisorRosterStudentDto> StudentsOfClass()
    {
        if (_classId is null) return Array.Empty<SupervisorRosterStudentDto>();
        // A class id that is not in the roster gives an empty list rather than null.
        return _roster.FirstOrDefault(c => c.Id == _classId)?.Students ?? new();
    }

    private async Task SetKind(string kind) { _kind = kind; await LoadStats(); }

    private async Task OnClass(ChangeEventArgs e)
    {
        // Clears the student first so a student from the previously chosen class is not sent with
        // the new class filter.
        _studentId = null;
        // A value that does not parse as a Guid sets the class to null, which drops the class
        // filter.
        _classId = Guid.TryParse(Convert.ToString(e.Value), out var g) ? g : null;
        await LoadStats();
    }

    private async Task OnStudent(ChangeEventArgs e)
    {
        _studentId = Guid.TryParse(Convert.ToString(e.Value), out var g) ? g : null;
        await LoadStats();
    }

    /// <summary>
    /// For example, with today the 15th, "week" gives the 9th to the 15th (seven days including
    /// today) and "month" gives the 1st to the 15th.
    /// </summary>
    private (DateOnly from, DateOnly to) Range()
    {
        var today = DateOnly.FromDateTime(DateTime.Today);
        return _kind switch
        {
            "day" => (today, today),
            "week" => (today.AddDays(-6), today),
            _ => (new DateOnly(today.Year, today.Month, 1), today),
        };
    }

    private async Task Reload()
    {
        _err = null;
        try
        {
            _profile = await Api.GetSupervisorProfileAsync();
            _roster = await Api.GetSupervisorRosterAsync();
            // Runs only after profile and roster succeed; if either throws, stats are not
            // requested.
            await LoadStats();
        }
        catch (Exception ex) { _err = ex.Message; }
    }

    private async Task LoadStats()
    {
        var (from, to) = Range();
        // On failure the previous _stats stays on screen alongside the error.
        try { _stats = await Api.GetSupervisorStatsAsync(from, to, _classId, _studentId); }
        catch (Exception ex) { _err = ex.Message; }
    }

    private async Task SaveCode()
    {
        _codeMsg = null;
        _err = null;
        try
        {
            await Api.ChangeSupervisorCodeAsync(_newCode);
            _codeMsg = "تم تغيير الرمز";
            _newCode = "";
            // Profile is fetched again after the change so the page shows the server's current
            // data.
            _profile = await Api.GetSupervisorProfileAsync();
        }
        catch (Exception ex) { _err = ex.Message; }
    }

    private async Task Logout()
    {
        await Tokens.ClearAsync();
        // Forced reload restarts the app UI, dropping all component state.
        Nav.NavigateTo("/login", true);
    }
}
