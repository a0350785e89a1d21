/*
 * Renders a classroom seating grid as rows of tables, each holding seats, under a board heading.
 * Each seat finds its occupant by row, table and seat index and builds its CSS classes from
 * occupancy, the parent-view name rule, ownership, presence and the selected student. In edit mode
 * outside parent view, seat clicks raise OnSeat with the (row, table, seat) triple, and chips for
 * unseated pupils raise OnUnassigned with a student id. The component never sets SelectedStudentId
 * itself, so the highlight moves only when the host passes a new value.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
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

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // A null chart renders nothing at all, not even the outer wrapper.
        if (Chart is null) return;
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "seat-chart");
        __builder.AddMarkupContent(2, "<div class=\"seat-board\">السبورة</div>");
        // The grid size comes from the counts, not from Seats. For example, 2 rows, 3 tables and 2
        // seats per table give 12 cells, and a cell with no matching seat entry renders as empty.
        for (var r = 0; r < Chart.RowCount; r++)
        {
            __builder.OpenElement(3, "div");
            __builder.AddAttribute(4, "class", "seat-row");
            for (var t = 0; t < Chart.TableCount; t++)
            {
                __builder.OpenElement(5, "div");
                __builder.AddAttribute(6, "class", "seat-table");
                for (var s = 0; s < Chart.SeatsPerTable; s++)
                {
                    var o = Cell(r, t, s)?.Occupant;
                    // A parent sees a name (and presence) only on the own child's seat.
                    var named = o is not null && (!ParentView || o.IsMine);
                    // A parent viewing another child's seat gets "seat taken" with no presence
                    // class. Their own child with presence "Absent" gets "seat absent mine". A
                    // null SelectedStudentId never matches, so nothing gets " sel".
                    var css = "seat" + (o is null ? " empty" : named ? "" : " taken")
                        + (named && o!.Presence is { } p ? " " + p.ToLowerInvariant() : "")
                        + (o?.IsMine == true ? " mine" : "")
                        + (o?.StudentId is { } id && id == SelectedStudentId ? " sel" : "");
                    __builder.OpenElement(7, "div");
                    __builder.AddAttribute(8, "class", css);
                    if (EditMode && !ParentView)
                    {
                        // A for-loop variable is shared across iterations, so copying the indices
                        // here keeps each click bound to its own seat.
                        var at = (r, t, s);
                        __builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnSeat.InvokeAsync(at)));
                    }
                    // Occupied seats that are not named stay blank.
                    if (named) __builder.AddContent(10, o!.FirstName + " " + o.LastName);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        // Only the edit mode lists the pupils without a seat, each chip picking or unpicking one.
        if (EditMode && !ParentView && Chart.Unassigned.Count > 0)
        {
            __builder.OpenElement(11, "div");
            __builder.AddAttribute(12, "class", "chip-row");
            __builder.AddMarkupContent(13, "<p class=\"hint\">تلاميذ بلا مقعد</p>");
            foreach (var u in Chart.Unassigned)
            {
                __builder.OpenElement(14, "button");
                __builder.AddAttribute(15, "type", "button");
                __builder.AddAttribute(16, "class", "minevo-chip" + (u.StudentId == SelectedStudentId ? " on" : ""));
                // The chip does not toggle itself. The " on" class changes only after the host
                // updates SelectedStudentId.
                __builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnUnassigned.InvokeAsync(u.StudentId)));
                __builder.AddContent(18, u.FirstName + " " + u.LastName);
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        __builder.CloseElement();
    }

    /// <summary>
    /// Returns null when no chart is set or no seat matches the row, table and seat indices. If
    /// several seats match, the first one wins.
    /// </summary>
    private SeatCellDto? Cell(int r, int t, int s) =>
        Chart?.Seats.FirstOrDefault(x => x.RowIndex == r && x.TableIndex == t && x.SeatIndex == s);
}
