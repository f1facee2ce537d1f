using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Data;
using Syvetix.GSUtils;
using System.Web.Services.Protocols;

namespace Syvetix
{
    public partial class GreatPlainsIntegration : IIntegration
    {
        /// <summary>
        /// Loads one EmployeeSutaInfo row per employee and SUTA state for the reporting period. A
        /// null state loads every state, and any failure is reported through IntegrationErrors and
        /// the log rather than thrown.
        /// </summary>
        private void FillEmployeeSutaInfo(ProgressBar prog, string state = null)
        {
            Hashtable hashtable = new Hashtable();
            // The period ends on ReportingDate and starts the day after it, moved back one month
            // when chkMonthlySuta is set and three months otherwise. For example, a ReportingDate
            // of 31 March gives a start of 1 January for the quarter, or 1 March for a month.
            DateTime startdate = ((!BoolInfo("chkMonthlySuta")) ? ReportingDate.AddDays(1.0).AddMonths(-3) : ReportingDate.AddDays(1.0).AddMonths(-1));
            // NonProfit returns before any query runs, so no SUTA rows are added and the capture
            // table is not rebuilt.
            if (BoolInfo("NonProfit")) return;
            string str = "SELECT EMPID, SUTASTATE, ROUND(MONTHWAGES, 2) AS MONTHWAGES, ROUND(MONTHTAXABLE, 2) AS MONTHTAXABLE, ROUND(MONTHSUTA, 2) AS MONTHSUTA,";
            str += " ROUND(YEARWAGES, 2) AS YEARWAGES, ROUND(YEARTAXABLE, 2) AS YEARTAXABLE,";
            // The worked weeks and hours are divided by 100 on the server, so the stored values
            // are read as hundredths.
            str += " WEEKSWORKED / 100 AS WEEKSWORKED, HOURSWORKED / 100 AS HOURSWORKED, SUTARATE";
            str += " FROM GSSUTACAPTURE";
            str = str + " WHERE ENDDATE = " + SqlUtils.SqlPrep(ReportingDate);
            str = str + " AND STARTDATE = " + SqlUtils.SqlPrep(startdate);
            // The state value is passed only as the @state parameter. Both the count query and the
            // row query use it, so it is bound once on the shared command.
            if (state != null) str = str + " AND SUTASTATE = @state";
            if (binaryStream)
            {
                // With binaryStream set, the capture query is replaced by a read from B3980108,
                // which also returns BSSI_Facility_ID for use as the company on each row.
                str = "SELECT EMPLOYID AS EMPID, BSSI_Facility_ID, SUTASTAT AS SUTASTATE, ROUND(MNTHSWGS, 2) AS MONTHWAGES, ROUND(MTDTXBWG, 2) AS MONTHTAXABLE, ROUND(SUTAMTDT, 2) AS MONTHSUTA";
                str += ", ROUND(YEARWAGS, 2) AS YEARWAGES, ROUND(YTDTXWGS, 2) AS YEARTAXABLE";
                str += ", WKSWRKD / 100 AS WEEKSWORKED, HOURSWKD / 100 AS HOURSWORKED, FUSUTXRT AS SUTARATE";
                str += " FROM B3980108 WHERE ENDDATE = " + SqlUtils.SqlPrep(ReportingDate) + " AND STRTDATE = " + SqlUtils.SqlPrep(startdate);
                if (state != null) str = str + " AND SUTASTAT = @state";
            }
            IntegrationErrors.Add("Employee Suta Information is being loaded in the MDS.");
            try
            {
                using (SqlConnection connection = Syvetix.GSUtils.GreatPlains.GetSqlConnection(sqlserver, companyID, userid, password))
                {
                    // The command starts with the count form of the query. The darwin branch
                    // reuses this command for its delete and insert, so it has to restore the
                    // count text before ExecuteScalar runs.
                    SqlCommand sqlCommand = new SqlCommand(SqlUtils.GetCountSql(str), connection);
                    sqlCommand.CommandTimeout = COMMANDTIMEOUT;
                    if (state != null)
                        sqlCommand.Parameters.AddWithValue("@state", state);
                    if (darwin)
                    {
                        // The capture table is rebuilt for the period by deleting the old rows
                        // first. In quarterly mode every row with this ENDDATE is removed whatever
                        // its start date. In monthly mode only the rows with the matching
                        // STARTDATE are removed.
                        sqlCommand.CommandText = "DELETE FROM GSSUTACAPTURE WHERE ENDDATE = " + SqlUtils.SqlPrep(ReportingDate);
                        if (BoolInfo("chkMonthlySuta"))
                            sqlCommand.CommandText = sqlCommand.CommandText + " AND STARTDATE = " + SqlUtils.SqlPrep(startdate);
                        sqlCommand.ExecuteNonQuery();
                        DateTime nextday = ReportingDate.AddDays(1.0);
                        string str2 = "INSERT INTO GSSUTACAPTURE SELECT EMPLOYID as EMPID, MAX(SOCSCNUM) as SSN, SUTASTAT,";
                        // UseTotalPay picks which pay column feeds MONTHWAGES and YEARWAGES. The
                        // taxable wages always come from TXBLWAGS.
                        if (this.otherinfo["UseTotalPay"].ToString().ToLower() == "true")
                        {
                            str2 += " ROUND(SUM(TOTALPAY), 2) as MONTHWAGES, ROUND(SUM(TXBLWAGS), 2) as MONTHTAXABLE, 0 as MONTHSUTA,";
                        }
                        else
                        {
                            str2 += " ROUND(SUM(GRWGPRN), 2) as MONTHWAGES, ROUND(SUM(TXBLWAGS), 2) as MONTHTAXABLE, 0 as MONTHSUTA,";
                        }
                        if (this.otherinfo["UseTotalPay"].ToString().ToLower() == "true")
                        {
                            // The year-to-date figures come from correlated subqueries over the
                            // whole calendar year of ReportingDate up to the end of the period,
                            // not just the check dates inside the period.
                            str2 = str2 + " (SELECT ROUND(SUM(TOTALPAY), 2) FROM TW80507 WHERE PYRLRTYP = 1 AND EMPLOYID = TW.EMPLOYID AND SUTASTAT = TW.SUTASTAT AND YEAR1 = " + ReportingDate.Year + " AND CHEKDATE < " + SqlUtils.SqlPrep(nextday) + ") as YEARWAGES,";
                        }
                        else
                        {
                            str2 = str2 + " (SELECT ROUND(SUM(GRWGPRN), 2) FROM TW80507 WHERE PYRLRTYP = 1 AND EMPLOYID = TW.EMPLOYID AND SUTASTAT = TW.SUTASTAT AND YEAR1 = " + ReportingDate.Year + " AND CHEKDATE < " + SqlUtils.SqlPrep(nextday) + ") as YEARWAGES,";
                        }
                        str2 = str2 + " (SELECT ROUND(SUM(TXBLWAGS), 2) FROM TW80507 WHERE PYRLRTYP = 1 AND EMPLOYID = TW.EMPLOYID AND SUTASTAT = TW.SUTASTAT AND YEAR1 = " + ReportingDate.Year.ToString() + " AND CHEKDATE < " + SqlUtils.SqlPrep(nextday) + ") as YEARTAXABLE,";
                        str2 += " SUM(WKSWRKD) as WEEKSWORKED, SUM(HOURSWKD) as HOURSWORKED,";
                        // FUSUWLMT is multiplied by 1000000 here, so it matches the scaled storage
                        // that SUTARATE is divided back out of further down.
                        str2 += " MAX(FUSUTXRT) as SUTARATE, MAX(FUSUWLMT) * 1000000 as WAGELIMIT,";
                        str2 = str2 + " " + SqlUtils.SqlPrep(startdate) + " as STARTDATE, " + SqlUtils.SqlPrep(ReportingDate) + " as ENDDATE, getdate() as RANDATE";
                        str2 += " FROM TW80507 TW";
                        str2 += " WHERE PYRLRTYP = 1";
                        // Rows with a blank SUTA state are left out, so every captured row groups
                        // under a real state.
                        str2 += " AND SUTASTAT <> ''";
                        str2 = str2 + " AND CHEKDATE >= " + SqlUtils.SqlPrep(startdate);
                        // The upper bound is the day after ReportingDate and is exclusive, so
                        // checks dated on ReportingDate are included.
                        str2 = str2 + " AND CHEKDATE < " + SqlUtils.SqlPrep(nextday);
                        str2 += " GROUP BY EMPLOYID, SUTASTAT";
                        Logger.WriteToLog("Darwin SQL for GSSUTACAPTURE: " + str2);
                        sqlCommand.CommandText = str2;
                        sqlCommand.ExecuteNonQuery();
                        // This puts the count query back after the insert, so the progress maximum
                        // reflects the rebuilt table.
                        sqlCommand.CommandText = SqlUtils.GetCountSql(str);
                    }
                    Dictionary<string, decimal> dictionary = new Dictionary<string, decimal>();
                    prog.Value = 0;
                    // The count gives the number of rows the reader will return. Rows skipped by
                    // the jurisdiction filter never advance the bar, so the bar may not reach its
                    // maximum.
                    prog.Maximum = Convert.ToInt32(sqlCommand.ExecuteScalar());
                    sqlCommand.CommandText = str;
                    using (GSSqlDataReader gSSqlDataReader = (GSSqlDataReader)sqlCommand.ExecuteReader())
                    {
                        while (gSSqlDataReader.Read())
                        {
                            DataRow dataRow = ((DataTable)this.mds.EmployeeSutaInfo).NewRow();
                            dataRow["CompanyID"] = (object)this.companyID;
                            // A non-empty facility ID replaces the company ID, which lets one
                            // database report under several companies.
                            if (this.binaryStream && gSSqlDataReader.GetString("BSSI_Facility_ID").Length > 0)
                                dataRow["CompanyID"] = (object)gSSqlDataReader.GetString("BSSI_Facility_ID");
                            string @string = gSSqlDataReader.GetString("EMPID");
                            string stateString = gSSqlDataReader.GetString("SUTASTATE");
                            if (BoolInfo("FromDeadlineCalendar"))
                            {
                                string value = "US-" + stateString;
                                // When the run starts from the deadline calendar, only the state
                                // matching the selected jurisdiction is kept. For example, "US-" +
                                // "TX" must equal "US-TX" for the row to stay.
                                if (value != this.otherinfo["Jurisdiction"].ToString())
                                    continue;
                            }
                            dataRow["EmployeeID"] = (object)@string;
                            dataRow["State"] = (object)stateString.ToUpper();
                            string key;
                            // This switch uses the state as read, while the row stores it in upper
                            // case, so lower-case codes skip the state-specific handling.
                            switch (key = stateString)
                            {
                                case "WY":
                                    dataRow["WCClassCode"] = this.wcclasscodes[(object)dataRow["EmployeeID"].ToString()];
                                    break;
                                case "NM":
                                    // New Mexico rows are only marked "Include" for employees
                                    // listed in workerscomp. The other rows keep their default
                                    // class code.
                                    if (this.workerscomp.Count > 0 && this.workerscomp.Contains((object)@string))
                                    {
                                        dataRow["WCClassCode"] = (object)"Include";
                                        break;
                                    }
                                    break;
                                case "MN":
                                case "IA":
                                case "IL":
                                    if (this.empReportingUnitNumbers.ContainsKey(@string))
                                    {
                                        Logger.WriteToLog(string.Format("Adding IA ReportingUnit (EE, Unit): ({0}, {1}", (object)@string, (object)this.empReportingUnitNumbers[@string]));
                                        dataRow["ReportingUnitNumber"] = (object)this.empReportingUnitNumbers[@string];
                                        break;
                                    }
                                    break;
                                case "PR":
                                    // Puerto Rico splits the employee's last name at the first
                                    // space or hyphen. For example, "Rivera-Lopez" gives a
                                    // paternal surname of "Rivera" and a maternal surname of
                                    // "Lopez". A name with no separator leaves both fields unset.
                                    DataRow row1 = ((DataTable)this.mds.EmployeeInfoTable).NewRow();
                                    row1["CompanyID"] = (object)this.companyID;
                                    row1["EmployeeID"] = (object)@string;
                                    // The existing employee row is updated if there is one.
                                    // Otherwise the new blank row is used, and its LastName is
                                    // empty.
                                    DataRow[] updateRows = this.mds.EmployeeInfoTable.GetUpdateRows(row1);
                                    if (updateRows.Length > 0)
                                        row1 = updateRows[0];
                                    string input = row1["LastName"].ToString().Trim();
                                    int length = input.IndexOfAny(new char[2]
                  {
                    ' ',
                    '-'
                                    });
                                    if (length > -1)
                                    {
                                        string str3 = input.Substring(length + 1);
                                        string str4 = input.Substring(0, length);
                                        row1["PaternalSurname"] = (object)str4;
                                        row1["MaternalSurname"] = (object)str3;
                                        this.mds.EmployeeInfoTable.UpdateRow(row1);
                                        break;
                                    }
                                    break;
                            }
                            // SUTARATE is stored scaled by 1000000, and by a further factor of 10
                            // from version 8 on. For example, 27000 gives 0.027, or 0.0027 on
                            // version 8.
                            decimal num = (decimal)gSSqlDataReader.GetInt("SUTARATE") / new Decimal(1000000);
                            if (this.ver.Major >= 8)
                                num /= new Decimal(10);
                            // Only the first positive rate seen for each state is kept in the
                            // dictionary.
                            if (num > new Decimal(0) && !dictionary.ContainsKey(stateString))
                                dictionary.Add(stateString, num);
                            decimal d1 = gSSqlDataReader.GetDecimal("MONTHWAGES");
                            decimal d2 = gSSqlDataReader.GetDecimal("MONTHTAXABLE");
                            // Negative period wages are reported, added to the state's negative
                            // total for the summary at the end, and then reported as zero.
                            // Negative taxable wages are reported and zeroed but are not added to
                            // that total.
                            if (d1 < new Decimal(0))
                            {
                                ArrayList integrationErrors = IntegrationErrors;
                                string[] strArray = new string[7]
                {
                  "Employee (",
                  (string) dataRow["EmployeeID"],
                  ") has a negative wage amount of ",
                  null,
                  null,
                  null,
                  null
                                };
                                decimal num2 = d1;
                                strArray[3] = num2.ToString("c");
                                strArray[4] = " for SUTA state ";
                                strArray[5] = (string)dataRow["State"];
                                strArray[6] = " and will have this amount zeroed out.";
                                string message = string.Concat(strArray);
                                integrationErrors.Add((object)message);
                                if (hashtable.Contains(dataRow["State"]))
                                {
                                    hashtable[(object)(string)dataRow["State"]] = (object)((Decimal)hashtable[(object)(string)dataRow["State"]] + d1);
                                }
                                else
                                {
                                    hashtable.Add((object)(string)dataRow["State"], (object)d1);
                                }
                                d1 = new Decimal(0);
                            }
                            if (d2 < new Decimal(0))
                            {
                                ArrayList integrationErrors = IntegrationErrors;
                                string[] strArray = new string[7]
                {
                  "Employee (",
                  (string) dataRow["EmployeeID"],
                  ") has a negative taxable wage amount of ",
                  null,
                  null,
                  null,
                  null
                                };
                                decimal num2 = d2;
                                strArray[3] = num2.ToString("c");
                                strArray[4] = " for SUTA state ";
                                strArray[5] = (string)dataRow["State"];
                                strArray[6] = " and will have this amount zeroed out.";
                                string message = string.Concat(strArray);
                                integrationErrors.Add((object)message);
                                d2 = new Decimal(0);
                            }
                            // Only one set of columns is filled, quarterly or period, depending on
                            // chkMonthlySuta. The excess is the wages minus the taxable wages
                            // after any negative amount has been zeroed. For example, 12000 - 7000
                            // = 5000.
                            if (!BoolInfo("chkMonthlySuta"))
                            {
                                dataRow["QuarterlySutaWages"] = (object)(this.BoolInfo("chkMonthlySuta") ? new Decimal(0) : d1);
                                dataRow["QuarterlyTaxableWages"] = (object)(this.BoolInfo("chkMonthlySuta") ? new Decimal(0) : d2);
                                dataRow["QuarterlySutaExcessWages"] = (object)(this.BoolInfo("chkMonthlySuta") ? new Decimal(0) : d1 - d2);
                            }
                            else
                            {
                                dataRow["PeriodSutaWages"] = (object)(!this.BoolInfo("chkMonthlySuta") ? new Decimal(0) : d1);
                                dataRow["PeriodTaxableWages"] = (object)(!this.BoolInfo("chkMonthlySuta") ? new Decimal(0) : d2);
                                dataRow["PeriodSutaExcessWages"] = (object)(!this.BoolInfo("chkMonthlySuta") ? new Decimal(0) : d1 - d2);
                            }
                            // Florida also records educational wages for listed contract
                            // educational employees, rounded to cents. Everyone else gets 0. A
                            // failure here is logged and does not stop the SUTA row from being
                            // added.
                            if (stateString == "FL")
                            {
                                DataRow row2 = ((DataTable)this.mds.EmployeeStateOtherInfo).NewRow();
                                row2["EmployeeID"] = (object)@string;
                                row2["State"] = (object)stateString;
                                row2["CompanyID"] = (object)this.companyID;
                                if (this.binaryStream && gSSqlDataReader.GetString("BSSI_Facility_ID").Length > 0)
                                    row2["CompanyID"] = (object)gSSqlDataReader.GetString("BSSI_Facility_ID");
                                DataRow[] updateRows = this.mds.EmployeeStateOtherInfo.GetUpdateRows(row2);
                                if (updateRows.Length > 0)
                                    row2 = updateRows[0];
                                if (this.ContracteEducationalEmployees.Contains(@string))
                                {
                                    decimal num2 = Math.Round(d1, 2);
                                    row2["QuarterlyEducationalWages"] = (object)num2;
                                }
                                else
                                {
                                    row2["QuarterlyEducationalWages"] = (object)new Decimal(0);
                                }
                                try
                                {
                                    this.mds.EmployeeStateOtherInfo.AddandCombine(row2);
                                }
                                catch (Exception ex)
                                {
                                    IntegrationErrors.Add((object)("Could not add FL Educational Contractor info for ee: " + @string + ". More info: " + ex.Message));
                                }
                            }
                            // d1 and d2 are reused for the annual figures. The quarterly or period
                            // values have already been written, so overwriting them here is safe.
                            d1 = gSSqlDataReader.GetDecimal("YEARWAGES");
                            d2 = gSSqlDataReader.GetDecimal("YEARTAXABLE");
                            if (d1 < new Decimal(0))
                            {
                                ArrayList integrationErrors = IntegrationErrors;
                                string[] strArray = new string[7]
                {
                  "Employee (",
                  (string) dataRow["EmployeeID"],
                  ") has an annual negative wage amount of ",
                  null,
                  null,
                  null,
                  null
                                };
                                decimal num2 = d1;
                                strArray[3] = num2.ToString("c");
                                strArray[4] = " for SUTA state ";
                                strArray[5] = (string)dataRow["State"];
                                strArray[6] = " and will have this amount zeroed out.";
                                string message = string.Concat(strArray);
                                integrationErrors.Add((object)message);
                                d1 = new Decimal(0);
                            }
                            if (d2 < new Decimal(0))
                            {
                                ArrayList integrationErrors = IntegrationErrors;
                                string[] strArray = new string[7]
                {
                  "Employee (",
                  (string) dataRow["EmployeeID"],
                  ") has an annual negative taxable wage amount of ",
                  null,
                  null,
                  null,
                  null
                                };
                                decimal num2 = d2;
                                strArray[3] = num2.ToString("c");
                                strArray[4] = " for SUTA state ";
                                strArray[5] = (string)dataRow["State"];
                                strArray[6] = " and will have this amount zeroed out.";
                                string message = string.Concat(strArray);
                                integrationErrors.Add((object)message);
                                d2 = new Decimal(0);
                            }
                            dataRow["AnnualSutaWages"] = (object)d1;
                            dataRow["AnnualTaxableWages"] = (object)d2;
                            dataRow["AnnualSutaExcessWages"] = (object)(d1 - d2);
                            dataRow["WeeksWorked"] = (object)gSSqlDataReader.GetInt("WEEKSWORKED");
                            dataRow["HoursWorked"] = (object)gSSqlDataReader.GetInt("HOURSWORKED");
                            // The worked-on-the-12th flags are always set to false here.
                            dataRow["WorkedOn12th1"] = (object)false;
                            dataRow["WorkedOn12th2"] = (object)false;
                            dataRow["WorkedOn12th3"] = (object)false;
                            // A row that fails to add is reported and skipped, and the load
                            // carries on with the next row.
                            try
                            {
                                this.mds.EmployeeSutaInfo.AddRow(dataRow);
                            }
                            catch (Exception ex)
                            {
                                ArrayList integrationErrors = IntegrationErrors;
                                string[] strArray = new string[6]
                {
                  "Error adding SUTA wages for employee (",
                  dataRow["EmployeeID"].ToString(),
                  ", ",
                  this.companyID,
                  ") Error: ",
                  null
                };
                                string str1 = ex.Message;
                                strArray[5] = str1;
                                string message = string.Concat(strArray);
                                integrationErrors.Add((object)message);
                            }
                            prog.Increment(1);
                        }
                    }
                    // The totals cover only negative period wages, not the annual amounts or
                    // taxable amounts.
                    foreach (string key in hashtable.Keys)
                        IntegrationErrors.Add((object)("Total NEGATIVE WAGES for " + key + " - " + ((Decimal) hashtable[(object)key]).ToString("c")));
                }
            }
            catch (Exception ex)
            {
                IntegrationErrors.Add((object)("Unexpected error while retrieving EmployeeSutaInfo from Dynamics GP.  Error: " + ex.Message));
                Logger.WriteToLog("Error Getting Suta Info", ex);
            }
        }
    }
}
