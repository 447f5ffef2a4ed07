/*
 * Holds the names of the user-defined variables and app events exchanged with the manikin server.
 * Per-tracker variable names are built by joining a tracker prefix such as "t1" to a base name.
 * getRequiredUdvNames lists every variable that ManikinCom must find before manikin setup can
 * succeed.
 */
using System.Collections.Generic;

namespace Common.Model.LleapModel
{
    public static class LLEAPComConstants
    {
        public const string PauseSimulationAppEventName = "Pause Simulation";
        public const string StartSimulationAppEventName = "Start Simulation";

        /// <summary>
        /// ManikinCom writes TRUESTR and FALSESTR to the heartbeat variable in turn on each tick.
        /// </summary>
        public const string HeartBeatUDVName = "SDKAppHeartbeatStr";
        public const string TRUESTR = "true";
        public const string FALSESTR = "false";
        public const string AppStatusUDVName = "SDKAppStatusStr";
        public const string TrackerServerVersion = "trackerServerVersion";

        public const string AppStatusUndefined = "Status Undefined";
        public const string AppStatusOk = "Status Ok";

        public const string AppStatusTrackerError = "Musb Tracker connection error";
        public const string AppStatusPressureDeviceError = "Musb Pressure device connection error";

        /// <summary>
        /// Base names for the tracker variables; a prefix is put in front, e.g. "t2" + "Roll" gives
        /// "t2Roll".
        /// </summary>
        private const string SMInsertDepthName = "InsertDepth";
        private const string SMRollName = "Roll";
        private const string SMMinToolSizeName = "MinToolSize";
        private const string SMMaxToolSizeName = "MaxToolSize";
        private const string SMUdvPostFix = "";

        /// <summary>
        /// ThreadedManikinController gives these prefixes to the OUTER, MIDDLE, INNER and SINGLE
        /// slots in that order; there is no t4.
        /// </summary>
        public const string SMT1Prefix = "t1";
        public const string SMT2Prefix = "t2";
        public const string SMT3Prefix = "t3";
        public const string SMT5Prefix = "t5";

        public const string BallonPressureLFName   = "balloonPressureLeftFemoral";
        public const string BallonPressureLFFromUIName   = "balloonPressureLeftFemoralIsSetFromUI";

        /// <summary>
        /// Ids 1, 2, 3 and 5 match the digits of the tracker prefixes t1, t2, t3 and t5.
        /// </summary>
        public const int OUTER_TRACKER_ID = 1;
        public const int MIDDLE_TRACKER_ID = 2;
        public const int INNER_TRACKER_ID = 3;
        public const int SINGLE_TRACKER_ID = 5;
        public const int PRESSURE_DEVICE_ID = 7;

        /// <summary>
        /// Builds a new list of 21 names on each call: the heartbeat and status variables, then
        /// four names for each of t1, t2, t3 and t5, then the two left femoral balloon pressure
        /// names and the server version. CheckForAllNeededUDVs fails if any one of them is missing.
        /// </summary>
        public static List<string> getRequiredUdvNames()
        {
            return new List<string>()
            {

                HeartBeatUDVName,
                AppStatusUDVName,
                t1InsertDepthName(),
                t2InsertDepthName(),
                t3InsertDepthName(),
                t5InsertDepthName(),
                t1RollName(),
                t2RollName(),
                t3RollName(),
                t5RollName(),
                t1MinToolSizeName(),
                t2MinToolSizeName(),
                t3MinToolSizeName(),
                t5MinToolSizeName(),
                t1MaxToolSizeName(),
                t2MaxToolSizeName(),
                t3MaxToolSizeName(),
                t5MaxToolSizeName(),
                BallonPressureLFName,
                BallonPressureLFFromUIName,
                TrackerServerVersion
            };
        }

        //Methods to access with prefix
        public static string t1InsertDepthName()
        {
            // Each of these sixteen accessors fixes one prefix and one base name; this one yields
            // "t1InsertDepth".
            return insertDepthName(SMT1Prefix);
        }

        public static string t2InsertDepthName()
        {
            return insertDepthName(SMT2Prefix);
        }

        public static string t3InsertDepthName()
        {
            return insertDepthName(SMT3Prefix);
        }

        public static string t5InsertDepthName()
        {
            return insertDepthName(SMT5Prefix);
        }

        public static string t1RollName()
        {
            return rollName(SMT1Prefix);
        }

        public static string t2RollName()
        {
            return rollName(SMT2Prefix);
        }

        public static string t3RollName()
        {
            return rollName(SMT3Prefix);
        }

        public static string t5RollName()
        {
            return rollName(SMT5Prefix);
        }

        public static string t1MinToolSizeName()
        {
            return minToolSizeName(SMT1Prefix);
        }

          public static string t2MinToolSizeName()
        {
            return minToolSizeName(SMT2Prefix);
        }

          public static string t3MinToolSizeName()
        {
            return minToolSizeName(SMT3Prefix);
        }

          public static string t5MinToolSizeName()
        {
            return minToolSizeName(SMT5Prefix);
        }

          public static string t1MaxToolSizeName()
        {
            return maxToolSizeName(SMT1Prefix);
        }

          public static string t2MaxToolSizeName()
        {
            return maxToolSizeName(SMT2Prefix);
        }

          public static string t3MaxToolSizeName()
        {
            return maxToolSizeName(SMT3Prefix);
        }

          public static string t5MaxToolSizeName()
        {
            return maxToolSizeName(SMT5Prefix);
        }

        //Methods to get udv name from prefix.
        public static string insertDepthName(string prefix)
        {
            // String concatenation treats a null prefix as empty, so null + "InsertDepth" gives
            // "InsertDepth".
            return prefix + SMInsertDepthName ?? "";
        }

        public static string rollName(string prefix)
        {
            return prefix + SMRollName ?? "";
        }

        public static string minToolSizeName(string prefix)
        {
            return prefix + SMMinToolSizeName ?? "";
        }

        public static string maxToolSizeName(string prefix)
        {
            return prefix + SMMaxToolSizeName ?? "";
        }
    }
}
