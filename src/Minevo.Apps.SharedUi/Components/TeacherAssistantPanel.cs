/*
 * Renders a teacher assistant panel with one button per fixed action name, each passing its name
 * to OnAction. Once the parent supplies a non-blank Draft, it also shows the draft read-only with
 * a publish button that raises OnPublish. The component keeps no state, so the parent produces and
 * holds the draft.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Minevo.Apps.SharedUi.Components;

public class TeacherAssistantPanel : ComponentBase
{
    /// <summary>
    /// Blank or null hides both the text area and the publish button.
    /// </summary>
    [Parameter] public string? Draft { get; set; }
    [Parameter] public EventCallback<string> OnAction { get; set; }
    [Parameter] public EventCallback OnPublish { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "assistant");
        __builder.AddMarkupContent(2, "<h3>مساعد المعلمة</h3>\r\n    ");
        __builder.OpenElement(3, "div");
        __builder.AddAttribute(4, "class", "actions");
        foreach (var a in Actions)
        {
            __builder.OpenElement(5, "button");
            __builder.AddAttribute(6, "type", "button");
            // The foreach variable is fresh on each iteration, so each button sends its own action
            // name.
            __builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnAction.InvokeAsync(a)));
            __builder.AddContent(8, a);
            __builder.CloseElement();
        }
        __builder.CloseElement();
        if (!string.IsNullOrWhiteSpace(Draft))
        {
            __builder.OpenElement(9, "textarea");
            // With no value given, the attribute renders as a bare boolean attribute, so the draft
            // cannot be edited here.
            __builder.AddAttribute(10, "readonly");
            __builder.AddAttribute(11, "rows", "8");
            __builder.AddContent(12, Draft);
            __builder.CloseElement();
            __builder.AddMarkupContent(13, "\r\n        ");
            __builder.OpenElement(14, "button");
            __builder.AddAttribute(15, "type", "button");
            __builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnPublish));
            __builder.AddMarkupContent(17, "نشر بعد المراجعة");
            __builder.CloseElement();
        }
        __builder.CloseElement();
    }

    /// <summary>
    /// These identifiers are both the button labels and the values sent to OnAction, so renaming
    /// one changes what the parent receives.
    /// </summary>
    private static readonly string[] Actions =
    [
        "CreateActivity", "CreateEducationalGame", "CreateHomework", "CreateAssessment",
        "WriteChildReport", "WriteParentMessage", "SuggestAgeActivity", "FlagChildrenNeedingFollowUp",
    ];
}
