/*
 * Appends timestamped lines to a log file under the program directory, with a new file for each
 * day. Every instance shares one lock, so writes from different threads in the process do not
 * overlap in a file. GetLog writes under Log/name and Info writes under Log/Info/name.
 */
using System;
using System.IO;

namespace DORDEBEX_Common.Tools
{
    /// <summary>
    /// 写日志：Log/{名称}/{日期}.log
    /// </summary>
    public class WriteLog
    {
        /// <summary>
        /// The lock is static, so writers that target different folders also wait on the same lock.
        /// </summary>
        private static readonly object _lock = new object();
        private readonly string _folder;

        private WriteLog(string folder)
        {
            _folder = folder;
        }

        public static WriteLog GetLog(string name)
        {
            return new WriteLog(Path.Combine(AppContext.BaseDirectory, "Log", name));
        }

        public static WriteLog Info(string name)
        {
            return new WriteLog(Path.Combine(AppContext.BaseDirectory, "Log", "Info", name));
        }

        public void Write(string message, string category)
        {
            lock (_lock)
            {
                // The folder is created on every call when it is absent, so a folder deleted at
                // run time is made again.
                Directory.CreateDirectory(_folder);
                // Each line holds the local time to the millisecond, the category in brackets,
                // then the message; the file name follows the local date.
                File.AppendAllText(Path.Combine(_folder, DateTime.Now.ToString("yyyy-MM-dd") + ".log"),
                    $"{DateTime.Now:HH:mm:ss.fff} [{category}] {message}{Environment.NewLine}");
            }
        }
    }
}
