/*
 * Appends one formatted line per call to a single log file, whose path is fixed once from the
 * entry assembly's name.
 */
namespace SyreZa
{
    using System;
    using System.IO;
    using System.Reflection;

    /// <summary>
    /// Writes time-stamped lines to a plain text log file in the user's temp folder, named after
    /// the running program. Logging never throws to the caller.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// Writers in this process take turns, so their lines do not interleave; writers in other
        /// processes are not covered by it.
        /// </summary>
        static readonly object _lock = new object();

        /// <summary>
        /// Computed once, when the class is first used; the fallback name is used when there is no
        /// entry assembly.
        /// </summary>
        public static readonly string LogFile = Path.Combine(Path.GetTempPath(), LogName() + ".log");

        static string LogName()
        {
            Assembly entry = Assembly.GetEntryAssembly();
            return entry != null ? entry.GetName().Name : "SyreZa";
        }

        public static void WriteInfo(string message)
        {
            Write("INFO", message);
        }

        public static void WriteWarning(string message)
        {
            Write("WARNING", message);
        }

        public static void WriteError(string message)
        {
            Write("ERROR", message);
        }

        public static void WriteException(Exception e)
        {
            Write("EXCEPTION", e.ToString());
        }

        static void Write(string level, string message)
        {
            try
            {
                lock (_lock)
                {
                    // Each line holds the local time to the millisecond, then the level and the
                    // message. IO and access errors are swallowed, so a log file that cannot be
                    // written does not stop the caller.
                    File.AppendAllText(LogFile, String.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1}: {2}{3}",
                        DateTime.Now, level, message, Environment.NewLine));
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }
}
