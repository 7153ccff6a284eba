/*
 * One page of list items, with its number and the page total.
 */
namespace TicketingFront.Dtos;

public class PagedResult<T>
{
    public List<T> Items { get; set; }
    public int PageNumber { get; set; }
    public int TotalPages { get; set; }
}
