/*
 * Appends timestamped lines to one log file per prefix per day, kept in a Logs folder, and raises
 * onLogUpdated after each write. The exception and plain-string overloads both end in the prefix
 * overload, which gets its path from FullNameLog. PathToLogsDir uses the executing assembly's
 * folder until a root is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Windows;

namespace XBRLConverter.Model
{
    public static class Loger
    {
        private static List<string> _log = new List<string>();
        private static string _pathToLogsRoot = null;
        public static EventHandler<EventArgs> onLogUpdated = null;
        public static String[] GetLog()
        {
            return _log.ToArray();            
        }

        public static string PathToLogsDir
        {
            get { return _pathToLogsRoot ?? Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); }
            set { _pathToLogsRoot = value; }
        }
        
        public static void AddLogEntry(Exception ex)
        {
            string message = ex.Message;
            // Only the outermost exception's stack trace is kept; it is captured before the loop
            // below replaces ex.
            var stackTrace = ex.StackTrace;
            
            while(ex.InnerException!=null)
            {
                ex = ex.InnerException;
                // Inner messages are joined with no separator.
                message += ex.Message;
            }
                        
            message += stackTrace;
            AddLogEntry(message);
        }

        public static void AddLogEntry(string logEntry)
        {
            AddLogEntry(logEntry, "log");
        }

        public static string FullNameLog(string pref)
        {
            // With pref "log", the name is Logs\log, then the yyyyMMdd date, then .log.
            var logFileName = Path.Combine(PathToLogsDir,String.Format("Logs\\{1}{0}.log", DateTime.Now.ToString("yyyyMMdd"),pref)); 
            // Creating the folder on every call means the first write of a day does not fail for a
            // missing folder.
            Directory.CreateDirectory(Path.GetDirectoryName(logFileName));
            return logFileName;
        }

        public static void Clear(String pref)
        {
            // File.Create truncates an existing log to zero length, and Close releases the handle
            // so later appends can open the file.
            File.Create((FullNameLog(pref))).Close();
        }

        public static void AddLogEntry(string logEntry, String pref)
        {
            var logEntryNumberd = DateTime.Now.ToString() + "  " + logEntry;
            File.AppendAllText((FullNameLog(pref)), logEntryNumberd + Environment.NewLine);
            // Subscribers get a null sender and null event args.
            if (onLogUpdated != null) onLogUpdated(null, null);
        }
    }
}
