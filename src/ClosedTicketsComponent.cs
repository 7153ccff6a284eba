/*
 * Shows technicians one page of closed tickets from the backend, with links to each ticket and
 * previous/next paging. On initialization it reads the IsTechnician claim. A user whose claim is
 * missing or false is sent to the login page. Otherwise page 1 is loaded and a SignalR hub
 * connection is opened, whose two ticket events only bump a counter held by the injected singleton
 * service. LoadTickets replaces the whole page state and re-renders, and the pager buttons call it
 * again with the neighbouring page number; DisposeAsync and the disposed flag keep a connection
 * from being opened once the page has been left.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Configuration;
using TicketingFront.Dtos;
using TicketingFront.Services;

namespace TicketingFront.Pages;

[Route("/closedtickets")]
public class ClosedTicketsComponent : ComponentBase, IAsyncDisposable
{
    private int pageCount;

    private PagedResult<Ticket> tickets;
    private List<Ticket> allTickets;

    /// <summary>
    /// Renders in three stages: while tickets is null only the heading appears, while its Items are
    /// null a loading message appears, and otherwise the table and pager appear. Each row produced
    /// by the loop reuses the same sequence numbers, which lets the diff match rows position by
    /// position.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "SignalManagerComponent");
        builder.CloseElement();
        builder.AddMarkupContent(1, "<h1>تیکت های بسته شده</h1>");

        if (tickets == null)
        {
            return;
        }

        if (tickets.Items == null)
        {
            builder.AddMarkupContent(2, "<p><em>در حال بارگذاری</em></p>");
            return;
        }

        builder.OpenElement(3, "table");
        builder.AddAttribute(4, "class", "table table-striped");
        builder.AddMarkupContent(5, "<thead><tr><th scope=\"col\">شناسه</th><th scope=\"col\">موضوع</th><th scope=\"col\">تاریخ</th></tr></thead>");
        builder.OpenElement(6, "tbody");
        foreach (var ticket in tickets.Items)
        {
            builder.OpenElement(7, "tr");

            builder.OpenElement(8, "td");
            builder.OpenElement(9, "a");
            // The Id and Subject cells both link to the same relative ticket route.
            builder.AddAttribute(10, "href", "ticket/" + ticket.Id);
            builder.AddContent(11, ticket.Id);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(12, "td");
            builder.AddAttribute(13, "scope", "row");
            builder.OpenElement(14, "a");
            builder.AddAttribute(15, "href", "ticket/" + ticket.Id);
            builder.AddContent(16, ticket.Subject);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(17, "td");
            builder.AddContent(18, DateHelper.ToPersianDateTime(ticket.CreatedDate));
            builder.CloseElement();

            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(19, "nav");
        builder.AddAttribute(20, "aria-label", "Page navigation");
        builder.OpenElement(21, "ul");
        builder.AddAttribute(22, "class", "pagination justify-content-center");
        // The previous button appears only past page 1, and the next button only before
        // TotalPages. With page 1 of 3 only the next button shows and it loads page 2; with page 1
        // of 1, or TotalPages 0, neither shows.
        if (tickets.PageNumber > 1)
        {
            builder.OpenElement(23, "button");
            builder.AddAttribute(24, "class", "mx-2");
            // The lambda reads tickets.PageNumber when clicked rather than when rendered, so it
            // always targets the neighbour of whichever page is current at that moment.
            builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => LoadTickets(tickets.PageNumber - 1)));
            builder.AddContent(26, "قبلی");
            builder.CloseElement();
        }
        builder.OpenElement(27, "p");
        builder.AddAttribute(28, "class", "m-0");
        builder.AddContent(29, "صفحه ");
        builder.AddContent(30, tickets.PageNumber);
        builder.AddContent(31, " از ");
        builder.AddContent(32, tickets.TotalPages);
        builder.CloseElement();
        if (tickets.PageNumber < tickets.TotalPages)
        {
            builder.OpenElement(33, "button");
            builder.AddAttribute(34, "class", "mx-2");
            builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => LoadTickets(tickets.PageNumber + 1)));
            builder.AddContent(36, "بعدی");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    private bool IsNotCustomer { get; set; }
    [Inject]
    AuthenticationStateProvider AuthenticationStateProvider { get; set; }

    [Inject]
    IHttpClientFactory HttpClientFactory { get; set; }

    HubConnection hubConnection;
    private bool disposed;

    /// <summary>
    /// The flag is set before any await so that an initialization still waiting on LoadTickets sees
    /// it and returns without connecting.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        disposed = true;
        // No connection is made for a non-technician, nor for a page left while it loads.
        if (hubConnection != null)
        {
            await hubConnection.DisposeAsync();
        }
    }
    protected override async Task OnInitializedAsync()
    {

        var BaseAddress = Configuration["Backend:Url"];

        var user = (await AuthenticationStateProvider.GetAuthenticationStateAsync()).User;
        // Only the first IsTechnician claim counts. bool.Parse accepts true or false in any letter
        // case and throws FormatException for any other value, which fails initialization.
        var isTechnicianClaim = user.Claims.FirstOrDefault(c => c.Type == "IsTechnician");
        if (isTechnicianClaim != null)
        {
            IsNotCustomer = bool.Parse(isTechnicianClaim.Value);
        }

        // IsNotCustomer stays false when the claim is missing, so such users take the login
        // branch.
        if (IsNotCustomer)
        {
            await LoadTickets(1);
            // The page can be left while that page loads; no connection is made for it then.
            if (disposed)
            {
                return;
            }

            // Assigning the field before StartAsync lets DisposeAsync dispose a connection that is
            // still starting.
            var connection = hubConnection = new HubConnectionBuilder()
           .WithUrl(BaseAddress + "/hubService")
           .WithAutomaticReconnect()
           .Build();

            await connection.StartAsync();

            // Both handlers ignore ticketId and only increment the singleton's counter, so this
            // page's table is not refreshed by hub events.
            connection.On<string>("CustomerResponded", async ticketId =>
            {

                SingletonService.IncrementNumber();
            });

            connection.On<string>("TicketSubmitted", async ticketId =>
            {

                SingletonService.IncrementNumber();
            });
        }
        else
        {
            // No tickets are loaded on this branch, so tickets stays null and only the heading
            // renders.
            Navigation.NavigateTo("/login");

        }

    }

    /// <summary>
    /// Fetches one page from the closed-tickets endpoint and replaces tickets wholesale. A
    /// non-success status makes EnsureSuccessStatusCode throw HttpRequestException before the
    /// assignment, leaving the previous page in place. A JSON null body sets tickets to null, so
    /// only the heading shows.
    /// </summary>
    private async Task LoadTickets(int pageNumber)
    {
        var BaseAddress = Configuration["Backend:Url"];

        // do a web api call
        HttpResponseMessage httpResponse = await Http.GetAsync($"{BaseAddress}/api/tickets/ClosedTickets?pageNumber={pageNumber}");
        httpResponse.EnsureSuccessStatusCode();
        tickets = await httpResponse.Content.ReadFromJsonAsync<PagedResult<Ticket>>();
        StateHasChanged();
    }


    [Inject]
    ISingletonService SingletonService { get; set; }

    [Inject]
    IConfiguration Configuration { get; set; }
    [Inject]
    HttpClient Http { get; set; }
    [Inject]
    NavigationManager Navigation { get; set; }

    int currentPage = 1;
    int pageSize = 10;
}
