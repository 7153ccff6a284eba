namespace TicketingFront.Services;

/// <summary>
/// The app-wide counter of hub events that the closed list and the ticket page raise and that
/// opening the current list resets. The layout shows it as a badge.
/// </summary>
public interface ISingletonService
{
    int Number { get; }
    event Action NumberChanged;
    void IncrementNumber();
    void Reset();
}
