/*
 * Loads Great Plains work locations into the MDS worksite table and, when the CES option is set,
 * also builds Current Employment Statistics rows. It also decides whether a 1099 row meets
 * reporting minimums. FillMultiWorkSiteInfo reads the EIN from mds.CompanyInfoTable. On one
 * connection it then optionally copies prior-month wage sums into existing workSiteHis entries,
 * then reads each location and writes MDS rows. Failures during the location read are logged to
 * IntegrationErrors instead of being thrown. Include1099Row sums form boxes through AddItem and
 * compares the sums with fixed thresholds per form type.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Xml.Serialization;
using Syvetix.GSUtils;

namespace Syvetix
{
	/// <summary>
	/// Distribution for Great Plans (Dynamics GP)
	/// </summary>
	public partial class GreatPlainsIntegration : IIntegration
	{
		#region MWW

		private void FillMultiWorkSiteInfo()
		{
			string ein="";
			// Assumes at least one CompanyInfoTable row matches companyID; with none, indexing
			// element 0 throws before any connection is opened.
			DataRow[] GPInfoRows = mds.CompanyInfoTable.Select( "CompanyID = " + SqlUtils.SqlPrep(companyID));
			ein = GPInfoRows[0]["EIN"].ToString();

			string companyName = GPInfoRows[0]["CompanyName"].ToString().Replace("<", "").Replace(">", "").Replace("+", "").Replace("-", "").Replace("/", "").Replace("*", "").Replace("^", "");

			//SY00600 holds Multiple Worksite Info
			using(SqlConnection dbcon=GreatPlains.GetSqlConnection(sqlserver, companyID, userid, password))
			{
				// The same command object serves both queries; only CommandText is swapped, and
				// the parameters are added after the first query has run.
				SqlCommand cmd = new SqlCommand("", dbcon);
				// Wages come from the month before ReportingDate; a January reporting date selects
				// MTDWAGES_12 with YEAR1 set to the previous year.
				DateTime rd=ReportingDate.AddMonths(-1);

                cmd.CommandText = "SELECT LOCATNID, SUM(MTDWAGES_" + rd.Month + ") AS AMOUNT FROM UPR30301 HIST INNER JOIN UPR00100 EMP ON EMP.EMPLOYID = HIST.EMPLOYID WHERE YEAR1 = "+rd.Year+" AND PYRLRTYP = 1 GROUP BY EMP.LOCATNID";
				// The wage query only runs for CES; otherwise its CommandText is simply
				// overwritten below.
				if (BoolInfo("chkCES"))
				{
					using (GSSqlDataReader myReader = (GSSqlDataReader)cmd.ExecuteReader())
					{
						while (myReader.Read())
						{
							string locatnid=myReader.GetString("LOCATNID");
							// Only locations already present in workSiteHis receive the amount; no
							// new entry is created for other locations.
							if (workSiteHis.ContainsKey(locatnid))
							{
								workSiteHis[locatnid].PreviousMonthsEarnings = myReader.GetDecimal("AMOUNT");
							}
						}
					}
				}

				// The join to UPR00100 keeps only locations with at least one employee, and GROUP
				// BY collapses those employees to one row per location. With chkEEO the EEO join
				// is INNER and employees must have a check in the range, so locations lacking an
				// EEO record drop out; otherwise the LEFT join keeps them.
				cmd.CommandText = "SELECT LOC.LOCATNID, LOC.LOCATNNM, LOC.ADDRESS1, LOC.ADDRESS2, LOC.ADDRESS3, LOC.CITY, LOC.STATE, LOC.ZIPCODE, LOC.COUNTRY, EEO.UNITNUMBER, EEO.FIRSTTIMEINDICATOR, LOC.PHONE1 as PHONE, LOC.COUNTY FROM SY00600 LOC INNER JOIN UPR00100 EMP ON EMP.LOCATNID = LOC.LOCATNID" + (BoolInfo("chkEEO") ? " INNER" : " LEFT") + " JOIN GSEEOLOCATIONS EEO ON EEO.LOCATIONID = LOC.LOCATNID WHERE LOC.CMPANYID = " + gpcompanyid + (BoolInfo("chkEEO") ? " AND EMP.EMPLOYID IN (SELECT EMPLOYID FROM UPR30300 WHERE CHEKDATE >= @RangeBegin AND CHEKDATE <= @RangeEnd)" : "") + " GROUP BY LOC.CMPANYID, LOC.LOCATNID, LOC.LOCATNNM, LOC.ADDRESS1, LOC.ADDRESS2, LOC.ADDRESS3, LOC.CITY, LOC.STATE, LOC.ZIPCODE, LOC.COUNTRY, EEO.UNITNUMBER, EEO.FIRSTTIMEINDICATOR, LOC.PHONE1, LOC.COUNTY";
				// Both parameters are always added, although the SQL only references them when
				// chkEEO is set; the range values are passed as strings.
				cmd.Parameters.AddWithValue("@RangeBegin", Convert.ToString(otherinfo["RangeBegin"]));
				cmd.Parameters.AddWithValue("@RangeEnd", Convert.ToString(otherinfo["RangeEnd"]));
				// Logged as a notice in the same error list before the read starts.
				IntegrationErrors.Add("MultiWorksite Info is being loaded in the MDS.");
				
				// An exception here ends the loop; rows added before the failure stay in the MDS.
				try
				{
					using (GSSqlDataReader myReader = (GSSqlDataReader)cmd.ExecuteReader())
					{
						while (myReader.Read())
						{
							// Each location is written once per CompanyInfoTable row, with that
							// row's CompanyID but always the EEIN taken from the first matching
							// row.
							foreach (DataRow companyInfoRow in mds.CompanyInfoTable.Rows)
							{
								DataRow newRow = mds.CompanyWorksiteInfo.NewRow();

								newRow["CompanyID"]=companyInfoRow["CompanyID"];

								string locatnid=myReader.GetString("LOCATNID");
								newRow["WorksiteID"] = locatnid;
								newRow["wEIN"]=ein;
								newRow["wCompanyName"]=myReader.GetString("LOCATNNM");
								newRow["wAddress"]=myReader.GetString("ADDRESS1");
								newRow["wAddress2"] = myReader.GetString("ADDRESS2");
								newRow["wAddress3"] = myReader.GetString("ADDRESS3");
								newRow["wCity"]=myReader.GetString("CITY");
								newRow["wState"]=myReader.GetString("STATE");

								// Dashes and spaces are removed first, so "12345-6789" becomes
								// "123456789", giving wZip "12345" and wZipExtension "6789";
								// "12345" fills wZip only.
								string zip=myReader.GetString("ZIPCODE").Replace("-", "").Replace(" ", "");
								// A missing state only produces a warning; the worksite row is
								// still added.
								if (myReader.GetString("STATE").Trim().Length == 0)
									IntegrationErrors.Add("For Worksite '" + locatnid + "' there is NO state in the location's address.  We cannot map employees state suta wages to this locations state.  This will cause the location to be missing from the BLS MWR.");
								if(zip.Length>5)
								{
									newRow["wZip"]=zip.Substring(0,5);
									newRow["wZipExtension"]=zip.Substring(5);
								}
								else
									newRow["wZip"]=zip;

								newRow["EEOUnitNumber"]=myReader.GetString("UNITNUMBER");
								newRow["EEOFirstTimeIndicator"]=myReader.GetString("FIRSTTIMEINDICATOR");
								newRow["wPhone"]=myReader.GetString("PHONE");
								newRow["wCounty"]=myReader.GetString("COUNTY");

								// A separate connection is opened for each location and company
								// row just to look up the PSD code under the key "WORKLOCPSD:"
								// plus the location ID.
								if(this.BoolInfo("chkMonthlyAct32") || this.BoolInfo("chkQuarterlyAct32") || BoolInfo("chkLocalW2"))
								{
									using(SqlConnection gpcon=Syvetix.GSUtils.GreatPlains.GetSqlConnection(sqlserver, companyID, userid, password))
									{
										newRow["wPSDCode"]=Act32Utils.GetValueFromAct32Hash("WORKLOCPSD:"+locatnid, gpcon);
									}
								}

								//WorkSiteHists Current Employment Statistics
								if (BoolInfo("chkCES"))
								{
									string s = myReader.GetString("LOCATNID");

									// CES rows exist only for locations with a workSiteHis entry;
									// CompanyID comes from this.companyID, not from the current
									// company info row.
									if (workSiteHis.ContainsKey(s))
									{
										WorkSiteHist wsh = workSiteHis[s];

										DataRow newrow_CES = mds.CompanyCurrentEmploymentStatisticsInfo.NewRow();

										newrow_CES["CompanyID"] = this.companyID;
										newrow_CES["WorksiteID"] = s;

										newrow_CES["FirmCode"] = this.otherinfo["FirmCode"].ToString();
										// The location ID doubles as the division code.
										newrow_CES["DivisionCode"] = s;

										newrow_CES["CESStartDate"] = wsh.StartDate;
										newrow_CES["CESEndDate"] = wsh.EndDate;
										// Commission dates are written only when a start date was
										// set; otherwise both columns keep their defaults.
										if (wsh.CommissionsStartDate > DateTime.MinValue)
										{
											newrow_CES["CESCommissionsStartDate"] = wsh.CommissionsStartDate;
											newrow_CES["CESCommissionsEndDate"] = wsh.CommissionsEndDate;
										}

										newrow_CES["AllEmployees"] = wsh.AllEmployees;
										newrow_CES["AllFemaleEmployees"] = wsh.AllFemaleEmployees;
										newrow_CES["AllEmployeesCommissions"] = wsh.AllEmployeesCommissions;
										newrow_CES["AllEmployeesHours"] = wsh.AllEmployeesHours;
										newrow_CES["AllEmployeesOvertimeHours"] = wsh.AllEmployeesOvertimeHours;
										newrow_CES["AllEmployeesPayroll"] = wsh.AllEmployeesPayroll;

										newrow_CES["PCNSEmployees"] = wsh.PCNSEmployees;
										newrow_CES["PCNSEmployeesCommissions"] = wsh.PCNSEmployeesCommissions;
										newrow_CES["PCNSEmployeesHours"] = wsh.PCNSEmployeesHours;
										newrow_CES["PCNSEmployeesOvertimeHours"] = wsh.PCNSEmployeesOvertimeHours;
										newrow_CES["PCNSEmployeesPayroll"] = wsh.PCNSEmployeesPayroll;

										// Rounds half away from zero to whole units, so 1234.50
										// becomes 1235 and -2.5 becomes -3.
										newrow_CES["PreviousMonthsEarnings"] = (int)Math.Round(wsh.PreviousMonthsEarnings,0, MidpointRounding.AwayFromZero);

										// A failed CES insert is logged, and the worksite row
										// below is still attempted.
										try
										{
											mds.CompanyCurrentEmploymentStatisticsInfo.AddRow(newrow_CES);
										}
										catch (Exception e)
										{
											IntegrationErrors.Add("Error adding current employee statistics info. Error: " + e.Message);
										}
									}
								}

								try
								{
									mds.CompanyWorksiteInfo.AddRow(newRow);
								}
								catch(Exception e)
								{
									IntegrationErrors.Add("Error adding company multi worksite info. Error: " + e.Message);
								}
							}
						}
					}
				}
				catch(Exception e)
				{
					IntegrationErrors.Add("There was an unexpected error while retriveiving from SQL table SY00600 (CompanyWorkSiteInfo) from Dynamics GP.  Error: " + e.Message);
				}
			}
		}

		#endregion

		/// <summary>
		/// Adds the parsed value of o to val and returns the new total. Because val is passed by
		/// ref, calls that ignore the return value still accumulate. DBNull and empty strings leave
		/// val unchanged, and non-numeric text makes decimal.Parse throw. Example: val 100 and o
		/// "25.50" give 125.50.
		/// </summary>
		private decimal AddItem(ref decimal val, object o)
		{
			if(o == System.DBNull.Value)
				return val;
			if(o.ToString() == String.Empty)
				return val;
			val += decimal.Parse(o.ToString());
			return val;
		}

		/// <summary>
		/// Determine whether the row passed should be included in the 1099 Form Data
		/// This function will determine whether the minimums defined by the IRS have 
		/// been met
		/// </summary>
		/// <param name="row">A row from the CompanyIndividual1099Info DataTable from the MDS</param>
		/// <returns>True if this row should be passed to GS 1099R</returns>
		bool Include1099Row(System.Data.DataRow row)
		{
            // When Ignore1099Minimums is set, every row is included without checking amounts.
            bool InclRow = true;
            if (!BoolInfo("Ignore1099Minimums"))
            {
                // From here a row is excluded unless some threshold is met; a Type other than
                // MISC, INT, DIV or PATR always stays excluded.
                InclRow = false;

                decimal SumAmounts = new decimal(0);
                decimal SumAmountsB = new decimal(0);
                decimal SumAmounts2 = new decimal(0);

                //1099-MISC
                switch (row["Type"].ToString())
                {
                    case "MISC":
                        //is there anything in boxes 1,3,6,7 that make the sum greater than 600?
                        SumAmounts = new decimal(0);
                        // Boxes 1, 3, 6 and 7 are tested as one total, so 400 plus 250 reaches 600
                        // and includes the row.
                        AddItem(ref SumAmounts, row["PaymentAmount1"]);
                        AddItem(ref SumAmounts, row["PaymentAmount3"]);
                        AddItem(ref SumAmounts, row["PaymentAmount6"]);
                        AddItem(ref SumAmounts, row["PaymentAmount7"]);
                        if (SumAmounts >= 600)
                            InclRow = true;

                        //is there anything in 8 or 2 greater than 10?
                        SumAmounts2 = new decimal(0);
                        // The test uses the combined total of boxes 8 and 2 with >=, so 6 plus 4
                        // qualifies.
                        SumAmounts2 = AddItem(ref SumAmounts2, row["PaymentAmount8"]);
                        SumAmounts2 = AddItem(ref SumAmounts2, row["PaymentAmount2"]);
                        if (SumAmounts2 >= 10)
                            InclRow = true;


                        SumAmountsB = new decimal(0);
                        // Any positive combined total across boxes 5, C and 4 includes the row.
                        SumAmountsB = AddItem(ref SumAmountsB, row["PaymentAmount5"]);
                        SumAmountsB = AddItem(ref SumAmountsB, row["PaymentAmountC"]);
                        SumAmountsB = AddItem(ref SumAmountsB, row["PaymentAmount4"]);
                        if (SumAmountsB > 0)
                            InclRow = true;

                        decimal SumAmounts9 = new decimal(0);
                        // Box 9 is checked on its own against 5000.
                        SumAmounts9 = AddItem(ref SumAmounts9, row["PaymentAmount9"]);
                        if (SumAmounts9 >= 5000)
                            InclRow = true;

                        break;

                    //1099-INT
                    case "INT":
                        //if boxes 1 or 3 either one is greater than 10 include
                        SumAmounts = new decimal(0);
                        // Boxes 1 and 3 are summed, so 6 and 4 reach 10 even though neither box
                        // does alone.
                        SumAmounts = AddItem(ref SumAmounts, row["PaymentAmount1"]);
                        SumAmounts = AddItem(ref SumAmounts, row["PaymentAmount3"]);
                        if (SumAmounts >= 10)
                            InclRow = true;

                        //box 4 not 0 include
                        SumAmountsB = new decimal(0);
                        // Boxes 6 and 4 are summed, so the row is included only if their total is
                        // above zero.
                        SumAmountsB = AddItem(ref SumAmountsB, row["PaymentAmount6"]);
                        SumAmountsB = AddItem(ref SumAmountsB, row["PaymentAmount4"]);
                        if (SumAmountsB > 0)
                            InclRow = true;
                        break;

                    //1099-DIV
                    case "DIV":
                        SumAmounts = new decimal(0);
                        // Seven dividend boxes are summed and compared with 10 as one total.
                        SumAmounts = AddItem(ref SumAmounts, row["PaymentAmount1"]);
                        SumAmounts = AddItem(ref SumAmounts, row["PaymentAmount2"]);
                        SumAmounts = AddItem(ref SumAmounts, row["PaymentAmount3"]);
                        SumAmounts = AddItem(ref SumAmounts, row["PaymentAmount6"]);
                        SumAmounts = AddItem(ref SumAmounts, row["PaymentAmount7"]);
                        SumAmounts = AddItem(ref SumAmounts, row["PaymentAmount8"]);
                        SumAmounts = AddItem(ref SumAmounts, row["PaymentAmount9"]);
                        if (SumAmounts >= 10)
                            InclRow = true;

                        //box A not 0 include
                        SumAmountsB = new decimal(0);
                        // A positive combined total of boxes A and C includes the row.
                        SumAmountsB = AddItem(ref SumAmountsB, row["PaymentAmountA"]);
                        SumAmountsB = AddItem(ref SumAmountsB, row["PaymentAmountC"]);
                        if (SumAmountsB > 0)
                            InclRow = true;

                        // SumAmounts is reset and reused for boxes D and E against the 600
                        // threshold.
                        SumAmounts = new decimal(0);
                        AddItem(ref SumAmounts, row["PaymentAmountD"]);
                        AddItem(ref SumAmounts, row["PaymentAmountE"]);
                        if (SumAmounts >= 600)
                            InclRow = true;

                        break;

                    case "PATR":
                        //if box 4 is not 0 include
                        SumAmountsB = new decimal(0);
                        // Any positive amount in box 4 includes the row.
                        SumAmountsB = AddItem(ref SumAmountsB, row["PaymentAmount4"]);
                        if (SumAmountsB > 0)
                            InclRow = true;

                        //if boxes 1 or 2 is greater than 10 include
                        SumAmounts = new decimal(0);
                        // Boxes 1 and 2 are summed, so 5 plus 5 qualifies.
                        SumAmounts = AddItem(ref SumAmounts, row["PaymentAmount1"]);
                        SumAmounts = AddItem(ref SumAmounts, row["PaymentAmount2"]);
                        if (SumAmounts >= 10)
                            InclRow = true;
                        break;
                }
            }
			return InclRow;
		}
	}
}
