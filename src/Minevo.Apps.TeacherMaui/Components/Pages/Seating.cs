/*
 * Shows one class's seating chart and, in edit mode, lets the teacher move or swap students
 * between seats and grow or shrink the grid. OnInitializedAsync checks for an access token and a
 * selected class before calling Load, which fills _chart. The chart is drawn by SeatingChartView,
 * which reports seat clicks to OnSeat and list clicks to OnUnassigned. Every edit rebuilds the
 * full assignment list from the current chart with CurrentAssigns, changes it, and hands it to
 * Persist. Persist saves it and replaces _chart with the chart the server returns. _picked carries
 * the chosen student from the first click to the second.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Minevo.Apps.ApiClient;
using Minevo.Apps.SharedUi.Components;
using Minevo.Apps.TeacherMaui.Services;
#pragma warning disable BL0005

namespace Minevo.Apps.TeacherMaui.Components.Pages;

[Route("/seating")]
public class Seating : ComponentBase
{
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private SelectedClassContext ClassCtx { get; set; } = default!;
    [Inject] private ITokenStore Tokens { get; set; } = default!;
    [Inject] private MinevoApiClient Api { get; set; } = default!;

    /// <summary>
    /// Stays null until a load succeeds; after that, every successful save replaces the whole
    /// chart.
    /// </summary>
    private ClassSeatingDto? _chart;
    private bool _loading = true;
    private bool _edit;
    /// <summary>
    /// The student chosen by the first click, either from a seat or from the unassigned list;
    /// cleared once placed or when editing ends.
    /// </summary>
    private Guid? _picked;
    private string? _error;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "seat-page");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "seat-bar");
        builder.OpenElement(4, "button");
        builder.AddAttribute(5, "type", "button");
        builder.AddAttribute(6, "class", "seat-back");
        builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Nav.NavigateTo("/", false, false)));
        builder.AddMarkupContent(8, "→");
        builder.CloseElement();
        builder.AddMarkupContent(9, "\r\n        ");
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "seat-title");
        builder.AddMarkupContent(12, "مخطط الجلوس — قسم: ");
        builder.AddContent(13, ClassCtx.ClassName ?? "—");
        builder.CloseElement();
        // Each branch of the toggle uses its own sequence numbers, so the renderer treats the two
        // buttons as different elements.
        if (_edit)
        {
            builder.OpenElement(14, "button");
            builder.AddAttribute(15, "type", "button");
            builder.AddAttribute(16, "class", "seat-done");
            builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, EndEdit));
            builder.AddMarkupContent(18, "إنهاء التعديل");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(19, "button");
            builder.AddAttribute(20, "type", "button");
            builder.AddAttribute(21, "class", "seat-done ghost");
            // Entering edit mode only sets the flag; no data is reloaded.
            builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _edit = true; }));
            builder.AddMarkupContent(23, "تعديل");
            builder.CloseElement();
        }
        builder.CloseElement();

        if (_edit)
        {
            builder.AddMarkupContent(24, "<div class=\"seat-banner\">أنت الآن في وضع «إدارة الجلوس»: اضغط على تلميذ ثم اضغط على المكان المستهدف للنقل أو التبديل.</div>\r\n        ");
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "seat-tools");

            builder.OpenElement(27, "button");
            builder.AddAttribute(28, "type", "button");
            builder.AddAttribute(29, "class", "minevo-btn ghost sm");
            // Each grid button passes a change in rows or tables to ChangeGrid, which clamps the
            // result and saves at once.
            builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangeGrid(1, 0)));
            builder.AddMarkupContent(31, "+ صف");
            builder.CloseElement();
            builder.AddMarkupContent(32, "\r\n            ");

            builder.OpenElement(33, "button");
            builder.AddAttribute(34, "type", "button");
            builder.AddAttribute(35, "class", "minevo-btn ghost sm");
            builder.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangeGrid(-1, 0)));
            builder.AddMarkupContent(37, "− صف");
            builder.CloseElement();
            builder.AddMarkupContent(38, "\r\n            ");

            builder.OpenElement(39, "button");
            builder.AddAttribute(40, "type", "button");
            builder.AddAttribute(41, "class", "minevo-btn ghost sm");
            builder.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangeGrid(0, 1)));
            builder.AddMarkupContent(43, "+ طاولة");
            builder.CloseElement();
            builder.AddMarkupContent(44, "\r\n            ");

            builder.OpenElement(45, "button");
            builder.AddAttribute(46, "type", "button");
            builder.AddAttribute(47, "class", "minevo-btn ghost sm");
            builder.AddAttribute(48, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangeGrid(0, -1)));
            builder.AddMarkupContent(49, "− طاولة");
            builder.CloseElement();

            builder.CloseElement();
        }

        // The chart view appears only once a chart exists; if the first load fails, only the error
        // text below is shown.
        if (_loading)
        {
            builder.AddMarkupContent(50, "<div class=\"minevo-empty\">جاري التحميل...</div>");
        }
        else if (_chart != null)
        {
            builder.OpenComponent<SeatingChartView>(51);
            builder.AddComponentParameter(52, "Chart", _chart);
            builder.AddComponentParameter(53, "EditMode", _edit);
            builder.AddComponentParameter(54, "SelectedStudentId", _picked);
            // The seat callback carries (row, table, seat) indexes, matched against Seat entries
            // in OnSeat.
            builder.AddComponentParameter(55, "OnSeat", EventCallback.Factory.Create<(int, int, int)>(this, OnSeat));
            builder.AddComponentParameter(56, "OnUnassigned", EventCallback.Factory.Create<Guid>(this, OnUnassigned));
            builder.CloseComponent();
        }

        if (!string.IsNullOrEmpty(_error))
        {
            builder.OpenElement(57, "div");
            builder.AddAttribute(58, "class", "minevo-err");
            builder.AddAttribute(59, "style", "margin:12px");
            builder.AddContent(60, _error);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // Without a token the page sends the user to login and loads nothing.
        if (string.IsNullOrEmpty(await Tokens.GetAccessTokenAsync()))
        {
            Nav.NavigateTo("/login", false, false);
            return;
        }

        // Loads the stored class selection before HasClass and ClassId are read here or in Load.
        ClassCtx.Load();
        if (!ClassCtx.HasClass)
        {
            Nav.NavigateTo("/select-class", false, false);
            return;
        }

        await Load();
    }

    private async Task Load()
    {
        _loading = true;
        try
        {
            // ClassId is dereferenced without a check, relying on the HasClass test done before
            // Load is called.
            _chart = await Api.GetClassSeatingAsync(ClassCtx.ClassId!.Value);
            _error = null;
        }
        catch (Exception ex) { _error = ex.Message; }
        finally { _loading = false; }
    }

    /// <summary>
    /// Clears the selection so the next edit session starts fresh; nothing is saved here because
    /// each move was already saved.
    /// </summary>
    private void EndEdit() { _edit = false; _picked = null; }

    void OnUnassigned(Guid id)
    {
        // Clicking the already-picked student again deselects them; clicking another student
        // replaces the pick.
        _picked = _picked == id ? null : id;
    }

    private async Task OnSeat((int R, int T, int S) t)
    {
        // Seat clicks are ignored outside edit mode or before a chart is loaded.
        if (!_edit || _chart == null) return;

        var seat = _chart.Seats.FirstOrDefault(s =>
            s.RowIndex == t.R && s.TableIndex == t.T && s.SeatIndex == t.S);
        var occupant = seat?.Occupant?.StudentId;

        // With nothing picked, a click on an occupied seat picks its student; a click on an empty
        // seat does nothing.
        if (_picked == null)
        {
            if (occupant != null) _picked = occupant.Value;
            return;
        }

        var assigns = CurrentAssigns();
        // Removing the picked student's current seat first keeps each student in at most one seat.
        assigns.RemoveAll(a => a.StudentId == _picked);

        // Target held by someone else means a swap: with A at (0,1,0) and B at (2,0,1), picking A
        // and clicking B's seat yields B at (0,1,0) and A at (2,0,1).
        if (occupant != null && occupant != _picked)
        {
            assigns.RemoveAll(a => a.StudentId == occupant);
            // Looked up in the unchanged _chart, so this is the picked student's old seat; if they
            // came from the unassigned list it is null and the displaced occupant becomes
            // unassigned.
            var pickedSeat = _chart.Seats.FirstOrDefault(s => s.Occupant?.StudentId == _picked);
            if (pickedSeat != null)
                assigns.Add(new SeatAssignmentWrite(occupant.Value,
                    pickedSeat.RowIndex, pickedSeat.TableIndex, pickedSeat.SeatIndex));
        }

        // Clicking the picked student's own seat falls through to here and re-adds the same seat,
        // saving an unchanged layout.
        assigns.Add(new SeatAssignmentWrite(_picked.Value, t.R, t.T, t.S));
        _picked = null;
        // Seat moves keep the grid size as it is.
        await Persist(_chart.RowCount, _chart.TableCount, _chart.SeatsPerTable, assigns);
    }

    private async Task ChangeGrid(int dRow, int dTable)
    {
        if (_chart == null) return;
        // Rows stay within 1–12 and tables within 1–6; at 12 rows, "+" leaves the count at 12 but
        // still saves.
        var rows = Math.Clamp(_chart.RowCount + dRow, 1, 12);
        var tables = Math.Clamp(_chart.TableCount + dTable, 1, 6);
        // Indexes are compared with the new counts, so shrinking rows from 4 to 3 drops everyone
        // in row index 3; those students become unassigned.
        var keep = CurrentAssigns().Where(a => a.RowIndex < rows && a.TableIndex < tables).ToList();
        await Persist(rows, tables, _chart.SeatsPerTable, keep);
    }

    /// <summary>
    /// Builds one write per seat whose occupant has a student id; with no chart the list is empty.
    /// </summary>
    private List<SeatAssignmentWrite> CurrentAssigns() =>
        (_chart?.Seats ?? new()).Where(s => s.Occupant?.StudentId != null)
            .Select(s => new SeatAssignmentWrite(s.Occupant!.StudentId!.Value, s.RowIndex, s.TableIndex, s.SeatIndex)).ToList();

    /// <summary>
    /// No loading state is shown while saving; on failure _chart keeps its old value and the
    /// changed assignments are discarded.
    /// </summary>
    private async Task Persist(int rows, int tables, int seats, List<SeatAssignmentWrite> assigns)
    {
        try
        {
            _chart = await Api.SaveClassSeatingAsync(ClassCtx.ClassId!.Value, rows, tables, seats, assigns);
            _error = null;
        }
        catch (Exception ex) { _error = ex.Message; }
    }
}
