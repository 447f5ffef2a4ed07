/*
 * Runs once with no input: it turns a fixed time into a Unix time and back through Util, then
 * switches the parameter logger on, registers a single item and sends it four changes spaced by
 * sleeps. Finally it prints that item's update count, last value, interval figures and change
 * list.
 */
using System;
using System.Threading;
using NetDataLib;
using Simbox;

namespace LibraryExample
{
    /// <summary>
    /// Converts a time to Unix time and back with Simbox.Util, then logs a few parameter changes
    /// with ParameterLogger and prints its statistics.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            // No DateTimeKind is given, so the value's Kind is Unspecified.
            DateTime time = new DateTime(2020, 5, 17, 8, 30, 15, 750);
            long unixTime = Util.DateTimeToUnixTime(time);
            Console.WriteLine("Unix time of " + time.ToString("yyyy-MM-dd HH:mm:ss.fff") + ": " + unixTime);
            Console.WriteLine("And back: " + Util.UnixTimeToDateTime(unixTime).ToString("yyyy-MM-dd HH:mm:ss.fff") + " (UTC)");

            ParameterLogger logger = ParameterLogger.Get();
            logger.LoggingEnabled = true;
            // AddLogging hands back a key, and GetLogging turns that key into the item whose
            // statistics are printed below.
            ParameterLogger.ParameterLoggerItem item = logger.GetLogging(logger.AddLogging("HeartRate"));
            item.MaxParamUpdateIntervalMs = 150;
            // The sleeps leave gaps of about 100, 200 and 100 ms between the four calls, so only
            // the middle gap exceeds the 150 ms set above.
            foreach (int sleepMs in new[] { 0, 100, 200, 100 })
            {
                Thread.Sleep(sleepMs);
                // The values sent are 70, 80, 90 and 80.
                logger.OnParameterChanged("Patient_HeartRate", (70 + sleepMs / 10).ToString());
            }
            Console.WriteLine("Updates of " + item + ": " + item.NumOfUpdates + ", last value " + item.Value);
            // The "0" format rounds each interval to whole milliseconds.
            Console.WriteLine("Interval min/max/mean (ms): " + item.MinIntervalBetweenUpdates.ToString("0") + " / "
                + item.MaxIntervalBetweenUpdates.ToString("0") + " / " + item.MeanIntervalBetweenUpdates.ToString("0"));
            Console.WriteLine("Updates outside " + item.MaxParamUpdateIntervalMs + " ms: " + item.NumOfParamUpdatesOutsideInterval);
            foreach (string change in item.Changes)
            {
                Console.WriteLine("  " + change);
            }
        }
    }
}
