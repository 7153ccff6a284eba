/*
 * Shows one ticket, chosen by the Id route segment, with a header, its details in creation order
 * with attachment links, a close button for technicians and a reply form while the ticket is open.
 * FetchData loads the ticket over HTTP from the configured backend, sorts its details and records
 * the newest detail's Id as referenceId, which the reply form receives; both lifecycle methods and
 * the hub handlers call it. OnParametersSetAsync also reads the IsTechnician claim and, once per
 * page instance, opens a SignalR connection whose handlers refetch when an event names the shown
 * ticket. DisposeAsync sets a flag that stops a late connection from being built and closes any
 * open one.
 */
using System.IO;
using System.Net.Http.Json;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using TicketingFront.Components;
using TicketingFront.Dtos;
using TicketingFront.Services;
using Ticket = TicketingFront.Dtos.Ticket;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.SignalR.Client;
using System.Security.Claims;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;

namespace TicketingFront.Pages;

[Route("/Ticket/{Id}")]
public class TicketComponent : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Route value, compared as a string with the loaded ticket's Id and with the ticket ids
    /// carried by hub events.
    /// </summary>
    [Parameter] public string Id { get; set; }
    [Inject] private AuthenticationStateProvider AuthenticationStateProvider { get; set; }
    [Inject] private IConfiguration Configuration { get; set; }
    [Inject] private IJSRuntime JS { get; set; }
    /// <summary>
    /// Its counter is bumped by the technician-only hub handlers, whatever ticket the event is
    /// about.
    /// </summary>
    [Inject] private ISingletonService SingletonService { get; set; }
    [Inject] private NavigationManager Navigation { get; set; }
    [Inject] private HttpClient Http { get; set; }
    /// <summary>
    /// True only when the IsTechnician claim parses as true; it gates the close button and the
    /// technician hub handlers, and it keeps its last value when the claim is absent.
    /// </summary>
    private bool IsNotCustomer { get; set; }
    /// <summary>
    /// Id of the newest detail after FetchData sorts them, handed to the reply form as ReferenceId.
    /// </summary>
    private string referenceId;
    /// <summary>
    /// Null until the first fetch finishes; rendering shows only the back link while it is null.
    /// </summary>
    private TicketingFront.Dtos.Ticket ticket;
    private ElementReference DivRef;
    private HubConnection hubConnection;
    /// <summary>
    /// Set by DisposeAsync so that OnParametersSetAsync, if still awaiting, does not build a
    /// connection for a page that is gone.
    /// </summary>
    private bool disposed;
    public async ValueTask DisposeAsync()
    {
        // Set before awaiting the disposal, so the guard in OnParametersSetAsync sees it even if
        // that method resumes during this await.
        disposed = true;
        // The page can be left while its first fetch runs, before the connection is made.
        if (hubConnection != null)
        {
            await hubConnection.DisposeAsync();
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Emitted before the null check, so the back link shows while the ticket loads.
        builder.AddMarkupContent(0, "<a href=\"/currenttickets\" class=\"btn btn-danger mb-2 float-left\">بازگشت</a>");
        if (ticket == null)
        {
            return;
        }

        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "container-fluid bg-light");
        builder.AddAttribute(3, "style", "display: flex; flex-direction: column; height: 99vh; ");

        // Header with subject, urgency and state
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "row");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "col-12 bg-secondary text-white p-3 rounded");
        builder.OpenElement(8, "p");
        builder.AddMarkupContent(9, "شناسه تیکت: ");
        builder.AddContent(10, ticket?.Id.ToString() ?? "N/A");
        builder.CloseElement();
        builder.OpenElement(11, "h4");
        builder.AddMarkupContent(12, "موضوع تیکت: ");
        builder.AddContent(13, ticket?.Subject);
        builder.CloseElement();
        builder.OpenElement(14, "span");
        builder.AddAttribute(15, "class", "d-flex align-items-center");

        builder.OpenElement(16, "span");
        builder.AddAttribute(17, "class", "badge bg-dark ms-2");
        builder.OpenElement(18, "i");
        // The urgency classes get " fa-circle" appended; Critical, for example, gives "fas
        // text-danger fa-circle".
        builder.AddAttribute(19, "class", GetUrgencyIcon(ticket.Urgency) + " fa-circle");
        builder.CloseElement();
        builder.AddMarkupContent(20, " اولویت: ");
        builder.OpenElement(21, "span");
        builder.AddAttribute(22, "class", "badge bg-light text-dark");
        builder.AddContent(23, GetUrgencyTitle(ticket.Urgency));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(24, "span");
        builder.AddAttribute(25, "class", "badge bg-dark ms-2");
        builder.OpenElement(26, "i");
        builder.AddAttribute(27, "class", GetStateIcon(ticket.State) + " fa-circle");
        builder.CloseElement();
        builder.AddMarkupContent(28, " وضعیت: ");
        builder.OpenElement(29, "span");
        builder.AddAttribute(30, "class", "badge bg-light text-dark");
        builder.AddContent(31, GetStateTitle(ticket.State));
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Scrollable list of ticket details
        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "style", "flex-grow: 1; overflow-y: auto; overflow-x: hidden; ");
        // The captured element is the scrolling list that RefreshParent passes to the JS function
        // scrollToEnd.
        builder.AddElementReferenceCapture(34, reference => DivRef = reference);
        builder.OpenElement(35, "div");
        builder.AddAttribute(36, "class", "row");
        builder.OpenElement(37, "div");
        builder.AddAttribute(38, "class", "col-12 p-3");

        builder.OpenElement(39, "div");
        if (IsNotCustomer)
        {
            builder.OpenElement(40, "button");
            // The lambda reads ticket.Id when clicked, so it uses whichever ticket is loaded at
            // that moment.
            builder.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DeleteTicket(ticket.Id)));
            builder.AddAttribute(42, "class", "btn btn-danger btn-lg btn-block mb-3");
            builder.AddMarkupContent(43, "بستن تیکت");
            builder.CloseElement();
        }
        builder.CloseElement();

        // FetchData has sorted these ascending by CreatedDate, so the newest detail renders last,
        // at the bottom of the scroll area.
        foreach (var detail in ticket?.TicketDetails ?? Enumerable.Empty<TicketDetail>())
        {
            // Sequence numbers are fixed per call site, so every loop pass reuses 44 to 67 and
            // Blazor matches items by position.
            builder.OpenElement(44, "div");
            builder.AddAttribute(45, "class", "card " + GetDetailClass(detail) + " shadow-sm rounded mb-3 ticketDetail border-radius-4");

            builder.OpenElement(46, "div");
            builder.AddAttribute(47, "class", "card-body");
            builder.OpenElement(48, "p");
            builder.AddAttribute(49, "class", "card-text");
            builder.AddContent(50, detail.Description);
            builder.CloseElement();
            builder.OpenElement(51, "div");
            builder.AddAttribute(52, "class", "d-flex flex-row align-items-center");
            foreach (var attachment in detail.FileAttachments ?? Enumerable.Empty<FileAttachment>())
            {
                // Trimming both sides leaves exactly one slash at the join: backend "B/" and url
                // "/f/a.pdf" give "B/f/a.pdf"; a null backendUrl interpolates as empty, giving
                // "/f/a.pdf".
                string fileUrl = $"{backendUrl?.TrimEnd('/')}/{attachment?.Url?.TrimStart('/')}";
                builder.OpenElement(53, "a");
                builder.AddAttribute(54, "href", fileUrl);
                builder.AddMarkupContent(55, "<i class=\"bi bi-file-earmark-arrow-down\"></i>");
                builder.AddContent(56, attachment.Title);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(57, "div");
            builder.AddAttribute(58, "class", "card-footer text-muted d-flex justify-content-between align-items-center");
            builder.OpenElement(59, "span");
            builder.AddAttribute(60, "class", "badge bg-dark");
            builder.AddMarkupContent(61, "نام کاربر: ");
            builder.AddContent(62, detail.User.FirstName);
            builder.AddContent(63, " ");
            builder.AddContent(64, detail.User.LastName);
            builder.CloseElement();
            builder.OpenElement(65, "span");
            builder.AddAttribute(66, "class", "badge bg-secondary");
            builder.AddContent(67, DateHelper.ToPersianDateTime(detail.CreatedDate));
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Reply form while the ticket is open
        if (ticket.State != TicketingFront.Dtos.TicketState.Closed)
        {
            builder.OpenElement(68, "div");
            builder.AddAttribute(69, "class", "col-12 p-3");
            builder.AddAttribute(70, "style", "flex-shrink: 0; min-height: 150px;");
            // The reply form gets the newest detail's Id and calls RefreshParent after a
            // successful submit.
            builder.OpenComponent<AddNewTicketDetailComponent>(71);
            builder.AddAttribute(72, "ReferenceId", referenceId);
            builder.AddAttribute(73, "OnSubmitSuccess", EventCallback.Factory.Create(this, RefreshParent));
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Blazor awaits this before OnParametersSetAsync, so the Id check there finds the ticket
    /// already loaded and skips a second request on first display.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        backendUrl = Configuration["Backend:Url"];
        await FetchData();
        referenceId = this.ticket.TicketDetails.LastOrDefault().Id;
    }
    protected override async Task OnParametersSetAsync()
    {
        // The router keeps this page when another ticket's route opens, so that ticket is fetched here.
        if (ticket?.Id != Id)
        {
            await FetchData();
        }
        string? baseAddress = Configuration["Backend:Url"];

        // bool.Parse accepts "true" or "false" in any case and throws FormatException on any other
        // claim value.
        var authState = await AuthenticationStateProvider.GetAuthenticationStateAsync();
        var user = authState.User;
        var isTechnicianClaim = user.Claims.FirstOrDefault(c => c.Type == "IsTechnician");
        if (isTechnicianClaim != null)
        {
            IsNotCustomer = bool.Parse(isTechnicianClaim.Value);

        }        // One connection serves the page while it lives; its handlers read Id when an event comes.
        // Return when a connection already exists, or when the page was disposed during the awaits
        // above.
        if (hubConnection != null || disposed)
        {
            return;
        }
        // WithAutomaticReconnect retries with the client's default delays after the connection
        // drops; the handlers stay attached across reconnects.
        var connection = hubConnection = new HubConnectionBuilder()
            .WithUrl(baseAddress + "/hubService")
            .WithAutomaticReconnect()
            .Build();

        // Start the connection
        await connection.StartAsync();

        // Which handlers get attached depends on IsNotCustomer as set above; it is not re-checked
        // for this connection later.
        SetupSignalREventHandlers(connection);
    }

    private void SetupSignalREventHandlers(HubConnection connection)
    {
        // The comparison reads this.Id when the event arrives, so after a route change it matches
        // the ticket now shown.
        connection.On<TicketRespondedDto>("TicketResponded", async (ticketRespondedDto) =>
        {
            if (this.Id == ticketRespondedDto.ticketId)
            {
                await FetchData();
            }
        });
        if (IsNotCustomer)
        {

            // Every customer reply bumps the counter; only a reply to the shown ticket triggers a
            // refetch.
            connection.On<string>("CustomerResponded", async (ticketId) =>
            {
                SingletonService.IncrementNumber();
                if (this.Id == ticketId)
                {
                    await FetchData();
                }
            });
            connection.On<string>("TicketSubmitted", async (ticketId) =>
            {
                SingletonService.IncrementNumber();
            });
        }
    }
    
    /// <summary>
    /// Refreshes the claim and backend address, then replaces ticket; GetFromJsonAsync throws
    /// HttpRequestException on a non-success status, leaving the previous ticket in place.
    /// </summary>
    private async Task FetchData()
    {

      
        backendUrl = Configuration["Backend:Url"];
        var authState = await AuthenticationStateProvider.GetAuthenticationStateAsync();
        var user = authState.User;
        var isTechnicianClaim = user.Claims.FirstOrDefault(c => c.Type == "IsTechnician");
        if (isTechnicianClaim != null)
        {
            IsNotCustomer = bool.Parse(isTechnicianClaim.Value);
        }

        ticket = await Http.GetFromJsonAsync<Dtos.Ticket>(backendUrl + $"/api/tickets/TicketWithDetails/" + Id);
          
            // OrderBy is a stable sort, so details with equal CreatedDate keep the order the
            // backend sent.
            ticket.TicketDetails = ticket.TicketDetails
        .OrderBy(td => td.CreatedDate)
            .ToList();
        // Last() throws on a ticket with no details, so the page needs at least one detail per
        // ticket.
        referenceId = ticket.TicketDetails.Last().Id;
        StateHasChanged();
    }
    /// <summary>
    /// Read from Backend:Url by each method that calls the backend, and used by the render code to
    /// build attachment links.
    /// </summary>
    public string backendUrl;
    /// <summary>
    /// Refetches first so the new reply is in ticket, then scrolls the captured list with the JS
    /// function scrollToEnd, then requests another render.
    /// </summary>
    private async Task RefreshParent()
    {
        await FetchData();
        await JS.InvokeVoidAsync("scrollToEnd", DivRef);
        StateHasChanged();
    }

    private async Task CreateNewTicketDetail()
    {
        var refid = this.ticket.TicketDetails.Last().Id;
        Navigation.NavigateTo($"/addnewticketdetail/{refid}");
    }

    private string GetDetailClass(TicketDetail detail)
    {
        // Response details get the "response" class and all others "non-response", letting the
        // stylesheet tell replies apart.
        return detail.IsResponse ? "response" : "non-response";
    }
    /// <summary>
    /// Asks through the browser's confirm dialog; a false answer sends nothing and keeps the page.
    /// </summary>
    private async Task DeleteTicket(string id)
    {
        backendUrl = Configuration["Backend:Url"];
        var confirm = await JS.InvokeAsync<bool>("confirm",
            "آیا مطمئن هستید که می خواهید تیکت را حذف کنید؟");
        if (confirm)
        {
            // A refused close throws here, so the page stays and shows nothing as closed.
            (await Http.DeleteAsync(backendUrl + $"/api/tickets/DeleteSingleTicket/" + id)).EnsureSuccessStatusCode();
            // Reached only after a success status, since EnsureSuccessStatusCode throws otherwise.
            Navigation.NavigateTo("/");
        }
    }

    public class Suggestion
    {
        public int Id { get; set; }
        public string SuggestionText { get; set; }
    }

    string GetUrgencyClass(TicketingFront.Dtos.Urgency urgency)
    {
        switch (urgency)
        {
            case TicketingFront.Dtos.Urgency.Critical:
                return "urgency-critical";
            case TicketingFront.Dtos.Urgency.Immediate:
                return "urgency-immediate";
            case TicketingFront.Dtos.Urgency.Normal:
                return "urgency-normal";
            default:
                return "";
        }
    }
    /// <summary>
    /// Display title for the header badge; an urgency outside the three known cases gives an empty
    /// string.
    /// </summary>
    string GetUrgencyTitle(TicketingFront.Dtos.Urgency urgency)
    {
        switch (urgency)
        {
            case TicketingFront.Dtos.Urgency.Critical:
                return "اضطراری";
            case TicketingFront.Dtos.Urgency.Immediate:
                return "فوری";
            case TicketingFront.Dtos.Urgency.Normal:
                return "معمولی";
            default:
                return "";
        }
    }

    /// <summary>
    /// Colour classes for the urgency dot: danger for Critical, warning for Immediate, success for
    /// Normal, none otherwise.
    /// </summary>
    string GetUrgencyIcon(TicketingFront.Dtos.Urgency urgency)
    {
        switch (urgency)
        {
            case TicketingFront.Dtos.Urgency.Critical:
                return "fas text-danger";
            case TicketingFront.Dtos.Urgency.Immediate:
                return "fas text-warning";
            case TicketingFront.Dtos.Urgency.Normal:
                return "fas text-success";
            default:
                return "";
        }
    }

    /// <summary>
    /// Icon classes for the state badge; an unknown state gives an empty string, leaving only
    /// fa-circle.
    /// </summary>
    string GetStateIcon(TicketingFront.Dtos.TicketState state)
    {
        switch (state)
        {
            case TicketingFront.Dtos.TicketState.Sent:
                return "fas fa-paper-plane";
            case TicketingFront.Dtos.TicketState.Seen:
                return "fas fa-eye";
            case TicketingFront.Dtos.TicketState.Responded:
                return "fas text-success fa-check-double";
            case TicketingFront.Dtos.TicketState.Closed:
                return "fas text-danger fa-times-circle";
            default:
                return "";
        }
    }

    /// <summary>
    /// Display title for the state badge, empty for any state outside the four cases.
    /// </summary>
    string GetStateTitle(TicketingFront.Dtos.TicketState state)
    {
        switch (state)
        {
            case TicketingFront.Dtos.TicketState.Sent:
                return "ارسال شده";
            case TicketingFront.Dtos.TicketState.Seen:
                return "دیده شده";
            case TicketingFront.Dtos.TicketState.Responded:
                return "پاسخ داده شده";
            case TicketingFront.Dtos.TicketState.Closed:
                return "بسته شده";
            default:
                return "";
        }
    }

}
