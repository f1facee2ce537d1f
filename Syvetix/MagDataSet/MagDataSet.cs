using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Syvetix.GSUtils;

namespace Syvetix
{
	/// <summary>
	/// The payroll data of one extraction: the tables of MagDataSet.xsd, each a DataTableEx. Its
	/// WriteXml output is the final XML a filing is built from.
	/// </summary>
	public class MagDataSet : DataSet
	{
		private static readonly object logSync = new object();
		private static StreamWriter importLog;

		public MagDataSet()
		{
			DataSet schema = new DataSet();
			using (Stream xsd = typeof(MagDataSet).Assembly.GetManifestResourceStream("Syvetix.MagDataSet.xsd"))
				schema.ReadXmlSchema(xsd);
			DataSetName = schema.DataSetName;
			foreach (DataTable source in schema.Tables)
			{
				DataTableEx table = new DataTableEx(source.TableName);
				foreach (DataColumn column in source.Columns)
					table.Columns.Add(column.ColumnName, column.DataType);
				List<DataColumn> key = new List<DataColumn>();
				foreach (DataColumn column in source.PrimaryKey)
				{
					// A key part the caller leaves unset is empty text rather than null.
					table.Columns[column.ColumnName].DefaultValue = string.Empty;
					key.Add(table.Columns[column.ColumnName]);
				}
				table.PrimaryKey = key.ToArray();
				Tables.Add(table);
			}
		}

		public DataTableEx CompanyInfoTable { get { return (DataTableEx)Tables["CompanyInfo"]; } }
		public DataTableEx CompanyFedW2 { get { return (DataTableEx)Tables["CompanyFederalW2Info"]; } }
		public DataTableEx Company1099Info { get { return (DataTableEx)Tables["Company1099Info"]; } }
		public DataTableEx CompanySutaTable { get { return (DataTableEx)Tables["CompanySutaInfo"]; } }
		public DataTableEx CompanyStateW2 { get { return (DataTableEx)Tables["CompanyStateW2Info"]; } }
		public DataTableEx CompanyLocalW2 { get { return (DataTableEx)Tables["CompanyLocalW2Info"]; } }
		public DataTableEx CompanyEParameters { get { return (DataTableEx)Tables["CompanyEParameterInfo"]; } }
		public DataTableEx CompanyNewHire { get { return (DataTableEx)Tables["CompanyNewHireInfo"]; } }
		public DataTableEx CompanySSNVInfo { get { return (DataTableEx)Tables["CompanySSNVInfo"]; } }
		public DataTableEx CompanyEEOInfo { get { return (DataTableEx)Tables["CompanyEEOInfo"]; } }
		public DataTableEx CompanyContribution401k { get { return (DataTableEx)Tables["CompanyContribution401k"]; } }
		public DataTableEx Company941 { get { return (DataTableEx)Tables["Company941Info"]; } }
		public DataTableEx Company941ScheduleB { get { return (DataTableEx)Tables["Company941ScheduleB"]; } }
		public DataTableEx Company940 { get { return (DataTableEx)Tables["Company940Info"]; } }
		public DataTableEx Company940StateCreditReductions { get { return (DataTableEx)Tables["Company940StateCreditReductions"]; } }
		public DataTableEx CompanyWorksiteInfo { get { return (DataTableEx)Tables["CompanyWorksiteInfo"]; } }
		public DataTableEx CompanyCurrentEmploymentStatisticsInfo { get { return (DataTableEx)Tables["CompanyCurrentEmploymentStatisticsInfo"]; } }
		public DataTableEx EmployeeInfoTable { get { return (DataTableEx)Tables["EmployeeInfo"]; } }
		public DataTableEx EmployeeFedW2 { get { return (DataTableEx)Tables["EmployeeFederalW2Info"]; } }
		public DataTableEx EmployeeStateW2 { get { return (DataTableEx)Tables["EmployeeStateW2Info"]; } }
		public DataTableEx EmployeeLocalW2 { get { return (DataTableEx)Tables["EmployeeLocalW2Info"]; } }
		public DataTableEx EmployeeSutaInfo { get { return (DataTableEx)Tables["EmployeeSutaInfo"]; } }
		public DataTableEx EmployeeStateOtherInfo { get { return (DataTableEx)Tables["EmployeeStateOtherInfo"]; } }
		public DataTableEx EmployeeOtherDeduction { get { return (DataTableEx)Tables["EmployeeOtherDeduction"]; } }
		public DataTableEx EmployeeContribution401k { get { return (DataTableEx)Tables["EmployeeContribution401k"]; } }
		public DataTableEx Liabilities { get { return (DataTableEx)Tables["LiabilityInfo"]; } }
		public DataTableEx Payments { get { return (DataTableEx)Tables["PaymentInfo"]; } }
		public DataTableEx Totals { get { return (DataTableEx)Tables["TotalInfo"]; } }
		public DataTableEx PayrollTaxTable { get { return (DataTableEx)Tables["PayrollTaxInfo"]; } }
		public DataTableEx SpecialTable { get { return (DataTableEx)Tables["SpecialInfo"]; } }
		public DataTableEx VendorInfo { get { return (DataTableEx)Tables["VendorInfo"]; } }
		public DataTableEx Vendor1099Info { get { return (DataTableEx)Tables["Vendor1099Info"]; } }

