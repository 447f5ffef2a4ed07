using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Common.View;

namespace Common.Model.LleapModel
{
    /// <summary>
    /// Used to debug. Singleton. Use Instance() function to get instance.
    /// </summary>
    public class Logger : TextWriter
    {
        //global
        private static bool isInit = false;

        //logger
        public const String LVL_FATAL = "fatal";
        public const String LVL_ERR = "error";
        public const String LVL_DBG = "debug";
        public const String LVL_INFO = "info";
        private String logFile;
        private LogLevel logLvl = LogLevel.Error;
        private String logDirectory = System.IO.Path.Combine(Path.GetPathRoot(Environment.SystemDirectory),"EvdarelData\\SimmanTrackerServer\\log");

        //gui
        private int maxCapacity = 100000;
        private LogView logWin;
        private List<LogEntry> logEntries;

        private static Logger _instance = null;
        public static Logger Instance()
        {
            if (_instance == null) { _instance = new Logger(); }
            return _instance;
        }

        private object lockObject = new object();

        /// <summary>
        /// Constructor. Use Instance() function to get instance.
        /// </summary>
        private Logger()
        {
            init();
        }

        /// <summary>
        /// used to init log writer and create log file
        /// </summary>
        private void init()
        {
            logEntries = new List<LogEntry>(0);
            isInit = true;
            logLvl = LogLevel.Error;

            // create log dir if not exist
            if (!Directory.Exists(logDirectory))
            {
                Directory.CreateDirectory(logDirectory);
            }

            //keep 10 old log files only (last 10 files)
            foreach (var f in (new DirectoryInfo(logDirectory))
                .GetFiles().OrderByDescending(x => x.LastWriteTime).Skip(10))
            {
                f.Delete();
            }

            // Minute resolution: two starts within one minute append to the same file.
            logFile = logDirectory + @"\log-" + DateTime.Now.ToString("yyyy-M-dd--HHmm") + ".txt";
        }

        public void keepLogFileWithinSize()
        {
            // FileInfo.Length throws if the file does not exist yet; log calls this only after
            // appending.
            if ((new FileInfo(logFile)).Length > 2000000) // if file size larger than 2 MB
            {
                String[] lines = File.ReadAllLines(logFile);
                // Keeps the newer half, for example 40000 lines become the last 20000, leaving
                // about 1 MB so the nested info call cannot truncate again.
                File.WriteAllLines(logFile, lines.Skip(lines.Length/2).ToArray()); // skip half of lines

                // Re-enters log on the same thread; the lock allows this. At the default Error
                // level the note is not written.
                this.info("Log file too big, truncated first halv of log file" + Environment.NewLine);
            }
        }

        /// <summary>
        /// Use to set a LogWin to write to.
        /// Null value possible.
        /// </summary>
        /// <param name="lw">Logview</param>
        public void setLogWindow(LogView lw)
        {
            this.logWin = lw;
        }
        /// <summary>
        /// Set the logger level.
        /// </summary>
        /// <param name="ll">LogLevel</param>
        public void setLogLevel(LogLevel ll)
        {
            logLvl = ll;
        }

        /// <summary>
        /// Get the current log level.
        /// </summary>
        /// <returns></returns>
        public LogLevel getLogLevel()
        {
            return logLvl;
        }

        /// <summary>
        /// Checks rely on this order: a level logs when logLvl is at or below it, so Error logs
        /// only error and fatal.
        /// </summary>
        public enum LogLevel
        {
            All, Debug, Info, Error, Fatal
        };

        /// <summary>
        /// clear log entries.
        /// </summary>
        public void clear()
        {
            lock (lockObject)
            {
                logEntries.Clear();
            }
        }

        /// <summary>
        /// log something with INFO loglevel
        /// </summary>
        /// <param name="msg">Message to log</param>
        public void info(String msg)
        {
            if (logLvl <= LogLevel.Info)
                log(msg, LVL_INFO);
        }

