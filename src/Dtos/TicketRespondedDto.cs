namespace TicketingFront.Dtos;

/// <summary>
/// The payload of the hub's TicketResponded event.
/// </summary>
public class TicketRespondedDto
{
    public string ticketId { get; set; }
}
