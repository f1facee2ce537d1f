using System.Collections.Generic;

namespace Syvetix.EFP
{
	public static class DictionaryExtensions
	{
		public static decimal GetDecimal(this Dictionary<string, object> dict, string key)
		{
			// A missing key gives zero, so callers cannot tell an absent entry from a stored zero.
			if (dict.ContainsKey(key))
			{
				// Unboxing needs the exact type, so a boxed int or double stored under this key
				// throws InvalidCastException.
				return (decimal)dict[key];
			}
			else
				return 0m;
		}

		public static int GetInt(this Dictionary<string, object> dict, string key)
		{
			if (dict.ContainsKey(key))
			{
				// Unboxing needs an exact int, so a boxed long or decimal stored under this key
				// throws.
				return (int)dict[key];
			}
			else
				return 0;
		}

		/// <summary>
		/// The value's text; null for a missing key or a null value.
		/// </summary>
		public static string GetString(this IDictionary<string, object> dict, string key)
		{
			object value;
			return dict.TryGetValue(key, out value) && value != null ? value.ToString() : null;
		}
	}
}
