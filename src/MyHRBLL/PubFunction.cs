/*
 * Appends a timestamped SQL statement and its error text to ErrorLog.txt in the app's base
 * directory.
 */
using System;
using System.IO;

namespace MyHRBLL
{
    /// <summary>
    /// 公共函数
    /// </summary>
    public class PubFunction
    {
        private static readonly object logLock = new object();

        /// <summary>
        /// 把出错的SQL和错误信息追加到程序目录下的ErrorLog.txt
        /// </summary>
        public static void ErrorLogPrint(string sql, string error)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ErrorLog.txt");
            // One static lock serializes appends from all threads in this process, so entries
            // don't interleave.
            lock (logLock)
            {
                File.AppendAllText(path, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {sql}{Environment.NewLine}{error}{Environment.NewLine}");
            }
        }
    }
}
