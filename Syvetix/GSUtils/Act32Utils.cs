using System.Data.SqlClient;

namespace Syvetix.GSUtils
{
	/// <summary>
	/// Pennsylvania Act 32 settings, kept as [KEY]/[VALUE] pairs in table GSACT32HASH of the
	/// company database, the way GSHASH keeps the integration's options.
	/// </summary>
	public class Act32Utils
	{
		/// <summary>
		/// The value stored under key, or null when there is none.
		/// </summary>
		public static string GetValueFromAct32Hash(string key, SqlConnection conn)
		{
			using (SqlCommand cmd = new SqlCommand("SELECT [VALUE] FROM GSACT32HASH WHERE [KEY] = @Key", conn))
			{
				cmd.Parameters.AddWithValue("@Key", key);
				object o = cmd.ExecuteScalar();
				return o == null || o == System.DBNull.Value ? null : o.ToString().Trim();
			}
		}
	}
}
