/*
 * Loads the selected child's timetable after the same token and child guards as the other pages.
 * SplitWeeks then turns the slots into week views keyed by day. A failure leaves _weeks empty and
 * stores the message, and the finally block always clears _loading.
 */
using System.Linq;
using Minevo.Apps.ApiClient;
using Microsoft.AspNetCore.Components;

namespace Minevo.Apps.ParentMaui.Components.Pages;

public partial class Schedule
{
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private global::Minevo.Apps.ParentMaui.Services.SelectedChildContext Child { get; set; } = default!;
    [Inject] private ITokenStore Tokens { get; set; } = default!;
    [Inject] private MinevoApiClient Api { get; set; } = default!;

    private bool _loading = true;
    private List<WeekView> _weeks = new();
    private string? _error;

    private sealed class WeekView
    {
        public string Title { get; set; } = "";
        public Dictionary<int, List<ScheduleSlotDto>> ByDay { get; set; } = new();
    }

    /// <summary>
    /// GridDays holds 0 to 4, which DayName maps to Sunday through Thursday.
    /// </summary>
    private static readonly int[] GridDays = { 0, 1, 2, 3, 4 };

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
            // A null response or null Slots becomes an empty list, and SplitWeeks turns that into
            // no weeks.
            var r = await Api.GetChildScheduleAsync((Guid)Child.ChildId!);
            var slots = r?.Slots ?? new List<ScheduleSlotDto>();
            _weeks = SplitWeeks(slots);
        }
        catch (Exception ex)
        {
            _weeks = new();
            _error = ex.Message;
        }
        finally
        {
            _loading = false;
        }
    }

    private static List<WeekView> SplitWeeks(IReadOnlyList<ScheduleSlotDto> slots)
    {
        if (slots.Count == 0)
            return [];

        var hasWeekA = slots.Any(s => s.WeekCycle == 1);
        var hasWeekB = slots.Any(s => s.WeekCycle == 2);

        IEnumerable<(string Name, IEnumerable<ScheduleSlotDto> Part)> buckets;
        if (hasWeekA || hasWeekB)
        {
            // Slots with any WeekCycle other than 1 or 2 land in both weeks. For example, cycles
            // {1, 2, 0} give week A the 1 and 0 slots and week B the 2 and 0 slots.
            buckets = new[]
            {
                ("الأسبوع أ", slots.Where(s => s.WeekCycle != 2)),
                ("الأسبوع ب", slots.Where(s => s.WeekCycle != 1))
            };
        }
        else
        {
            // With no slot on cycle 1 or 2, every slot goes into one week under a single title.
            buckets = new[] { ("الجدول الأسبوعي", (IEnumerable<ScheduleSlotDto>)slots) };
        }

        // Within each week, slots are grouped by DayOfWeek and sorted by StartsAt. A day with no
        // slots has no key, so readers of ByDay must handle a missing day.
        return buckets
            .Select(g => new WeekView
            {
                Title = g.Name,
                ByDay = g.Part
                    .GroupBy(s => s.DayOfWeek)
                    .ToDictionary(x => x.Key, x => x.OrderBy(s => s.StartsAt).ToList())
            })
            .ToList();
    }

    /// <summary>
    /// Values outside 0–6 fall through to the generic label followed by the number, so unexpected
    /// data still renders.
    /// </summary>
    private static string DayName(int d) => d switch
    {
        0 => "الأحد",
        1 => "الإثنين",
        2 => "الثلاثاء",
        3 => "الأربعاء",
        4 => "الخميس",
        5 => "الجمعة",
        6 => "السبت",
        _ => "يوم " + d
    };
}
