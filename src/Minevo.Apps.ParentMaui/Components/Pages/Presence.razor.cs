/*
 * Checks for a token and a selected child, then loads today's events for that child and sets the
 * fields the render reads. Either redirect returns early and leaves _loading true, so the
 * placeholder stays until navigation. Otherwise the finally block always clears _loading, whether
 * the fetch succeeded or failed.
 */
using System.Linq;
using Minevo.Apps.ApiClient;
using Microsoft.AspNetCore.Components;

namespace Minevo.Apps.ParentMaui.Components.Pages;

public partial class Presence
{
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private global::Minevo.Apps.ParentMaui.Services.SelectedChildContext Child { get; set; } = default!;
    [Inject] private ITokenStore Tokens { get; set; } = default!;
    [Inject] private MinevoApiClient Api { get; set; } = default!;

    private bool _loading = true;
    private bool _present;
    private string _lastUpdate = "—";
    private string _schoolName = "المدرسة";
    private List<(string Title, string Time)> _rows = new();
    private string? _error;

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
            return;
        }

        try
        {
            try
            {
                // The result is discarded and any exception from this call is swallowed, so its
                // failure never stops the day fetch below.
                await Api.GetMeAsync();
            }
            catch { }

            // HasChild was checked above before ChildId is unwrapped. DateTime.Today is the
            // device's local date.
            var day = await Api.GetChildDayAsync(Child.ChildId!.Value, DateOnly.FromDateTime(DateTime.Today));
            // A null Events becomes an empty list, which leaves _present false, _rows empty and
            // _lastUpdate at "—".
            var events = day.Events?.ToList() ?? new List<ChildDayEventDto>();

            foreach (var e in events.OrderBy(x => x.OccurredAt))
                _rows.Add((e.Title, e.OccurredAt.ToLocalTime().ToString("HH:mm")));

            // The child counts as present if any event's Type contains "Enter" (case-insensitive)
            // or its Title contains the Arabic check-in word. A null Type or Title matches nothing.
            var entry = events.FirstOrDefault(e => (e.Type?.Contains("Enter", StringComparison.OrdinalIgnoreCase) ?? false)
                                                || (e.Title?.Contains("دخول") ?? false));
            _present = entry is not null;
            // This takes the last event in API order, not in time order. If events arrive as 09:00
            // then 08:00, it shows 08:00 while the rows end at 09:00.
            _lastUpdate = events.LastOrDefault()?.OccurredAt.ToLocalTime().ToString("HH:mm") ?? "—";
        }
        catch (Exception ex)
        {
            // A failure shows the error instead of the not-checked-in state.
            _present = false;
            // The message is shown raw in the minevo-err div.
            _error = ex.Message;
        }
        finally
        {
            _loading = false;
        }
    }
}
