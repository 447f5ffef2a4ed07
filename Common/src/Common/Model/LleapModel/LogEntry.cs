/*
 * Plain data holder for one log record: time, level text, message and repeat count.
 */
using System;
namespace Common.Model.LleapModel
{
    public class LogEntry
    {
        public DateTime time { get;set; }
        public string lvl{ get;set; }
        public string msg { get;set; }
        public int repeated { get;set; }

        public LogEntry()
        {

        }
    }
}
