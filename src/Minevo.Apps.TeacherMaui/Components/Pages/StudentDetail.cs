/*
 * Shows the staff view of one student's file for the route's Id by wrapping StudentFileView. It
 * also adds a back button to /students and sends the view's message request to /messages/{Id}.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Minevo.Apps.ApiClient;
using Minevo.Apps.SharedUi.Components;
#pragma warning disable BL0005

namespace Minevo.Apps.TeacherMaui.Components.Pages;

[Route("/students/{Id:guid}")]
public class StudentDetail : ComponentBase
{
    [Parameter] public Guid Id { get; set; }
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private ITokenStore Tokens { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "minevo-page");

        builder.OpenElement(2, "button");
        builder.AddAttribute(3, "class", "minevo-btn ghost sm");
        builder.AddAttribute(4, "style", "margin-bottom:12px");
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Nav.NavigateTo("/students", false, false)));
        builder.AddMarkupContent(6, "رجوع");
        builder.CloseElement();
        builder.AddMarkupContent(7, "\r\n    ");

        builder.OpenComponent<StudentFileView>(8);
        builder.AddComponentParameter(9, "StudentId", Id);
        builder.AddComponentParameter(10, "StaffMode", true);
        // Clicking message in the file view runs GoMsg, which opens the messages route for this
        // student.
        builder.AddComponentParameter(11, "OnMessage", EventCallback.Factory.Create(this, GoMsg));
        builder.CloseComponent();

        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // Without an access token the user is redirected to login; nothing else runs here either
        // way.
        if (string.IsNullOrEmpty(await Tokens.GetAccessTokenAsync()))
            Nav.NavigateTo("/login", false, false);
    }

    private void GoMsg()
    {
        Nav.NavigateTo($"/messages/{Id}", false, false);
    }
}
