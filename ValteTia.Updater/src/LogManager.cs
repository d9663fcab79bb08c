/*
 * Writes messages to the Windows event log through one shared instance created when the class is
 * first used. The constructor registers the event source if it is missing, which can require
 * administrator rights. Debug and Error write identical plain entries.
 */
using System.Diagnostics;

namespace ValteTia.Updater
{
    public class LogManager
    {
        private LogManager()
        {
            _eventLog = new EventLog();
            if (!EventLog.SourceExists("LMShare")) //事件源还没创建
            {
                EventLog.CreateEventSource("LMShare", "ShareLog");
            }
            _eventLog.Source = "LMShare";
            _eventLog.Log = "ShareLog";
        }

        private EventLog _eventLog;

        public static LogManager Instance = new LogManager();
        public void Debug(string msg) {
            _eventLog.WriteEntry(msg);
        }

        public void Error(string msg)
        {
            _eventLog.WriteEntry(msg);
        }
    }
}
