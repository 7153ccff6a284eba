/*
 * A ticket as read from the backend, with its header fields and its thread of messages.
 */
namespace TicketingFront.Dtos;

public class Ticket
{
    public string Id { get; set; }
    public string Subject { get; set; }
    public DateTime CreatedDate { get; set; }
    public TicketState State { get; set; }
    public Urgency Urgency { get; set; }
    public List<TicketDetail> TicketDetails { get; set; }
}
