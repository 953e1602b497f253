using System;
using System.IO;

namespace LogHelper
{
    /// <summary>
    /// 日志：每次调用向当日的日志文件追加一行（时间、级别、消息、异常）。
    /// Log: each call appends one line (time, level, message, exception) to the day's log file.
    /// </summary>
    public static class Log
    {
        private static readonly object _locker = new object();

        public static void Info(string message)
        {
            Write("INFO", message, null);
        }

        public static void Error(string message, Exception ex)
        {
            Write("ERROR", message, ex);
        }

        public static void Fatal(string message, Exception ex)
        {
            Write("FATAL", message, ex);
        }

        private static void Write(string level, string message, Exception ex)
        {
            // Every failure, whether from the folder, the disk or permissions, is swallowed, so
            // logging never throws into the caller.
            try
            {
                string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
                // Does nothing when the folder already exists, so it is safe to run on every call.
                Directory.CreateDirectory(folder);
                string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + level + "] " + message
                    + (ex == null ? "" : " " + ex) + Environment.NewLine;
                // The lock only serialises appends within this process.
                lock (_locker)
                {
                    // The date is read again here, so a line written across midnight can land in
                    // the next day's file while its timestamp shows the previous day.
                    File.AppendAllText(Path.Combine(folder, DateTime.Now.ToString("yyyyMMdd") + ".log"), line);
                }
            }
            catch
            {
            }
        }
    }
}
