/*
 * The states a ticket moves through; members take the values 0 to 3.
 */
namespace TicketingFront.Dtos;

public enum TicketState
{
    Sent,
    Seen,
    Responded,
    Closed
}
