using System.Net.Http.Json;
using System.Security.Claims;
using Bunit;
using Bunit.TestDoubles;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using TicketingFront.Services;

namespace TicketingFront.Tests;

/// <summary>
/// Renders the pages with the services that Program.cs registers, against a backend stand-in of
/// its own, started on a free loopback port, so that no test sees another's changes.
/// </summary>
public abstract class BackendTestContext : BunitContext
{
    private readonly WebApplicationFactory<Program> backend = new();
    private readonly BunitAuthorizationContext authorization;

    protected BackendTestContext()
    {
        backend.UseKestrel(0);
        backend.StartServer();
        BackendUrl = backend.ClientOptions.BaseAddress.ToString().TrimEnd('/');
        DefaultWaitTimeout = TimeSpan.FromSeconds(10);
        Services.AddSingleton<IConfiguration>(new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string> { ["Backend:Url"] = BackendUrl }).Build());
        Services.AddHttpClient();
        // bUnit's own HttpClient refuses every request.
        Services.AddSingleton(new HttpClient());
        Services.AddSingleton<ISingletonService, SingletonService>();
        authorization = AddAuthorization();
    }

    protected string BackendUrl { get; }

    protected TicketStore Store => backend.Services.GetRequiredService<TicketStore>();

    protected ISingletonService Counter => Services.GetRequiredService<ISingletonService>();

    protected string CurrentUri => Services.GetRequiredService<NavigationManager>().Uri;

    protected void SignInTechnician() =>
        authorization.SetAuthorized("technician").SetClaims(new Claim("IsTechnician", "true"));

    /// <summary>
    /// A page attaches its hub handlers at the end of its initialisation, after which Blazor
    /// renders it once more.
    /// </summary>
    protected static void WaitForHubHandlers<T>(IRenderedComponent<T> page, int rendersBeforeHandlers) where T : IComponent =>
        page.WaitForState(() => page.RenderCount > rendersBeforeHandlers);

    /// <summary>
    /// The customers' app: a new ticket through the stand-in, which raises TicketSubmitted.
    /// </summary>
    protected async Task<string> SubmitTicketAsync(string subject)
    {
        using var http = new HttpClient();
        var response = await http.PostAsJsonAsync(BackendUrl + "/api/tickets/SubmitTicket", new { subject, urgency = 2, description = "کمک" });
        return await response.EnsureSuccessStatusCode().Content.ReadAsStringAsync();
    }

    /// <summary>
    /// A customer's reply to the ticket, which raises CustomerResponded.
    /// </summary>
    protected async Task CustomerRepliesAsync(string ticketId)
    {
        using var http = new HttpClient();
        var referenceId = Store.Find(ticketId).TicketDetails[0].Id;
        var response = await http.PostAsJsonAsync(BackendUrl + "/api/tickets/AddNewTicketDetail", new { referenceId, description = "پاسخ مشتری", isResponse = false });
        response.EnsureSuccessStatusCode();
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        backend.Dispose();
    }
}
