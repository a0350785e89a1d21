/*
 * Renders the /profile page as a back button plus a StudentFileView for the selected child. The
 * file view receives the child's Guid as StudentId. It is rendered only when Child.ChildId has a
 * value, which OnInitializedAsync arranges by loading preferences or redirecting.
 */
#pragma warning disable 1591

namespace Minevo.Apps.ParentMaui.Components.Pages
{
    using System;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;
    using Minevo.Apps.SharedUi.Components;
    [global::Microsoft.AspNetCore.Components.RouteAttribute("/profile")]
    public partial class Profile : Microsoft.AspNetCore.Components.ComponentBase
    {
        #pragma warning disable 1998
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "minevo-page");

            __builder.OpenElement(2, "button");
            __builder.AddAttribute(3, "class", "minevo-btn ghost sm");
            __builder.AddAttribute(4, "style", "margin-bottom:12px");
            __builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Nav.NavigateTo("/")));
            __builder.AddMarkupContent(6, "رجوع");
            __builder.CloseElement();

            // The pattern both tests ChildId for a value and unwraps it. While preferences are not
            // yet loaded, or no child is selected, only the back button is rendered.
            if (Child.ChildId is Guid childId)
            {
                __builder.OpenComponent<StudentFileView>(7);
                __builder.AddComponentParameter(8, "StudentId", childId);
                __builder.CloseComponent();
            }

            __builder.CloseElement();
        }
        #pragma warning restore 1998
    }
}
#pragma warning restore 1591
