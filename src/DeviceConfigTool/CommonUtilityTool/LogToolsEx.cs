/*
 * Appends timestamped, level-tagged lines to Log\<name>.log under the application base directory,
 * each level gated by its switch. A shared lock serializes the appends across threads.
 */
using System;
using System.IO;
using System.Text;

namespace DeviceConfigTool.CommonUtilityTool
{
    /// <summary>
    /// 日志工具：按日志名把格式化后的一行追加到程序目录下的日志文件
    /// </summary>
    public static class LogToolsEx
    {
        private static readonly object m_Lock = new object();

        public static bool ShowDebug { get; set; } = true;
        public static bool ShowError { get; set; } = true;
        public static bool ShowInfo { get; set; } = true;
        public static bool ShowWarning { get; set; } = true;

        public static void Error2File(string log, string fmt, params object[] args)
        {
            if (ShowError)
            {
                Write2File(log, LoggerLevel.Error, fmt, args);
            }
        }

        public static void Info2File(string log, string fmt, params object[] args)
        {
            if (ShowInfo)
            {
                Write2File(log, LoggerLevel.Info, fmt, args);
            }
        }

        private static void Write2File(string log, LoggerLevel level, string fmt, object[] args)
        {
            // Any failure, from a bad format string to an unwritable folder, is swallowed, so
            // logging never throws to the caller.
            try
            {
                // With no args, fmt is used as it is, so braces in a plain message are not parsed
                // as format items.
                string text = (args == null || args.Length == 0) ? fmt : string.Format(fmt, args);
                string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
                Directory.CreateDirectory(dir);
                // Each line holds local time to milliseconds, the level in brackets, the text,
                // then a newline.
                string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}", DateTime.Now, level, text, Environment.NewLine);
                // The lock keeps lines from concurrent callers from interleaving within one file.
                lock (m_Lock)
                {
                    File.AppendAllText(Path.Combine(dir, log + ".log"), line, Encoding.UTF8);
                }
            }
            catch
            {
            }
        }
    }
}
