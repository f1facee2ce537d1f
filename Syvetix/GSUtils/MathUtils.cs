namespace Syvetix.GSUtils
{
	public class MathUtils
	{
		/// <summary>
		/// Splits a ZIP code the way the GP integrations do: digits only, the first five are the
		/// ZIP and up to four more the extension, so "12345-67890" gives "12345" and "6789".
		/// </summary>
		public static void ParseZip(string zip, ref string zip5, ref string ext)
		{
			string digits = string.Empty;
			foreach (char c in zip ?? string.Empty)
				if (char.IsDigit(c))
					digits += c;
			zip5 = digits.Length > 5 ? digits.Substring(0, 5) : digits;
			ext = digits.Length > 5 ? digits.Substring(5, System.Math.Min(4, digits.Length - 5)) : string.Empty;
		}
	}
}
