/*
 * Renders the schedule page for the selected child: a back button, a heading with the child's
 * display name, a fixed note, then one of four states driven by fields that the code-behind's
 * OnInitializedAsync sets: a loading placeholder, the error text, an empty card, or one card per
 * week view. Each week card is a table whose header and single body row both walk GridDays, and
 * each cell reads that week's ByDay dictionary, which SplitWeeks filled. Sequence numbers belong
 * to source positions, not to elements, so they repeat on every loop pass and the error branch's
 * 39–41 sit out of order.
 */
#pragma warning disable 1591

namespace Minevo.Apps.ParentMaui.Components.Pages
{
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;
    using Minevo.Apps.ApiClient;

    [global::Microsoft.AspNetCore.Components.RouteAttribute("/schedule")]
    public partial class Schedule : Microsoft.AspNetCore.Components.ComponentBase
    {
        #pragma warning disable 1998
        /// <summary>
        /// Runs before and after initialization completes. Because _loading starts true, the first
        /// render shows the placeholder until the fetch finishes in the finally block.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "minevo-page");

            __builder.OpenElement(2, "button");
            __builder.AddAttribute(3, "class", "minevo-btn ghost sm");
            __builder.AddAttribute(4, "style", "margin-bottom:12px");
            // Goes to the root route without waiting for anything on this page.
            __builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Nav.NavigateTo("/")));
            __builder.AddMarkupContent(6, "رجوع");
            __builder.CloseElement();

            __builder.OpenElement(7, "h1");
            __builder.AddAttribute(8, "class", "minevo-hello");
            __builder.AddMarkupContent(9, "جدول ");
            __builder.AddContent(10, Child.DisplayName);
            __builder.CloseElement();

            // This note shows in every state, including loading and empty.
            __builder.AddMarkupContent(11, "<p class=\"minevo-sub\">بعض الأقسام لها جدولان: الأسبوع أ والأسبوع ب</p>");

            // The error check must come before the Count check, because the catch resets _weeks to
            // empty and the empty card would otherwise hide the message.
            if (_loading)
            {
                __builder.AddMarkupContent(12, "<div class=\"minevo-empty\">...</div>");
            }
            else if (!string.IsNullOrEmpty(_error))
            {
                __builder.OpenElement(39, "div");
                __builder.AddAttribute(40, "class", "minevo-err");
                __builder.AddContent(41, _error);
                __builder.CloseElement();
            }
            else if (_weeks.Count == 0)
            {
                // Reached when the response was null or carried no slots, since SplitWeeks returns
                // an empty list for zero slots.
                __builder.AddMarkupContent(13, "<div class=\"minevo-card\"><div class=\"minevo-empty\">لا جدول بعد</div></div>");
            }
            else
            {
                // There are two cards, week A then week B, when any slot has cycle 1 or 2, and one
                // weekly card otherwise.
                foreach (var week in _weeks)
                {
                    __builder.OpenElement(14, "div");
                    __builder.AddAttribute(15, "class", "minevo-card");
                    __builder.OpenElement(16, "h2");
                    __builder.AddContent(17, week.Title);
                    __builder.CloseElement();

                    __builder.OpenElement(18, "div");
                    __builder.AddAttribute(19, "class", "sched-week");
                    __builder.OpenElement(20, "table");
                    __builder.AddAttribute(21, "class", "sched-table");

                    __builder.OpenElement(22, "thead");
                    __builder.OpenElement(23, "tr");
                    // Header and body both iterate GridDays, so the columns line up. Only days 0–4
                    // get a column, and slots on other days are never shown.
                    foreach (var day in GridDays)
                    {
                        __builder.OpenElement(24, "th");
                        __builder.AddContent(25, DayName(day));
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                    __builder.CloseElement();

                    __builder.OpenElement(26, "tbody");
                    // A single row in which each cell stacks all of that day's slots in start-time
                    // order.
                    __builder.OpenElement(27, "tr");
                    foreach (var day in GridDays)
                    {
                        __builder.OpenElement(28, "td");
                        // A day with no slots in this week shows a dash.
                        if (week.ByDay.TryGetValue(day, out var daySlots) && daySlots.Count > 0)
                        {
                            // SplitWeeks has already ordered these by StartsAt, so the cell lists
                            // them in time order. A slot on day 5 or 6 still sits in ByDay but is
                            // never read here.
                            foreach (ScheduleSlotDto slot in daySlots)
                            {
                                __builder.OpenElement(29, "div");
                                __builder.AddAttribute(30, "class", "slot");
                                // Used when the slot has no subject name.
                                __builder.AddContent(31, slot.SubjectName ?? "حصة");
                                __builder.OpenElement(32, "span");
                                __builder.AddAttribute(33, "class", "tm");
                                // Shown as a range, for example 08:00–09:00.
                                __builder.AddContent(34, slot.StartsAt.ToString("HH:mm"));
                                // The dash sits outside both times, so it stays between them even
                                // when a time is empty.
                                __builder.AddMarkupContent(35, "–");
                                __builder.AddContent(36, slot.EndsAt.ToString("HH:mm"));
                                __builder.CloseElement();
                                __builder.CloseElement();
                            }
                        }
                        else
                        {
                            // Keeps the cell from being blank, so the row height and column stay
                            // visible on days without lessons.
                            __builder.AddMarkupContent(37, "<span class=\"hint\">—</span>");
                        }
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                    __builder.CloseElement();

                    // Closes the table, then the sched-week wrapper, then the card, in that order,
                    // matching the opens above.
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                }

                // Shown only when at least one week card was rendered.
                __builder.AddMarkupContent(38, "<div class=\"minevo-card\"><p class=\"hint\">إذا غيّرت الإدارة التوقيت أو الفوج، يظهر التحديث هنا مباشرة.</p></div>");
            }

            // Closes the outer minevo-page div, which is shared by all four states.
            __builder.CloseElement();
        }
        #pragma warning restore 1998
    }
}
#pragma warning restore 1591