		/// <summary>
		/// Starts (or restarts) the log that WriteIfLogging appends to; lines are added to the file.
		/// </summary>
		public static void MakeLog(string path)
		{
			lock (logSync)
			{
				if (importLog != null)
					importLog.Close();
				importLog = new StreamWriter(path, true);
				importLog.AutoFlush = true;
			}
		}

		/// <summary>
		/// Adds the message to the log MakeLog started; does nothing before that.
		/// </summary>
		public static void WriteIfLogging(string message)
		{
			lock (logSync)
			{
				if (importLog != null)
					importLog.WriteLine(message);
			}
		}

		/// <summary>
		/// Moves every row of the given companies to the submitter company, combining it into the
		/// submitter's row with the same key (AddandCombine), and removes their company rows unless
		/// keepCompanyRows is set. Each company moved is written to log.
		/// </summary>
		public void CombineCompanies(string submitter, ArrayList companies, StreamWriter log, ProgressBar bar, Label label, bool keepCompanyRows)
		{
			if (bar != null)
			{
				bar.Value = 0;
				bar.Maximum = companies.Count;
			}
			foreach (string company in companies)
			{
				if (label != null)
					label.Text = "Combining company " + company;
				int moved = 0;
				foreach (DataTableEx table in Tables)
				{
					if (table == CompanyInfoTable || !table.Columns.Contains("CompanyID"))
						continue;
					foreach (DataRow row in table.Select("CompanyID = " + SqlUtils.SqlPrep(company)))
					{
						MoveRow(table, row, "CompanyID", submitter);
						moved++;
					}
				}
				if (!keepCompanyRows)
					foreach (DataRow row in CompanyInfoTable.Select("CompanyID = " + SqlUtils.SqlPrep(company)))
						row.Delete();
				log.WriteLine("Combined company " + company + " into " + submitter + ": " + moved + " rows moved.");
				if (bar != null)
					bar.Increment(1);
			}
		}

		/// <summary>
		/// Combines the table's rows of employees who share a company and an SSN into the row of
		/// the first such employee in EmployeeInfo (AddandCombine).
		/// </summary>
		public void CombineSSNWages(DataTableEx table)
		{
			Hashtable first = new Hashtable();
			Hashtable moveTo = new Hashtable();
			foreach (DataRow employee in EmployeeInfoTable.Select())
			{
				string ssn = employee["SSN"].ToString().Trim();
				if (ssn == string.Empty)
					continue;
				string key = employee["CompanyID"] + "~" + ssn;
				if (first.Contains(key))
					moveTo[employee["CompanyID"] + "~" + employee["EmployeeID"]] = first[key];
				else
					first[key] = employee["EmployeeID"];
			}
			foreach (DataRow row in table.Select())
			{
				object employeeID = moveTo[row["CompanyID"] + "~" + row["EmployeeID"]];
				if (employeeID != null)
					MoveRow(table, row, "EmployeeID", employeeID);
			}
		}

