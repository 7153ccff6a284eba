/*
 * Holds the count in one field; increments go through Interlocked, a reset writes zero, and each
 * change raises NumberChanged at once.
 */
namespace TicketingFront.Services;

public class SingletonService : ISingletonService
{
    private int number;

    public int Number => number;

    public event Action NumberChanged;

    public void IncrementNumber()
    {
        Interlocked.Increment(ref number);
        NumberChanged?.Invoke();
    }

    public void Reset()
    {
        number = 0;
        NumberChanged?.Invoke();
    }
}
