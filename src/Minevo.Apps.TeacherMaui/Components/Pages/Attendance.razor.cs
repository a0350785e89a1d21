/*
 * Shows today's attendance for the selected class and lets the teacher toggle each student between
 * absent and checked in. Loading needs both an access token and a selected class, keeps only
 * students whose ClassRoomId matches, and seeds their statuses from today's server records. When a
 * check-in fails at the HTTP level, it is queued offline and shown as present. Every toggle ends
 * by recounting the totals.
 */
using Minevo.Apps.ApiClient;
using Minevo.Apps.TeacherMaui.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Minevo.Apps.TeacherMaui.Components.Pages;

public partial class Attendance
{
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private OfflineAttendanceQueue OfflineQ { get; set; } = default!;
    [Inject] private SelectedClassContext ClassCtx { get; set; } = default!;
    [Inject] private ITokenStore Tokens { get; set; } = default!;
    [Inject] private MinevoApiClient Api { get; set; } = default!;
    private List<StudentDto> _students = [];
    /// <summary>
    /// Maps a student id to a status string; a student missing from it counts as "None".
    /// </summary>
    private Dictionary<Guid, string> _status = new();
    private int _present, _absent, _late;
    private string? _msg, _error;

    protected override async Task OnInitializedAsync()
    {
        if (string.IsNullOrEmpty(await Tokens.GetAccessTokenAsync())) { Nav.NavigateTo("/login"); return; }
        ClassCtx.Load();
        if (!ClassCtx.HasClass) { Nav.NavigateTo("/select-class"); return; }
        var all = await Api.GetStudentsAsync() ?? [];
        _students = all.Where(s => s.ClassRoomId == ClassCtx.ClassId).ToList();
        try
        {
            // If fetching today's records fails, the error is swallowed and every student shows as
            // unmarked.
            var st = await Api.GetClassAttendanceTodayAsync(ClassCtx.ClassId!.Value) ?? [];
            foreach (var a in st) _status[a.StudentId] = a.Status;
        }
        catch { }
        Recount();
    }

    private void Recount()
    {
        // A "Late" student counts as both late and present. For example, 3 Present, 1 Late and 2
        // Absent give present 4, late 1 and absent 2.
        _present = _absent = _late = 0;
        foreach (var s in _students)
        {
            var st = _status.GetValueOrDefault(s.Id, "None");
            if (st == "Present") _present++;
            else if (st == "Absent") _absent++;
            else if (st == "Late") { _late++; _present++; }
        }
    }

    private static string Css(string st) => st switch { "Present" => "present", "Absent" => "absent", "Late" => "late", _ => "none" };
    private static string Label(string st) => st switch { "Present" => "حاضر", "Absent" => "غائب", "Late" => "متأخر", _ => "—" };

    private async Task Toggle(StudentDto s)
    {
        _error = _msg = null;
        var cur = _status.GetValueOrDefault(s.Id, "None");
        try
        {
            if (cur == "Present" || cur == "Late")
            {
                await Api.MarkAbsenceAsync(s.Id, "غياب");
                _status[s.Id] = "Absent";
                _msg = $"غياب: {s.FirstName}";
            }
            else
            {
                // The shown status comes from the server reply. Any exception other than
                // HttpRequestException falls to the outer catch, which leaves the status
                // unchanged.
                try { var r = await Api.CheckInAsync(s.Id, "Manual"); _status[s.Id] = r.Status; _msg = $"{s.FirstName}: مسجّل"; }
                catch (System.Net.Http.HttpRequestException) { OfflineQ.Enqueue(s.Id, "Manual"); _status[s.Id] = "Present"; _msg = $"{s.FirstName}: حُفظ محلياً — سيُزامن لاحقاً"; }
            }
        }
        catch (Exception ex) { _error = ex.Message; }
        // Runs even after an error, so the totals always match _status.
        Recount();
    }

    private async Task DownloadAttendancePdf()
    {
        if (!ClassCtx.HasClass)
            return;
        _error = null;
        try
        {
            var today = DateOnly.FromDateTime(DateTime.Today);
            // Covers the first day of the current month through today; on the 17th, that is days 1
            // to 17.
            var from = new DateOnly(today.Year, today.Month, 1);
            var path = $"api/v1/reports/classes/{ClassCtx.ClassId}/attendance.html?from={from:yyyy-MM-dd}&to={today:yyyy-MM-dd}";
            var html = await Api.GetReportHtmlAsync(path);
            await JS.InvokeVoidAsync("minevoPrintHtml", html);
        }
        catch (Exception ex)
        {
            _error = ex.Message;
        }
    }
}
