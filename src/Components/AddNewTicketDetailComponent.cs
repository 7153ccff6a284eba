/*
 * Renders a textarea and a send button, and on click posts the typed text to the backend as a new
 * message tied to ReferenceId. The signed-in user's IsTechnician claim decides whether the backend
 * gets it as a response. After a successful post the box is cleared and OnSubmitSuccess is raised.
 */
using System.Net.Http.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;

namespace TicketingFront.Components;

/// <summary>
/// The reply form under an open ticket. A reply from a technician is sent as a response.
/// </summary>
public class AddNewTicketDetailComponent : ComponentBase
{
    [Parameter] public string ReferenceId { get; set; }
    [Parameter] public EventCallback OnSubmitSuccess { get; set; }
    [Inject] private AuthenticationStateProvider AuthenticationStateProvider { get; set; }
    [Inject] private IConfiguration Configuration { get; set; }
    [Inject] private HttpClient Http { get; set; }
    private string description;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "textarea");
        builder.AddAttribute(1, "class", "form-control mb-2");
        builder.AddAttribute(2, "value", description);
        // The field updates on the change event, which a textarea fires when it loses focus, not
        // on each keystroke.
        builder.AddAttribute(3, "onchange", EventCallback.Factory.CreateBinder(this, value => description = value, description));
        builder.CloseElement();
        builder.OpenElement(4, "button");
        builder.AddAttribute(5, "class", "btn btn-primary");
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Submit));
        builder.AddMarkupContent(7, "<i class=\"fas fa-paper-plane\"></i> ارسال");
        builder.CloseElement();
    }

    private async Task Submit()
    {
        if (string.IsNullOrWhiteSpace(description))
        {
            return;
        }
        var user = (await AuthenticationStateProvider.GetAuthenticationStateAsync()).User;
        var isTechnicianClaim = user.Claims.FirstOrDefault(c => c.Type == "IsTechnician");
        // No claim means false; a value other than true or false, in any letter case, makes
        // bool.Parse throw.
        var isResponse = isTechnicianClaim != null && bool.Parse(isTechnicianClaim.Value);
        var httpResponse = await Http.PostAsJsonAsync(Configuration["Backend:Url"] + "/api/tickets/AddNewTicketDetail",
            new { referenceId = ReferenceId, description, isResponse });
        // A failing status throws here, before the box is cleared or the parent is told.
        httpResponse.EnsureSuccessStatusCode();
        description = "";
        await OnSubmitSuccess.InvokeAsync();
    }
}
