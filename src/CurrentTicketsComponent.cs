/*
 * Shows technicians their open tickets with state and urgency columns, paging, and live alerts.
 * Initialization resets the singleton's counter and builds a SignalR hub connection. It then loads
 * page 1 for technicians or sends others to login, and in both cases goes on to start the
 * connection and subscribe to two events. "TicketSubmitted" fetches the ticket, puts it at the top
 * of the current page and records its id as new, while "CustomerResponded" records only the id.
 * Those id lists drive the alerts above the table and the markers in the state column, and they
 * survive paging because LoadTickets replaces only tickets.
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

/// <summary>
/// Both routes map here, so the site root shows this list.
/// </summary>
[Route("/")]
[Route("/currenttickets")]
public class CurrentTicketsComponent : ComponentBase, IAsyncDisposable
{
    private int pageCount;

    private HubConnection hubConnection;

    private PagedResult<Ticket> tickets;
    private List<Ticket> allTickets;

    private bool IsNotCustomer { get; set; }
    /// <summary>
    /// Ids of tickets submitted since this page initialized, newest first. Duplicates are kept, so
    /// a repeated event for one ticket counts twice in the alert.
    /// </summary>
    private List<string> newTicketIds = new();
    /// <summary>
    /// Ids of tickets a customer responded to, newest first. Each entry, repeats included, produces
    /// its own warning alert.
    /// </summary>
    private List<string> customerRespondedIds = new();

    /// <summary>
    /// Uses the same null and loading stages as the closed-tickets page. The alerts render above
    /// the table, and the per-id alert loop reuses sequence numbers 7 to 11 for each entry.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<h1>تیکت های در دست پاسخ</h1>");

        if (tickets == null)
        {
            return;
        }

        if (tickets.Items == null)
        {
            builder.AddMarkupContent(1, "<p><em>در حال بارگذاری</em></p>");
            return;
        }

        // For example, two TicketSubmitted events for different tickets give a count of 2 in the
        // info alert.
        if (newTicketIds.Any())
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "alert alert-info");
            builder.AddContent(4, "شما ");
            builder.AddContent(5, newTicketIds.Count);
            builder.AddContent(6, " تیکت جدید دارید");
            builder.CloseElement();
        }

        if (customerRespondedIds.Any())
        {
            foreach (var ticketId in customerRespondedIds)
            {
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "alert alert-warning");
                builder.AddContent(9, "تیکت به شناسه ");
                builder.AddContent(10, ticketId);
                builder.AddContent(11, " توسط کاربر به روز شده.");
                builder.CloseElement();
            }
        }

        builder.OpenElement(12, "table");
        builder.AddAttribute(13, "class", "table table-striped");
        builder.AddMarkupContent(14, "<thead><tr><th scope=\"col\">شناسه</th><th scope=\"col\">موضوع</th><th scope=\"col\">تاریخ</th><th scope=\"col\">وضعیت</th><th scope=\"col\">فوریت</th></tr></thead>");
        builder.OpenElement(15, "tbody");
        foreach (var ticket in tickets.Items)
        {
            builder.OpenElement(16, "tr");

            builder.OpenElement(17, "td");
            builder.OpenElement(18, "a");
            builder.AddAttribute(19, "href", "ticket/" + ticket.Id);
            builder.AddContent(20, ticket.Id);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(21, "td");
            builder.AddAttribute(22, "scope", "row");
            builder.OpenElement(23, "a");
            builder.AddAttribute(24, "href", "ticket/" + ticket.Id);
            builder.AddContent(25, ticket.Subject);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(26, "td");
            builder.AddContent(27, DateHelper.ToPersianDateTime(ticket.CreatedDate));
            builder.CloseElement();

            builder.OpenElement(28, "td");
            builder.AddContent(29, GetStateTitle(ticket.State));
            // A row can carry both markers: primary-coloured when new and warning-coloured when
            // the customer responded. Because the id lists are not cleared on paging, markers also
            // appear on any later-loaded page containing those ids.
            if (newTicketIds.Contains(ticket.Id))
            {
                builder.AddMarkupContent(30, "<i class=\"fas fa-circle text-primary\"></i>");
            }
            if (customerRespondedIds.Contains(ticket.Id))
            {
                builder.AddMarkupContent(31, "<i class=\"fas fa-circle text-warning\"></i>");
            }
            builder.CloseElement();

            builder.OpenElement(32, "td");
            builder.OpenElement(33, "i");
            // Urgency is shown only as an icon; an unmapped value gets an empty class and leaves
            // the cell visually blank.
            builder.AddAttribute(34, "class", GetUrgencyIcon(ticket.Urgency));
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(35, "nav");
        builder.AddAttribute(36, "aria-label", "Page navigation");
        builder.OpenElement(37, "ul");
        builder.AddAttribute(38, "class", "pagination justify-content-center");
        if (tickets.PageNumber > 1)
        {
            builder.OpenElement(39, "button");
            builder.AddAttribute(40, "class", "mx-2");
            // A pager click reloads from the server, which discards rows inserted by
            // TicketSubmitted unless the server returns them on that page.
            builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => LoadTickets(tickets.PageNumber - 1)));
            builder.AddContent(42, "قبلی");
            builder.CloseElement();
        }
        builder.OpenElement(43, "p");
        builder.AddAttribute(44, "class", "m-0");
        builder.AddContent(45, "صفحه ");
        builder.AddContent(46, tickets.PageNumber);
        builder.AddContent(47, " از ");
        builder.AddContent(48, tickets.TotalPages);
        builder.CloseElement();
        if (tickets.PageNumber < tickets.TotalPages)
        {
            builder.OpenElement(49, "button");
            builder.AddAttribute(50, "class", "mx-2");
            builder.AddAttribute(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => LoadTickets(tickets.PageNumber + 1)));
            builder.AddContent(52, "بعدی");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }


    [Inject]
    AuthenticationStateProvider AuthenticationStateProvider { get; set; }

    [Inject]
    IHttpClientFactory HttpClientFactory { get; set; }
    [Inject]
    IConfiguration Configuration { get; set; }
    [Inject]
    ISingletonService SingletonService { get; set; }

    /// <summary>
    /// Disposes the hub connection built during initialization, so its event handlers stop running
    /// after the page is left.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        await hubConnection.DisposeAsync();

    }
    protected override async Task OnInitializedAsync()
    {
        var BaseAddress = Configuration["Backend:Url"];

        var user = (await AuthenticationStateProvider.GetAuthenticationStateAsync()).User;
        // Uses the same claim rule as the closed page: the first claim wins, bool.Parse throws for
        // non-boolean text, and a missing claim keeps IsNotCustomer false.
        var isTechnicianClaim = user.Claims.FirstOrDefault(c => c.Type == "IsTechnician");
        if (isTechnicianClaim != null)
        {
            IsNotCustomer = bool.Parse(isTechnicianClaim.Value);
        }
        // Zeroes the shared counter that the closed-tickets page increments on hub events.
        SingletonService.Reset();
        // The connection is built for every user before the role check and stored in the field for
        // DisposeAsync.
        var connection = hubConnection = new HubConnectionBuilder()
         .WithUrl(BaseAddress + "/hubService")
         .WithAutomaticReconnect()
         .Build();


        if (IsNotCustomer)
        {
            await LoadTickets(1);

        }
        else
        {
            Navigation.NavigateTo("/login");

        }
        // Starting and subscribing also happen after a redirect to login. In that case tickets
        // stays null, so TicketSubmitted skips the list insert through the null-conditional but
        // still records the id.
        await connection.StartAsync();

        connection.On<string>("TicketSubmitted", async ticketId =>
        {
            // GetFromJsonAsync throws on a non-success status. A JSON null result is ignored by
            // the check below.
            Ticket ticket = await Http.GetFromJsonAsync<Ticket>(BaseAddress + "/api/tickets/TicketWithDetails/" + ticketId);
            if (ticket != null)
            {
                // Inserting at index 0 puts the new ticket above the loaded rows without removing
                // any, so the page shows one more row per event than the server sent.
                tickets?.Items.Insert(0, ticket);
                newTicketIds.Insert(0, ticket.Id);
                // InvokeAsync runs the re-render on the component's dispatcher, which the hub
                // callback is not on.
                await InvokeAsync(StateHasChanged);
            }
        });

        connection.On<string>("CustomerResponded", async ticketId =>
        {
            Ticket ticket = await Http.GetFromJsonAsync<Ticket>(BaseAddress + "/api/tickets/TicketWithDetails/" + ticketId);
            if (ticket != null)
            {
                // The fetched ticket only gates the insert on a non-null result. The matching
                // table row keeps its previously loaded data.
                customerRespondedIds.Insert(0, ticket.Id);
                await InvokeAsync(StateHasChanged);
            }
        });
    }

    /// <summary>
    /// Fetches one page from the open-tickets endpoint and replaces tickets. It leaves newTicketIds
    /// and customerRespondedIds untouched. A failure status throws before the assignment.
    /// </summary>
    private async Task LoadTickets(int pageNumber)
    {
        var BaseAddress = Configuration["Backend:Url"];

        // do a web api call
        HttpResponseMessage httpResponse = await Http.GetAsync($"{BaseAddress}/api/tickets/tickets?pageNumber={pageNumber}");
        httpResponse.EnsureSuccessStatusCode();
        tickets = await httpResponse.Content.ReadFromJsonAsync<PagedResult<Ticket>>();
        StateHasChanged();
    }
    /// <summary>
    /// Maps urgency to Font Awesome circle classes: info for Normal, danger for Critical and
    /// warning for Immediate. Any other value returns an empty string.
    /// </summary>
    private string GetUrgencyIcon(Urgency urgency)
    {
        switch (urgency)
        {
            case Urgency.Normal:
                return "fa fa-circle text-info";
            case Urgency.Critical:
                return "fa fa-circle text-danger";
            case Urgency.Immediate:
                return "fa fa-circle text-warning";
            default:
                return "";
        }

    }
    /// <summary>
    /// Returns the Persian label for Sent, Seen, Responded and Closed. Any other state gives an
    /// empty string, so the cell shows only its markers.
    /// </summary>
    private string GetStateTitle(TicketState state)
    {
        switch (state)
        {
            case TicketState.Sent:
                return "ارسال شده";
            case TicketState.Seen:
                return "دیده شده";
            case TicketState.Responded:
                return "پاسخ داده شده";
            case TicketState.Closed:
                return "بسته شده";
            default:
                return "";
        }

    }


    [Inject]
    HttpClient Http { get; set; }
    [Inject]
    NavigationManager Navigation { get; set; }

    int currentPage = 1;
    int pageSize = 10;
}
