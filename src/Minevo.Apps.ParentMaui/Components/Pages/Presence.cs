/*
 * Renders the /presence page from fields that OnInitializedAsync in the other half of this partial
 * class fills in. A back button and a heading with the child's name always appear, and the rest
 * comes from the state branch the summary below describes. Nav and Child are injected in the other
 * half, and the branch depends only on _loading, _error and _present, in that order. The click
 * handlers navigate to "/", "/profile" or "/chat" and change no state here.
 */
#pragma warning disable 1591

namespace Minevo.Apps.ParentMaui.Components.Pages
{
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;

    [global::Microsoft.AspNetCore.Components.RouteAttribute("/presence")]
    public partial class Presence : Microsoft.AspNetCore.Components.ComponentBase
    {
        #pragma warning disable 1998
        /// <summary>
        /// Renders one of four states: a loading placeholder, the load error, the checked-in view
        /// with today's events, or the not-checked-in view with a link to chat. Sequence numbers are fixed per
        /// source position because Blazor diffs the tree by them, so they repeat inside loops and
        /// must not be computed.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "minevo-page");

            // The back button sits outside the state branch, so the user can leave while loading
            // or after an error.
            __builder.OpenElement(2, "button");
            __builder.AddAttribute(3, "class", "minevo-btn ghost sm");
            __builder.AddAttribute(4, "style", "margin-bottom:12px");
            __builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Nav.NavigateTo("/")));
            __builder.AddMarkupContent(6, "رجوع");
            __builder.CloseElement();

            __builder.OpenElement(7, "h1");
            __builder.AddAttribute(8, "class", "minevo-hello");
            __builder.AddMarkupContent(9, "حضور ");
            // The first render can run while OnInitializedAsync is still awaiting the token,
            // before LoadFromPreferences, so this name can be empty or stale until the render that
            // follows completion.
            __builder.AddContent(10, Child.DisplayName);
            __builder.CloseElement();

            // Loading is tested first and the error second, so a failed load never reaches the
            // not-checked-in branch even though the catch also clears _present.
            if (_loading)
            {
                __builder.AddMarkupContent(11, "<div class=\"minevo-empty\">...</div>");
            }
            else if (!string.IsNullOrEmpty(_error))
            {
                // Sequence numbers 55–57 are above every other number used here, so they collide
                // with no other frame in the method.
                __builder.OpenElement(55, "div");
                __builder.AddAttribute(56, "class", "minevo-err");
                __builder.AddContent(57, _error);
                __builder.CloseElement();
            }
            else if (_present)
            {
                __builder.OpenElement(12, "div");
                __builder.AddAttribute(13, "class", "minevo-status");
                __builder.AddMarkupContent(14, "<span class=\"dot\"></span>");
                __builder.OpenElement(15, "div");
                __builder.AddMarkupContent(16, "<strong>حاضر</strong>");
                __builder.OpenElement(17, "span");
                __builder.AddMarkupContent(18, "آخر تحديث ");
                // This is the HH:mm local time of the last event as the API returned them, or "—"
                // when there were none.
                __builder.AddContent(19, _lastUpdate);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();

                __builder.OpenElement(20, "div");
                __builder.AddAttribute(21, "class", "minevo-card minevo-list");
                // Rows arrive already sorted by OccurredAt, and each row reuses 22–29 as the loop
                // requires. With no events, only the school row below appears.
                foreach (var row in _rows)
                {
                    __builder.OpenElement(22, "div");
                    __builder.AddAttribute(23, "class", "row");
                    __builder.OpenElement(24, "div");
                    __builder.OpenElement(25, "strong");
                    __builder.AddContent(26, row.Title);
                    __builder.CloseElement();
                    __builder.OpenElement(27, "div");
                    __builder.AddAttribute(28, "class", "minevo-sub");
                    __builder.AddContent(29, row.Time);
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                __builder.OpenElement(30, "div");
                __builder.AddAttribute(31, "class", "row");
                __builder.OpenElement(32, "div");
                __builder.AddMarkupContent(33, "<strong>المدرسة</strong>");
                __builder.OpenElement(34, "div");
                __builder.AddAttribute(35, "class", "minevo-sub");
                // _schoolName is never reassigned in the code shown, so this renders its initial
                // value.
                __builder.AddContent(36, _schoolName);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();

                __builder.OpenElement(37, "button");
                __builder.AddAttribute(38, "class", "minevo-btn ghost");
                // "/profile" is the page that shows StudentFileView for the selected child.
                __builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Nav.NavigateTo("/profile")));
                __builder.AddMarkupContent(40, "عرض سجل الحضور");
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenElement(41, "div");
                __builder.AddAttribute(42, "class", "minevo-status danger");
                __builder.AddMarkupContent(43, "<span class=\"dot\"></span>");
                __builder.OpenElement(44, "div");
                __builder.OpenElement(45, "strong");
                __builder.AddMarkupContent(46, "لم يتم تسجيل حضور ");
                // The child's name is spliced between the two static text pieces inside the same
                // strong element.
                __builder.AddContent(47, Child.DisplayName);
                __builder.AddMarkupContent(48, " اليوم");
                __builder.CloseElement();
                __builder.AddMarkupContent(49, " ");
                __builder.AddMarkupContent(50, "<span>حتى الآن لم يتم تسجيل دخوله.</span>");
                __builder.CloseElement();
                __builder.CloseElement();

                __builder.OpenElement(51, "button");
                __builder.AddAttribute(52, "class", "minevo-btn");
                __builder.AddAttribute(53, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Nav.NavigateTo("/chat")));
                __builder.AddMarkupContent(54, "تواصل مع المدرسة");
                __builder.CloseElement();
            }

            // This closes the outer minevo-page div, and it balances only because every branch
            // above closes each element it opens.
            __builder.CloseElement();
        }
        #pragma warning restore 1998
    }
}
#pragma warning restore 1591
