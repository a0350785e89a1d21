/*
 * Renders a fixed not-found heading and message at the /not-found route inside MainLayout, with no
 * state, parameters or injected services.
 */
namespace Minevo.Apps.SupervisorMaui.Components.Pages;

using Minevo.Apps.SupervisorMaui.Components.Layout;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

[Microsoft.AspNetCore.Components.Layout(typeof(MainLayout))]
[Microsoft.AspNetCore.Components.Route("/not-found")]
public class NotFound : ComponentBase
{
    /// <summary>
    /// Emits two static markup frames with constant sequence numbers 0 and 1.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<h3>Not Found</h3>");
        builder.AddMarkupContent(1, "<p>Sorry, the content you are looking for does not exist.</p>");
    }
}
