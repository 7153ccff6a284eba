// A stand-in for the sign-in service's page: one button signs in a technician.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace TicketingFront.SignIn;

[Route("/login")]
public class LoginComponent : ComponentBase
{
    [Inject] private AuthenticationStateProvider AuthenticationStateProvider { get; set; }
    [Inject] private NavigationManager Navigation { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<h1>ورود</h1>");
        builder.OpenElement(1, "button");
        builder.AddAttribute(2, "class", "btn btn-primary");
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SignIn));
        builder.AddContent(4, "ورود به عنوان کارشناس");
        builder.CloseElement();
    }

    private void SignIn()
    {
        ((SignInStateProvider)AuthenticationStateProvider).SignInTechnician();
        Navigation.NavigateTo("/");
    }
}
