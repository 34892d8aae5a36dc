/*
 * Appends log lines to one file per day. Each public method builds a message and hands it to
 * Write. Under one lock, Write appends a line with the time, the level and the message to a file
 * named by today's date, in a log folder below CityManager.UserPath. Any failure while writing is
 * swallowed, so logging never throws to its caller.
 */
using System;
using System.IO;

namespace HouseCommon
{
    /// <summary>
    /// 日志，按天写到 CityManager.UserPath\log\yyyyMMdd.log
    /// </summary>
    public static class LogManager
    {
        private static readonly object SyncRoot = new object();

        public static void Error(string message)
        {
            Write("ERROR", message);
        }

        public static void Error(string message, Exception ex)
        {
            // Concatenation calls the exception's ToString, so its type, message and stack trace
            // follow on a new line.
            Write("ERROR", ex == null ? message : message + Environment.NewLine + ex);
        }

        /// <summary>
        /// content 为出错时的页面等附带内容
        /// </summary>
        public static void Error(string message, Exception ex, string content)
        {
            // The extra content goes between the message and the exception text.
            Error(message + Environment.NewLine + content, ex);
        }

        public static void Info(string message)
        {
            Write("INFO", message);
        }

        private static void Write(string level, string message)
        {
            try
            {
                lock (SyncRoot)
                {
                    string path = CityManager.EnsureDirectory(Path.Combine(CityManager.UserPath, "log"));
                    File.AppendAllText(Path.Combine(path, DateTime.Now.ToString("yyyyMMdd") + ".log"),
                        DateTime.Now.ToString("HH:mm:ss.fff") + " " + level + " " + message + Environment.NewLine);
                }
            }
            catch (Exception)
            {
                // 写日志失败不影响程序
            }
        }
    }
}
