/*
 * Checks the Solar Hijri formatting on two dates: 20 March 2024 opens year 1403, and 09:05 shows
 * the zero padding.
 */
using TicketingFront.Services;
using Xunit;

namespace TicketingFront.Tests;

public class DateHelperTests
{
    [Theory]
    [InlineData(2024, 3, 20, 14, 30, "1403/01/01 14:30")]
    [InlineData(2024, 12, 14, 9, 5, "1403/09/24 09:05")]
    public void ToPersianDateTime_GivesSolarHijriDateAndTime(int year, int month, int day, int hour, int minute, string expected)
    {
        Assert.Equal(expected, DateHelper.ToPersianDateTime(new DateTime(year, month, day, hour, minute, 0)));
    }
}
