/*
 * Members take the values 0 to 2 by position; the tests send urgency 2 for Critical.
 */
namespace TicketingFront.Dtos;

public enum Urgency
{
    Normal,
    Immediate,
    Critical
}
