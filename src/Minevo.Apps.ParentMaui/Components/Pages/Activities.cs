/*
 * Shows the selected child's activities for today as a list of cards. OnInitializedAsync makes the
 * same token and child checks as the academics page and redirects when either is missing. It then
 * fetches the child's day and keeps only events whose type is not an entry or exit record.
 * BuildRenderTree shows exactly one of four states below the back button and title: loading,
 * error, empty or the list.
 */
using Minevo.Apps.ApiClient;
using Minevo.Apps.ParentMaui.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Minevo.Apps.ParentMaui.Components.Pages;

/* ===================== أنشطة ===================== */

[Route("/activities")]
public class Activities : ComponentBase
{
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private SelectedChildContext Child { get; set; } = default!;
    [Inject] private ITokenStore Tokens { get; set; } = default!;
    [Inject] private MinevoApiClient Api { get; set; } = default!;

    /// <summary>
    /// Starts true so the placeholder shows while OnInitializedAsync awaits. It stays true after a
    /// redirect, because the try block is never reached.
    /// </summary>
    private bool _loading = true;
    private List<ChildDayEventDto> _items = new();
    private string? _error;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "minevo-page");

        builder.OpenElement(2, "button");
        builder.AddAttribute(3, "class", "minevo-btn ghost sm");
        builder.AddAttribute(4, "style", "margin-bottom:12px");
        // The back button always goes to /learn rather than to the previous history entry.
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Nav.NavigateTo("/learn", false, false)));
        builder.AddMarkupContent(6, "رجوع");
        builder.CloseElement();
        builder.AddMarkupContent(7, "\n");

        builder.OpenElement(8, "h1");
        builder.AddAttribute(9, "class", "minevo-hello");
        builder.AddMarkupContent(10, "أنشطة ");
        builder.AddContent(11, Child.DisplayName);
        builder.CloseElement();

        // The error is checked before the empty case, so a failed fetch shows its message instead
        // of the "no activities" text. The catch also resets _items to empty.
        if (_loading)
        {
            builder.AddMarkupContent(12, "<div class=\"minevo-empty\">...</div>");
        }
        else if (!string.IsNullOrEmpty(_error))
        {
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "minevo-err");
            builder.AddContent(30, _error);
            builder.CloseElement();
        }
        else if (_items.Count == 0)
        {
            builder.AddMarkupContent(13, "<div class=\"minevo-card\"><div class=\"minevo-empty\">لا أنشطة مسجّلة اليوم</div></div>");
        }
        else
        {
            // Events appear in the order the API returned them.
            foreach (var item in _items)
            {
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "minevo-card");
                builder.AddMarkupContent(16, "<span class=\"minevo-badge ok\">نشاط</span>\n");
                builder.OpenElement(17, "strong");
                builder.AddAttribute(18, "style", "display:block;margin-top:8px;font-weight:800");
                builder.AddContent(19, item.Title);
                builder.CloseElement();
                builder.AddMarkupContent(20, "\n");
                builder.OpenElement(21, "p");
                builder.AddAttribute(22, "class", "hint");
                builder.AddContent(23, item.Body ?? "");
                builder.CloseElement();
                builder.AddMarkupContent(24, "\n");
                builder.OpenElement(25, "p");
                builder.AddAttribute(26, "class", "minevo-sub");
                // The timestamp is converted to device local time and shown in 24-hour hours and
                // minutes.
                builder.AddContent(27, item.OccurredAt.ToLocalTime().ToString("HH:mm"));
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // A redirect returns before the fetch, leaving the placeholder on screen until navigation
        // takes over.
        if (string.IsNullOrEmpty(await Tokens.GetAccessTokenAsync())) { Nav.NavigateTo("/login", false, false); return; }
        Child.LoadFromPreferences();
        if (!Child.HasChild) { Nav.NavigateTo("/select-child", false, false); return; }
        try
        {
            // Always today's local date. The Events ?? new() below turns a null event list into
            // the empty state rather than an error.
            var d = await Api.GetChildDayAsync(Child.ChildId!.Value, DateOnly.FromDateTime(DateTime.Today));
            // The match ignores case and works on substrings, so any type containing "Enter" or
            // "Exit" anywhere is dropped. A null Type would throw here and end up in the catch
            // below, which shows the error.
            _items = (d.Events ?? new()).Where(e => !e.Type.Contains("Enter", StringComparison.OrdinalIgnoreCase)
                && !e.Type.Contains("Exit", StringComparison.OrdinalIgnoreCase)).ToList();
        }
        catch (Exception ex) { _items = new(); _error = ex.Message; }
        finally { _loading = false; }
    }
}
