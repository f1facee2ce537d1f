using System;
using System.IO;
using Syvetix.GSUtils;

namespace GOSyncUtils
{
    /// <summary>
    /// Appends time-stamped lines to the log of the given name, the file &lt;name&gt;.log beside Logger's log under
    /// GeneralProperties.GSCCorePath.
    /// </summary>
    public static class MultiLogger
    {
        private static readonly object sync = new object();

        public static void WriteToLog(string logName, string message)
        {
            WriteToLog(logName, message, null);
        }

        public static void WriteToLog(string logName, string message, Exception ex)
        {
            lock (sync)
            {
                try
                {
                    File.AppendAllText(GeneralProperties.GSCCorePath + logName + ".log", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " "
                        + (ex == null ? message : message + Environment.NewLine + ex) + Environment.NewLine);
                }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
            }
        }
    }
}
