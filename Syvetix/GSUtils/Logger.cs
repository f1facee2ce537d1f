using System;
using System.IO;

namespace Syvetix.GSUtils
{
	/// <summary>
	/// Appends time-stamped lines to a log file under GeneralProperties.GSCCorePath. The file is
	/// "Syvetix.log" unless StartLoggingIfNot named another one first.
	/// </summary>
	public class Logger
	{
		private static readonly object sync = new object();
		private static string logFile;

		public static void StartLoggingIfNot(string fileName)
		{
			lock (sync)
			{
				if (logFile == null)
					logFile = GeneralProperties.GSCCorePath + fileName;
			}
		}

		public static void WriteToLog(string message)
		{
			StartLoggingIfNot("Syvetix.log");
			Append(logFile, message);
		}

		/// <summary>
		/// Appends one time-stamped line to the file; a file that can't be written loses the line.
		/// </summary>
		internal static void Append(string file, string message)
		{
			lock (sync)
			{
				try
				{
					File.AppendAllText(file, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
				}
				catch (IOException) { }
				catch (UnauthorizedAccessException) { }
			}
		}

		public static void WriteToLog(Exception ex, string message)
		{
			WriteToLog(ex == null ? message : message + Environment.NewLine + ex);
		}

		public static void WriteToLog(string message, Exception ex)
		{
			WriteToLog(ex, message);
		}
	}
}
