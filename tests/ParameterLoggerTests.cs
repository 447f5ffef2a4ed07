/*
 * Exercises ParameterLogger items. A change is recorded only while logging is enabled, and only
 * when the changed name ends in an underscore plus the item's name. Re-adding an item replaces it,
 * and the timing between updates feeds the interval statistics.
 */
using System.Threading;
using NetDataLib;
using Xunit;

public class ParameterLoggerTests
{
    private static ParameterLogger Fresh(string name)
    {
        ParameterLogger logger = ParameterLogger.Get();
        // Deleting before adding gives an item with no updates, even if the logger returned by Get
        // already held that name.
        logger.DeleteLogging(name);
        logger.AddLogging(name);
        logger.LoggingEnabled = true;
        return logger;
    }

    [Fact]
    public void ChangeIsRecordedOnlyWhileEnabledAndForTheItemsSuffix()
    {
        ParameterLogger logger = Fresh("Pulse");
        ParameterLogger.ParameterLoggerItem item = logger.GetLogging("Pulse");

        logger.OnParameterChanged("HeartPulse", "1");
        logger.OnParameterChanged("Heart_Pulse_x", "2");
        logger.LoggingEnabled = false;
        logger.OnParameterChanged("Heart_Pulse", "3");
        // None of these three changes count: the first has no underscore before the name, the
        // second has a suffix after it, and the third arrives while logging is disabled.
        Assert.Equal(0, item.NumOfUpdates);

        logger.LoggingEnabled = true;
        logger.OnParameterChanged("Heart_Pulse", "4");
        Assert.Equal(1, item.NumOfUpdates);
        Assert.Equal("4", item.Value);
        Assert.Contains(item.Changes, c => c.StartsWith("Pulse, 4, "));
    }

    [Fact]
    public void AddingAParameterTwiceStartsItsItemAfresh()
    {
        ParameterLogger logger = Fresh("Resp");
        logger.OnParameterChanged("x_Resp", "12");
        ParameterLogger.ParameterLoggerItem first = logger.GetLogging("Resp");

        // AddLogging returns the name and replaces the existing item with a new, empty one rather
        // than adding a second.
        Assert.Equal("Resp", logger.AddLogging("Resp"));

        ParameterLogger.ParameterLoggerItem second = logger.GetLogging("Resp");
        Assert.NotSame(first, second);
        Assert.Equal(0, second.NumOfUpdates);
        Assert.Single(logger.LogItems, i => i.ParameterName == "Resp");
    }

    [Fact]
    public void IntervalStatisticsAndUpdatesOutsideTheMaximumInterval()
    {
        ParameterLogger logger = Fresh("Temp");
        ParameterLogger.ParameterLoggerItem item = logger.GetLogging("Temp");
        item.MaxParamUpdateIntervalMs = 150;

        logger.OnParameterChanged("a_Temp", "36");
        logger.OnParameterChanged("a_Temp", "37");
        // The 80 ms pause gives the smallest interval and the 300 ms pause the largest, which
        // exceeds the 150 ms maximum. The upper bounds leave room for scheduling delay.
        Thread.Sleep(80);
        logger.OnParameterChanged("a_Temp", "38");
        Thread.Sleep(300);
        logger.OnParameterChanged("a_Temp", "39");

        // The second change came within 50 ms of the first, so it was skipped.
        Assert.Equal(3, item.NumOfUpdates);
        Assert.InRange(item.MinIntervalBetweenUpdates, 80, 150);
        Assert.InRange(item.MaxIntervalBetweenUpdates, 300, 1000);
        Assert.InRange(item.MeanIntervalBetweenUpdates, item.MinIntervalBetweenUpdates, item.MaxIntervalBetweenUpdates);
        ParameterLogger.IntervalEvent outside = Assert.Single(item.ListOfEventsOutsideMaxInterval);
        Assert.Equal("39", outside.Value);
        Assert.Equal(item.MaxIntervalBetweenUpdates, outside.IntervalMs);
    }
}
