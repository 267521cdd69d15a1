/*
 * Appends one timestamped line per call, tagged DATA, EXCEPTION or EVENT by the three public
 * methods, to a file named after the local date. A static lock is shared by every instance, so
 * concurrent writers never interleave lines. Any exception inside Write is caught and dropped, so
 * a logging failure never reaches the caller.
 */
using System;
using System.IO;

namespace ElraRen.GeneralClasses
{
    /// <summary>
    /// Writes one line per entry to Logs/yyyyMMdd.log under the application's folder.
    /// </summary>
    public class Logger
    {
        private static readonly object g_Lock = new object();

        public void LogData(string functionName, string text)
        {
            Write("DATA", functionName, text);
        }

        public void LogException(string functionName, string text)
        {
            Write("EXCEPTION", functionName, text);
        }

        public void LogEvents(string functionName, string text)
        {
            Write("EVENT", functionName, text);
        }

        private void Write(string kind, string functionName, string text)
        {
            try
            {
                string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
                lock (g_Lock)
                {
                    Directory.CreateDirectory(folder);
                    // The file name and the timestamp each read DateTime.Now separately, so an
                    // entry written at midnight can go into one day's file with the next day's
                    // time.
                    File.AppendAllText(Path.Combine(folder, DateTime.Now.ToString("yyyyMMdd") + ".log"),
                        string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}: {3}{4}", DateTime.Now, kind, functionName, text, Environment.NewLine));
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