        /// <summary>
        /// Log something with error loglevel.
        /// <param name="msg">Message to log</param>
        /// Info about where this was called from is automatically inserted. Java stacktrace style.
        public void error(String msg, [CallerLineNumber] int lineNumber = 0, [CallerMemberName] String member = "")
        {
            // Member and line are filled in at the call site, giving "member, line: N msg".
            String m = member + @", line: " + lineNumber + @" " + msg;
            if (logLvl <= LogLevel.Error)
                log(m, LVL_ERR);
        }

        /// <summary>
        /// Log something with fatal loglevel.
        /// </summary>
        /// <param name="msg">Message to log</param>
        public void fatal(String msg)
        {
            if (logLvl <= LogLevel.Fatal)
                log(msg, LVL_FATAL);
        }

        /// <summary>
        /// Log a error, with a exception to automatically give info.
        /// </summary>
        /// <param name="msg">Message to log</param>
        /// <param name="e">Exception</param>
        public void error(String msg, Exception e, [CallerLineNumber] int lineNumber = 0, [CallerMemberName] String member = "")
        {
            String m = member + @", line: " + lineNumber + @" " + msg + @" "+ e.Message;
            if (logLvl <= LogLevel.Error)
                log(m, LVL_ERR);
        }

        /// <summary>
        /// Log something with the debug loglevel.
        /// </summary>
        /// <param name="msg">Message to log</param>
        public void debug(String msg)
        {
            if (logLvl <= LogLevel.Debug)
                log(msg, LVL_DBG);
        }

        /// <summary>
        /// log something to logfile as well as logWin if loglvl > logLevel.
        /// Can specify level manually.
        /// </summary>
        /// <param name="l"></param>
        public void log(String l, String lvl = LVL_INFO)
        {
            // Calls made before init are dropped silently.
            if (!isInit) { return; }
            lock (lockObject)
            {
                LogEntry le = new LogEntry();
                le.msg = l;
                le.lvl = lvl;
                le.time = DateTime.Now;

                // simple solution on ultra overloaded executor (>100 identical occuring counted logs)
                bool skipDubblet = false;
                for (int i = 1; i < 3; i++)
                {
                    // Only the two newest entries are compared, each once the list holds it.
                    if (logEntries.Count() >= i && logEntries[logEntries.Count() - i].msg == le.msg)
                    {
                        logEntries[logEntries.Count() - i].repeated++;
                        skipDubblet = true;
                        // A repeat is written to the file and window only when its counter reaches
                        // 100 or 1000; every other repeat returns here without any output.
                        if (logEntries[logEntries.Count() - i].repeated == 100 || logEntries[logEntries.Count() - i].repeated == 1000)
                        {
                            le.msg = @"Repeated 100 times: " + "\"" + le.msg + "\"";
                            le.lvl = @"notice";
                        }
                        else {
                            return; // skip
                        }
                    }
                }

                // A repeat notice is written to the file and window but is not kept in logEntries.
                if (!skipDubblet) { logEntries.Add(le); }

                // At most one entry is added per call, so dropping the oldest keeps the list at
                // maxCapacity.
                if (logEntries.Count > maxCapacity)
                {
                    logEntries.RemoveAt(0);
                }

                // File writing and truncation stay inside the lock so concurrent calls do not
                // interleave lines or truncate mid-write.
                File.AppendAllText(logFile, le.time + ": " + le.lvl + ": " + le.msg + Environment.NewLine);
                keepLogFileWithinSize();
                // Copied to a local so a concurrent setLogWindow(null) cannot clear it between the
                // null check and the queued call.
                LogView window = logWin;
                if (window != null)
                {
                    // BeginInvoke queues the update on the UI thread without blocking while the
                    // lock is held.
                    window.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        window.addLog(le);
                    }));
                }
            }
        }


        private static int LineNumber([CallerLineNumber] int lineNumber = 0)
        {
            return lineNumber;
        }

        /// <summary>
        /// Goes through log at info level, which applies no level filter.
        /// </summary>
        public override void WriteLine(String str)
        {
            Write(str);
            log(str);
        }

        public override Encoding Encoding
        {
            get { return Encoding.UTF8; }
        }
    }
}
