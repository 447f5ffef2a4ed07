/*
 * Records timing statistics for named parameters as their values change. One shared
 * ParameterLogger holds a bindable list of items; OnParameterChanged forwards each change to items
 * whose name is a suffix of the changed parameter's name. Each item measures intervals between
 * accepted changes, flags gaps longer than its allowed maximum, and appends a text line to one
 * change list shared by all items. Nothing is recorded until LoggingEnabled is set on the logger.
 */
using System;
using System.Collections.Generic;

namespace NetDataLib
{
    public class ParameterLogger
    {
        /// <summary>
        /// Created on first call to Get and kept for the life of the process.
        /// </summary>
        private static ParameterLogger _instance;
        /// <summary>
        /// A BindingList so bound views see items added and removed.
        /// </summary>
        private System.ComponentModel.BindingList<ParameterLoggerItem> logItems = new System.ComponentModel.BindingList<ParameterLoggerItem>();

        public System.ComponentModel.BindingList<ParameterLoggerItem> LogItems
        {
            get { return logItems; }
        }

        /// <summary>
        /// Lazily creates the single instance; the private constructor means this is the only way
        /// to obtain one.
        /// </summary>
        public static ParameterLogger Get()
        {
            if (_instance == null)
            {
                _instance = new ParameterLogger();
            }
            return _instance;
        }

        private ParameterLogger()
        {
        }

        /// <summary>
        /// Defaults to false, so OnParameterChanged ignores every change until this is set.
        /// </summary>
        public bool LoggingEnabled { get; set; }

        /// <summary>
        /// Linear search by exact name; returns the first match or null.
        /// </summary>
        public ParameterLoggerItem GetLogging(String parameterName)
        {
            foreach (ParameterLoggerItem item in LogItems)
            {
                if (item.ParameterName == parameterName)
                    return item;
            }
            return null;
        }

        /// <summary>
        /// Adding a name that already exists replaces its item with a fresh one, clearing its
        /// statistics and restoring its default settings; the name is returned unchanged.
        /// </summary>
        public String AddLogging(String parameterName)
        {
            if (this.GetLogging(parameterName) != null)
                ResetLogging(parameterName);
            else
                this.logItems.Add(new ParameterLoggerItem(parameterName));
            return parameterName;
        }

        public void DeleteLogging(String parameterName)
        {
            ParameterLoggerItem item = this.GetLogging(parameterName);
            if (item != null) this.logItems.Remove(item);
        }

        /// <summary>
        /// Removes any item with this name and appends a new one, so the item moves to the end of
        /// the list and its maximum interval returns to 2000 ms. Exceptions are swallowed, leaving
        /// the list as it was when the exception was thrown.
        /// </summary>
        public void ResetLogging(String parameterName)
        {
            try
            {
                ParameterLoggerItem item = this.GetLogging(parameterName);
                if (item != null) this.logItems.Remove(item);
                this.logItems.Add(new ParameterLoggerItem(parameterName));
            }
            catch (Exception e)
            {
            }
        }

        public void OnParameterChanged(String parameterName, String value)
        {
            if (LoggingEnabled)
            {
                foreach (ParameterLoggerItem item in this.logItems)
                {
                    // Matching is by suffix after an underscore: a change to "Pump_Speed" reaches
                    // an item named "Speed", and so does one to "A_Pump_Speed".
                    if (item.LoggingEnabled && parameterName.EndsWith("_" + item.ParameterName))
                        item.OnParameterChanged(value);
                }
            }
        }

        [Serializable]
        public class IntervalEvent
        {
            public IntervalEvent()
            {
            }

            public IntervalEvent(DateTime aTime, TimeSpan aInterval, String aValue)
            {
                Time = aTime;
                // The gap is kept as a millisecond count, so a TimeSpan is not needed to read it
                // back.
                IntervalMs = aInterval.TotalMilliseconds;
                Value = aValue;
            }

            public DateTime Time { get; set; }
            public double IntervalMs { get; set; }
            public String Value { get; set; }
        }

        [Serializable]
        [System.ComponentModel.Description("Logger item")]
        public class ParameterLoggerItem
        {
            [System.ComponentModel.Category("Log for all parameters")]
            public System.ComponentModel.BindingList<String> Changes { get { return changes; } }

            public ParameterLoggerItem()
            {
            }

            public ParameterLoggerItem(String paramName)
            {
                parameterName = paramName;
            }

            [System.ComponentModel.Category("Settings")]
            public bool LoggingEnabled { get { return loggingEnabled; } set { loggingEnabled = value; } }

            [System.ComponentModel.Category("Identification")]
            public String ParameterName { get { return parameterName; } }

