/*
 * Reads each employee's period and year-to-date wage figures for the reporting date from Dynamics
 * GP SQL tables and adds one EmployeeSutaInfo row per employee and state to the MDS. The query
 * targets GSSUTACAPTURE, or B3980108 when binaryStream is set, and can be limited to one state; in
 * darwin mode the capture rows are first deleted and rebuilt from TW80507. A count query sizes the
 * progress bar before the reader loop. Each row then gets state-specific extras, has its negative
 * amounts zeroed with a message, and fills quarterly or period columns plus annual columns.
 * Messages and caught exceptions go to IntegrationErrors rather than being thrown.
 */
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
        private void FillEmployeeSutaInfo(ProgressBar prog, string state = null)
        {
            // Running total of negative monthly wages per state, keyed by the uppercased state;
            // only the monthly wage figure feeds it, and it is reported after all rows are read.
            Hashtable negativeWages = new Hashtable();
            // The period ends on ReportingDate and starts the day after it, moved back three
            // months, or one month when chkMonthlySuta is set. A reporting date on a quarter's
            // last day thus starts on the first day of that quarter. The capture queries and the
            // darwin insert must use this exact STARTDATE to match rows.
            DateTime startdate = ((!BoolInfo("chkMonthlySuta")) ? ReportingDate.AddDays(1.0).AddMonths(-3) : ReportingDate.AddDays(1.0).AddMonths(-1));
            // Non-profit companies load nothing; the method returns before any query or message.
            if (BoolInfo("NonProfit")) return;
            string sql = "SELECT EMPID, SUTASTATE, ROUND(MONTHWAGES, 2) AS MONTHWAGES, ROUND(MONTHTAXABLE, 2) AS MONTHTAXABLE, ROUND(MONTHSUTA, 2) AS MONTHSUTA,";
            sql += " ROUND(YEARWAGES, 2) AS YEARWAGES, ROUND(YEARTAXABLE, 2) AS YEARTAXABLE,";
            sql += " WEEKSWORKED / 100 AS WEEKSWORKED, HOURSWORKED / 100 AS HOURSWORKED, SUTARATE";
            sql += " FROM GSSUTACAPTURE";
            sql = sql + " WHERE ENDDATE = " + SqlUtils.SqlPrep(ReportingDate);
            sql = sql + " AND STARTDATE = " + SqlUtils.SqlPrep(startdate);
            // The state filter is bound as a parameter; its value is added to the command only
            // after the count query is built.
            if (state != null) sql = sql + " AND SUTASTATE = @state";
            // binaryStream replaces the whole query, not just the table. It also returns
            // BSSI_Facility_ID and renames the source columns to the same aliases, so the reader
            // loop works for both sources. The state filter is re-added under that table's column
            // name.
            if (binaryStream)
            {
                sql = "SELECT EMPLOYID AS EMPID, BSSI_Facility_ID, SUTASTAT AS SUTASTATE, ROUND(MNTHSWGS, 2) AS MONTHWAGES, ROUND(MTDTXBWG, 2) AS MONTHTAXABLE, ROUND(SUTAMTDT, 2) AS MONTHSUTA";
                sql += ", ROUND(YEARWAGS, 2) AS YEARWAGES, ROUND(YTDTXWGS, 2) AS YEARTAXABLE";
                sql += ", WKSWRKD / 100 AS WEEKSWORKED, HOURSWKD / 100 AS HOURSWORKED, FUSUTXRT AS SUTARATE";
                sql += " FROM B3980108 WHERE ENDDATE = " + SqlUtils.SqlPrep(ReportingDate) + " AND STRTDATE = " + SqlUtils.SqlPrep(startdate);
                if (state != null) sql = sql + " AND SUTASTAT = @state";
            }
            // Added to IntegrationErrors as a progress note, not as a failure.
            IntegrationErrors.Add("Employee Suta Information is being loaded in the MDS.");
            try
            {
                using (SqlConnection connection = Syvetix.GSUtils.GreatPlains.GetSqlConnection(sqlserver, companyID, userid, password))
                {
                    // The first text on this command is the count query; the same command object
                    // is reused for the darwin delete and insert and then for the data query.
                    SqlCommand sqlCommand = new SqlCommand(SqlUtils.GetCountSql(sql), connection);
                    sqlCommand.CommandTimeout = COMMANDTIMEOUT;
                    if (state != null)
                        sqlCommand.Parameters.AddWithValue("@state", state);
                    if (darwin)
                    {
                        // In quarterly mode the delete removes every capture row with this
                        // ENDDATE, whatever its STARTDATE; in monthly mode only the row set for
                        // this exact period is removed.
                        sqlCommand.CommandText = "DELETE FROM GSSUTACAPTURE WHERE ENDDATE = " + SqlUtils.SqlPrep(ReportingDate);
                        if (BoolInfo("chkMonthlySuta"))
                            sqlCommand.CommandText = sqlCommand.CommandText + " AND STARTDATE = " + SqlUtils.SqlPrep(startdate);
                        sqlCommand.ExecuteNonQuery();
                        DateTime nextday = ReportingDate.AddDays(1.0);
                        // The insert rebuilds capture rows grouped by employee and state, so each
                        // employee gets one row per state; MAX picks a single SSN and rate per
                        // group.
                        string insertSql = "INSERT INTO GSSUTACAPTURE SELECT EMPLOYID as EMPID, MAX(SOCSCNUM) as SSN, SUTASTAT,";
                        // UseTotalPay picks TOTALPAY or GRWGPRN as the wage column; the same
                        // choice is repeated below so period and year wages use the same column.
                        if (this.otherinfo["UseTotalPay"].ToString().ToLower() == "true")
                        {
                            insertSql += " ROUND(SUM(TOTALPAY), 2) as MONTHWAGES, ROUND(SUM(TXBLWAGS), 2) as MONTHTAXABLE, 0 as MONTHSUTA,";
                        }
                        else
                        {
                            insertSql += " ROUND(SUM(GRWGPRN), 2) as MONTHWAGES, ROUND(SUM(TXBLWAGS), 2) as MONTHTAXABLE, 0 as MONTHSUTA,";
                        }
                        if (this.otherinfo["UseTotalPay"].ToString().ToLower() == "true")
                        {
                            // Correlated subquery over the whole reporting year: rows with
                            // PYRLRTYP = 1 for the same employee and state, with YEAR1 equal to
                            // the reporting year and a check date before the day after
                            // ReportingDate.
                            insertSql = insertSql + " (SELECT ROUND(SUM(TOTALPAY), 2) FROM TW80507 WHERE PYRLRTYP = 1 AND EMPLOYID = TW.EMPLOYID AND SUTASTAT = TW.SUTASTAT AND YEAR1 = " + ReportingDate.Year + " AND CHEKDATE < " + SqlUtils.SqlPrep(nextday) + ") as YEARWAGES,";
                        }
                        else
                        {
                            insertSql = insertSql + " (SELECT ROUND(SUM(GRWGPRN), 2) FROM TW80507 WHERE PYRLRTYP = 1 AND EMPLOYID = TW.EMPLOYID AND SUTASTAT = TW.SUTASTAT AND YEAR1 = " + ReportingDate.Year + " AND CHEKDATE < " + SqlUtils.SqlPrep(nextday) + ") as YEARWAGES,";
                        }
                        insertSql = insertSql + " (SELECT ROUND(SUM(TXBLWAGS), 2) FROM TW80507 WHERE PYRLRTYP = 1 AND EMPLOYID = TW.EMPLOYID AND SUTASTAT = TW.SUTASTAT AND YEAR1 = " + ReportingDate.Year.ToString() + " AND CHEKDATE < " + SqlUtils.SqlPrep(nextday) + ") as YEARTAXABLE,";
                        // MONTHSUTA is inserted as 0.
                        insertSql += " SUM(WKSWRKD) as WEEKSWORKED, SUM(HOURSWKD) as HOURSWORKED,";
                        // The wage limit is stored multiplied by 1000000.
                        insertSql += " MAX(FUSUTXRT) as SUTARATE, MAX(FUSUWLMT) * 1000000 as WAGELIMIT,";
                        insertSql = insertSql + " " + SqlUtils.SqlPrep(startdate) + " as STARTDATE, " + SqlUtils.SqlPrep(ReportingDate) + " as ENDDATE, getdate() as RANDATE";
                        insertSql += " FROM TW80507 TW";
                        insertSql += " WHERE PYRLRTYP = 1";
                        // Rows with a blank state are left out of the capture.
                        insertSql += " AND SUTASTAT <> ''";
                        // Check dates run from startdate inclusive up to, but not including, the
                        // day after ReportingDate, so checks dated on ReportingDate are counted.
                        insertSql = insertSql + " AND CHEKDATE >= " + SqlUtils.SqlPrep(startdate);
                        insertSql = insertSql + " AND CHEKDATE < " + SqlUtils.SqlPrep(nextday);
                        insertSql += " GROUP BY EMPLOYID, SUTASTAT";
                        Logger.WriteToLog("Darwin SQL for GSSUTACAPTURE: " + insertSql);
                        sqlCommand.CommandText = insertSql;
                        sqlCommand.ExecuteNonQuery();
                        // The count query is restored here so it runs after the insert and counts
                        // the rebuilt rows.
                        sqlCommand.CommandText = SqlUtils.GetCountSql(sql);
                    }
                    // Keeps the first positive rate seen per state; later rows for the same state
                    // do not replace it.
                    Dictionary<string, decimal> sutaRates = new Dictionary<string, decimal>();
                    prog.Value = 0;
                    // The count becomes the progress bar maximum; the command text is then
                    // switched to the data query, and the already-added state parameter serves
                    // both.
                    prog.Maximum = Convert.ToInt32(sqlCommand.ExecuteScalar());
                    sqlCommand.CommandText = sql;
                    using (GSSqlDataReader reader = (GSSqlDataReader)sqlCommand.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            DataRow dataRow = ((DataTable)this.mds.EmployeeSutaInfo).NewRow();
                            dataRow["CompanyID"] = this.companyID;
                            // A non-empty facility ID on the binaryStream query overrides the
                            // company ID for this row.
                            if (this.binaryStream && reader.GetString("BSSI_Facility_ID").Length > 0)
                                dataRow["CompanyID"] = reader.GetString("BSSI_Facility_ID");
                            string employeeId = reader.GetString("EMPID");
                            string stateString = reader.GetString("SUTASTATE");
                            // When run from the deadline calendar, only rows whose "US-" plus
                            // state code equals the Jurisdiction setting are kept. Skipped rows do
                            // not advance the progress bar.
                            if (BoolInfo("FromDeadlineCalendar"))
                            {
                                string jurisdiction = "US-" + stateString;
                                if (jurisdiction != this.otherinfo["Jurisdiction"].ToString())
                                    continue;
                            }
                            dataRow["EmployeeID"] = employeeId;
                            // The stored state is uppercased, but the switch and the FL check
                            // below compare the raw value.
                            dataRow["State"] = stateString.ToUpper();
                            switch (stateString)
                            {
                                case "WY":
                                    // For Wyoming the class code is taken from wcclasscodes by
                                    // employee ID.
                                    dataRow["WCClassCode"] = this.wcclasscodes[dataRow["EmployeeID"].ToString()];
                                    break;
                                case "NM":
                                    // New Mexico rows are marked "Include" only for employees
                                    // listed in workerscomp.
                                    if (this.workerscomp.Count > 0 && this.workerscomp.Contains(employeeId))
                                    {
                                        dataRow["WCClassCode"] = "Include";
                                        break;
                                    }
                                    break;
                                case "MN":
                                case "IA":
                                case "IL":
                                    // Reporting unit numbers are copied for these three states
                                    // when the employee has one; the log text says IA for all of
                                    // them.
                                    if (this.empReportingUnitNumbers.ContainsKey(employeeId))
                                    {
                                        Logger.WriteToLog(string.Format("Adding IA ReportingUnit (EE, Unit): ({0}, {1}", employeeId, this.empReportingUnitNumbers[employeeId]));
                                        dataRow["ReportingUnitNumber"] = this.empReportingUnitNumbers[employeeId];
                                        break;
                                    }
                                    break;
                                case "PR":
                                    // For Puerto Rico the surname is split on the employee's info
                                    // row. A key row with company and employee ID is used to look
                                    // up an existing row; if none is found, the new blank row is
                                    // used.
                                    DataRow employeeRow = ((DataTable)this.mds.EmployeeInfoTable).NewRow();
                                    employeeRow["CompanyID"] = this.companyID;
                                    employeeRow["EmployeeID"] = employeeId;
                                    DataRow[] updateRows = this.mds.EmployeeInfoTable.GetUpdateRows(employeeRow);
                                    if (updateRows.Length > 0)
                                        employeeRow = updateRows[0];
                                    string lastName = employeeRow["LastName"].ToString().Trim();
                                    // The split happens at the first space or hyphen. A trimmed
                                    // last name "Aaa-Bbb" gives paternal "Aaa" and maternal "Bbb";
                                    // everything after the first separator, including further
                                    // separators, goes to the maternal part.
                                    int separatorIndex = lastName.IndexOfAny(new char[2]
                  {
                    ' ',
                    '-'
                                    });
                                    // Names without a separator leave the employee row untouched.
                                    if (separatorIndex > -1)
                                    {
                                        string maternalSurname = lastName.Substring(separatorIndex + 1);
                                        string paternalSurname = lastName.Substring(0, separatorIndex);
                                        employeeRow["PaternalSurname"] = paternalSurname;
                                        employeeRow["MaternalSurname"] = maternalSurname;
                                        this.mds.EmployeeInfoTable.UpdateRow(employeeRow);
                                        break;
                                    }
                                    break;
                            }
                            // The stored rate is scaled down by 1000000 and, from major version 8,
                            // by a further 10. A stored 2700000 gives 2.7, or 0.27 on version 8
                            // and later.
                            decimal sutaRate = (decimal)reader.GetInt("SUTARATE") / 1000000M;
                            if (this.ver.Major >= 8)
                                sutaRate /= 10M;
                            if (sutaRate > 0M && !sutaRates.ContainsKey(stateString))
                                sutaRates.Add(stateString, sutaRate);
                            decimal wages = reader.GetDecimal("MONTHWAGES");
                            decimal taxableWages = reader.GetDecimal("MONTHTAXABLE");
                            // A negative monthly wage is reported, added to that state's negative
                            // total, and replaced by zero before any column is written.
                            if (wages < 0M)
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
                                strArray[3] = wages.ToString("c");
                                strArray[4] = " for SUTA state ";
                                strArray[5] = (string)dataRow["State"];
                                strArray[6] = " and will have this amount zeroed out.";
                                string message = string.Concat(strArray);
                                integrationErrors.Add(message);
                                if (negativeWages.Contains(dataRow["State"]))
                                {
                                    negativeWages[(string)dataRow["State"]] = (Decimal)negativeWages[(string)dataRow["State"]] + wages;
                                }
                                else
                                {
                                    negativeWages.Add((string)dataRow["State"], wages);
                                }
                                wages = 0M;
                            }
                            // A negative taxable amount is reported and zeroed but is not added to
                            // the per-state total.
                            if (taxableWages < 0M)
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
                                strArray[3] = taxableWages.ToString("c");
                                strArray[4] = " for SUTA state ";
                                strArray[5] = (string)dataRow["State"];
                                strArray[6] = " and will have this amount zeroed out.";
                                string message = string.Concat(strArray);
                                integrationErrors.Add(message);
                                taxableWages = 0M;
                            }
                            // Only one column set is filled: Quarterly columns without
                            // chkMonthlySuta, Period columns with it. Excess is computed from the
                            // zeroed values; wages 500 with taxable -20 gives taxable 0 and excess
                            // 500.
                            if (!BoolInfo("chkMonthlySuta"))
                            {
                                dataRow["QuarterlySutaWages"] = this.BoolInfo("chkMonthlySuta") ? 0M : wages;
                                dataRow["QuarterlyTaxableWages"] = this.BoolInfo("chkMonthlySuta") ? 0M : taxableWages;
                                dataRow["QuarterlySutaExcessWages"] = this.BoolInfo("chkMonthlySuta") ? 0M : wages - taxableWages;
                            }
                            else
                            {
                                dataRow["PeriodSutaWages"] = !this.BoolInfo("chkMonthlySuta") ? 0M : wages;
                                dataRow["PeriodTaxableWages"] = !this.BoolInfo("chkMonthlySuta") ? 0M : taxableWages;
                                dataRow["PeriodSutaExcessWages"] = !this.BoolInfo("chkMonthlySuta") ? 0M : wages - taxableWages;
                            }
                            // Florida rows also update EmployeeStateOtherInfo, merging into an
                            // existing row for the same employee, state and company when
                            // GetUpdateRows finds one.
                            if (stateString == "FL")
                            {
                                DataRow stateOtherRow = ((DataTable)this.mds.EmployeeStateOtherInfo).NewRow();
                                stateOtherRow["EmployeeID"] = employeeId;
                                stateOtherRow["State"] = stateString;
                                stateOtherRow["CompanyID"] = this.companyID;
                                if (this.binaryStream && reader.GetString("BSSI_Facility_ID").Length > 0)
                                    stateOtherRow["CompanyID"] = reader.GetString("BSSI_Facility_ID");
                                DataRow[] updateRows = this.mds.EmployeeStateOtherInfo.GetUpdateRows(stateOtherRow);
                                if (updateRows.Length > 0)
                                    stateOtherRow = updateRows[0];
                                // Educational wages equal this row's period wages rounded to two
                                // places, but only for employees in ContracteEducationalEmployees;
                                // all others get zero.
                                if (this.ContracteEducationalEmployees.Contains(employeeId))
                                {
                                    stateOtherRow["QuarterlyEducationalWages"] = Math.Round(wages, 2);
                                }
                                else
                                {
                                    stateOtherRow["QuarterlyEducationalWages"] = 0M;
                                }
                                // A failure here is reported for that employee and the SUTA row is
                                // still added.
                                try
                                {
                                    this.mds.EmployeeStateOtherInfo.AddandCombine(stateOtherRow);
                                }
                                catch (Exception ex)
                                {
                                    IntegrationErrors.Add("Could not add FL Educational Contractor info for ee: " + employeeId + ". More info: " + ex.Message);
                                }
                            }
                            // wages and taxableWages are reused for the annual figures. The quarterly or period
                            // values have already been written, so overwriting them here is safe.
                            wages = reader.GetDecimal("YEARWAGES");
                            taxableWages = reader.GetDecimal("YEARTAXABLE");
                            // Annual negatives are reported and zeroed like the period ones, but
                            // they are not added to the negative totals.
                            if (wages < 0M)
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
                                strArray[3] = wages.ToString("c");
                                strArray[4] = " for SUTA state ";
                                strArray[5] = (string)dataRow["State"];
                                strArray[6] = " and will have this amount zeroed out.";
                                string message = string.Concat(strArray);
                                integrationErrors.Add(message);
                                wages = 0M;
                            }
                            if (taxableWages < 0M)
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
                                strArray[3] = taxableWages.ToString("c");
                                strArray[4] = " for SUTA state ";
                                strArray[5] = (string)dataRow["State"];
                                strArray[6] = " and will have this amount zeroed out.";
                                string message = string.Concat(strArray);
                                integrationErrors.Add(message);
                                taxableWages = 0M;
                            }
                            dataRow["AnnualSutaWages"] = wages;
                            dataRow["AnnualTaxableWages"] = taxableWages;
                            // Annual excess is likewise computed after zeroing, so it is never
                            // based on a negative taxable amount.
                            dataRow["AnnualSutaExcessWages"] = wages - taxableWages;
                            dataRow["WeeksWorked"] = reader.GetInt("WEEKSWORKED");
                            dataRow["HoursWorked"] = reader.GetInt("HOURSWORKED");
                            // The three worked-on-the-12th flags are always false here.
                            dataRow["WorkedOn12th1"] = false;
                            dataRow["WorkedOn12th2"] = false;
                            dataRow["WorkedOn12th3"] = false;
                            // A rejected row is reported with the employee and company, and the
                            // loop continues; the progress bar still advances.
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
                                strArray[5] = ex.Message;
                                string message = string.Concat(strArray);
                                integrationErrors.Add(message);
                            }
                            prog.Increment(1);
                        }
                    }
                    // One summary line per state that had negative monthly wages, giving their
                    // total in currency format.
                    foreach (string key in negativeWages.Keys)
                        IntegrationErrors.Add("Total NEGATIVE WAGES for " + key + " - " + ((Decimal) negativeWages[key]).ToString("c"));
                }
            }
            catch (Exception ex)
            {
                // Any failure outside the per-row handlers, such as connecting, the delete or
                // insert, the count, or reading, ends the load. It is reported and logged, not
                // rethrown.
                IntegrationErrors.Add("Unexpected error while retrieving EmployeeSutaInfo from Dynamics GP.  Error: " + ex.Message);
                Logger.WriteToLog("Error Getting Suta Info", ex);
            }
        }
    }
}
