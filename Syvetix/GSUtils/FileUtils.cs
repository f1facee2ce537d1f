namespace Syvetix.GSUtils
{
	public class FileUtils
	{
		/// <summary>
		/// The name with every character that Windows or Linux refuse in a file name replaced by
		/// "_", so "A/B: Co" gives "A_B_ Co".
		/// </summary>
		public static string GetFileSafeName(string name)
		{
			foreach (char c in "\\/:*?\"<>|\0")
				name = name.Replace(c, '_');
			return name;
		}
	}
}