            [System.ComponentModel.Category("Settings")]
            [System.ComponentModel.Description("Maximum interval (in ms) that is allowed without logging.")]
            public double MaxParamUpdateIntervalMs { get { return maxParamUpdateIntervalMs; } set { maxParamUpdateIntervalMs = value; } }

            /// <summary>
            /// Counts the gaps recorded as longer than MaxParamUpdateIntervalMs.
            /// </summary>
            [System.ComponentModel.Category("Results")]
            public int NumOfParamUpdatesOutsideInterval { get { return outsideParamUpdateIntervalList.Count; } }

            [System.ComponentModel.Category("Results")]
            public System.ComponentModel.BindingList<IntervalEvent> ListOfEventsOutsideMaxInterval { get { return outsideParamUpdateIntervalList; } }

            [System.ComponentModel.Category("Results")]
            public String Value { get { return value; } }

            /// <summary>
            /// Before the first accepted change this shows DateTime.MinValue, 0001-01-01
            /// 00:00:00.000.
            /// </summary>
            [System.ComponentModel.Category("Results")]
            public String FirstParameterChange { get { return firstParameterChange.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture); } }

            [System.ComponentModel.Category("Results")]
            public String LastParameterChange { get { return lastParameterChange.ToString("yyyy-MM-dd HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture); } }

            [System.ComponentModel.Category("Statistics")]
            public long NumOfUpdates { get { return updates; } }

            [System.ComponentModel.Category("Statistics")]
            public double MinIntervalBetweenUpdates { get { return minIntervalMs; } }

            [System.ComponentModel.Category("Statistics")]
            public double MaxIntervalBetweenUpdates { get { return maxIntervalMs; } }

            /// <summary>
            /// Average gap over the accepted changes: changes at 0, 1000 and 3000 ms give 3000 / 2
            /// = 1500 ms. Fewer than two changes give 0.
            /// </summary>
            [System.ComponentModel.Category("Statistics")]
            public double MeanIntervalBetweenUpdates { get { if (updates < 2) return 0.0; return (lastParameterChange - firstParameterChange).TotalMilliseconds / (updates - 1); } }

            private static System.ComponentModel.BindingList<String> changes = new System.ComponentModel.BindingList<string>();
            private bool loggingEnabled = true;
            private String parameterName = "";
            private double maxParamUpdateIntervalMs = 2000;
            private System.ComponentModel.BindingList<IntervalEvent> outsideParamUpdateIntervalList = new System.ComponentModel.BindingList<IntervalEvent>();
            private String value;
            private DateTime firstParameterChange = DateTime.MinValue;
            private DateTime lastParameterChange = DateTime.MinValue;
            private long updates = 0;
            /// <summary>
            /// Stays double.MaxValue, and maxIntervalMs stays double.MinValue, until a second
            /// change supplies the first interval.
            /// </summary>
            public double minIntervalMs = double.MaxValue;
            public double maxIntervalMs = double.MinValue;

            /// <summary>
            /// Measures the gap since the last accepted change. Changes less than 50 ms after it
            /// are dropped entirely: value, time and counts stay as they were, so the next gap is
            /// still measured from the last accepted change.
            /// </summary>
            public void OnParameterChanged(String aValue)
            {
                DateTime prevtime = lastParameterChange;
                // On the first call lastParameterChange is DateTime.MinValue, so the gap is huge
                // and passes the 50 ms filter.
                TimeSpan interval = DateTime.Now - prevtime;

                if (interval < new TimeSpan(0, 0, 0, 0, 50))
                    return;

                value = aValue;
                lastParameterChange = DateTime.Now;

                // The first change only sets the start time; the interval statistics need a
                // previous change.
                if (this.updates == 0)
                {
                    firstParameterChange = DateTime.Now;
                }
                else
                {
                    // E.g. with the default 2000 ms, changes at 0 and 2500 ms add an event with
                    // IntervalMs 2500.
                    if (interval.TotalMilliseconds > maxParamUpdateIntervalMs)
                    {
                        ListOfEventsOutsideMaxInterval.Add(new IntervalEvent(DateTime.Now, interval, this.value));
                    }

                    if (interval.TotalMilliseconds < minIntervalMs)
                        minIntervalMs = interval.TotalMilliseconds;

                    if (interval.TotalMilliseconds > maxIntervalMs)
                        maxIntervalMs = interval.TotalMilliseconds;
                }

                // The line ends with the formatted time of this change, since lastParameterChange
                // was updated above.
                changes.Add(ParameterName + ", " + this.value + ", " + LastParameterChange);
                this.updates++;
            }

            public override string ToString()
            {
                return ParameterName;
            }
        }
    }
}
