/*
 * One message in a ticket's thread; IsResponse marks a technician's reply rather than the
 * customer's.
 */
namespace TicketingFront.Dtos;

public class TicketDetail
{
    public string Id { get; set; }
    public string Description { get; set; }
    public bool IsResponse { get; set; }
    public DateTime CreatedDate { get; set; }
    public User User { get; set; }
    public List<FileAttachment> FileAttachments { get; set; }
}
