// A stand-in for the ticket backend, which is not part of this program: the REST API under
// /api/tickets and the SignalR hub at /hubService that the front end calls, with its data in
// memory and seeded at start. POST /api/tickets/SubmitTicket stands in for the customers' app.
using Microsoft.AspNetCore.SignalR;
using TicketingFront.Dtos;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddSignalR();
builder.Services.AddCors();
builder.Services.AddSingleton<TicketStore>();

var app = builder.Build();
// The front end is served from another origin.
app.UseCors(cors => cors.SetIsOriginAllowed(_ => true).AllowAnyHeader().AllowAnyMethod().AllowCredentials());
app.UseStaticFiles();
app.MapHub<TicketHub>("/hubService");

var api = app.MapGroup("/api/tickets");
api.MapGet("/tickets", (TicketStore store, int pageNumber) => store.Page(t => t.State != TicketState.Closed, pageNumber));
api.MapGet("/ClosedTickets", (TicketStore store, int pageNumber) => store.Page(t => t.State == TicketState.Closed, pageNumber));
api.MapGet("/TicketWithDetails/{id}", (TicketStore store, string id) =>
    store.Find(id) is { } ticket ? Results.Ok(ticket) : Results.NotFound());
api.MapDelete("/DeleteSingleTicket/{id}", (TicketStore store, string id) =>
    store.Close(id) ? Results.Ok() : Results.NotFound());
api.MapPost("/AddNewTicketDetail", async (TicketStore store, IHubContext<TicketHub> hub, NewTicketDetail detail) =>
{
    var ticket = store.AddDetail(detail.ReferenceId, detail.Description, detail.IsResponse);
    if (ticket == null)
    {
        return Results.NotFound();
    }
    if (detail.IsResponse)
    {
        await hub.Clients.All.SendAsync("TicketResponded", new TicketRespondedDto { ticketId = ticket.Id });
    }
    else
    {
        await hub.Clients.All.SendAsync("CustomerResponded", ticket.Id);
    }
    return Results.Ok();
});
api.MapPost("/SubmitTicket", async (TicketStore store, IHubContext<TicketHub> hub, NewTicket ticket) =>
{
    var id = store.Submit(ticket.Subject, ticket.Urgency, ticket.Description, DateTime.Now).Id;
    await hub.Clients.All.SendAsync("TicketSubmitted", id);
    return id;
});

app.Run();

public record NewTicketDetail(string ReferenceId, string Description, bool IsResponse);

public record NewTicket(string Subject, Urgency Urgency, string Description);

public class TicketHub : Hub
{
}

public class TicketStore
{
    private const int PageSize = 10;
    private static readonly User Customer = new() { FirstName = "مریم", LastName = "احمدی" };
    private static readonly User Technician = new() { FirstName = "علی", LastName = "رضایی" };
    private readonly List<Ticket> tickets = new();
    private int lastId;
    private int lastDetailId;

    public TicketStore()
    {
        string[] subjects = { "خطا در ورود به سامانه", "کندی شبکه", "چاپگر کار نمی کند", "درخواست دسترسی", "مشکل ایمیل" };
        var start = DateTime.Now.AddDays(-20);
        for (var i = 0; i < 16; i++)
        {
            var ticket = Submit(subjects[i % subjects.Length] + " " + (i + 1), (Urgency)(i % 3), "لطفا بررسی کنید.", start.AddHours(i * 20));
            if (i % 3 == 1)
            {
                ticket.State = TicketState.Seen;
            }
            if (i % 4 == 2)
            {
                AddDetail(ticket.TicketDetails[0].Id, "بررسی شد و برطرف گردید.", true, ticket.CreatedDate.AddHours(2));
            }
            if (i < 3)
            {
                ticket.State = TicketState.Closed;
            }
        }
        tickets[5].TicketDetails[0].FileAttachments.Add(new FileAttachment { Title = "راهنما", Url = "files/guide.txt" });
    }

    public PagedResult<Ticket> Page(Func<Ticket, bool> filter, int pageNumber)
    {
        lock (tickets)
        {
            var found = tickets.Where(filter).OrderByDescending(t => t.CreatedDate).ToList();
            return new PagedResult<Ticket>
            {
                Items = found.Skip((pageNumber - 1) * PageSize).Take(PageSize).ToList(),
                PageNumber = pageNumber,
                TotalPages = (found.Count + PageSize - 1) / PageSize
            };
        }
    }

    public Ticket Find(string id)
    {
        lock (tickets)
        {
            return tickets.FirstOrDefault(t => t.Id == id);
        }
    }

    public bool Close(string id)
    {
        var ticket = Find(id);
        if (ticket != null)
        {
            ticket.State = TicketState.Closed;
        }
        return ticket != null;
    }

    public Ticket Submit(string subject, Urgency urgency, string description, DateTime createdDate)
    {
        lock (tickets)
        {
            var ticket = new Ticket
            {
                Id = (++lastId).ToString(),
                Subject = subject,
                Urgency = urgency,
                State = TicketState.Sent,
                CreatedDate = createdDate,
                TicketDetails = new() { NewDetail(description, false, Customer, createdDate) }
            };
            tickets.Add(ticket);
            return ticket;
        }
    }

    /// <summary>
    /// Adds a message to the ticket that holds the message referenceId; null when none does.
    /// </summary>
    public Ticket AddDetail(string referenceId, string description, bool isResponse, DateTime? createdDate = null)
    {
        lock (tickets)
        {
            var ticket = tickets.FirstOrDefault(t => t.TicketDetails.Any(d => d.Id == referenceId));
            if (ticket != null)
            {
                var user = isResponse ? Technician : ticket.TicketDetails.First(d => !d.IsResponse).User;
                // A new list, so that a response being written out meanwhile keeps the old one.
                ticket.TicketDetails = [.. ticket.TicketDetails, NewDetail(description, isResponse, user, createdDate ?? DateTime.Now)];
                ticket.State = isResponse ? TicketState.Responded : TicketState.Sent;
            }
            return ticket;
        }
    }

    private TicketDetail NewDetail(string description, bool isResponse, User user, DateTime createdDate) => new()
    {
        Id = "d" + ++lastDetailId,
        Description = description,
        IsResponse = isResponse,
        User = user,
        CreatedDate = createdDate,
        FileAttachments = new()
    };
}
