/*
 * Lists the parent's message threads, one row per student, and sends a tap to that student's
 * conversation page. On start it needs a stored token and a selected child, redirecting to login
 * or child selection when either is missing. It then loads the inbox and the notification count
 * through MinevoApiClient. The first render can show the empty state before loading finishes;
 * Blazor renders again once OnInitializedAsync completes. A failed inbox load shows its message
 * under the list instead of breaking the page.
 */
using Minevo.Apps.ApiClient;
using Minevo.Apps.ParentMaui.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Minevo.Apps.ParentMaui.Components.Pages;

[Route("/chat")]
public class Chat : ComponentBase
{
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private SelectedChildContext Child { get; set; } = default!;
    [Inject] private ITokenStore Tokens { get; set; } = default!;
    [Inject] private MinevoApiClient Api { get; set; } = default!;

    /// <summary>
    /// Starts empty so any render before loading finishes shows the empty-state text.
    /// </summary>
    private List<NotebookInboxItemDto> _inbox = new();
    /// <summary>
    /// Zero hides the bell badge.
    /// </summary>
    private int _notifCount;
    /// <summary>
    /// Set only when the inbox load fails.
    /// </summary>
    private string? _error;

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        // Sequence numbers are constants tied to source positions. The loop reuses 16–33 for every
        // row, which lets the renderer's diff match elements between renders.
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "minevo-page");

        b.OpenElement(2, "div");
        b.AddAttribute(3, "class", "minevo-top");
        b.AddMarkupContent(4, "<div><h1 class=\"minevo-hello\">الرسائل</h1>\r\n            <p class=\"minevo-sub\">كل محادثة وحدها — ادخل للرد</p></div>\r\n        ");
        b.OpenElement(5, "button");
        b.AddAttribute(6, "class", "minevo-bell");
        b.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Nav.NavigateTo("/notifications")));
        b.AddMarkupContent(8, "\r\n            🔔\r\n");
        if (_notifCount > 0)
        {
            b.OpenElement(9, "span");
            b.AddAttribute(10, "class", "n");
            b.AddContent(11, _notifCount);
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseElement();
        b.AddMarkupContent(12, "\r\n\r\n    ");

        b.OpenElement(13, "div");
        b.AddAttribute(14, "class", "minevo-card minevo-list");
        // Empty before loading finishes, or when no fallback row could be added because no child
        // id is set.
        if (_inbox.Count == 0)
        {
            b.AddMarkupContent(15, "<div class=\"minevo-empty\" style=\"padding:12px\">لا محادثات بعد — ابدأ رسالة جديدة</div>");
        }
        else
        {
            foreach (var item in _inbox)
            {
                b.OpenElement(16, "div");
                b.AddAttribute(17, "class", "row");
                b.AddAttribute(18, "style", "cursor:pointer");
                // The lambda captures this iteration's item. Each row therefore opens its own
                // student's thread.
                b.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Open(item.StudentId)));
                b.OpenElement(20, "div");
                b.OpenElement(21, "strong");
                b.AddMarkupContent(22, "ولي ");
                b.AddContent(23, item.StudentName);
                b.CloseElement();
                b.AddMarkupContent(24, "\r\n                        ");
                b.OpenElement(25, "div");
                b.AddAttribute(26, "class", "minevo-sub");
                b.AddContent(27, item.LastAuthorName);
                b.AddContent(28, ": ");
                // Long previews are shortened by Trim below.
                b.AddContent(29, Trim(item.LastBody));
                b.CloseElement();
                b.CloseElement();
                b.AddMarkupContent(30, "\r\n                    ");
                b.OpenElement(31, "span");
                b.AddAttribute(32, "class", "minevo-badge");
                // This badge always shows Count, including 0, unlike the bell badge, which hides
                // at zero.
                b.AddContent(33, item.Count);
                b.CloseElement();
                b.CloseElement();
            }
        }
        b.CloseElement();
        if (!string.IsNullOrEmpty(_error))
        {
            b.OpenElement(46, "div");
            b.AddAttribute(47, "class", "minevo-err");
            b.AddContent(48, _error);
            b.CloseElement();
        }
        b.AddMarkupContent(34, "\r\n\r\n    ");

        b.OpenElement(35, "button");
        b.AddAttribute(36, "class", "minevo-btn");
        // The label carries the selected child's display name.
        b.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenCurrent));
        b.AddMarkupContent(38, "مراسلة الإدارة / المعلم — ");
        b.AddContent(39, Child.DisplayName);
        b.CloseElement();
        b.AddMarkupContent(40, "\r\n    ");

        b.OpenElement(41, "button");
        b.AddAttribute(42, "class", "minevo-btn ghost");
        b.AddAttribute(43, "style", "margin-top:8px");
        b.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Nav.NavigateTo("/appointments")));
        b.AddMarkupContent(45, "طلب موعد لقاء المعلم");
        b.CloseElement();
        b.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        if (string.IsNullOrEmpty(await Tokens.GetAccessTokenAsync()))
        { Nav.NavigateTo("/login"); return; }
        // The selected child comes from stored preferences, so it must be loaded before HasChild
        // is checked.
        Child.LoadFromPreferences();
        if (!Child.HasChild) { Nav.NavigateTo("/select-child"); return; }

        // On error the message is kept and the list is cleared, so the fallback row below still
        // appears together with the error.
        try { _inbox = await Api.GetNotebookInboxAsync() ?? new(); }
        catch (Exception ex) { _inbox = new(); _error = ex.Message; }
        // fallback للطفل الحالي إن لم يكن له محادثات
        if (_inbox.Count == 0 && Child.ChildId is Guid id)
            _inbox = new() { new NotebookInboxItemDto(
                id, Child.DisplayName ?? "طفلي", "ابدأ المحادثة",
                DateTimeOffset.Now, "—", 0) };

        // The notification count is optional. On any failure it stays 0 and the bell badge is
        // hidden.
        try { var n = await Api.GetMyNotificationsAsync(); _notifCount = n?.Count ?? 0; }
        catch { }
    }

    /// <summary>
    /// Does nothing when no child is selected, so the button cannot navigate to a thread without an
    /// id.
    /// </summary>
    private void OpenCurrent()
    {
        if (Child.ChildId is Guid id) Open(id);
    }

    /// <summary>
    /// Thread pages are addressed by student id, the same id used by inbox rows and by the selected
    /// child.
    /// </summary>
    private void Open(Guid id) =>
        Nav.NavigateTo($"/chat/{id}");

    /// <summary>
    /// Previews longer than 42 characters are cut and get an ellipsis. For example, a 50-character
    /// body shows its first 42 characters plus "…". Null or blank bodies show "—".
    /// </summary>
    private static string Trim(string? s) => string.IsNullOrWhiteSpace(s) ? "—" :
        s.Length > 42 ? s[..42] + "…" : s;
}
