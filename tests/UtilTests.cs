/*
 * Checks Util's Unix-time conversions: seconds map to a UTC DateTime and back unchanged.
 * Converting back truncates toward zero, so 10.999 s gives 10 and -10.999 s gives -10 rather than
 * -11.
 */
using System;
using Simbox;
using Xunit;

public class UtilTests
{
    [Fact]
    public void UnixTimeRoundTripsWholeSecondsAsUtc()
    {
        DateTime time = Util.UnixTimeToDateTime(1234567890);

        Assert.Equal(new DateTime(2009, 2, 13, 23, 31, 30), time);
        Assert.Equal(DateTimeKind.Utc, time.Kind);
        Assert.Equal(1234567890, Util.DateTimeToUnixTime(time));
    }

    [Fact]
    public void FractionsOfASecondAreTruncated()
    {
        Assert.Equal(10, Util.DateTimeToUnixTime(new DateTime(1970, 1, 1, 0, 0, 10, 999)));
        Assert.Equal(-10, Util.DateTimeToUnixTime(new DateTime(1969, 12, 31, 23, 59, 49, 1)));
    }
}
