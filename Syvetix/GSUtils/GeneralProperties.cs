using System;
using System.Configuration;
using System.IO;

namespace Syvetix.GSUtils
{
	/// <summary>
	/// Settings read from the running program's .config appSettings.
	/// </summary>
	public class GeneralProperties
	{
		/// <summary>
		/// The folder of the program's data files: appSetting "GSCCorePath", or the program's own
		/// folder. It always ends with a separator, so callers may add a file name with or without
		/// one of their own.
		/// </summary>
		public static string GSCCorePath
		{
			get
			{
				string path = ConfigurationManager.AppSettings["GSCCorePath"];
				if (string.IsNullOrEmpty(path))
					path = AppDomain.CurrentDomain.BaseDirectory;
				if (!path.EndsWith("/") && !path.EndsWith("\\"))
					path += Path.DirectorySeparatorChar;
				return path;
			}
		}

		public class GlobalThemeInfo
		{
			/// <summary>
			/// The provider's name shown to users: appSetting "CompanyName", or "Syvetix".
			/// </summary>
			public static string CompanyName
			{
				get { return ConfigurationManager.AppSettings["CompanyName"] ?? "Syvetix"; }
			}
		}
	}
}
