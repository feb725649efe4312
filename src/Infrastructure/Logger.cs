using System;
using System.IO;

namespace FXAutoCutPro.Infrastructure
{
    /// <summary>
    /// One text file a day in AppPaths.LogDir. Safe from any thread; a failure to log is dropped,
    /// never thrown into the caller.
    /// </summary>
    public static class Logger
    {
        private static readonly object Gate = new object();

        public static string LogDirectory { get { return AppPaths.LogDir; } }

        public static string CurrentLogFile
        {
            get { return Path.Combine(LogDirectory, "log-" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt"); }
        }

        public static void Info(string message) { Write("INFO ", message); }

        /// <summary>
        /// The exception may be null, as for a crash whose object is not an Exception.
        /// </summary>
        public static void Error(string message, Exception exception)
        {
            Write("ERROR", exception == null ? message : message + Environment.NewLine + exception);
        }

        /// <summary>
        /// Deletes the log files last written more than the given number of days ago.
        /// </summary>
        public static void Prune(int days)
        {
            try
            {
                if (!Directory.Exists(LogDirectory)) return;
                var limit = DateTime.Now.AddDays(-days);
                foreach (var file in Directory.GetFiles(LogDirectory, "log-*.txt"))
                    if (File.GetLastWriteTime(file) < limit) File.Delete(file);
            }
            catch (Exception ex) { Write("ERROR", "Log prune failed: " + ex.Message); }
        }

        private static void Write(string level, string message)
        {
            try
            {
                lock (Gate)
                {
                    Directory.CreateDirectory(LogDirectory);
                    File.AppendAllText(CurrentLogFile,
                        DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + level + "] " + message + Environment.NewLine);
                }
            }
            catch
            {
                // Logging must never break the caller.
            }
        }
    }
}
