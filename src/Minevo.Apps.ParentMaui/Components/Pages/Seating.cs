/*
 * Shows where the selected child sits in their class. On init the page first requires a stored
 * access token, sending the user to /login if there is none. It then restores the selected child
 * from preferences, sending the user to /select-child if none is stored, and fetches that child's
 * seating chart. The render tree reads three fields: _loading, _chart and _error. _loading starts
 * true so the first render shows the loading text, and the finally block clears it once the fetch
 * succeeds or fails.
 */
using Minevo.Apps.ApiClient;
using Minevo.Apps.ParentMaui.Services;
using Minevo.Apps.SharedUi.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Minevo.Apps.ParentMaui.Components.Pages;

[Route("/seating")]
public class Seating : ComponentBase
{
    [Inject] private NavigationManager? Nav { get; set; }
    [Inject] private SelectedChildContext Child { get; set; } = null!;
    [Inject] private ITokenStore Tokens { get; set; } = null!;
    [Inject] private MinevoApiClient Api { get; set; } = null!;

    private ClassSeatingDto? _chart;
    private string? _error;
    private bool _loading = true;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals per source position, which Blazor's diffing relies
        // on to match elements between renders, so new elements need new unique numbers.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "seat-page");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "seat-bar");
        builder.OpenElement(4, "button");
        builder.AddAttribute(5, "type", "button");
        builder.AddAttribute(6, "class", "seat-back");
        // Nav is nullable, so the back button does nothing if no NavigationManager was injected.
        builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Nav?.NavigateTo("/")));
        builder.AddContent(8, "→");
        builder.CloseElement();
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "seat-title");
        builder.AddContent(11, "مكان جلوس ");
        builder.AddContent(12, Child.DisplayName ?? "طفلي");
        builder.CloseElement();
        builder.CloseElement();

        // The banner depends only on the chart's seat label, so it appears only after a successful
        // fetch that returned a non-blank label.
        if (!string.IsNullOrWhiteSpace(_chart?.MySeatLabel))
        {
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "seat-banner");
            builder.AddContent(15, _chart!.MySeatLabel);
            builder.CloseElement();
        }

        if (_loading)
        {
            builder.AddMarkupContent(16, "<div class=\"minevo-empty\">جاري التحميل...</div>");
        }
        else if (_chart != null)
        {
            builder.OpenElement(17, "p");
            builder.AddAttribute(18, "class", "minevo-sub");
            builder.AddAttribute(19, "style", "text-align:center;margin:8px 16px 0");
            builder.AddContent(20, "قسم ");
            builder.AddContent(21, _chart.ClassName);
            builder.AddContent(22, " — ترى ابنك فقط على المخطط");
            builder.CloseElement();

            // The shared chart component receives the whole DTO, with ParentView set to true for
            // this page.
            builder.OpenComponent<SeatingChartView>(23);
            builder.AddComponentParameter(24, "Chart", _chart);
            builder.AddComponentParameter(25, "ParentView", true);
            builder.CloseComponent();
        }

        // On a failed fetch _chart stays null, so only this error block appears beneath the bar.
        if (!string.IsNullOrEmpty(_error))
        {
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "minevo-err");
            builder.AddAttribute(28, "style", "margin:12px");
            builder.AddContent(29, _error);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        var at = await Tokens.GetAccessTokenAsync();
        if (string.IsNullOrEmpty(at)) { Nav?.NavigateTo("/login"); return; }
        Child.LoadFromPreferences();
        if (!Child.HasChild) { Nav?.NavigateTo("/select-child"); return; }
        try
        {
            // HasChild was checked just above, so ChildId has a value here.
            _chart = await Api.GetChildSeatingAsync(Child.ChildId!.Value);
        }
        catch (Exception ex)
        {
            _error = ex.Message;
        }
        finally
        {
            // This runs on success and on failure; the framework re-renders once
            // OnInitializedAsync completes, replacing the loading text.
            _loading = false;
        }
    }
}