		/// <summary>
		/// Caps each employee's annual taxable SUTA wages at the company's wage base for the state
		/// (CompanySutaInfo.SutaWageBase, where one is given); what is cut comes off the quarter's
		/// taxable wages first and goes to the excess wages. Returns a report of the rows changed.
		/// </summary>
		public string ReCalculateTaxableSutaWages(ProgressBar bar)
		{
			StringBuilder report = new StringBuilder("Taxable SUTA wages recalculated against the wage bases:" + Environment.NewLine);
			DataRow[] rows = EmployeeSutaInfo.Select();
			if (bar != null)
			{
				bar.Value = 0;
				bar.Maximum = rows.Length;
			}
			foreach (DataRow row in rows)
			{
				if (bar != null)
					bar.Increment(1);
				DataRow probe = CompanySutaTable.NewRow();
				probe["CompanyID"] = row["CompanyID"];
				probe["State"] = row["State"];
				DataRow[] company = CompanySutaTable.GetUpdateRows(probe);
				decimal wageBase;
				if (company.Length == 0 || !decimal.TryParse(company[0]["SutaWageBase"].ToString(), out wageBase) || wageBase <= 0)
					continue;
				decimal over = Amount(row, "AnnualTaxableWages") - wageBase;
				if (over <= 0)
					continue;
				decimal cut = Math.Min(over, Amount(row, "QuarterlyTaxableWages"));
				row["AnnualTaxableWages"] = wageBase;
				row["AnnualSutaExcessWages"] = Amount(row, "AnnualSutaExcessWages") + over;
				row["QuarterlyTaxableWages"] = Amount(row, "QuarterlyTaxableWages") - cut;
				row["QuarterlySutaExcessWages"] = Amount(row, "QuarterlySutaExcessWages") + cut;
				report.AppendLine(row["CompanyID"] + " " + row["EmployeeID"] + " " + row["State"] + ": " + over + " over the wage base of " + wageBase);
			}
			return report.ToString();
		}

		/// <summary>
		/// Turns the 941 Schedule B day amounts into federal withholding liabilities ("US",
		/// "Withholding") dated in the quarter of the company's ReportingDate. With onlyWhereMissing
		/// set, a company that already has such liabilities is left as it is.
		/// </summary>
		public void CopyOld941ScheduleBIntoLiabilities(bool onlyWhereMissing)
		{
			foreach (DataRow company in CompanyInfoTable.Select())
			{
				string companyID = company["CompanyID"].ToString();
				DateTime reportingDate;
				if (!DateTime.TryParse(company["ReportingDate"].ToString(), out reportingDate)
					|| (onlyWhereMissing && HasLiabilities(companyID, "US")))
					continue;
				DateTime quarterStart = new DateTime(reportingDate.Year, (reportingDate.Month - 1) / 3 * 3 + 1, 1);
				foreach (DataRow day in Company941ScheduleB.Select("CompanyID = " + SqlUtils.SqlPrep(companyID)))
				{
					decimal amount = Amount(day, "DailyTaxLiability");
					DateTime month = quarterStart.AddMonths(int.Parse(day["Month"].ToString()) - 1);
					int dayOfMonth = int.Parse(day["Day"].ToString());
					if (amount != 0 && dayOfMonth <= DateTime.DaysInMonth(month.Year, month.Month))
						AddLiability(companyID, "US", month.AddDays(dayOfMonth - 1), amount);
				}
			}
		}

		/// <summary>
		/// Turns the tax deposit rows into withholding liabilities (the amount withheld) and
		/// payments (the amount deposited) on the wages-paid date, for "US" or "US-" + the state.
		/// With onlyWhereMissing set, a company and jurisdiction that already have liabilities are
		/// left as they are.
		/// </summary>
		public void CopyOldPayrollTaxDepositsIntoLiabilities(bool onlyWhereMissing)
		{
			Dictionary<string, bool> skip = new Dictionary<string, bool>();
			foreach (DataRow deposit in PayrollTaxTable.Select())
			{
				string state = deposit["State"].ToString().Trim().ToUpper();
				string jurisdiction = state == string.Empty || state == "US" || state == "FED" ? "US" : "US-" + state;
				string companyID = deposit["CompanyID"].ToString();
				DateTime paid;
				if (!DateTime.TryParse(deposit["WagesPaidDate"].ToString(), out paid))
					continue;
				string key = companyID + "~" + jurisdiction;
				// Decided before the first row of the pair is added, so the rows added here do not count.
				if (!skip.ContainsKey(key))
					skip[key] = onlyWhereMissing && HasLiabilities(companyID, jurisdiction);
				if (skip[key])
					continue;
				AddLiability(companyID, jurisdiction, paid, Amount(deposit, "AmountWithheld"));
				DataRow payment = Payments.NewRow();
				payment["CompanyID"] = companyID;
				payment["Jurisdiction"] = jurisdiction;
				payment["Type"] = "Withholding";
				payment["PaymentDate"] = payment["LiabilityPaidThroughDate"] = paid.ToString("yyyy-MM-dd");
				payment["PaymentAmount"] = Amount(deposit, "AmountDeposited").ToString();
				Payments.AddRow(payment);
			}
		}

