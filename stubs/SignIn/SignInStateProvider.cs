// A stand-in for the sign-in service, which is not part of this program. The user starts signed
// out, with no claims, and the login page's button signs in a technician. Nothing is stored: a
// reload of the app signs out again.
using System.Security.Claims;
using Microsoft.AspNetCore.Components.Authorization;

namespace TicketingFront.SignIn;

public class SignInStateProvider : AuthenticationStateProvider
{
    private ClaimsPrincipal user = new(new ClaimsIdentity());

    public override Task<AuthenticationState> GetAuthenticationStateAsync() =>
        Task.FromResult(new AuthenticationState(user));

    public void SignInTechnician()
    {
        user = new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim("IsTechnician", "true") }, "StandIn"));
        NotifyAuthenticationStateChanged(GetAuthenticationStateAsync());
    }
}
