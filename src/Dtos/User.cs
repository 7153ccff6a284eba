/*
 * The author of a message, by first and last name.
 */
namespace TicketingFront.Dtos;

public class User
{
    public string FirstName { get; set; }
    public string LastName { get; set; }
}