		// 1099 amount codes 1-9 and A-E (the PaymentAmount columns), in order, and the column of
		// each form that holds the same box; "-" where the form has none.
		private const string AmountCodes = "123456789ABCDE";
		private static readonly Dictionary<string, string[]> BoxColumns = new Dictionary<string, string[]>
		{
			{ "MISC", ("Rents Royalties OtherIncome FederalIncomeTaxWithheld FishingBoatProceeds MedicalAndHealthCarePayments NonEmployeeCompensation "
				+ "SubstitutePaymentsInLieuOfDividends - CropInsuranceProceeds ExcessGoldenParachutePayments GrossProceedsPaidToAttorney Section409ADeferrals Section409AIncome").Split(' ') },
			{ "INT", ("InterestIncome EarlyWithdrawalPenalty InterestOnBonds FederalIncomeTaxWithheld InvestmentExpenses ForeignTaxPaid - TaxExemptInterest "
				+ "SpecifiedPrivateActivityBondInterest - - - - -").Split(' ') },
			{ "DIV", ("OrdinaryDividends QualifiedDividends CapitalGainDistribution UnrecapturedSection1250Gain Section1202Gain CollectiblesGain NondividendDistributions "
				+ "FederalIncomeTaxWithheld InvestmentExpenses ForeignTaxPaid CashLiquidationDistributions NonCashLiquidationDistributions ExemptInterestDividends "
				+ "SpecifiedPrivateActivityBondInterestDividends").Split(' ') },
		};

		/// <summary>
		/// Copies each 1099 row's box amounts (PaymentAmount1-9, A-E) into the named columns of its
		/// Type (MISC, INT or DIV). With onlyWhereMissing set, a named column that already holds a
		/// value keeps it.
		/// </summary>
		public void Copy1099InfoFromBoxesToNewColumns(bool onlyWhereMissing)
		{
			foreach (DataRow row in Vendor1099Info.Select())
			{
				string[] columns;
				if (!BoxColumns.TryGetValue(row["Type"].ToString().Trim().ToUpper(), out columns))
					continue;
				for (int i = 0; i < AmountCodes.Length; i++)
				{
					object box = row["PaymentAmount" + AmountCodes[i]];
					if (columns[i] == "-" || box == DBNull.Value || box.ToString().Trim() == string.Empty
						|| (onlyWhereMissing && row[columns[i]] != DBNull.Value && row[columns[i]].ToString() != string.Empty))
						continue;
					row[columns[i]] = box;
				}
			}
		}

		private bool HasLiabilities(string companyID, string jurisdiction)
		{
			return Liabilities.Select("CompanyID = " + SqlUtils.SqlPrep(companyID) + " AND Jurisdiction = " + SqlUtils.SqlPrep(jurisdiction) + " AND Type = 'Withholding'").Length > 0;
		}

		private void AddLiability(string companyID, string jurisdiction, DateTime date, decimal amount)
		{
			DataRow liability = Liabilities.NewRow();
			liability["CompanyID"] = companyID;
			liability["Jurisdiction"] = jurisdiction;
			liability["Type"] = "Withholding";
			liability["LiabilityDate"] = date.ToString("yyyy-MM-dd");
			liability["LiabilityAmount"] = amount.ToString();
			Liabilities.AddRow(liability);
		}

		/// <summary>
		/// Moves a row to another company or employee: it leaves the table and is combined into
		/// the row with its new key.
		/// </summary>
		private static void MoveRow(DataTableEx table, DataRow row, string column, object value)
		{
			DataRow moved = table.NewRow();
			moved.ItemArray = row.ItemArray;
			moved[column] = value;
			table.Rows.Remove(row);
			table.AddandCombine(moved);
		}

		/// <summary>
		/// The column's number; 0 when it is empty or not a number.
		/// </summary>
		private static decimal Amount(DataRow row, string column)
		{
			decimal amount;
			if (row[column] is decimal)
				return (decimal)row[column];
			decimal.TryParse(row[column].ToString(), out amount);
			return amount;
		}
	}
}
