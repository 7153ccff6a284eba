using System.Globalization;

namespace TicketingFront.Services;

public static class DateHelper
{
    private static readonly PersianCalendar Calendar = new();

    /// <summary>
    /// The Solar Hijri date and time, as yyyy/MM/dd HH:mm.
    /// </summary>
    public static string ToPersianDateTime(DateTime date) =>
        $"{Calendar.GetYear(date):0000}/{Calendar.GetMonth(date):00}/{Calendar.GetDayOfMonth(date):00} {date:HH:mm}";
}
