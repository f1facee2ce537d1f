/*
 * Holds SQL Server login details in static fields shared by all callers, builds connection strings
 * from them, works out the latest pay period and finds the installed payment wizard through the
 * registry. SetConnectionInfo must run first, since both connection strings read those fields
 * directly. GetPayPeriodSpan relies on GetLastPayPeriod, which guesses a period and replaces it
 * with stored dates when the table has any.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using Microsoft.Win32;

namespace Syvetix.SyvetixCenter
{
	public class GPUtils
	{
		static public string servername;
		static public string database;
		static public string username;
		static public string password;
		static public void SetConnectionInfo (
			string servername,
			string database,
			string username,
			string password) {
			GPUtils.servername = servername;
			GPUtils.database = database;
			GPUtils.username = username;
			GPUtils.password = password;
		}
		static public string SqlConnectionString { get {
			return "Data Source=" + servername + ";Integrated Security=no"
				+ ";Database=" + database + ";User Id=" + username
				+ ";Password=" + password + ";";
		}}
		/// <summary>
		/// Uses the same login as SqlConnectionString but a fixed system database instead of the
		/// stored one.
		/// </summary>
		static public string SqlSystemConnectionString { get {
			return "Data Source=" + servername + ";Integrated Security=no"
				+ ";Database=DYNAMICS;User Id=" + username
				+ ";Password=" + password + ";";
		}}
		static public void GetLatestDates(ArrayList list,
			out DateTime f01kLate, out DateTime NewHireLate) {
			f01kLate = DateTime.MinValue;
			NewHireLate = DateTime.MinValue;
		}
		static public int GetPayPeriodSpan() {
			DateTime payStart;
			DateTime payEnd;
			GetLastPayPeriod(out payStart, out payEnd);
			// The end date counts too, so a period from a Saturday to the Friday 13 days later
			// gives 13 + 1 = 14.
			return payEnd.Subtract(payStart).Days + 1;
		}
		static public void GetLastPayPeriod(out DateTime payStart, out DateTime payEnd) {
			// Round-tripping through the short date string drops the time of day.
			payEnd = DateTime.Parse(DateTime.Now.ToShortDateString());
			// Steps back to the latest Friday, or stays on today if it is a Friday; a Wednesday
			// goes back five days.
			while (payEnd.DayOfWeek != DayOfWeek.Friday) {
				payEnd = payEnd.AddDays(-1);
			}
			payStart = payEnd.AddDays(-13);
			string sql = "SELECT MAX(TRXBEGDT), MAX(TRXENDDT) FROM UPR30300";
			SqlCommand cmd = new SqlCommand(sql, 
				new SqlConnection(SqlConnectionString));
			cmd.Connection.Open();
			SqlDataReader rd;
			rd = cmd.ExecuteReader();
			// MAX over an empty table gives NULL, so the Friday-based guess is kept unless both
			// dates exist.
			if (rd.Read() && !rd.IsDBNull(0) && !rd.IsDBNull(1)) {
				payStart = rd.GetDateTime(0);
				payEnd = rd.GetDateTime(1);
			}
			rd.Close();
			cmd.Connection.Close();
		}
		/// <returns>Null if ePayWizard.exe not found or installed.</returns>
		static public string GetFullPaymentWizardLocation() {
			try {
				RegistryKey gpwk;
				gpwk = Registry.LocalMachine.OpenSubKey(
					"Software\\Syvetix\\SyvetixCenter\\Components\\PaymentWizard");
				// A missing key or a non-string value ends in the catch below, which returns null.
				string path = (string) gpwk.GetValue("Path");
				if (path == null || path == "") return null;
				path += "\\ePayWizard.exe";
				if (System.IO.File.Exists(path)) return path;
				return null;
			} catch (Exception ex) { ex.ToString(); return null; }
		}
	}
}
