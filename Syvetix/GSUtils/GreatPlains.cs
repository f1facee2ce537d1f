using System.Data.SqlClient;

namespace Syvetix.GSUtils
{
	/// <summary>
	/// Connections to a Dynamics GP database and GP's numbering of its coded columns.
	/// </summary>
	public class GreatPlains
	{
		/// <summary>
		/// An open connection, built as Syvetix.SyvetixCenter.GPUtils builds its connection
		/// strings. The caller disposes it.
		/// </summary>
		public static SqlConnection GetSqlConnection(string server, string database, string user, string password)
		{
			SqlConnection con = new SqlConnection("Data Source=" + server + ";Integrated Security=no"
				+ ";Database=" + database + ";User Id=" + user
				+ ";Password=" + password + ";");
			con.Open();
			return con;
		}

		/// <summary>UPR00100.EMPLOYMENTTYPE</summary>
		public enum EmploymentType { FullTimeRegular = 1, FullTimeTemp = 2, PartTimeRegular = 3, PartTimeTemp = 4, Intern = 5, Other = 6 }

		/// <summary>UPR00400.PAYPEROD, the pay unit period</summary>
		public enum Frequency { Weekly = 1, Biweekly = 2, Semimonthly = 3, Monthly = 4, Quarterly = 5, Semiannually = 6, Annually = 7, DailyMisc = 8 }

		/// <summary>UPR00400.PAYTYPE</summary>
		public enum PayType { Hourly = 1, Salary = 2, Commission = 4, Overtime = 6 }

		/// <summary>
		/// UPR41400.TAXTYPE; TaxCodeMapping marks a local tax taken from the tax code mappings
		/// rather than from GP.
		/// </summary>
		public enum LocalTaxType { TaxCodeMapping = -1 }

		/// <summary>UPR00100.GENDER</summary>
		public enum Gender { Male = 1, Female = 2 }
	}
}
