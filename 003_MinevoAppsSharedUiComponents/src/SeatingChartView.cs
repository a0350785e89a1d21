using Microsoft.AspNetCore.Components;
using Minevo.Apps.ApiClient;

namespace Minevo.Apps.SharedUi.Components;

public class SeatingChartView : ComponentBase
{
    [Parameter] public ClassSeatingDto? Chart { get; set; }
    [Parameter] public bool ParentView { get; set; }
    [Parameter] public bool EditMode { get; set; }
    [Parameter] public Guid? SelectedStudentId { get; set; }
    [Parameter] public EventCallback<(int row, int table, int seat)> OnSeat { get; set; }
    [Parameter] public EventCallback<Guid> OnUnassigned { get; set; }

    /// <summary>
    /// Returns null when no chart is set or no seat matches the row, table and seat indices. If
    /// several seats match, the first one wins.
    /// </summary>
    private SeatCellDto? Cell(int r, int t, int s) =>
        Chart?.Seats.FirstOrDefault(x => x.RowIndex == r && x.TableIndex == t && x.SeatIndex == s);
}
