/*
 * Renders a fixed Not Found heading and apology at /not-found inside MainLayout, with no state or
 * input.
 */
using Minevo.Apps.TeacherMaui.Components.Layout;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Minevo.Apps.TeacherMaui.Components.Pages
{
/// <summary>Generated view extensions for <see cref = "NotFound"/>.</summary>
[Layout(typeof(MainLayout))] [Route("/not-found")]public class NotFound: ComponentBase
{
protected override void BuildRenderTree(RenderTreeBuilder __builder)
{
// Both blocks are static, so each is emitted as one prebuilt markup string.
__builder.AddMarkupContent(0, "<h3>Not Found</h3>\r\n");__builder.AddMarkupContent(1, "<p>Sorry, the content you are looking for does not exist.</p>");
}
}}
