/*
 * A titled file link attached to a ticket message.
 */
namespace TicketingFront.Dtos;

public class FileAttachment
{
    public string Title { get; set; }
    public string Url { get; set; }
}
