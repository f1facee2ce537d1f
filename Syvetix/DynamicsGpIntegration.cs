/*
 * Reads payroll, tax and company data for one company from a Dynamics GP SQL Server database and
 * loads it into a MagDataSet for one jurisdiction, filing type and reporting period. Extract turns
 * its string arguments into flags and calls the fill methods in a fixed order. Each fill method
 * opens its own connection, runs a parameterised query, adds rows to a MagDataSet table, and
 * records failures in IntegrationErrors instead of throwing. Extract writes those messages to the
 * log as one entry at the end. The integer company ID read first is reused by later queries, and
 * dictionaries keyed by company, employee and state let later steps update rows made by earlier
 * ones and decide which employees stay. Nested helper classes supply value-equality keys, pay-run
 * date ranges and the 12th-of-month dates.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using static Syvetix.SqlUtils2;
using Syvetix.GSUtils;

namespace Syvetix
{
	/// <summary>
	/// An instance keeps its lists and dictionaries across Extract calls. Only mds and the period
	/// dates are replaced per call, so reusing an instance carries earlier lookups and messages
	/// forward.
	/// </summary>
	public class DynamicsGpIntegration
	{
		/// <summary>
		/// This is in seconds, as SqlCommand.CommandTimeout takes it. Commands that never set it
		/// keep the SqlClient default of 30 seconds.
		/// </summary>
		private const int COMMANDTIMEOUT = 1000;

		#region Private Variables

		/// <summary>
		/// The connection settings are passed unchanged to GreatPlains.GetSqlConnection by every
		/// query method.
		/// </summary>
		private string serverName;
		private string userName;
		private string password;
		private string systemDatabase;
		private string database;
		private int dynamicsIntegerCompanyID;
		/// <summary>
		/// This holds the database name. It fills the CompanyID column of every row written and is
		/// the company part of every dictionary key.
		/// </summary>
		private string companyID;
		private string submitterCompanyID;
		private DateTime reportingPeriodBeginDate;
		private DateTime reportingPeriodEndDate;

		/// <summary>
		/// The data set Extract returns. It is replaced at the start of each Extract, and every
		/// fill method writes into it.
		/// </summary>
		private MagDataSet mds;
		/// <summary>
		/// Maps a state code to its SUTA wage limit. FillStateCompanyInfo rebuilds it each time it
		/// runs.
		/// </summary>
		private Dictionary<string, decimal> sutaWageBases = new Dictionary<string, decimal>();
		/// <summary>
		/// Fill methods add a message here on failure instead of throwing. Extract puts the count
		/// and every message into one log entry.
		/// </summary>
		private List<string> IntegrationErrors = new List<string>();

		/// <summary>
		/// FillEmployeeInfo sets OfficerIndicator to true for any employee ID in this list.
		/// </summary>
		private List<string> officers = new List<string>();
		/// <summary>
		/// FillEmployeeInfo skips any employee whose EMPLCLAS appears in this list and records a
		/// message for that employee.
		/// </summary>
		private List<string> nonEmployeeClasses = new List<string>();
		/// <summary>
		/// Holds the WRKRCOMP code per employee, kept from the first row seen. The WY branch of
		/// FillEmployeeUnemploymentInfo reads it.
		/// </summary>
		private Dictionary<CompanyEmployeeKey, string> workersCompClassCodes = new Dictionary<CompanyEmployeeKey, string>();
		/// <summary>
		/// Holds each EmployeeSutaInfo row by company, employee and state. Later steps use it to
		/// find rows again: the out-of-state pass, FillWorkedOn12th and RemoveUnneededEmployees.
		/// </summary>
		private Dictionary<CompanyEmployeeStateKey, DataRow> companyEmployeeStateUnemploymentRows = new Dictionary<CompanyEmployeeStateKey, DataRow>();
		/// <summary>
		/// The FL branch of FillEmployeeUnemploymentInfo looks here for an existing
		/// EmployeeStateOtherInfo row before it makes a new one.
		/// </summary>
		private Dictionary<CompanyEmployeeStateKey, DataRow> companyEmployeeStateOtherInfoRows = new Dictionary<CompanyEmployeeStateKey, DataRow>();
		/// <summary>
		/// Holds EmployeeStateW2 rows by key. A second read for the same employee and state updates
		/// the stored row instead of adding another.
		/// </summary>
		private Dictionary<CompanyEmployeeStateKey, DataRow> companyEmployeeStateWithholdingRows = new Dictionary<CompanyEmployeeStateKey, DataRow>();
		/// <summary>
		/// RemoveUnneededEmployees keeps every employee with a key here when federal annual
		/// withholding is needed.
		/// </summary>
		private Dictionary<CompanyEmployeeKey, DataRow> companyEmployeeFederalAnnualWithholdingRows = new Dictionary<CompanyEmployeeKey, DataRow>();
		/// <summary>
		/// RemoveUnneededEmployees keeps every employee with a key here when state annual
		/// withholding is needed.
		/// </summary>
		private Dictionary<CompanyEmployeeStateKey, DataRow> companyEmployeeStateAnnualWithholdingRows = new Dictionary<CompanyEmployeeStateKey, DataRow>();
		/// <summary>
		/// Maps a grouping name to its allowed values. The name must be Department, Location or
		/// Class, because FillContractedEducationalEmployees looks it up in a fixed field map.
		/// </summary>
		private Dictionary<string, List<string>> EducationalEmployeeGroupingAndValues = new Dictionary<string, List<string>>();
		/// <summary>
		/// Holds the employee IDs matched by FillContractedEducationalEmployees. The FL branch
		/// reads it to decide whether to report QuarterlyEducationalWages.
		/// </summary>
		private List<string> ContracteEducationalEmployees = new List<string>();
		/// <summary>
		/// Stays null until FillPayTypeInfo runs. It then holds the distinct pay record codes of
		/// pay types 1 to 3, in the order they were first seen.
		/// </summary>
		private List<string> payCodes = null;
		/// <summary>
		/// Stays null until FillPayTypeInfo runs. FillEmployeeInfo treats null as not loaded yet.
		/// </summary>
		private Dictionary<PayTypeKey, PayType> payTypes = null;

		#endregion
		#region Constructor

		/// <summary>
		/// The constructor sets companyID and submitterCompanyID from the same database name.
		/// FillCompanyInfo then looks up the SY01500 row whose INTERID equals that name.
		/// </summary>
		public DynamicsGpIntegration(string serverName, string database, string userName, string password)
		{
			this.serverName = serverName;
			this.database = database;
			this.userName = userName;
			this.password = password;
			systemDatabase = "DYNAMICS";
			companyID = database;
			submitterCompanyID = database;
		}

		#endregion

		#region Extract Data

		/// <summary>
		/// The main method of this class.
		/// </summary>
		/// <param name="jurisdiction">The jurisdiction of interest (Federal(US), State(US-XX), or Local(US-XX-XXXX)).</param>
		/// <param name="type">The filing type requested (Unemployment or Withholding).</param>
		/// <param name="submissionType">The submission type requested (Filing or Payment).</param>
		/// <param name="reportingPeriodBeginDate">The quarter beginning date.</param>
		/// <param name="reportingPeriodEndDate">The quarter ending date.</param>
		/// <returns>The extracted data.</returns>
		public MagDataSet Extract(string jurisdiction, string type, string submissionType, DateTime reportingPeriodBeginDate, DateTime reportingPeriodEndDate)
		{
			// Only the output set and the period dates are reset here. The caches and the message
			// list keep their contents from earlier calls.
			mds = new MagDataSet();
			this.reportingPeriodBeginDate = reportingPeriodBeginDate;
			this.reportingPeriodEndDate = reportingPeriodEndDate;
			// The submission type counts as a payment when it contains Payment anywhere, so a
			// value such as FilingAndPayment also sets it.
			bool isPayment = submissionType.Contains("Payment");
			// A state jurisdiction is exactly five characters, for example US-CA. A local one is
			// longer than six, for example US-PA-1234, so a six-character value is neither.
			bool isState = jurisdiction.StartsWith("US-") && jurisdiction.Length == 5;
			bool isLocal = jurisdiction.StartsWith("US-") && jurisdiction.Length > 6;
			bool isPaAct32 = isLocal && jurisdiction.StartsWith("US-PA-");
			// For both state and local jurisdictions, the state is the two characters after the
			// US- prefix: US-PA-1234 gives PA. For federal it stays null.
			string state = null; if (isState || isLocal) state = jurisdiction.Substring(3, 2);
			bool isSuta = type.Contains("Unemployment");
			bool isWithholding = type.Contains("Withholding");
			// New hire needs an exact match, while Unemployment and Withholding only need to
			// appear within the type.
			bool isNewHire = type == "New Hire";
			TimeSpan daysInFiling = reportingPeriodEndDate - reportingPeriodBeginDate;
			// True for a period of about one calendar month. The first of January to the 31st is
			// 30 days, starts on day 1 and ends after day 27, so it is true. A quarter from the
			// first of January to the 31st of March is 89 days, so it is false.
			bool isBiMonthly = daysInFiling.Days > 26 && daysInFiling.Days < 32 && reportingPeriodBeginDate.Day == 1 && reportingPeriodEndDate.Day > 27;

			// These flags pick the fill steps below. Each Totals step runs only when the matching
			// per-employee step did not.
			bool needsCompanyWorksiteInfo = false;
			bool needsLiabilitiesAndPayments = true;
			bool needsEmployeeInfo = false; 
			bool needsEmployeeExtendedInfo = false;
			bool needsEmployeeUnemploymentWages = false;
			bool needsEmployeeYtdUnemploymentWages = false;
			bool needsEmployeeOutOfStateUnemploymentWages = false;
			bool needsUnemploymentTotals = isSuta;
			bool needsEmployeeSutaAnnualTotals = false;
			bool needsSutaAnnualTotals = isSuta;
			bool needsEmployeeWithholdingWages = false;
			bool needsEmployeeYtdWithholdingWages = false;
			bool needsWithholdingTotals = isWithholding;
			bool needsEmployeeFederalAnnualWithholding = false;
			bool needsEmployeeStateAnnualWithholding = false;
			bool needsEmployeeFederalWithholdingAnnualTotals = false;			

			// FillCompanyInfo must run first. It sets dynamicsIntegerCompanyID and adds the
			// CompanyInfo row whose EIN FillStateCompanyInfo may overwrite.
			FillCompanyInfo(isPaAct32);
			if (isNewHire) FillNewHireInfo();
			if (needsCompanyWorksiteInfo) FillWorksiteInfo();
			// Only state and local filings load state company settings and the SUTA wage bases.
			if (isState || isLocal) FillStateCompanyInfo(state);
			if (needsLiabilitiesAndPayments)
			{
				// Unemployment and Withholding are checked separately, so a type naming both fills
				// liabilities for each.
				if (isSuta) FillLiabilitiesAndPayments(jurisdiction, "Unemployment", reportingPeriodBeginDate, reportingPeriodEndDate, isPayment);
				if (isWithholding) FillLiabilitiesAndPayments(jurisdiction, "Withholding", reportingPeriodBeginDate, reportingPeriodEndDate, isPayment);
			}
			if (needsEmployeeInfo)
			{
				// Employee info must load before the SUTA pass, because it fills
				// workersCompClassCodes, which the WY branch reads.
				FillEmployeeInfo(needsEmployeeExtendedInfo, needsEmployeeFederalWithholdingAnnualTotals, needsCompanyWorksiteInfo, isPaAct32);
				if (needsEmployeeUnemploymentWages || needsEmployeeOutOfStateUnemploymentWages)
				{
					// The in-state pass must come first. The out-of-state pass keeps only
					// employees that already have an in-state row in
					// companyEmployeeStateUnemploymentRows.
					FillEmployeeUnemploymentInfo(state, false, isBiMonthly, needsEmployeeYtdUnemploymentWages);
					if (needsEmployeeOutOfStateUnemploymentWages) FillEmployeeUnemploymentInfo(state, true, isBiMonthly, needsEmployeeYtdUnemploymentWages);
					// The per-employee worked-on-12th flags are set on rows the SUTA passes
					// created, so this call has to follow them.
					if (needsEmployeeSutaAnnualTotals) FillWorkedOn12th(state, false);
				}
				if (needsEmployeeWithholdingWages)
				{
					FillEmployeeWithholdingWages(state, isBiMonthly, needsEmployeeYtdWithholdingWages);
				}
				// Removal runs last because it decides which employees stay from the dictionaries
				// the wage fills populated.
				RemoveUnneededEmployees(needsEmployeeUnemploymentWages, needsEmployeeWithholdingWages, isNewHire, needsEmployeeFederalAnnualWithholding, needsEmployeeStateAnnualWithholding);
			}
			if (needsUnemploymentTotals && !needsEmployeeUnemploymentWages && !needsEmployeeOutOfStateUnemploymentWages) FillEmployeeUnemploymentTotals(state, isBiMonthly, needsEmployeeYtdUnemploymentWages);
			if (needsSutaAnnualTotals && !needsEmployeeSutaAnnualTotals) FillWorkedOn12th(state, true);
			if (needsWithholdingTotals && !needsEmployeeWithholdingWages) FillEmployeeWithholdingTotals(state, isBiMonthly, needsEmployeeYtdWithholdingWages);

			// The header states the error count, and each message follows on its own line.
			StringBuilder logBuilder = new StringBuilder("The Dynamics GP Integration completed with " + IntegrationErrors.Count.ToString() + " errors.\n\n");
			int i = logBuilder.Length;
			foreach (string error in IntegrationErrors) i += error.Length;
			// Capacity is set from the header length plus the message lengths before anything is
			// appended. The builder still grows if the added newlines need more room.
			logBuilder.Capacity = i;
			foreach (string error in IntegrationErrors) logBuilder.Append(error + "\n");
			Logger.WriteToLog(logBuilder.ToString());
			return mds;
		}

		/// <summary>
		/// This method retrives the company information to fill the MAG data set.
		/// </summary>
		/// <param name="isPaAct32">Returns whether this is the Pennsylvania Act32 process.</param>
		private void FillCompanyInfo(bool isPaAct32)
		{
			// One row is prepared up front. It is only added when SY01500 returns a match, so an
			// unknown INTERID leaves CompanyInfoTable empty and dynamicsIntegerCompanyID
			// unchanged.
			DataRow row = mds.CompanyInfoTable.NewRow();
			row["CompanyID"] = companyID;
			// This reads the company master from the DYNAMICS system database by INTERID, not from
			// the company database the connection opens.
			string command = @"SELECT CMPANYID, CMPNYNAM, TAXREGTN, ADRCNTCT, PHONE1, PHONE2, FAXNUMBR, ADDRESS1, ADDRESS2, ADDRESS3, CITY, COUNTY, STATE, ZIPCODE, CMPCNTRY, LOCATNID FROM DYNAMICS..SY01500 WHERE INTERID = @CompanyID";
			Logger.WriteToLog(string.Format("Filling CompanyInfo for: {0}", companyID));
			try
			{
				using (SqlConnection conn = GreatPlains.GetSqlConnection(serverName, database, userName, password))
				using (SqlCommand sqlCommand = new SqlCommand(command, conn))
				{
					sqlCommand.CommandTimeout = COMMANDTIMEOUT;
					sqlCommand.Parameters.AddWithValue("@CompanyID", companyID);
					using (GSSqlDataReader2 reader = (GSSqlDataReader2)sqlCommand.ExecuteReader())
						while (reader.Read())
						{
							// This integer ID is kept for the later queries that filter SY00600 by
							// CMPANYID.
							dynamicsIntegerCompanyID = reader.GetShort("CMPANYID");
							// Both IDs come from the same constructor argument, so this column
							// reflects whether they still match.
							row["IsSubmitter"] = companyID == submitterCompanyID ? "1" : "0";
							// These characters are removed from the company name: <, >, +, -, /, *
							// and ^. For example, A-B/C Inc becomes ABC Inc.
							row["CompanyName"] = reader.GetString("CMPNYNAM").ToString().Replace("<", "").Replace(">", "").Replace("+", "").Replace("-", "").Replace("/", "").Replace("*", "").Replace("^", "");
							row["ReportingDate"] = reportingPeriodEndDate.ToShortDateString();
							row["CreationDate"] = DateTime.Now.ToShortDateString();
							row["EIN"] = reader.GetString("TAXREGTN");
							row["ContactName"] = reader.GetString("ADRCNTCT");
							// PHONE1 is reduced to digits. The first ten digits become the contact
							// phone, and any digits after them become the extension.
							string[] phone = SplitPhone(reader.GetString("PHONE1"));
							row["ContactPhone"] = phone[0];
							row["ContactPhoneExt"] = phone[1];
							// Only the number part of the fax is kept. Any extension digits are
							// dropped.
							string[] fax = SplitPhone(reader.GetString("FAXNUMBR"));
							row["ContactFax"] = fax[0];
							row["cAddress1"] = reader.GetString("ADDRESS1");
							row["cAddress2"] = reader.GetString("ADDRESS2");
							row["cCity"] = reader.GetString("CITY");
							row["cCountyCode"] = reader.GetString("COUNTY");
							row["cState"] = reader.GetString("STATE");
							string[] zip = SplitZip(reader.GetString("ZIPCODE"));
							row["cZip"] = zip[0];
							row["cZipExtension"] = zip[1];
							row["PeoAsoDyn"] = "Dyn";
							// For PA Act32, the headquarters PSD code is read through its own
							// connection with the key HQPSD.
							if (isPaAct32)
							{
								using (SqlConnection act32Conn = GreatPlains.GetSqlConnection(serverName, database, userName, password))
									row["cPSDCode"] = Act32Utils.GetValueFromAct32Hash("HQPSD", act32Conn);
							}
							// A failure to add the row is recorded, and the outer reader loop
							// keeps going.
							try { mds.CompanyInfoTable.AddRow(row); }
							catch (Exception exception) { IntegrationErrors.Add("Error adding company info. Error: " + exception.Message); }
						}
				}
			}
			catch (Exception exception)
			{
				// Any failure of the query itself ends up here, so CompanyInfoTable may be empty
				// when Extract continues.
				IntegrationErrors.Add("There was a error reading from the SQL table SY01500 (CompanyTable).  Processing will most likely not complete accurately without this table being restored.  Error: " + exception.Message);
			}
		}

		/// <summary>
		/// This method fills the MAG data set with new hire information.
		/// </summary>
		private void FillNewHireInfo()
		{
			// The new-hire header row only carries the company and the period.
			// RemoveUnneededEmployees later narrows the employees to those hired in that period.
			DataRow row = mds.CompanyNewHire.NewRow();
			row["CompanyID"] = companyID;
			row["StartDate"] = reportingPeriodBeginDate.ToShortDateString();
			row["EndDate"] = reportingPeriodEndDate.ToShortDateString();
			mds.CompanyNewHire.Rows.Add(row);
		}

		/// <summary>
		/// This method fills the MAG data set with worksite information.
		/// </summary>
		private void FillWorksiteInfo()
		{
			// Worksites are matched on the integer company ID set by FillCompanyInfo, not on
			// companyID. This command keeps the default timeout.
			string command = "select LOCATNID, LOCATNNM, ADRCNTCT, ADDRESS1, ADDRESS2, ADDRESS3, CITY, STATE, ZIPCODE, COUNTRY, COUNTY, PHONE1 from SY00600 where CMPANYID = @GPCompanyID";
			try
			{
				using (SqlConnection conn = GreatPlains.GetSqlConnection(serverName, database, userName, password))
				using (SqlCommand sqlCommand = new SqlCommand(command, conn))
				{
					sqlCommand.Parameters.AddWithValue("@GPCompanyID", dynamicsIntegerCompanyID);
					using(GSSqlDataReader2 reader = (GSSqlDataReader2)sqlCommand.ExecuteReader())
						while (reader.Read())
						{
							DataRow row = mds.CompanyWorksiteInfo.NewRow();

							row["CompanyID"] = companyID;
							row["WorksiteID"] = reader.GetString("LOCATNID");
							row["wCompanyName"] = reader.GetString("LOCATNNM");
							row["wAddress"] = reader.GetString("ADDRESS1");
							row["wAddress2"] = reader.GetString("ADDRESS2");
							row["wAddress3"] = reader.GetString("ADDRESS3");
							row["wCity"] = reader.GetString("CITY");
							row["wState"] = reader.GetString("STATE");
							string[] zip = SplitZip(reader.GetString("ZIPCODE"));
							row["wZip"] = zip[0];
							row["wZipExtension"] = zip[1];
							row["wCounty"] = reader.GetString("COUNTY");
							row["wPhone"] = reader.GetString("PHONE1");
							// The PSD code column takes the location ID, so WorksiteID and
							// wPSDCode hold the same value.
							row["wPSDCode"] = reader.GetString("LOCATNID");
							// Each worksite row is added on its own, so one failed row does not
							// stop the rest.
							try { mds.CompanyWorksiteInfo.Rows.Add(row); }
							catch (Exception exception)
							{
								IntegrationErrors.Add("Error adding worksite info. Error: " + exception.Message);
							}
						}
				}
			}
			catch (Exception exception)
			{
				IntegrationErrors.Add("Unexpected error getting data from SY00600.  Error: " + exception.Message);
			}
		}

		/// <summary>
		/// This method fills the MAG data set with the states that we will be filing for.
		/// </summary>
		private void FillStateCompanyInfo(string state)
		{
			// The dictionary is rebuilt on every call, so wage bases from an earlier call do not
			// survive.
			sutaWageBases = new Dictionary<string, decimal>();
			// Only tax setup rows with some rate, limit or ID filled are read. FUSUTXRT is divided
			// by 10000000 in SQL, so a stored 27000000 comes back as 2.7.
			string command = @"SELECT FUTASUTA, EPRIDNBR, ESTIDNBR, TXENTYCD, CONVERT(DECIMAL, FUSUTXRT) / 10000000 AS FUSUTXRT, FUSUWLMT, Stat_Tax_ID FROM UPR40100 WHERE (FUSUTXRT > 0 OR FUSUWLMT > 0 OR RTRIM(LTRIM(EPRIDNBR)) != '' OR RTRIM(LTRIM(ESTIDNBR)) != '' OR RTRIM(LTRIM(Stat_Tax_ID)) != '' OR RTRIM(LTRIM(TXENTYCD)) != '')";
			// For a single state, the rows are limited to the federal row and that state's row.
			if (state != null) command += " AND FUTASUTA in ('FED', @State)";
			// This message goes into IntegrationErrors, so it is included in the error count that
			// Extract logs.
			IntegrationErrors.Add("Company State Info is being loaded in the MDS.");
			try
			{
				using (SqlConnection conn = GreatPlains.GetSqlConnection(serverName, database, userName, password))
				using (SqlCommand sqlCommand = new SqlCommand(command, conn))
				{
					if (state != null)
					{
						sqlCommand.Parameters.AddWithValue("@State", state);
					}
					using (GSSqlDataReader2 reader = (GSSqlDataReader2)sqlCommand.ExecuteReader())
						while (reader.Read())
						{
							// The FED row produces no state rows. It can only replace the EIN on
							// the company row read from SY01500.
							if (reader.GetString("FUTASUTA") == "FED")
							{
								// The filter compares CompanyInfoTable.CompanyID with companyID.
								string filter = "CompanyID = '" + companyID + "'";

								DataRow[] compseq = mds.CompanyInfoTable.Select(filter);

								string fedEIN = reader.GetString("EPRIDNBR");
								// The EIN is only replaced when the payroll setup has a nonempty
								// federal ID and the company row exists.
								if (fedEIN.Length > 0 && compseq.Length > 0)
								{
									compseq[0]["EIN"] = reader.GetString("EPRIDNBR");
								}
							}
							else
							{

								DataRow row = mds.CompanySutaTable.NewRow();
								row["CompanyID"] = companyID;
								row["State"] = reader.GetString("FUTASUTA");
								row["StateSutaID"] = reader.GetString("ESTIDNBR");
								row["FilingEntityCode"] = reader.GetString("TXENTYCD");
								row["SutaTaxRate"] = reader.GetDecimal("FUSUTXRT");
								row["SutaWageBase"] = reader.GetDecimal("FUSUWLMT");
								// A state code seen twice makes Add throw. The outer catch then
								// records the error, and no later rows of this read are processed.
								sutaWageBases.Add(reader.GetString("FUTASUTA"), reader.GetDecimal("FUSUWLMT"));
								try { mds.CompanySutaTable.AddRow(row); }
								catch (Exception exception)
								{
									IntegrationErrors.Add("Error adding company suta info. Error: " + exception.Message);
								}
								// Each state row also yields a CompanyStateW2 row that carries the
								// state tax ID for W-2 use.
								DataRow w2Row = mds.CompanyStateW2.NewRow();
								w2Row["CompanyID"] = companyID;
								w2Row["State"] = reader.GetString("FUTASUTA");
								w2Row["StateW2ID"] = reader.GetString("Stat_Tax_ID");
								try { mds.CompanyStateW2.AddRow(w2Row); }
								catch (Exception exception)
								{
									IntegrationErrors.Add("Error adding company state w2 info. Error: " + exception.Message);
								}
							}
						}
				}
			}
			catch (Exception exception)
			{
				IntegrationErrors.Add("There was an unexpected error while retriveiving from SQL table UPR40100 (CompanyStateInfo) from Dynamics GP.  Error: " + exception.Message);
			}
		}

		/// <summary>
		/// Pulls in the the liabilities and possibly payments for what state activity was done.
		/// </summary>
		/// <param name="jurisdiction">What state that the pull is to be made for (the correct state tax must be passed).</param>
		/// <param name="type">Whether what is liable for is withholding or unemployment.</param>
		/// <param name="reportingPeriodBeginDate">The reporting period begin date.</param>
		/// <param name="reportingPeriodEndDate">The reporting period end date.</param>
		/// <param name="fillPayments">Whether to fill the payment liabilities.</param>
		private void FillLiabilitiesAndPayments(string jurisdiction, string type, DateTime reportingPeriodBeginDate, DateTime reportingPeriodEndDate, bool fillPayments)
		{
			// The view is filtered on jurisdiction, type and an inclusive date range. The two
			// dates are bound as full DateTime values.
			string command = "select [Date], [SubType], [LiabilityAmount], [SubjectWages] from EFP_LiabilitiesWithSubTypes where Jurisdiction = @Jurisdiction and [Type] = @Type and [Date] between @BeginDate and @EndDate";
			try
			{
				using (SqlConnection conn = GreatPlains.GetSqlConnection(serverName, database, userName, password))
				using (SqlCommand sqlCommand = new SqlCommand(command, conn))
				{
					sqlCommand.Parameters.AddWithValue("@Jurisdiction", jurisdiction);
					sqlCommand.Parameters.AddWithValue("@Type", type);
					sqlCommand.Parameters.AddWithValue("@BeginDate", reportingPeriodBeginDate);
					sqlCommand.Parameters.AddWithValue("@EndDate", reportingPeriodEndDate);
					sqlCommand.CommandTimeout = COMMANDTIMEOUT;

					using (GSSqlDataReader2 reader = (GSSqlDataReader2)sqlCommand.ExecuteReader())
					{
						while (reader.Read())
						{
							DataRow row = mds.Liabilities.NewRow();

							row["CompanyID"] = companyID;
							row["Jurisdiction"] = jurisdiction;
							row["Type"] = type;
							// The ordinal reads follow the select list: Date, SubType,
							// LiabilityAmount, SubjectWages.
							row["LiabilityDate"] = reader.GetDateTime(0).ToShortDateString();
							row["SubType"] = reader.GetString(1);
							row["LiabilityAmount"] = reader.GetDecimal(2);
							row["SubjectWages"] = reader.GetDecimal(3);
							mds.Liabilities.Rows.Add(row);

							// When payments are requested, each liability is mirrored as a payment
							// of the same amount on the liability date.
							if (fillPayments)
							{
								DataRow payRow = mds.Payments.NewRow();

								payRow["CompanyID"] = companyID;
								payRow["Jurisdiction"] = jurisdiction;
								payRow["Type"] = type;
								payRow["PaymentDate"] = reader.GetDateTime(0).ToShortDateString();
								// The paid-through date equals the liability date, so each payment
								// covers exactly its own liability.
								payRow["LiabilityPaidThroughDate"] = reader.GetDateTime(0).ToShortDateString();
								payRow["SubType"] = reader.GetString(1);
								payRow["PaymentAmount"] = reader.GetDecimal(2);
								mds.Payments.Rows.Add(payRow);
							}
						}
					}
				}
			}
			catch (Exception exception)
			{
				IntegrationErrors.Add("There was a error reading from the SQL view EFP_LiabilitiesWithSubType.  Processing will most likely not complete accurately without this view being restored.  Error: " + exception.Message);
			}
		}

		/// <summary>
		/// Fills employee information based upon the requirements coming from what is to be extracted.
		/// </summary>
		/// <param name="needsExtendedEmployeeInfo">Whether the extended employee information is required.</param>
		/// <param name="needsW4Info">Whether w4 information is required or not.</param>
		/// <param name="needsWorksiteInfo">Whether worksite information is needed or not.</param>
		/// <param name="isPaAct32">Whether configuration is set up for PA Act32</param>
		private void FillEmployeeInfo(bool needsExtendedEmployeeInfo, bool needsW4Info, bool needsWorksiteInfo, bool isPaAct32)
		{
			// This holds the PSD column name, once found. While it stays null for a PA Act32 run,
			// the lookup is tried again on each employee row.
			string employeeExtendedStateInformationField = null;
			// The location join follows the extended flag, so LOCATIONID and DIVISIONCODE_I exist
			// whenever the extended block reads them.
			bool needsToGetLocation = needsExtendedEmployeeInfo;

			// Pay types are loaded at most once per instance, the first time extended info is
			// needed.
			if (payTypes == null && needsExtendedEmployeeInfo) FillPayTypeInfo();

			string basicCommand = "SELECT EMP.EMPLOYID AS EMPLOYID, EMPLCLAS, LASTNAME, FRSTNAME, MIDLNAME, SOCSCNUM, AD.ADDRESS1, AD.ADDRESS2, AD.ADDRESS3, AD.CITY, AD.STATE, AD.ZIPCODE, EX.INET1 AS EMAIL, AD.COUNTRY, DEPRTMNT, EMP.USERDEF1, EMP.USERDEF2, EMP.WRKRCOMP";
			// PA Act32 also asks for the extended address columns, because the PSD column named in
			// the Act32 settings may be one of them.
			if (needsExtendedEmployeeInfo || isPaAct32)
			{
				basicCommand += ", AD.COUNTY, AD.PHONE1, AD.PHONE2, AD.PHONE3, AD.FAX, BRTHDATE, GENDER, ETHNORGN,  JOBTITLE, SUTASTAT, STRTDATE, DEMPINAC, MARITALSTATUS, BENADJDATE, EMP.Primary_Pay_Record, EMP.EMPLOYMENTTYPE, LASTDAYWORKED_I";
			}
			if (needsWorksiteInfo)
			{
				basicCommand += ", EMP.LOCATNID";
			}
			if (needsToGetLocation)
			{
				// The location's COUNTY is aliased as LOCATIONID. It fills eCountyCode when the
				// employee address has no county.
				basicCommand += ", LOC.STATE as LOCATIONSTATE, LOC.COUNTY AS LOCATIONID, DIVISIONCODE_I";
			}
			basicCommand += " , EMPLOYMENTTYPE,";
			basicCommand += " SPOUSESSN, HRSTATUS,";
			basicCommand += " VETERAN, VIETNAMVETERAN, DISABLEDVETERAN, UNIONEMPLOYEE,";
			basicCommand += " SMOKER_I, CITIZEN, VERIFIED, RSNEMPIN";
			// W-4 columns come from UPR00300 and are only selected when that table is joined
			// below.
			if (needsW4Info)
			{
				basicCommand += ", W4.EXMFRFED, W4.FDFLGSTS, W4.FEDEXMPT, W4.ADFDWHDG, W4.ESTFEDWH,W4.QualifiedHire";
			}
			// These are LEFT JOINs, so an employee missing an address or an SY01200 entry still
			// appears. Several SY01200 matches can, however, repeat an employee.
			basicCommand += " FROM UPR00100 EMP LEFT JOIN UPR00102 AD ON AD.EMPLOYID = EMP.EMPLOYID AND AD.ADRSCODE = EMP.ADRSCODE LEFT JOIN SY01200 EX ON EX.Master_ID = EMP.EMPLOYID AND Master_Type = 'EMP'";
			if (needsW4Info)
			{
				basicCommand += " LEFT JOIN UPR00300 W4 ON W4.EMPLOYID = EMP.EMPLOYID";
			}
			if (needsToGetLocation)
			{
				// The join needs @GPCompanyID, which is only bound when needsToGetLocation is
				// true.
				basicCommand += " LEFT JOIN SY00600 LOC ON LOC.LOCATNID = EMP.LOCATNID AND LOC.CMPANYID = @GPCompanyID";
			}
			// Sorting by EMPLOYID puts repeated rows for one employee next to each other, which
			// the previousEmployeeID check relies on.
			basicCommand += " ORDER BY EMP.EMPLOYID";
			// The full SQL text is written to the log before it runs.
			Logger.WriteToLog("Employee Sql: " + basicCommand);
			string previousEmployeeID = "";
			try
			{
				using (SqlConnection conn = GreatPlains.GetSqlConnection(serverName, database, userName, password))
				using (SqlCommand sqlCommand = new SqlCommand(basicCommand, conn))
				{
					if (needsToGetLocation)
					{
						sqlCommand.Parameters.AddWithValue("@GPCompanyID", dynamicsIntegerCompanyID);
					}
					sqlCommand.CommandTimeout = COMMANDTIMEOUT;
					using (GSSqlDataReader2 reader = (GSSqlDataReader2)sqlCommand.ExecuteReader())
						while (reader.Read())
						{
							// Excluded classes are checked before the duplicate check, so each
							// repeated row of an excluded employee adds its own message.
							if (nonEmployeeClasses.Contains(reader.GetString("EMPLCLAS")))
							{
								IntegrationErrors.Add("Employee (" + reader.GetString("EMPLOYID") + ") was removed because his employee class (" + reader.GetString("EMPLCLAS") + " was listed as a non employee class.  Any invalid constraint exceptions for this employee should be ignored.");
								continue;
							}

							DataRow row = mds.EmployeeInfoTable.NewRow();
							row["CompanyID"] = companyID;
							// Only the first of several adjacent rows for an employee is kept. The
							// repeats come from the joins.
							if (previousEmployeeID == reader.GetString("EMPLOYID"))
							{
								continue;
							}
							else
							{
								previousEmployeeID = reader.GetString("EMPLOYID");
							}

							string employeeID = reader.GetString("EMPLOYID");
							string employeeClass = reader.GetString("EMPLCLAS");
							row["EmployeeID"] = employeeID;
							row["SSN"] = reader.GetString("SOCSCNUM");
							row["LastName"] = reader.GetString("LASTNAME");
							row["FirstName"] = reader.GetString("FRSTNAME");
							row["MiddleName"] = reader.GetString("MIDLNAME");
							row["eAddress1"] = reader.GetString("ADDRESS1");
							row["eAddress2"] = reader.GetString("ADDRESS2");
							row["eCity"] = reader.GetString("CITY");
							row["eState"] = reader.GetString("STATE").ToUpper();
							string[] zip = SplitZip(reader.GetString("ZIPCODE"));
							row["eZip"] = zip[0];
							row["eZipExtension"] = zip[1];
							row["Email"] = reader.GetString("EMAIL");
							row["eUserDef1"] = reader.GetString("USERDEF1");
							row["eUserDef2"] = reader.GetString("USERDEF2");
							string country = reader.GetString("COUNTRY").Trim();
							row["eCountryCode"] = country;
							string department = reader.GetString("DEPRTMNT");
							row["Department"] = department;
							CompanyEmployeeKey companyEmployeeKey = new CompanyEmployeeKey(companyID, employeeID);
							// The first WRKRCOMP value seen for an employee is kept, and later
							// rows for the same key are ignored.
							if (!workersCompClassCodes.ContainsKey(companyEmployeeKey)) workersCompClassCodes.Add(companyEmployeeKey, reader.GetString("WRKRCOMP"));
							// Outside the US, or when the country is blank, the zip stays as
							// entered minus dashes, with no extension. A1B-2C3 becomes A1B2C3. A
							// blank country keeps the 5 and 4 digit split.
							if (country != "" && !country.StartsWith("US"))
							{
								row["eZip"] = reader.GetString("ZIPCODE").Trim().Replace("-", "");
								row["eZipExtension"] = string.Empty;
							}
							if (needsExtendedEmployeeInfo)
							{
								// The address county is used when present. Otherwise the county
								// comes from the employee's location.
								string county = reader.GetString("COUNTY").Trim();
								if (reader.GetString("COUNTY").Trim().Length == 0)
								{
									row["eCountyCode"] = reader.GetString("LOCATIONID");
								}
								else
								{
									row["eCountyCode"] = reader.GetString("COUNTY");
								}

								// A date equal to SqlUtils.DateMinValue means no date. The column
								// is left unset, while LastDayWorked is copied whatever it holds.
								if (SqlUtils.DateMinValue != reader.GetDateTime("BRTHDATE"))
									row["BirthDate"] = reader.GetDateTime("BRTHDATE");
								// Only gender codes 1 and 2 set a value. Any other code leaves
								// Gender unset.
								short gender = reader.GetShort("GENDER");
								if (gender == 1)
								{
									row["Gender"] = "M";
								}
								else if (gender == 2)
								{
									row["Gender"] = "F";
								}
								row["ReasonEmployeeInactivated"] = reader.GetString("RSNEMPIN");
								row["Division"] = reader.GetString("DIVISIONCODE_I");
								// EMPLOYMENTTYPE is cast to GreatPlains.EmploymentType and stored
								// by name. A code with no enum member is stored as its number.
								row["EmploymentType"] = ((GreatPlains.EmploymentType)reader.GetInt("EMPLOYMENTTYPE")).ToString();
								string occupation = reader.GetString("JOBTITLE");
								row["Occupation"] = occupation;
								if (SqlUtils.DateMinValue != reader.GetDateTime("STRTDATE"))
								{
									row["HireDate"] = reader.GetDateTime("STRTDATE");
								}
								if (SqlUtils.DateMinValue != reader.GetDateTime("BENADJDATE"))
								{
									row["RehireDate"] = reader.GetDateTime("BENADJDATE");
								}
								if (SqlUtils.DateMinValue != reader.GetDateTime("DEMPINAC"))
								{
									row["TerminationDate"] = reader.GetDateTime("DEMPINAC");
								}
								row["LastDayWorked"] = reader.GetDateTime("LASTDAYWORKED_I");
								row["StateEmployed"] = reader.GetString("SUTASTAT");
								// Marital status code 1 becomes M and code 2 becomes S. Other
								// codes leave the column unset.
								short maritalStatus = reader.GetShort("MARITALSTATUS");
								if (maritalStatus == 1)
								{
									row["MaritalStatus"] = "M";
								}
								else if (maritalStatus == 2)
								{
									row["MaritalStatus"] = "S";
								}
								// Only pay codes from payCodes, which holds types 1 to 3, are
								// checked for this employee. With no primary pay record, each
								// match overwrites the last. With payCodes HOUR then SAL, SAL
								// wins.
								string primaryPayRecord = reader.GetString("Primary_Pay_Record");
								foreach (string payRecord in payCodes)
								{
									PayTypeKey payTypeKey = new PayTypeKey(companyID, reader.GetString("EMPLOYID"), payRecord);
									if (payTypes.ContainsKey(payTypeKey))
									{
										PayType payType = payTypes[payTypeKey];
										string fne = string.Empty;
										// The pay unit period is cast to GreatPlains.Frequency and
										// stored by name.
										GreatPlains.Frequency freq = (GreatPlains.Frequency)(payType.PayUnitPeriod);
										fne = freq.ToString();

										if (primaryPayRecord.Length == 0 || primaryPayRecord == payRecord)
										{
											row["SalaryFrequency"] = fne;
											row["Salary"] = payType.PayRate;
											// Pay type 1 is reported as Hourly, and any other
											// matching type is reported as Salary.
											row["HourlySalary"] = payType.PayTypeID == 1 ? "Hourly" : "Salary";
										}
									}
								}
								row["SpouseSSN"] = reader.GetString("SPOUSESSN");
								string[] phone = SplitPhone(reader.GetString("PHONE1"));
								row["eHomePhone"] = phone[0];
								string[] phone2 = SplitPhone(reader.GetString("PHONE2"));
								row["eWorkPhone"] = phone2[0];
								row["eWorkPhoneExt"] = phone2[1];
								// The officer flag is stored as a bool, not as a string code.
								row["OfficerIndicator"] = officers.Contains(reader.GetString("EMPLOYID"));
							}
							if (needsWorksiteInfo)
							{
								string worksite = reader.GetString("LOCATNID");
								row["LocationID"] = worksite;
								row["WorksiteID"] = worksite;
							}
							if (needsW4Info)
							{
								row["ExemptFromFederalTaxes"] = reader.GetInt("EXMFRFED");
								row["NumberOfExemptions"] = reader.GetInt("FEDEXMPT");
								row["AdditionalWithholding"] = reader.GetDecimal("ADFDWHDG");
								row["EstimatedWithholding"] = reader.GetDecimal("ESTFEDWH");
								// The indicator is true only when QualifiedHire equals 1.
								row["HIREQualifiedIndicator"] = reader.GetInt("QualifiedHire") == 1;
							}
							// The Act32 setting names the employee PSD column, which may carry a
							// table prefix.
							if (isPaAct32 && employeeExtendedStateInformationField == null)
							{
								using (SqlConnection act32Conn = GreatPlains.GetSqlConnection(serverName, database, userName, password))
									employeeExtendedStateInformationField = Act32Utils.GetValueFromAct32Hash("EEPSDField", act32Conn);
								if (employeeExtendedStateInformationField != null && employeeExtendedStateInformationField.Contains("."))
								{
									// With a prefix, only the part after the first dot is kept:
									// X.Y becomes Y, and Y is then read as a column name.
									employeeExtendedStateInformationField = employeeExtendedStateInformationField.Split('.')[1];
								}
							}
							if (employeeExtendedStateInformationField != null)
							{
								// The value is read by column name, so the name must be one of the
								// columns this query selected.
								row["ePSDCode"] = reader.GetString(employeeExtendedStateInformationField);
							}
							// A failed add is logged as a duplicate employee with its ID and
							// company, then the loop continues.
							try { mds.EmployeeInfoTable.AddRow(row); }
							catch (Exception exception)
							{
								IntegrationErrors.Add("Error adding employee info. Error: " + exception.Message);
								Logger.WriteToLog(exception, "Employee duplicate [" + row["EmployeeID"].ToString() + ", " + row["CompanyID"].ToString() + "]");
							}
						}
				}
			}
			catch (Exception exception)
			{
				// Any query or reader failure ends here and stops processing of the remaining
				// employees.
				IntegrationErrors.Add("There was a error reading from the SQL table UPR00100 (UPR_Employee_MSTR).  Error: " + exception.Message);
			}
		}

		/// <summary>
		/// Finds employees matching every configured grouping and records their IDs in
		/// ContracteEducationalEmployees. Unlike the other fill methods, it catches nothing, so
		/// failures reach the caller.
		/// </summary>
		private void FillContractedEducationalEmployees()
		{
			// With no groupings configured, no query runs and the list keeps its contents.
			if (EducationalEmployeeGroupingAndValues.Count > 0)
			{
				string departmentKey = "Department";
				string locationKey = "Location";
				string classKey = "Class";
				// Each grouping name maps to an employee master column. A name outside these three
				// makes the lookup below throw.
				System.Collections.Generic.Dictionary<string, string> fieldMap = new System.Collections.Generic.Dictionary<string, string>();
				fieldMap.Add(departmentKey, "DEPRTMNT");
				fieldMap.Add(classKey, "EMPLCLAS");
				fieldMap.Add(locationKey, "LOCATNID");

				// Each grouping adds an IN clause, and the groupings are joined by AND. Department
				// A and B with Class C gives: where 1 = 1 and [DEPRTMNT] in (@Value0,@Value1) and
				// [EMPLCLAS] in (@Value2).
				string filter = "where 1 = 1";
				List<string> filterValues = new List<string>();
				foreach (string key in EducationalEmployeeGroupingAndValues.Keys)
				{
					// Only the mapped column names are put into the SQL text. The values are bound
					// as numbered parameters.
					filter += string.Format(" and [{0}] in (", fieldMap[key]);
					foreach (string value in EducationalEmployeeGroupingAndValues[key])
					{
						filter += string.Format("@Value{0},", filterValues.Count);
						filterValues.Add(value);
					}
					// This removes the trailing comma left after the last parameter before the
					// clause is closed.
					filter = filter.Substring(0, filter.Length - 1);
					filter += ")";
				}

				string command = "SELECT EMPLOYID FROM UPR00100 " + filter;
				using (SqlConnection cnn = GreatPlains.GetSqlConnection(serverName, database, userName, password))
				using (SqlCommand cmd = new SqlCommand(command, cnn))
				{
					// A null value is bound as an empty string.
					for (int i = 0; i < filterValues.Count; i++) cmd.Parameters.AddWithValue("@Value" + i, filterValues[i] ?? string.Empty);
					// IDs are appended. An ID found again by a later call is added a second time.
					using (SqlUtils2.GSSqlDataReader2 rdr = (SqlUtils2.GSSqlDataReader2)cmd.ExecuteReader())
						while (rdr.Read()) ContracteEducationalEmployees.Add(rdr.GetString("EMPLOYID"));
				}
			}
		}

		/// <summary>
		/// Fulfils unemployment wage data.
		/// </summary>
		/// <param name="state">The state whose information is being fulfilled.</param>
		/// <param name="outOfStateWages">Whether just out of state wages are to be fulfilled or not.</param>
		/// <param name="isMonthly">Whether this is a monthly SUTA (or quarterly is the assumption).</param>
		/// <param name="needsEmployeeYtdUnemploymentWages">Whether employee year to date suta wages are needed.</param>
		private void FillEmployeeUnemploymentInfo(string state, bool outOfStateWages, bool isMonthly, bool needsEmployeeYtdUnemploymentWages)
		{
			// Find any negative wages to correct.

			Dictionary<string, decimal> negativeWagesPerState = new Dictionary<string, decimal>();

			// Each row covers one employee in one SUTA state. Money is rounded to cents, and weeks
			// and hours are divided by 100, so a stored 1300 comes back as 13.
			string command = "select EMPID, SUTASTATE, ROUND(MONTHWAGES, 2) AS MONTHWAGES, ROUND(MONTHTAXABLE, 2) AS MONTHTAXABLE, ROUND(MONTHSUTA, 2) AS MONTHSUTA, ROUND(YEARWAGES, 2) AS YEARWAGES, ROUND(YEARTAXABLE, 2) AS YEARTAXABLE, WEEKSWORKED / 100 AS WEEKSWORKED, HOURSWORKED / 100 AS HOURSWORKED, SUTARATE from GSSUTACAPTURE where STARTDATE = @RepStartDate and ENDDATE = @RepEndDate AND SUTASTATE = @State";

			if (outOfStateWages && (state != null))
			{
				// For out-of-state wages, all other states are combined per employee. STATECOUNT
				// counts the rows combined, and MAX picks one state name.
				command = "select EMPID, MAX(SUTASTATE) as SUTASTATE, COUNT(SUTASTATE) as STATECOUNT, sum(ROUND(MONTHWAGES, 2)) AS MONTHWAGES, sum(ROUND(MONTHTAXABLE, 2)) AS MONTHTAXABLE, sum(ROUND(MONTHSUTA, 2)) AS MONTHSUTA, sum(ROUND(YEARWAGES, 2)) AS YEARWAGES, sum(ROUND(YEARTAXABLE, 2)) AS YEARTAXABLE from GSSUTACAPTURE where STARTDATE = @RepStartDate and ENDDATE = @RepEndDate and SUTASTATE != @State group by EMPID";
			}
			try
			{
				using (SqlConnection conn = GreatPlains.GetSqlConnection(serverName, database, userName, password))
				using (SqlCommand cmd = new SqlCommand(command, conn))
				{
					cmd.CommandTimeout = COMMANDTIMEOUT;
					cmd.Parameters.AddWithValue("@RepStartDate", reportingPeriodBeginDate);
					cmd.Parameters.AddWithValue("@RepEndDate", reportingPeriodEndDate);
					// Both query forms use @State, for equality and for exclusion respectively.
					cmd.Parameters.AddWithValue("@State", state);
					cmd.CommandText = command;
					using (GSSqlDataReader2 reader = (GSSqlDataReader2)cmd.ExecuteReader())
						while (reader.Read())
						{
							DataRow row = mds.EmployeeSutaInfo.NewRow();

							CompanyEmployeeStateKey key = new CompanyEmployeeStateKey();
							key.CompanyID = companyID;
							key.EmployeeID = reader.GetString("EMPID");
							// Out-of-state rows are kept only for employees who already have an
							// in-state row for the filing state.
							if (outOfStateWages)
							{
								key.State = state;
								if (!companyEmployeeStateUnemploymentRows.ContainsKey(key)) continue;
							}
							// The key then takes the row's own state, so out-of-state rows are
							// stored under a different key from the in-state row.
							key.State = reader.GetString("SUTASTATE").ToUpper();
							// When wages span more than one other state, the state is reported as
							// MU.
							if (outOfStateWages && (reader.GetInt("STATECOUNT") > 1)) key.State = "MU";
							CompanyEmployeeKey otherKey = new CompanyEmployeeKey(key.CompanyID, key.EmployeeID);

							row["CompanyID"] = key.CompanyID;
							string employeeID = key.EmployeeID;
							string sutaState = key.State;
							row["EmployeeID"] = employeeID;
							row["State"] = sutaState;
							decimal monthWages = reader.GetDecimal("MONTHWAGES");
							decimal monthTaxable = reader.GetDecimal("MONTHTAXABLE");
							// A negative wage is reported and replaced by zero, and it is also
							// added to a running total per state. For example, -50 and -25 in one
							// state give a logged total of -75.
							if (monthWages < 0M)
							{
								IntegrationErrors.Add(string.Format("Employee ({0}) has a negative wage amount of {1} for SUTA state {2} and will have this amount zeroed out.", employeeID, monthWages.ToString("c"), sutaState));
								if (negativeWagesPerState.ContainsKey(sutaState))
								{
									negativeWagesPerState[sutaState] = negativeWagesPerState[sutaState] + monthWages;
								}
								else
								{
									negativeWagesPerState.Add(sutaState, monthWages);
								}
								monthWages = 0M; //Convert negative to 0
							}
							// Negative taxable wages are zeroed and reported, but they are not
							// added to the per-state total.
							if (monthTaxable < 0M)
							{
								IntegrationErrors.Add(string.Format("Employee ({0}) has a negative taxable wage amount of {1} for SUTA state {2} and will have this amount zeroed out.", employeeID, monthTaxable.ToString("c"), sutaState));
								monthTaxable = 0M; //Convert negative to 0
							}
							// Monthly filings fill the Period columns and quarterly filings fill
							// the Quarterly ones. Excess is wages minus taxable: 12000 minus 7000
							// gives 5000.
							if (isMonthly)
							{
								row["PeriodSutaWages"] = monthWages;
								row["PeriodTaxableWages"] = monthTaxable;
								row["PeriodSutaExcessWages"] = monthWages - monthTaxable;
							}
							else
							{
								row["QuarterlySutaWages"] = monthWages;
								row["QuarterlyTaxableWages"] = monthTaxable;
								row["QuarterlySutaExcessWages"] = monthWages - monthTaxable;
							}
							// The YTD figures go through the same zeroing as the period figures.
							if (needsEmployeeYtdUnemploymentWages)
							{
								decimal yearWages = reader.GetDecimal("YEARWAGES");
								decimal yearTaxable = reader.GetDecimal("YEARTAXABLE");
								if (yearWages < 0M)
								{
									IntegrationErrors.Add(string.Format("Employee ({0}) has an annual negative wage amount of {1} for SUTA state {2} and will have this amount zeroed out.", employeeID, yearWages.ToString("c"), sutaState));
									yearWages = 0M; //Convert negative to 0
								}
								if (yearTaxable < 0M)
								{
									IntegrationErrors.Add(string.Format("Employee ({0}) has an annual negative taxable wage amount of {1} for SUTA state {2} and will have this amount zeroed out.", employeeID, yearTaxable.ToString("c"), sutaState));
									yearTaxable = 0M; //Convert negative to 0
								}
								row["AnnualSutaWages"] = yearWages;
								row["AnnualTaxableWages"] = yearTaxable;
								row["AnnualSutaExcessWages"] = yearWages - yearTaxable;
							}
							// State-specific extras, hours and weeks are only filled on the
							// in-state pass.
							if (!outOfStateWages)
							{
								switch (key.State)
								{
									case "WY":
										// An employee not loaded by FillEmployeeInfo gets no
										// class code.
										if (workersCompClassCodes.ContainsKey(otherKey)) row["WCClassCode"] = workersCompClassCodes[otherKey];
										break;
									// Educational wages are recorded for FL. They are the period
									// wages for contracted educational employees and zero for
									// anyone else.
									case "FL": //for education activity
										DataRow otherRow = mds.EmployeeStateOtherInfo.NewRow();
										if (companyEmployeeStateOtherInfoRows.ContainsKey(key))
										{
											otherRow = companyEmployeeStateOtherInfoRows[key];
										}
										else
										{
											otherRow["CompanyID"] = companyID;
											otherRow["EmployeeID"] = employeeID;
											otherRow["State"] = sutaState;
										}
										if (ContracteEducationalEmployees.Contains(employeeID))
										{
											// Wages have already been zeroed if negative. Here
											// they are rounded to cents.
											decimal QEW = Math.Round(monthWages, 2);
											otherRow["QuarterlyEducationalWages"] = QEW;
										}
										else
										{
											otherRow["QuarterlyEducationalWages"] = 0M;
										}
										// The row goes to AddandCombine. A failure is recorded and
										// the SUTA row is still added.
										try { mds.EmployeeStateOtherInfo.AddandCombine(otherRow); }
										catch (Exception e)
										{
											IntegrationErrors.Add("Could not add FL Educational Contractor info for ee: " + employeeID + ". More info: " + e.Message);
										}
										break;
									default:
										break;
								}
								// All three worked-on-12th flags start false. FillWorkedOn12th
								// sets them to true later.
								row["WeeksWorked"] = reader.GetInt("WEEKSWORKED");
								row["HoursWorked"] = reader.GetInt("HOURSWORKED");
								row["WorkedOn12th1"] = false;
								row["WorkedOn12th2"] = false;
								row["WorkedOn12th3"] = false;
							}
							try
							{
								// The key is added to the dictionary first. A repeated key throws,
								// so the row never reaches the table and the failure is recorded.
								companyEmployeeStateUnemploymentRows.Add(key, row);
								mds.EmployeeSutaInfo.AddRow(row);
							}
							catch (Exception exception)
							{
								IntegrationErrors.Add("Error adding SUTA wages for employee (" + row["EmployeeID"].ToString() + ", " + companyID + ") Error: " + exception.Message);
							}
						}
					// One summary line per state gives the total of the negative wages zeroed in
					// this pass.
					foreach (string sutaState in negativeWagesPerState.Keys)
					{
						IntegrationErrors.Add(string.Format("Total NEGATIVE WAGES for {0} - {1}", sutaState, negativeWagesPerState[sutaState].ToString("c")));
					}
				}
			}
			catch (Exception exception)
			{
				IntegrationErrors.Add("Unexpected error while retrieving EmployeeSutaInfo from Dynamics GP.  Error: " + exception.Message);
				Logger.WriteToLog("Error Getting Suta Info", exception);
			}
		}

		/// <summary>
		/// Calculates and then fills in the quarterly totals for unemployment taxes.
		/// </summary>
		/// <param name="state">The state whose information is being calculated and filled for.</param>
		/// <param name="isMonthly">Is used to determine whether monthly or quarterly sums are needed.</param>
		/// <param name="needsEmployeeYtdUnemploymentWages">Whether employee year to date suta wages are needed.</param>
		private void FillEmployeeUnemploymentTotals(string state, bool isMonthly, bool needsEmployeeYtdUnemploymentWages)
		{
			// This aggregates one state, counting only rows with positive period and year wages.
			// Weeks and hours are summed before the division by 100.
			string command = "select SUTASTATE, sum(ROUND(MONTHWAGES, 2)) AS MONTHWAGES, sum(ROUND(MONTHTAXABLE, 2)) AS MONTHTAXABLE, sum(ROUND(YEARWAGES, 2)) AS YEARWAGES, sum(ROUND(YEARTAXABLE, 2)) AS YEARTAXABLE, sum(WEEKSWORKED) / 100 AS WEEKSWORKED, sum(HOURSWORKED) / 100 AS HOURSWORKED from GSSUTACAPTURE where STARTDATE = @RepStartDate and ENDDATE = @RepEndDate and MONTHWAGES > 0 and YEARWAGES > 0 and SUTASTATE = @State group by SUTASTATE";
			try
			{
				using (SqlConnection conn = GreatPlains.GetSqlConnection(serverName, database, userName, password))
				using (SqlCommand cmd = new SqlCommand(command, conn))
				{
					cmd.CommandTimeout = COMMANDTIMEOUT;
					cmd.Parameters.AddWithValue("@RepStartDate", reportingPeriodBeginDate);
					cmd.Parameters.AddWithValue("@RepEndDate", reportingPeriodEndDate);
					cmd.Parameters.AddWithValue("@State", state);
					cmd.CommandText = command;
					using (GSSqlDataReader2 reader = (GSSqlDataReader2)cmd.ExecuteReader())
						while (reader.Read())
						{
							// The grouped query returns at most one row, because SUTASTATE is
							// fixed by @State.
							decimal wages = reader.GetDecimal("MONTHWAGES");
							decimal taxable = reader.GetDecimal("MONTHTAXABLE");

							DataRow totalRow = mds.Totals.NewRow();
							totalRow["CompanyID"] = companyID;
							totalRow["State"] = state;
							// Total names match the per-employee column names, so the same reader
							// can consume either form.
							totalRow["TotalName"] = isMonthly ? "PeriodSutaWages" : "QuarterlySutaWages";
							totalRow["TotalValue"] = wages;
							mds.Totals.Rows.Add(totalRow);
							totalRow = mds.Totals.NewRow();
							totalRow["CompanyID"] = companyID;
							totalRow["State"] = state;
							totalRow["TotalName"] = isMonthly ? "PeriodTaxableWages" : "QuarterlyTaxableWages";
							totalRow["TotalValue"] = taxable;
							mds.Totals.Rows.Add(totalRow);
							totalRow = mds.Totals.NewRow();
							totalRow["CompanyID"] = companyID;
							totalRow["State"] = state;
							totalRow["TotalName"] = isMonthly ? "PeriodSutaExcessWages" : "QuarterlySutaExcessWages";
							// Excess is computed from the summed figures. Negative rows were
							// already excluded by the WHERE clause.
							totalRow["TotalValue"] = wages - taxable;
							mds.Totals.Rows.Add(totalRow);
							if (needsEmployeeYtdUnemploymentWages)
							{
								decimal yearWages = reader.GetDecimal("YEARWAGES");
								decimal yearTaxable = reader.GetDecimal("YEARTAXABLE");

								totalRow = mds.Totals.NewRow();
								totalRow["CompanyID"] = companyID;
								totalRow["State"] = state;
								totalRow["TotalName"] = "AnnualSutaWages";
								totalRow["TotalValue"] = yearWages;
								mds.Totals.Rows.Add(totalRow);
								totalRow = mds.Totals.NewRow();
								totalRow["CompanyID"] = companyID;
								totalRow["State"] = state;
								totalRow["TotalName"] = "AnnualTaxableWages";
								totalRow["TotalValue"] = yearTaxable;
								mds.Totals.Rows.Add(totalRow);
								totalRow = mds.Totals.NewRow();
								totalRow["CompanyID"] = companyID;
								totalRow["State"] = state;
								totalRow["TotalName"] = "AnnualSutaExcessWages";
								totalRow["TotalValue"] = yearWages - yearTaxable;
								mds.Totals.Rows.Add(totalRow);
							}
							totalRow = mds.Totals.NewRow();
							totalRow["CompanyID"] = companyID;
							totalRow["State"] = state;
							totalRow["TotalName"] = "HoursWorked";
							// The hours and weeks totals are added whether or not YTD figures were
							// requested.
							totalRow["TotalValue"] = reader.GetDecimal("HOURSWORKED");
							mds.Totals.Rows.Add(totalRow);
							totalRow = mds.Totals.NewRow();
							totalRow["CompanyID"] = companyID;
							totalRow["State"] = state;
							totalRow["TotalName"] = "WeeksWorked";
							totalRow["TotalValue"] = reader.GetDecimal("WEEKSWORKED");
							mds.Totals.Rows.Add(totalRow);
						}
				}
			}
			catch (Exception exception)
			{
				IntegrationErrors.Add("Unexpected error while retrieving EmployeeSutaInfo Totals from Dynamics GP.  Error: " + exception.Message);
				Logger.WriteToLog("Error Getting Suta Info", exception);
			}
		}

		/// <summary>
		/// Fills employee withholding information.
		/// </summary>
		/// <param name="state">The state whose information is being fulfilled.</param>
		/// <param name="isMonthly">Whether this is a monthly wage fill or a quarterly one.</param>
		/// <param name="needsEmployeeYtdWithholdingWages">Whether to do the expensive task of getting ytd withholding wages</param>
		private void FillEmployeeWithholdingWages(string state, bool isMonthly, bool needsEmployeeYtdWithholdingWages)
		{
			// The withholding table has one column per month. A period starting in month 4 reads
			// STXBLWGS_4 and MTDWAGES_4.
			string monthly1 = string.Format("round(STXBLWGS_{0}, 2) as MonthlyStateWages", reportingPeriodBeginDate.Month);
			string monthly2 = string.Format("round(MTDWAGES_{0}, 2) as MonthlyStateTaxWithheld", reportingPeriodBeginDate.Month);
			string quarterly1 = "(";
			string quarterly2 = "(";

			// For months 4 to 6 this builds (round(STXBLWGS_4, 2) + round(STXBLWGS_5, 2) +
			// round(STXBLWGS_6, 2)) as QuarterlyStateWages, and the same for MTDWAGES.
			for (int i = reportingPeriodBeginDate.Month; i <= reportingPeriodEndDate.Month; i++)
			{
				quarterly1 += string.Format("round(STXBLWGS_{0}, 2){1}", i, i == reportingPeriodEndDate.Month ? ") as QuarterlyStateWages" : " + ");
				quarterly2 += string.Format("round(MTDWAGES_{0}, 2){1}", i, i == reportingPeriodEndDate.Month ? ") as QuarterlyStateTaxWithheld" : " + ");
			}
			string annual1 = "(";
			string annual2 = "(";
			// The year-to-date sum always starts at month 1 and runs to the end month, so an end
			// in month 6 adds months 1 to 6.
			for (int i = 1; i <= reportingPeriodEndDate.Month; i++)
			{
				annual1 += string.Format("round(STXBLWGS_{0}, 2){1}", i, i == reportingPeriodEndDate.Month ? ") as AnnualStateWages" : " + ");
				annual2 += string.Format("round(MTDWAGES_{0}, 2){1}", i, i == reportingPeriodEndDate.Month ? ") as AnnualStateTaxWithheld" : " + ");
			}
			string command = "select EMPLOYID, PAYROLCD as STATE";
			if (isMonthly)
				command += string.Format(",{0}, {1}", monthly1, monthly2);
			else
			{
				command += string.Format(",{0}, {1}", quarterly1, quarterly2);
			}
			if (needsEmployeeYtdWithholdingWages)
			{
				command += string.Format(",{0}, {1}", annual1, annual2);
			}
			// The year comes from the period begin date. Rows are limited to payroll record type 4
			// for the state's payroll code.
			command += " from UPR30301 where YEAR1 = @Year and PYRLRTYP = 4 and PAYROLCD = @State";
			try
			{
				using (SqlConnection conn = GreatPlains.GetSqlConnection(serverName, database, userName, password))
				using (SqlCommand cmd = new SqlCommand(command, conn))
				{
					cmd.Parameters.AddWithValue("@State", state);
					cmd.Parameters.AddWithValue("@Year", reportingPeriodBeginDate.Year);
					using (GSSqlDataReader2 reader = (GSSqlDataReader2)cmd.ExecuteReader())
						while (reader.Read())
						{
							CompanyEmployeeStateKey key = new CompanyEmployeeStateKey();
							key.CompanyID = companyID;
							key.EmployeeID = reader.GetString("EMPLOYID");
							key.State = state;
							DataRow row = mds.EmployeeStateW2.NewRow();
							// An existing row for the same employee and state is updated in place.
							// Only a new row is added to the table and the dictionary.
							bool isNewRow = true;
							if (companyEmployeeStateWithholdingRows.ContainsKey(key))
							{
								row = companyEmployeeStateWithholdingRows[key];
								isNewRow = false;
							}
							else
							{
								row["CompanyID"] = key.CompanyID;
								row["EmployeeID"] = key.EmployeeID;
								row["State"] = key.State;
							}
							if (isMonthly)
							{
								row["PeriodStateWages"] = reader.GetDecimal("MonthlyStateWages");
								row["PeriodStateTaxWithheld"] = reader.GetDecimal("MonthlyStateTaxWithheld");
							}
							else
							{
								row["QuarterlyStateWages"] = reader.GetDecimal("QuarterlyStateWages");
								row["QuarterlyStateTaxWithheld"] = reader.GetDecimal("QuarterlyStateTaxWithheld");
							}
							if (needsEmployeeYtdWithholdingWages)
							{
								row["AnnualStateWages"] = reader.GetDecimal("AnnualStateWages");
								row["AnnualStateTaxWithheld"] = reader.GetDecimal("AnnualStateTaxWithheld");
							}
							try
							{
								// A failure here is recorded. The already updated values in an
								// existing row are not rolled back.
								if (isNewRow)
								{
									companyEmployeeStateWithholdingRows.Add(key, row);
									mds.EmployeeStateW2.Rows.Add(row);
								}
							}
							catch (Exception exception)
							{
								IntegrationErrors.Add("Error adding Employee State W2 info. Error: " + exception.Message);
							}
						}
				}
			}
			catch (Exception exception)
			{
				IntegrationErrors.Add("Unexpected error getting data from UPR30301.  Error: " + exception.Message);
			}
		}

		/// <summary>
		/// Fill Employee Withholdings Totals.
		/// </summary>
		/// <param name="state">State to fill.</param>
		/// <param name="isMonthly">Whether or not to get Monthly or Quarterly data.</param>
		/// <param name="needsEmployeeYtdWithholdingWages">Whether to do the expensive task of getting ytd withholding wages</param>
		private void FillEmployeeWithholdingTotals(string state, bool isMonthly, bool needsEmployeeYtdWithholdingWages)
		{
			// This uses the same per-month column scheme as FillEmployeeWithholdingWages, wrapped
			// in sum so every employee adds up into one row.
			string monthly1 = string.Format("sum(round(STXBLWGS_{0}, 2)) as MonthlyStateWages", reportingPeriodBeginDate.Month);
			string monthly2 = string.Format("sum(round(MTDWAGES_{0}, 2)) as MonthlyStateTaxWithheld", reportingPeriodBeginDate.Month);
			// For months 4 to 6 this builds sum(round(STXBLWGS_4, 2) + round(STXBLWGS_5, 2) +
			// round(STXBLWGS_6, 2)) as QuarterlyStateWages.
			string quarterly1 = "sum(";
			string quarterly2 = "sum(";
			for (int i = reportingPeriodBeginDate.Month; i <= reportingPeriodEndDate.Month; i++)
			{
				quarterly1 += string.Format("round(STXBLWGS_{0}, 2){1}", i, i == reportingPeriodEndDate.Month ? ") as QuarterlyStateWages" : " + ");
				quarterly2 += string.Format("round(MTDWAGES_{0}, 2){1}", i, i == reportingPeriodEndDate.Month ? ") as QuarterlyStateTaxWithheld" : " + ");
			}
			string annual1 = "sum(";
			string annual2 = "sum(";
			// Annual sums run from month 1 to the end month, as in the per-employee form.
			for (int i = 1; i <= reportingPeriodEndDate.Month; i++)
			{
				annual1 += string.Format("round(STXBLWGS_{0}, 2){1}", i, i == reportingPeriodEndDate.Month ? ") as AnnualStateWages" : " + ");
				annual2 += string.Format("round(MTDWAGES_{0}, 2){1}", i, i == reportingPeriodEndDate.Month ? ") as AnnualStateTaxWithheld" : " + ");
			}
			string command = "select ";
			if (isMonthly)
				command += string.Format("{0}, {1}", monthly1, monthly2);
			else
			{
				command += string.Format("{0}, {1}", quarterly1, quarterly2);
			}
			if (needsEmployeeYtdWithholdingWages)
			{
				command += string.Format(",{0}, {1}", annual1, annual2);
			}
			command += " from UPR30301 where YEAR1 = @Year and PYRLRTYP = 4 and PAYROLCD = @State";
			try
			{
				using (SqlConnection conn = GreatPlains.GetSqlConnection(serverName, database, userName, password))
				using (SqlCommand cmd = new SqlCommand(command, conn))
				{
					cmd.CommandTimeout = COMMANDTIMEOUT;
					cmd.Parameters.AddWithValue("@Year", reportingPeriodBeginDate.Year);
					cmd.Parameters.AddWithValue("@State", state);
					cmd.CommandText = command;
					using (GSSqlDataReader2 reader = (GSSqlDataReader2)cmd.ExecuteReader())
						while (reader.Read())
						{
							// Only the period columns selected by the query are read, so the
							// isMonthly tests must agree with the ones that built the SQL.
							decimal stateWages = reader.GetDecimal(isMonthly ? "MonthlyStateWages" : "QuarterlyStateWages");
							decimal stateWithholdingWages = reader.GetDecimal(isMonthly ? "MonthlyStateTaxWithheld" : "QuarterlyStateTaxWithheld");

							DataRow row = mds.Totals.NewRow();
							row["CompanyID"] = companyID;
							row["State"] = state;
							// Monthly filings use the Period names and quarterly filings use the
							// Quarterly names, matching the per-employee columns.
							row["TotalName"] = isMonthly ? "PeriodStateWages" : "QuarterlyStateWages";
							row["TotalValue"] = stateWages;
							mds.Totals.Rows.Add(row);

							row = mds.Totals.NewRow();
							row["CompanyID"] = companyID;
							row["State"] = state;
							row["TotalName"] = isMonthly ? "PeriodStateTaxWithheld" : "QuarterlyStateTaxWithheld";
							row["TotalValue"] = stateWithholdingWages;
							mds.Totals.Rows.Add(row);
							if (needsEmployeeYtdWithholdingWages)
							{
								decimal annualStateWages = reader.GetDecimal("AnnualStateWages");
								decimal annualStateWithholdingWages = reader.GetDecimal("AnnualStateTaxWithheld");

								row = mds.Totals.NewRow();
								row["CompanyID"] = companyID;
								row["State"] = state;
								row["TotalName"] = "AnnualStateWages";
								row["TotalValue"] = annualStateWages;
								mds.Totals.Rows.Add(row);
								row = mds.Totals.NewRow();
								row["CompanyID"] = companyID;
								row["State"] = state;
								row["TotalName"] = "AnnualStateTaxWithheld";
								row["TotalValue"] = annualStateWithholdingWages;
								mds.Totals.Rows.Add(row);
							}
						}
				}
			}
			catch (Exception exception)
			{
				IntegrationErrors.Add("Unexpected error while retrieving EmployeeSutaInfo Totals from Dynamics GP.  Error: " + exception.Message);
				Logger.WriteToLog("Error Getting Suta Info", exception);
			}
		}

		/// <summary>
		/// Marks which employees were on a pay run covering the 12th of each month of the period,
		/// either as flags on existing SUTA rows or, with totalsOnly, as three counts added to
		/// Totals.
		/// </summary>
		private void FillWorkedOn12th(string state, bool totalsOnly)
		{
			// The three 12th dates come from the month of the period begin date and the two months
			// after it.
			Syvetix.DynamicsGpIntegration.WorkedOn12thDates wt12Dates = new DynamicsGpIntegration.WorkedOn12thDates(reportingPeriodBeginDate);
			Syvetix.DynamicsGpIntegration.WorkedOn12thTotals wt12Totals = new DynamicsGpIntegration.WorkedOn12thTotals();
			// Pay runs that overlap the period are grouped by check date, taking the earliest
			// begin and latest end across their rows.
			string command = "select CHEKDATE, MIN(TRXBEGDT) as TRXBEGDT, MAX(TRXENDDT) as TRXENDDT from UPR30300 where TRXENDDT > @RepStartDate and TRXBEGDT < @RepEndDate and SUTASTAT = @State group by CHEKDATE";
			try
			{
				using (SqlConnection conn = GreatPlains.GetSqlConnection(serverName, database, userName, password))
				using (SqlCommand cmd = new SqlCommand(command, conn))
				{
					cmd.CommandTimeout = COMMANDTIMEOUT;
					cmd.Parameters.AddWithValue("@RepStartDate", reportingPeriodBeginDate);
					cmd.Parameters.AddWithValue("@RepEndDate", reportingPeriodEndDate);
					cmd.Parameters.AddWithValue("@State", state);
					Dictionary<DateTime, Syvetix.DynamicsGpIntegration.PayRunDates> payRuns = new Dictionary<DateTime, DynamicsGpIntegration.PayRunDates>();
					using (GSSqlDataReader2 reader = (GSSqlDataReader2)cmd.ExecuteReader())
						while (reader.Read())
						{
							Syvetix.DynamicsGpIntegration.PayRunDates runDates = new DynamicsGpIntegration.PayRunDates(reader.GetDateTime("CHEKDATE"), reader.GetDateTime("TRXBEGDT"), reader.GetDateTime("TRXENDDT"));
							// Only runs whose range covers at least one of the three 12th dates
							// are kept.
							if (runDates.PayRunIncludes(wt12Dates.FirstMonth12thDate) || runDates.PayRunIncludes(wt12Dates.SecondMonth12thDate) || runDates.PayRunIncludes(wt12Dates.ThirdMonth12thDate))
							{
								// Grouping by CHEKDATE gives one row per check date, so this Add
								// cannot see the same key twice.
								payRuns.Add(runDates.CheckDate, runDates);
							}
						}
					// The second query reuses the command and its bound parameters to list each
					// employee paid on each check date.
					cmd.CommandText = "select distinct CHEKDATE, EMPLOYID from UPR30300 where TRXENDDT > @RepStartDate and TRXBEGDT < @RepEndDate and SUTASTAT = @State order by CHEKDATE";
					using (GSSqlDataReader2 reader = (GSSqlDataReader2)cmd.ExecuteReader())
						while (reader.Read())
						{
							DateTime checkDate = reader.GetDateTime("CHEKDATE");
							if (payRuns.ContainsKey(checkDate))
							{
								Syvetix.DynamicsGpIntegration.PayRunDates thePayRun = payRuns[checkDate];
								// Totals count distinct check date and employee pairs whose run
								// covers each 12th.
								if (totalsOnly)
								{
									if (thePayRun.PayRunIncludes(wt12Dates.FirstMonth12thDate))
									{
										wt12Totals.WorkedOn12th1 += 1;
									}
									if (thePayRun.PayRunIncludes(wt12Dates.SecondMonth12thDate))
									{
										wt12Totals.WorkedOn12th2 += 1;
									}
									if (thePayRun.PayRunIncludes(wt12Dates.ThirdMonth12thDate))
									{
										wt12Totals.WorkedOn12th3 += 1;
									}
								}
								else
								{
									CompanyEmployeeStateKey key = new CompanyEmployeeStateKey();
									key.CompanyID = companyID;
									key.EmployeeID = reader.GetString("EMPLOYID");
									key.State = state;
									// Flags are only set on SUTA rows that already exist for this
									// state. Employees without one are passed over.
									if (companyEmployeeStateUnemploymentRows.ContainsKey(key))
									{
										if (thePayRun.PayRunIncludes(wt12Dates.FirstMonth12thDate))
										{
											companyEmployeeStateUnemploymentRows[key]["WorkedOn12th1"] = true;
										}
										if (thePayRun.PayRunIncludes(wt12Dates.SecondMonth12thDate))
										{
											companyEmployeeStateUnemploymentRows[key]["WorkedOn12th2"] = true;
										}
										if (thePayRun.PayRunIncludes(wt12Dates.ThirdMonth12thDate))
										{
											companyEmployeeStateUnemploymentRows[key]["WorkedOn12th3"] = true;
										}
									}
								}
							}
						}
					// Three total rows are written, named WorkedOn12th1 to WorkedOn12th3, even
					// when every count is zero.
					if (totalsOnly)
					{
						for (int i = 1; i < 4; i++)
						{
							DataRow row = mds.Totals.NewRow();
							row["CompanyID"] = companyID;
							row["State"] = state;
							row["TotalName"] = "WorkedOn12th" + i;
							row["TotalValue"] = wt12Totals.WorkedOn12th(i);
							mds.Totals.Rows.Add(row);
						}
					}
				}
			}
			catch (Exception exception)
			{
				IntegrationErrors.Add("Unexpected error while retrieving Worked on 12th info from Dynamics GP.  Error: " + exception.Message);
				Logger.WriteToLog("Error Getting Worked on 12th Info", exception);
			}
		}

		/// <summary>
		/// Removes unneeded employees from the mds.
		/// </summary>
		/// <param name="needsEmployeeUnemploymentWages">Whether employee suta wages are need or not.</param>
		/// <param name="needsEmployeeWithholdingWages">Whether employee withholding wages are needed or not.</param>
		/// <param name="isNewHire">Whether or not this is NewHire. NewHire is handled differently in dynamics</param>
		/// <param name="needsEmployeeFederalAnnualWithholdingWages">Whether employee annual withholding wages are needed or not (Federal).</param>
		/// <param name="needsEmployeeStateAnnualWithholdingWages">Whether employee annual withholding wages are needed or not (State).</param>
		private void RemoveUnneededEmployees(bool needsEmployeeUnemploymentWages, bool needsEmployeeWithholdingWages, bool isNewHire, bool needsEmployeeFederalAnnualWithholdingWages, bool needsEmployeeStateAnnualWithholdingWages)
		{
			// For new hires, only employees hired or rehired within the period stay.
			if (isNewHire)
			{
				for (int i = 0; i < mds.EmployeeInfoTable.Rows.Count; i++)
				{
					DataRow employeeMasterRow = mds.EmployeeInfoTable.Rows[i];

					DateTime hireDate = DateTime.MinValue;
					DateTime rehireDate = DateTime.MinValue;

					if (employeeMasterRow["HireDate"] != null && employeeMasterRow["HireDate"] != DBNull.Value)
					{
						string hireDateString = employeeMasterRow["HireDate"].ToString();
						// The stored value is turned into text and parsed again. If parsing fails,
						// the date stays at DateTime.MinValue, which is outside any period, so the
						// row is removed.
						DateTime.TryParse(hireDateString, out hireDate);
					}

					if (employeeMasterRow["RehireDate"] != null && employeeMasterRow["RehireDate"] != DBNull.Value)
					{
						string rehireDateString = employeeMasterRow["RehireDate"].ToString();
						DateTime.TryParse(rehireDateString, out rehireDate);
					}
					// && binds tighter than ||, so the row stays when either the hire date or the
					// rehire date lies in the inclusive period.
					if (reportingPeriodBeginDate <= hireDate && hireDate <= reportingPeriodEndDate || reportingPeriodBeginDate <= rehireDate && rehireDate <= reportingPeriodEndDate)
					{
						//Do nothing
					}
					else
					{
						mds.EmployeeInfoTable.Rows.Remove(employeeMasterRow);
						// Removing a row shifts the next row into index i. Stepping back makes the
						// loop look at that index again.
						i--;
					}
				}
			}
			else
			{
				// The union of employees that have rows in the dictionaries for the requested
				// data. Contains uses the key's value equality.
				List<CompanyEmployeeKey> employeesToKeep = new List<CompanyEmployeeKey>();

				if (needsEmployeeUnemploymentWages)
					foreach (CompanyEmployeeStateKey key in companyEmployeeStateUnemploymentRows.Keys)
					{
						CompanyEmployeeKey otherKey = new CompanyEmployeeKey(key.CompanyID, key.EmployeeID);
						if (!employeesToKeep.Contains(otherKey)) employeesToKeep.Add(otherKey);
					}
				if (needsEmployeeWithholdingWages)
					foreach (CompanyEmployeeStateKey key in companyEmployeeStateWithholdingRows.Keys)
					{
						CompanyEmployeeKey otherKey = new CompanyEmployeeKey(key.CompanyID, key.EmployeeID);
						if (!employeesToKeep.Contains(otherKey)) employeesToKeep.Add(otherKey);
					}
				if (needsEmployeeFederalAnnualWithholdingWages)
				{
					foreach (CompanyEmployeeKey key in companyEmployeeFederalAnnualWithholdingRows.Keys)
						if (!employeesToKeep.Contains(key)) employeesToKeep.Add(key);
				}
				if (needsEmployeeStateAnnualWithholdingWages)
				{
					foreach (CompanyEmployeeStateKey key in companyEmployeeStateAnnualWithholdingRows.Keys)
					{
						CompanyEmployeeKey otherKey = new CompanyEmployeeKey(key.CompanyID, key.EmployeeID);
						if (!employeesToKeep.Contains(otherKey)) employeesToKeep.Add(otherKey);
					}
				}

				// An employee not in the list is removed. When no data flag is set the list is
				// empty, so every employee row is removed.
				for (int i = 0; i < mds.EmployeeInfoTable.Rows.Count; i++)
				{
					DataRow employeeMasterRow = mds.EmployeeInfoTable.Rows[i];

					CompanyEmployeeKey key = new CompanyEmployeeKey(employeeMasterRow["CompanyID"].ToString(), employeeMasterRow["EmployeeID"].ToString());

					if (!employeesToKeep.Contains(key))
					{
						mds.EmployeeInfoTable.Rows.Remove(employeeMasterRow);
						i--;
					}
				}
			}
		}

		/// <summary>
		/// Fill the pay type info from the general payroll file.
		/// </summary>
		private void FillPayTypeInfo()
		{
			// Both collections are replaced, which also marks pay types as loaded for
			// FillEmployeeInfo.
			payCodes = new List<string>();
			payTypes = new Dictionary<PayTypeKey, PayType>();

			string command = @"SELECT PT.EMPLOYID, PT.PAYRCORD, INACTIVE, PAYTYPE, BSPAYRCD, PAYRTAMT, PAYPEROD, SBJTSUTA FROM UPR00400 PT";

			try
			{
				using (SqlConnection conn = GreatPlains.GetSqlConnection(serverName, database, userName, password))
				using (SqlCommand sqlCommand = new SqlCommand(command, conn))
				using (GSSqlDataReader2 reader = (GSSqlDataReader2)sqlCommand.ExecuteReader())
					while (reader.Read())
					{
						try
						{
							//Table has salary, variable salary, hourly, bonus, commission, piece rate, tips, expense reimbursement.  We only care about the first three.
							PayType type = new PayType(reader.GetByte("SBJTSUTA") == 1, reader.GetDecimal("PAYRTAMT"), reader.GetShort("PAYTYPE"), reader.GetShort("PAYPEROD"));
							PayTypeKey key = new PayTypeKey(companyID, reader.GetString("EMPLOYID"), reader.GetString("PAYRCORD"));
							// Only pay types 1 to 3 contribute codes to payCodes, but every row,
							// whatever its type, is stored in payTypes.
							if ((type.PayTypeID == 1 || type.PayTypeID == 2 || type.PayTypeID == 3) && !payCodes.Contains(key.PayCode)) payCodes.Add(key.PayCode);
							// A repeated company, employee and code key throws here. The inner
							// catch records it and reading goes on.
							payTypes.Add(key, type);
						}
						catch (Exception exception)
						{
							IntegrationErrors.Add("Error loading PayType.  Error: " + exception.Message);
						}
					}
			}
			catch (Exception exception)
			{
				IntegrationErrors.Add("Unexpected error getting data from UPR00400 (PayTypes).  Error: " + exception.Message);
			}
		}

		/// <summary>
		/// Splits the zip code into a string array of 2 pieces (the zip and the zip extension).
		/// </summary>
		/// <param name="zip">The zip and zip extension in one string.</param>
		/// <returns>A string array of 2 pieces (zip and zip extension).</returns>
		private string[] SplitZip(string zip)
		{
			// The zip is reduced to digits, then split 5 and up to 4. 12345-6789 gives 12345 and
			// 6789. Thirteen digits keep only the first four extension digits. Four or fewer
			// digits give the number with no extension.
			zip = GetNumericChars(zip);

			string[] result = new string[2];
			result[1] = string.Empty;
			if (zip.Length > 5) result[0] = zip.Substring(0, 5);
			else result[0] = zip;
			if (zip.Length > 5)
			{
				result[1] = zip.Substring(5);
				if (result[1].Length > 4) result[1] = result[1].Substring(0, 4);
			}
			return result;
		}

		/// <summary>
		/// Splits the phone into a phone number and phone extension as an array.
		/// </summary>
		/// <param name="phone">The phone number to split.</param>
		/// <returns>The phone number separated from the phone extension in a 2 element string array</returns>
		private string[] SplitPhone(string phone)
		{
			// The phone is reduced to digits. With more than ten digits, the first ten form the
			// number and the rest the extension, and all-zero parts become empty. Ten or fewer
			// digits stay whole, zeros included.
			phone = GetNumericChars(phone);

			string[] result = new string[2];
			result[1] = string.Empty;
			if (phone.Length > 10)
			{
				result[0] = phone.Substring(0, 10);
				if (result[0] == "0000000000")
				{
					result[0] = "";
				}
				result[1] = phone.Substring(10);
				if (result[1] == "0000")
				{
					result[1] = "";
				}
			}
			else result[0] = phone;
			return result;
		}

		#endregion

		#region Utilities

		/// <summary>
		/// Builds a new string from the digits in order, so 12-34 gives 1234 and an input without
		/// digits gives an empty string.
		/// </summary>
		private string GetNumericChars(string val)
		{
			string numericChars = string.Empty;
			for (int i = 0; i < val.Length; i++)
				if (char.IsDigit(val[i]))
					numericChars += val[i].ToString();
			return numericChars;
		}

		/// <summary>
		/// Keeps only the letters, in their original order.
		/// </summary>
		private string GetAlphaChars(string val)
		{
			string alphaChars = string.Empty;
			for (int i = 0; i < val.Length; i++)
				if (char.IsLetter(val[i]))
					alphaChars += val[i].ToString();
			return alphaChars;
		}

		/// <summary>
		/// Keeps the letters and digits in order and drops everything else.
		/// </summary>
		private string GetAlphaNumericChars(string val)
		{
			string alphaChars = string.Empty;
			for (int i = 0; i < val.Length; i++)
				if (char.IsLetterOrDigit(val[i]))
					alphaChars += val[i].ToString();
			return alphaChars;
		}

		#endregion

		#region Helper Classes

		/// <summary>
		/// The check date and the period covered by a pay run.
		/// </summary>
		public class PayRunDates : IEquatable<PayRunDates>
		{
			public PayRunDates(DateTime checkDate, DateTime payRunBeginDate, DateTime payRunEndDate)
			{
				CheckDate = checkDate;
				PayRunBeginDate = payRunBeginDate;
				PayRunEndDate = payRunEndDate;
			}

			public DateTime CheckDate { get; set; }
			public DateTime PayRunBeginDate { get; set; }
			public DateTime PayRunEndDate { get; set; }

			/// <summary>
			/// Both ends are inclusive, so a run ending on the 12th still counts as covering it.
			/// </summary>
			public bool PayRunIncludes(DateTime date)
			{
				return PayRunBeginDate <= date && date <= PayRunEndDate;
			}

			public override string ToString()
			{
				return string.Format("C:{0} B:{1} E:{2}", CheckDate.ToShortDateString(), PayRunBeginDate.ToShortDateString(), PayRunEndDate.ToShortDateString());
			}

			public override int GetHashCode()
			{
				// The hash comes from the short-date text. Equal instances always give equal text,
				// while instances differing only in time of day share a hash and are told apart by
				// Equals.
				return ToString().GetHashCode();
			}

			public override bool Equals(object obj)
			{
				if (obj is PayRunDates) return Equals((PayRunDates)obj);
				return false;
			}

			public bool Equals(PayRunDates other)
			{
				return other.CheckDate == CheckDate && other.PayRunBeginDate == PayRunBeginDate && other.PayRunEndDate == PayRunEndDate;
			}
		}

		/// <summary>
		/// The 12th of each month of a quarter, moved off the weekend.
		/// </summary>
		public class WorkedOn12thDates
		{
			/// <summary>
			/// Only the year and month of the argument are used, so any day in the first month
			/// gives the same three dates.
			/// </summary>
			public WorkedOn12thDates(DateTime quarterBeginDate)
			{
				FirstMonth12thDate = new DateTime(quarterBeginDate.Year, quarterBeginDate.Month, 12);
				// A 12th on a Saturday moves back to Friday the 11th. A 12th on a Sunday moves
				// forward to Monday the 13th. After the Saturday move the date is Friday, so the
				// Sunday check does not apply to it.
				if (FirstMonth12thDate.DayOfWeek == DayOfWeek.Saturday) FirstMonth12thDate = FirstMonth12thDate.AddDays(-1);
				if (FirstMonth12thDate.DayOfWeek == DayOfWeek.Sunday) FirstMonth12thDate = FirstMonth12thDate.AddDays(1);

				// AddMonths moves to the next month for the second date and again for the third,
				// crossing a year end when needed.
				quarterBeginDate = quarterBeginDate.AddMonths(1);
				SecondMonth12thDate = new DateTime(quarterBeginDate.Year, quarterBeginDate.Month, 12);
				if (SecondMonth12thDate.DayOfWeek == DayOfWeek.Saturday) SecondMonth12thDate = SecondMonth12thDate.AddDays(-1);
				if (SecondMonth12thDate.DayOfWeek == DayOfWeek.Sunday) SecondMonth12thDate = SecondMonth12thDate.AddDays(1);

				quarterBeginDate = quarterBeginDate.AddMonths(1);
				ThirdMonth12thDate = new DateTime(quarterBeginDate.Year, quarterBeginDate.Month, 12);
				if (ThirdMonth12thDate.DayOfWeek == DayOfWeek.Saturday) ThirdMonth12thDate = ThirdMonth12thDate.AddDays(-1);
				if (ThirdMonth12thDate.DayOfWeek == DayOfWeek.Sunday) ThirdMonth12thDate = ThirdMonth12thDate.AddDays(1);
			}

			public DateTime FirstMonth12thDate { get; private set; }
			public DateTime SecondMonth12thDate { get; private set; }
			public DateTime ThirdMonth12thDate { get; private set; }
		}

		/// <summary>
		/// Counts of employees working on the 12th of each month of a quarter.
		/// </summary>
		public class WorkedOn12thTotals
		{
			/// <summary>
			/// Index 0 to 2 holds the counts for the first to third month of the period.
			/// </summary>
			private int[] workedOn12th = new int[3];

			public WorkedOn12thTotals()
			{
				workedOn12th[0] = 0;
				workedOn12th[1] = 0;
				workedOn12th[2] = 0;
			}

			public int WorkedOn12th1
			{
				get { return workedOn12th[0]; }
				set { workedOn12th[0] = value; }
			}

			public int WorkedOn12th2
			{
				get { return workedOn12th[1]; }
				set { workedOn12th[1] = value; }
			}

			public int WorkedOn12th3
			{
				get { return workedOn12th[2]; }
				set { workedOn12th[2] = value; }
			}

			/// <summary>
			/// Month is 1 to 3 and maps to array index month minus 1. Any other value throws.
			/// </summary>
			public int WorkedOn12th(int month)
			{
				return workedOn12th[month - 1];
			}
		}

		/// <summary>
		/// A value-equality key for company and employee, so separately built keys match in
		/// dictionaries and List.Contains.
		/// </summary>
		public class CompanyEmployeeKey : IEquatable<CompanyEmployeeKey>
		{
			public CompanyEmployeeKey()
			{
			}

			public CompanyEmployeeKey(string companyID, string employeeID)
			{
				CompanyID = companyID;
				EmployeeID = employeeID;
			}

			public string CompanyID { get; set; }
			public string EmployeeID { get; set; }

			public override string ToString()
			{
				return string.Format("C:{0} E:{1}", CompanyID, EmployeeID);
			}

			public override int GetHashCode()
			{
				// The hash comes from the formatted text, so two keys with equal fields always
				// share a hash.
				return ToString().GetHashCode();
			}

			public override bool Equals(object obj)
			{
				if (obj is CompanyEmployeeKey) return Equals((CompanyEmployeeKey)obj);
				return false;
			}

			public bool Equals(CompanyEmployeeKey other)
			{
				return CompanyID == other.CompanyID && EmployeeID == other.EmployeeID;
			}
		}

		/// <summary>
		/// The properties are set after construction. A key must not be changed once it has been
		/// added to a dictionary, or it can no longer be found.
		/// </summary>
		public class CompanyEmployeeStateKey : IEquatable<CompanyEmployeeStateKey>
		{
			public CompanyEmployeeStateKey()
			{
			}

			public string CompanyID { get; set; }
			public string EmployeeID { get; set; }
			public string State { get; set; }

			public override string ToString()
			{
				return string.Format("C:{0} E:{1} S:{2}", CompanyID, EmployeeID, State);
			}

			public override int GetHashCode()
			{
				return ToString().GetHashCode();
			}

			public override bool Equals(object obj)
			{
				if (obj is CompanyEmployeeStateKey) return Equals((CompanyEmployeeStateKey)obj);
				return false;
			}

			public bool Equals(CompanyEmployeeStateKey other)
			{
				// Equality needs the company, employee and state to all match. Key states are
				// upper-cased in the SUTA pass, so comparing them is case-sensitive.
				return CompanyID == other.CompanyID && EmployeeID == other.EmployeeID && State == other.State;
			}
		}

		/// <summary>
		/// Holds one pay record's settings as read from UPR00400, with integer codes that the two
		/// properties below cast to GreatPlains enums.
		/// </summary>
		public class PayType
		{
			public bool SubjectToSuta { get; set; }
			public decimal PayRate { get; set; }
			public int PayTypeID { get; set; }
			public int PayUnitPeriod { get; set; }

			public PayType(bool subjectToSuta, decimal payRate, int payTypeID, int payUnitPeriod)
			{
				SubjectToSuta = subjectToSuta;
				PayRate = payRate;
				PayTypeID = payTypeID;
				PayUnitPeriod = payUnitPeriod;
			}

			public GreatPlains.Frequency UnitPeriod
			{
				get { return (GreatPlains.Frequency)PayUnitPeriod; }
			}

			public GreatPlains.PayType Type
			{
				get { return (GreatPlains.PayType)PayTypeID; }
			}

			public override string ToString()
			{
				// Gives the type and period names, then the rate as currency, then the SUTA marker
				// when SubjectToSuta is set.
				return Type.ToString() + " " + UnitPeriod.ToString() + " (" + PayRate.ToString("c") + ")" + (SubjectToSuta ? " [Subject To Suta]" : "");
			}
		}

		/// <summary>
		/// A value-equality key for one pay record code of one employee in one company.
		/// </summary>
		public class PayTypeKey : IEquatable<PayTypeKey>
		{
			public string EmployeeID { get; set; }
			public string CompanyID { get; set; }
			public string PayCode { get; set; }

			public PayTypeKey(string companyID, string employeeID, string payCode)
			{
				CompanyID = companyID;
				EmployeeID = employeeID;
				PayCode = payCode;
			}

			public override int GetHashCode()
			{
				// The three parts are joined without a separator before hashing. Keys whose parts
				// shift between fields can share a hash, but Equals still compares each field on
				// its own.
				return (CompanyID + EmployeeID + PayCode).GetHashCode();
			}

			public override bool Equals(object other)
			{
				if (other is PayTypeKey) return Equals((PayTypeKey)other);
				return false;
			}

			public override string ToString()
			{
				return CompanyID + ", " + EmployeeID + ", " + PayCode;
			}

			public bool Equals(PayTypeKey other)
			{
				return other.EmployeeID == EmployeeID && other.CompanyID == CompanyID && other.PayCode == PayCode;
			}
		}

		#endregion
	}
}
