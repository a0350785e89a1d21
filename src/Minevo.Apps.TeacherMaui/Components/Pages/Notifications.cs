/*
 * Builds the notifications page from the list that the code-behind part of this partial class
 * loads. A back button returns to the root route. An empty list shows a placeholder; otherwise
 * each notification becomes a clickable card with its title, body and local creation time.
 * Clicking a card passes that item to Open. Rendering only reads _list, so the page shows whatever
 * has been assigned to it so far.
 */
using Minevo.Apps.ApiClient;
using Minevo.Apps.TeacherMaui.Components.Layout;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Minevo.Apps.TeacherMaui.Components.Pages
{
/// <summary>Generated view extensions for <see cref = "Notifications"/>.</summary>
[Route("/notifications")]public partial class Notifications: ComponentBase
{
protected override void BuildRenderTree(RenderTreeBuilder __builder)
{
__builder.OpenElement(0, "div");
__builder.AddAttribute(1, "class", "minevo-page");
__builder.OpenElement(2, "button");
__builder.AddAttribute(3, "class", "minevo-btn ghost sm");
__builder.AddAttribute(4, "style", "margin-bottom:12px");
__builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
{
Nav.NavigateTo("/", false, false);
}));
__builder.AddMarkupContent(6, "رجوع");
__builder.CloseElement();
__builder.AddMarkupContent(7, "\r\n    ");__builder.AddMarkupContent(8, "<h1 class=\"minevo-hello\">الإشعارات</h1>");
// _list starts empty, so a render made while loading is still awaited shows the placeholder.
if (_list.Count == 0)
{
__builder.AddMarkupContent(9, "<div class=\"minevo-empty\">لا إشعارات</div>");
}
else
{
// Each card reuses sequence numbers 10 to 23 and has no key, so re-renders match cards by
// position.
foreach (var n in _list)
{
__builder.OpenElement(10, "div");
__builder.AddAttribute(11, "class", "minevo-card");
__builder.AddAttribute(12, "style", "cursor:pointer");
__builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
{
Open(n);
}));
__builder.OpenElement(14, "strong");
__builder.AddContent(15, n.Title);
__builder.CloseElement();
__builder.AddMarkupContent(16, "\r\n                ");__builder.OpenElement(17, "p");
__builder.AddAttribute(18, "class", "hint");
__builder.AddContent(19, n.Body);
__builder.CloseElement();
__builder.AddMarkupContent(20, "\r\n                ");__builder.OpenElement(21, "div");
__builder.AddAttribute(22, "class", "minevo-sub");
__builder.AddContent(23, n.CreatedAtNotify.ToLocalTime().ToString("g"));
__builder.CloseElement();
__builder.CloseElement();
}
}
__builder.CloseElement();
}
}}
