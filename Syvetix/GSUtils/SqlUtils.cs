using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Syvetix.GSUtils
{
	/// <summary>
	/// SqlUtils2's helpers under the name most callers use, plus the few they call that SqlUtils2
	/// lacks.
	/// </summary>
	public class SqlUtils : SqlUtils2
	{
		/// <summary>
		/// A quoted T-SQL literal that a DataTable.Select filter also accepts: quotes are doubled.
		/// </summary>
		public static string SqlPrep(string value)
		{
			return "'" + (value ?? string.Empty).Replace("'", "''") + "'";
		}
		/// <summary>
		/// An ISO 8601 literal, read the same whatever the server's language or date format.
		/// </summary>
		public static string SqlPrep(DateTime value)
		{
			return SqlPrep(value.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
		}
		public static string SqlPrep(int value)
		{
			return value.ToString(CultureInfo.InvariantCulture);
		}

		public static object ExecuteScalar(string sql, SqlConnection con)
		{
			using (SqlCommand cmd = new SqlCommand(sql, con))
				return cmd.ExecuteScalar();
		}

		/// <summary>
		/// Runs a script batch by batch: a line "GO" ends a batch. The first batch that fails stops it.
		/// </summary>
		public static void ExecuteScript(string sql, SqlConnection con)
		{
			foreach (string batch in Regex.Split(sql, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
				if (batch.Trim().Length > 0)
					using (SqlCommand cmd = new SqlCommand(batch, con) { CommandTimeout = 3600 })
						cmd.ExecuteNonQuery();
		}

		/// <summary>
		/// The whole result as a DataTable.
		/// </summary>
		public static DataTable ExecuteReader(string sql, SqlConnection con)
		{
			using (SqlCommand cmd = new SqlCommand(sql, con))
				return ExecuteToDataTable(cmd);
		}

		/// <summary>
		/// The caller reads and disposes the reader; the connection stays open.
		/// </summary>
		public static GSSqlDataReader GetReader(string sql, SqlConnection con)
		{
			return new SqlCommand(sql, con).ExecuteReader();
		}

		/// <summary>
		/// The first column of the first row as text, whatever its type; null for no row or NULL.
		/// </summary>
		public static string ExecuteAndGetString(string sql, SqlConnection con)
		{
			object o = ExecuteScalar(sql, con);
			return o == null || o == DBNull.Value ? null : o.ToString();
		}
	}

	/// <summary>
	/// SqlUtils2.GSSqlDataReader2 whose number, flag and date getters convert the column's value
	/// instead of unboxing it exactly, so a smallint or tinyint column can be read with GetInt or
	/// GetBool. NULL still gives the type's default (1900-01-01 for dates).
	/// </summary>
	public class GSSqlDataReader : SqlUtils2.GSSqlDataReader2
	{
		public GSSqlDataReader(SqlDataReader sqlDataReader) : base(sqlDataReader) { }

		public static implicit operator GSSqlDataReader(SqlDataReader sdr)
		{
			return new GSSqlDataReader(sdr);
		}

		public new int GetInt(string name) { object v = Get(name); return v == null ? 0 : Convert.ToInt32(v); }
		public new short GetShort(string name) { object v = Get(name); return v == null ? (short)0 : Convert.ToInt16(v); }
		public new byte GetByte(string name) { object v = Get(name); return v == null ? (byte)0 : Convert.ToByte(v); }
		public new bool GetBool(string name) { object v = Get(name); return v != null && Convert.ToBoolean(v); }
		public new double GetDouble(string name) { object v = Get(name); return v == null ? 0d : Convert.ToDouble(v); }
		public new decimal GetDecimal(string name) { return ToDecimal(Get(name)); }
		public new decimal GetDecimal(int index) { return ToDecimal(Get(index)); }
		public DateTime GetDate(string name) { return ToDate(Get(name)); }
		public DateTime GetDate(int index) { return ToDate(Get(index)); }

		private static decimal ToDecimal(object v) { return v == null ? 0m : Convert.ToDecimal(v); }
		private static DateTime ToDate(object v) { return v == null ? SqlUtils2.DateMinValue : Convert.ToDateTime(v); }
	}
}
