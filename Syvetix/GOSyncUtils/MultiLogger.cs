using System;
using Syvetix.GSUtils;

namespace GOSyncUtils
{
    /// <summary>
    /// Appends time-stamped lines to the log of the given name, the file &lt;name&gt;.log beside Logger's log under
    /// GeneralProperties.GSCCorePath.
    /// </summary>
    public static class MultiLogger
    {
        public static void WriteToLog(string logName, string message)
        {
            WriteToLog(logName, message, null);
        }

        public static void WriteToLog(string logName, string message, Exception ex)
        {
            Logger.Append(GeneralProperties.GSCCorePath + logName + ".log", ex == null ? message : message + Environment.NewLine + ex);
        }
    }
}
