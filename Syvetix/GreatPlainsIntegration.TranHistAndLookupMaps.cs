/*
 * Loads payroll transaction history and several lookup tables from a Great Plains company database
 * and turns them into per-employee state and 401k results in the mds data set. FillUsingTranHist
 * is the main path: it reads the history rows into one ProcHis per employee, then writes state
 * figures into existing EmployeeSutaInfo rows and one EmployeeContribution401k row per bank. It
 * expects HashFill401kMap and FillOwnersHash to have filled mapD401k, mapB401k, darMapD401k,
 * darMapB401k, banks and owners first. The other Fill methods each clear and reload one shared
 * collection, and GetJobClass reads the table that FillJobClassMap loads. Most read errors are
 * added to IntegrationErrors instead of being thrown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using Syvetix;
using Syvetix.GSUtils;
using PayTypeKey = Syvetix.DynamicsGpIntegration.PayTypeKey;
namespace Syvetix
{
    public partial class GreatPlainsIntegration : IIntegration
    {
        /// <summary>
        /// Reads history from UPR30300 and totals it per employee, then writes the totals into mds.
        /// An exception during the read is logged, and the rows already totalled in emphis still go
        /// through the output steps below.
        /// </summary>
        private void FillUsingTranHist(ProgressBar prog)
        {
            // Both caches are rebuilt on each call, so totals from an earlier run never carry
            // over.
            emphis = new Hashtable();
            workSiteHis = new Dictionary<string, WorkSiteHist>();
            // Loads pcnsJobs before the read loop, because the CES work-site statistics use it for
            // each row.
            FillPCNSJobs();
            // The ProcHis date properties used next depend on these three reporting dates.
            ProcHis.SetDates(ReportingDate, ReportingPeriodBeginDate, ReportingPeriodEndDate);

            //Based on parameters, determine the date range to get information...

            //Start by assumming that it's yearly only.
            DateTime startDate = new DateTime(ProcHis.BeginDateRange.Year, 1, 1);
            // When chk401k is set without chkSuta, or neither is set, this yearly range from
            // January 1 of the begin year is the one used.
            DateTime endDate = ProcHis.EndDateRange;

            // SUTA alone uses only the quarter, extended one month past EndOfQuarter so late
            // transactions are still read.
            if (!BoolInfo("chk401k") && BoolInfo("chkSuta"))
            {
                startDate = ProcHis.FirstOfQuarter;
                endDate = ProcHis.EndOfQuarter.AddMonths(1);
            }
            else if (BoolInfo("chk401k") && BoolInfo("chkSuta"))
            {
                // When both reports are on, the range becomes the union of the yearly and
                // quarterly ranges: the earlier start and the later end.
                startDate = startDate < ProcHis.FirstOfQuarter ? startDate : ProcHis.FirstOfQuarter;
                // Example: if the year-to-date end falls before EndOfQuarter plus one month, the
                // extended quarter end is used; otherwise the year-to-date end is kept.
                endDate = endDate > ProcHis.EndOfQuarter.AddMonths(1) ? endDate : ProcHis.EndOfQuarter.AddMonths(1);
            }

            // The column aliases chosen here are the names that dr.GetString/GetDecimal/GetDate
            // read below and that ProcHis.AddHistoryRow is passed in the reader.
            string sqlstr = "SELECT CHEKDATE,";
            sqlstr += " HIST.EMPLOYID, HIST.CHEKNMBR, HIST.PYRLRTYP, HIST.PAYROLCD,";
            // The facility column and its join are added only for binaryStream, so
            // BSSI_Facility_ID can be read only when that flag is set.
            if (binaryStream)
            {
                sqlstr += " BSHIST.BSSI_Facility_ID,";
            }
            sqlstr += " UNTSTOPY, PAYRATE, ";
            sqlstr += " UPRTRXAM, STATECD, TRXBEGDT, TRXENDDT,";
            sqlstr += " DAYSWRDK, WKSWRKD, HIST.SUTASTAT,";
            sqlstr += " EMP.JOBTITLE, EMP.LOCATNID, EMP.GENDER";
            sqlstr += " FROM UPR30300 HIST";
            if (binaryStream)
            {
                // A LEFT JOIN keeps history rows that have no facility record.
                sqlstr += " LEFT JOIN B3980230 BSHIST ON HIST.CMRECNUM = BSHIST.CMRECNUM";
            }
            // The INNER JOIN drops history rows whose employee is missing from UPR00100, and it
            // supplies the job title, location and gender columns.
            sqlstr += " INNER JOIN UPR00100 EMP ON EMP.EMPLOYID = HIST.EMPLOYID";

            //Filter Start date by checkdate, because it uses the ReportingDate/Month.
            sqlstr += " WHERE CHEKDATE >= " + SqlUtils.SqlPrep(startDate);

            //Filter End date by checkdate, because it uses the ReportingDate/Month.
            //Even though it doesn't make sense why a check for Darwin processed last year has trx dates into this quarter,
            //it still has happened.  So we need to check for both checkdate and end date of the transaction.
            sqlstr += " AND (CHEKDATE <= " + SqlUtils.SqlPrep(endDate) + " OR TRXENDDT <= " + SqlUtils.SqlPrep(endDate) + ")";

            // With 401k off, only payroll record type 1 rows are read. With 401k on, every record
            // type is read.
            if (!BoolInfo("chk401k"))
            {
                //Only include regular checks.
                sqlstr += " AND HIST.PYRLRTYP = 1";
            }
            //The SQL sorting guarantees that we will see any piece-meal ranges in order.
            sqlstr += " ORDER BY TRXBEGDT";

            //  hashes the DateRange of all the checks (for a check number) that have a negative unit of a deduction or benefit
            //  the reason is that there are often two checks for one check number - one regular deduction entry and one that is a flat amount deduction entry
            //  we will put the range date for the flat amount aspect in the future so we can check to make sure that future entries
            //  for that deduction or benefit don't show up on our history report
            Hashtable negHours = new Hashtable();
            // Any failure from the connection, the count or the reader loop lands in the catch
            // below.
            try
            {
                using (SqlConnection cn = Syvetix.GSUtils.GreatPlains.GetSqlConnection(this.sqlserver, this.companyID, this.userid, this.password))
                {

                    // Runs a count form of the same query first, so the progress bar maximum
                    // matches the number of rows the loop will increment for.
                    SqlCommand command = new SqlCommand(SqlUtils.GetCountSql(sqlstr), cn);
                    command.CommandTimeout = this.COMMANDTIMEOUT;
                    prog.Value = 0;
                    prog.Maximum = Convert.ToInt32(command.ExecuteScalar());
                    // The same command object is reused for the real query, so it keeps the
                    // timeout and connection.
                    command.CommandText = sqlstr;
                    using(GSSqlDataReader dr = (GSSqlDataReader)command.ExecuteReader())
                    {
                        while(dr.Read())
                        {
                            string strEMPLOYID = dr.GetString("EMPLOYID");

                            DateRange anegative = null;
                            string strCheckNumber = dr.GetString("CHEKNMBR");
                            // negHours is keyed only by check number. The first row seen for a
                            // check stores its transaction range, and that first row never
                            // receives a negative range itself, even when its units are negative.
                            if (!negHours.Contains(strCheckNumber))
                            {
                                negHours.Add(
                                    strCheckNumber, 
                                    new DateRange(
                                        dr.GetDate("TRXBEGDT"), 
                                        dr.GetDate("TRXENDDT")));
                            }
                            else if (dr.GetDecimal("UNTSTOPY") < 0)
                            {
                                // A later row for the same check with negative units gets the
                                // range stored by the first row. Any other row passes null.
                                anegative = (DateRange)negHours[strCheckNumber];
                            }

                            // emphis holds one accumulator per employee ID. The first row for an
                            // employee adds it, and later rows add to the same object.
                            ProcHis emphour = new ProcHis(mapD401k, mapB401k, BoolInfo("CalculateSalaryHours"));
                            if (emphis.Contains(strEMPLOYID))
                            {
                                emphour = (ProcHis)emphis[strEMPLOYID];
                            }
                            else
                            {
                                emphis.Add(strEMPLOYID, emphour);
                            }


                            // Work-site statistics are gathered only when chkCES is set, and only
                            // for rows with a non-empty location ID. Each location gets its own
                            // WorkSiteHist.
                            if (BoolInfo("chkCES"))
                            {
                                string work_site = dr.GetString("LOCATNID");
                                if(work_site.Length > 0)
                                {
                                    if (!workSiteHis.ContainsKey(work_site))
                                    {
                                        workSiteHis.Add(work_site, new WorkSiteHist());
                                    }

                                    // Note that this process also somewhat relies on the UPR30300 records for other reports, so don't change the order of these
                                    // or things will not function correctly.
                                    workSiteHis[work_site].AddCurrentEmployeeStatistics(companyID, ReportingDate, paytypes, dr, BoolInfo("CalculateSalaryHours"), pcnsJobs);
                                }
                            }

                            // MinValue is passed unless this is a Darwin run for company PHR and
                            // the employee has Darwin info.
                            DateTime firstEligibleDate = DateTime.MinValue;
                            if (darwin && companyID == "PHR" && this.darwinempinfo.Contains(strEMPLOYID))
                            {
                                DarwinEmployeeInfo info = (DarwinEmployeeInfo)this.darwinempinfo[strEMPLOYID];
                                firstEligibleDate = info.FirstEligibleDate;
                            }

                            // For binaryStream rows with a facility, the facility ID is passed in
                            // place of companyID only when paytypes has a key for that facility,
                            // employee and pay code. Otherwise companyID is used, as it is for
                            // rows with no facility.
                            if (binaryStream)
                            {
                                string facilityId = dr.GetString("BSSI_Facility_ID");
                                if (facilityId.Length > 0)
                                {
                                    PayTypeKey ptk = new PayTypeKey(facilityId, strEMPLOYID, dr.GetString("PAYROLCD"));
                                    if (!paytypes.ContainsKey(ptk))
                                    {
                                        emphour.AddHistoryRow(dr, companyID, this.paytypes, anegative, firstEligibleDate);
                                    }
                                    else
                                    {
                                        emphour.AddHistoryRow(dr, facilityId, this.paytypes, anegative, firstEligibleDate);
                                    }
                                }
                                else
                                {
                                    emphour.AddHistoryRow(dr, companyID, this.paytypes, anegative, firstEligibleDate);
                                }
                            }
                            else
                            {
                                emphour.AddHistoryRow(dr, companyID, this.paytypes, anegative, firstEligibleDate);
                            }
                            prog.Increment(1);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is kept, and execution continues into the 401k and
                // output steps with whatever was read.
                IntegrationErrors.Add("Unexpected error getting data from UPR30300 (Transaction History).  Error: " + ex.Message);
            }

            if (BoolInfo("chk401k"))
            {
                // Percentages are rebuilt only when chk401k is set. Without it, percent401ks is
                // left as it was and is still read by the output loop below.
                percent401ks.Clear();

                foreach (string ckey in mapD401k.Keys)
                {
                    Map401k map = (Map401k)mapD401k[ckey];
                    // Only mappings whose mds field starts with ContributionAmount feed the
                    // percentage table, which is later looked up under
                    // "employee~ContributionAmountN".
                    if (map.MDSField.StartsWith("ContributionAmount"))
                    {
                        this.HashFillPercent401ks(map.MDSField, ckey, "Deduction");
                    }
                }
                foreach (string ckey in mapB401k.Keys)
                {
                    Map401k map = (Map401k)mapB401k[ckey];
                    if (map.MDSField.StartsWith("ContributionAmount"))
                    {
                        this.HashFillPercent401ks(map.MDSField, ckey, "Benefit");
                    }
                }
            }


            //Put all the employees' work history information into the mds.
            ArrayList empids = new ArrayList(this.emphis.Keys);
            // Sorting the IDs makes employees appear in mds in ID order rather than hash order.
            empids.Sort();
            foreach (string id in empids)
            {
                ProcHis emp = (ProcHis)this.emphis[id];

                // This row is only a key template (company, employee, state) used to find existing
                // SUTA rows. It is never added to the table.
                DataRow row = mds.EmployeeSutaInfo.NewRow();
                row["CompanyID"] = this.companyID;
                // binaryStream employees with a recorded facility are keyed under that facility
                // instead of the company ID. The same override is repeated for the 401k rows.
                if (binaryStream && this.binaryStreamEmpFacilities.ContainsKey(id))
                {
                    row["CompanyID"] = this.binaryStreamEmpFacilities[id];
                }
                row["EmployeeID"] = id;

                foreach (string state in emp.States.Keys)
                {
                    ProcHis.StateHis his = (ProcHis.StateHis)emp.States[state];
                    row["State"] = state;
                    DataRow[] rows = mds.EmployeeSutaInfo.GetUpdateRows(row);
                    // Only states that already have an EmployeeSutaInfo row are updated. States
                    // with history but no row are skipped.
                    if (rows.Length > 0)
                    {
                        if (BoolInfo("HoursFromHistory"))
                        {
                            // The cast truncates fractional hours, e.g. 37.9 becomes 37. Hours are
                            // written only when HoursFromHistory is set, while weeks and the
                            // 12th-of-month flags are always written.
                            rows[0]["HoursWorked"] = (int)his.Hours;
                        }
                        rows[0]["WeeksWorked"] = his.WeeksWorked;
                        rows[0]["WorkedOn12th1"] = his.WorkedOn12th1;
                        rows[0]["WorkedOn12th2"] = his.WorkedOn12th2;
                        rows[0]["WorkedOn12th3"] = his.WorkedOn12th3;
                    }
                }

                // Each employee gets one 401k row for every bank found in the mappings, and each
                // of these rows repeats the same wage and hour totals.
                foreach (string bank in banks)
                {
                    DataRow newrow = mds.EmployeeContribution401k.NewRow();
                    newrow["CompanyID"] = this.companyID;
                    if (binaryStream && this.binaryStreamEmpFacilities.ContainsKey(id))
                    {
                        newrow["CompanyID"] = this.binaryStreamEmpFacilities[id];
                    }
                    newrow["EmployeeID"] = id;
                    newrow["Type"] = bank;
                    newrow["GrossCompensation"] = emp.WagesDR;
                    newrow["GrossCompensationYTD"] = emp.WagesYTD;
                    newrow["ExcludedCompensation"] = emp.ExcludedDR;
                    newrow["ExcludedCompensationYTD"] = emp.ExcludedYTD;
                    newrow["EligibleCompensation"] = emp.EligibleDR;
                    newrow["EligibleCompensationYTD"] = emp.EligibleYTD;
                    newrow["HoursPaid"] = emp.HoursDR;
                    newrow["HoursPaidYTD"] = emp.HoursYTD;

                    // The Darwin match and highly-compensated fields are copied only when the
                    // employee has a Darwin info entry.
                    if (darwin && this.darwinempinfo.Contains(id))
                    {
                        DarwinEmployeeInfo info = (DarwinEmployeeInfo)this.darwinempinfo[id];
                        newrow["MatchEligibleDate"] = info.MatchEligibleDate;
                        newrow["HighlyCompensatedIndicator"] = info.HighlyCompensatedIndicator;
                        newrow["HighlyCompensatedDesc"] = info.HighlyCompensatedDesc;
                        newrow["KeyEmployeeIndicator"] = info.KeyEmployeeIndicator;
                    }

                    // MaxValue means no deduction date was found, so the column is left unset.
                    if (emp.FirstDeduction != DateTime.MaxValue)
                    {
                        newrow["FirstEligibleDate"] = emp.FirstDeduction;
                    }

                    // In Darwin runs the Darwin first eligible date replaces the one from
                    // FirstDeduction. The Hashtable indexer returns null for a missing ID, which
                    // the check below handles.
                    if (darwin)
                    {
                        DarwinEmployeeInfo info = (DarwinEmployeeInfo)this.darwinempinfo[id];
                        if (info != null)
                        {
                            newrow["FirstEligibleDate"] = info.FirstEligibleDate;
                        }
                    }

                    // Owner flag, percentage and family code come from FillOwnersHash. Non-owners
                    // leave these columns unset.
                    if (this.owners.Contains(id))
                    {
                        newrow["OwnerIndicator"] = true;
                        OwnerInfo info = (OwnerInfo)this.owners[id];
                        newrow["OwnerPercentage"] = info.Percentage;
                        newrow["FamilyCode"] = info.FamilyCode;
                    }

                    // Looks up percentages for slots 1 through 6. Slot 1 also fills
                    // BeforeTaxDeferralPercentage, e.g. a stored 5 for ContributionAmount1 sets
                    // both that column and ContributionPercentage1.
                    for (int i = 1; i < 7; i++)
                    {
                        if (this.percent401ks.Contains(id + "~ContributionAmount" + i.ToString()))
                        {
                            if (i == 1)
                            {
                                newrow["BeforeTaxDeferralPercentage"] = this.percent401ks[id + "~ContributionAmount" + i.ToString()].ToString();
                            }
                            newrow["ContributionPercentage" + i.ToString()] = this.percent401ks[id + "~ContributionAmount" + i.ToString()].ToString();
                        }
                    }

                    foreach (string key in this.mapD401k.Keys)
                    {
                        Map401k map = (Map401k)this.mapD401k[key];
                        // Outside Darwin each deduction code has a single mapping. In Darwin runs
                        // darMapD401k holds every mapping for the code, including the one kept in
                        // mapD401k.
                        ArrayList maps = new ArrayList();
                        maps.Add(map);
                        if (darwin)
                        {
                            maps = (ArrayList)this.darMapD401k[key];
                        }
                        foreach (Map401k map1 in maps)
                        {

                            // Only mappings for the current bank contribute to this bank's row.
                            if (bank == map1.Bank)
                            {
                                // Amounts add up when several codes map to the same field.
                                // Example: codes with period totals 100 and 50 mapped to one field
                                // give 150, with the first write replacing DBNull.
                                if (newrow[map1.MDSField] == System.DBNull.Value)
                                {
                                    newrow[map1.MDSField] = (decimal)emp.D401kDR[key];
                                }
                                else
                                {
                                    newrow[map1.MDSField] = Convert.ToDecimal(newrow[map1.MDSField]) + (decimal)emp.D401kDR[key];
                                }
                                // A year-to-date total is written only when the table has a
                                // matching column named with a YTD suffix.
                                if (newrow.Table.Columns.Contains(map1.MDSField + "YTD"))
                                {
                                    if (newrow[map1.MDSField + "YTD"] == System.DBNull.Value)
                                    {
                                        newrow[map1.MDSField + "YTD"] = (decimal)emp.D401kYTD[key];
                                    }
                                    else
                                    {
                                        newrow[map1.MDSField + "YTD"] = Convert.ToDecimal(newrow[map1.MDSField + "YTD"]) + (decimal)emp.D401kYTD[key];
                                    }
                                }
                            }
                        }
                    }
                    // Benefits are applied the same way as deductions, using the benefit maps and
                    // the B401k totals.
                    foreach (string key in this.mapB401k.Keys)
                    {
                        Map401k map = (Map401k)this.mapB401k[key];
                        ArrayList maps = new ArrayList();
                        maps.Add(map);
                        if (darwin)
                        {
                            maps = (ArrayList)this.darMapB401k[key];
                        }
                        foreach (Map401k map1 in maps)
                        {

                            if (bank == map1.Bank)
                            {
                                if (newrow[map1.MDSField] == System.DBNull.Value)
                                {
                                    newrow[map1.MDSField] = (decimal)emp.B401kDR[key];
                                }
                                else
                                {
                                    newrow[map1.MDSField] = Convert.ToDecimal(newrow[map1.MDSField]) + (decimal)emp.B401kDR[key];
                                }
                                if (newrow.Table.Columns.Contains(map1.MDSField + "YTD"))
                                {
                                    if (newrow[map1.MDSField + "YTD"] == System.DBNull.Value)
                                    {
                                        newrow[map1.MDSField + "YTD"] = (decimal)emp.B401kYTD[key];
                                    }
                                    else
                                    {
                                        newrow[map1.MDSField + "YTD"] = Convert.ToDecimal(newrow[map1.MDSField + "YTD"]) + (decimal)emp.B401kYTD[key];
                                    }
                                }
                            }
                        }
                    }

                    // A failure while checking or adding this one row is logged, and the loop
                    // moves on to the next bank and employee.
                    try
                    {
                        DataRow test = mds.EmployeeInfoTable.NewRow();
                        test["CompanyID"] = newrow["CompanyID"].ToString();
                        test["EmployeeID"] = newrow["EmployeeID"].ToString();
                        // The 401k row is added only if EmployeeInfoTable already has a row for
                        // the same company and employee.
                        if (mds.EmployeeInfoTable.GetUpdateRows(test).Length > 0)
                        {
                            mds.EmployeeContribution401k.AddRow(newrow);
                        }
                    }
                    catch (Exception ex)
                    {
                        IntegrationErrors.Add("Error adding 401k info. Error: " + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Reloads worksites, mapping each employee and state pair to a work site from GSWORKSITES.
        /// </summary>
        private void FillWorkSiteHash()
        {
            this.worksites.Clear();
            string sqlstr = "SELECT EMPID, STATE, WORKSITE FROM GSWORKSITES";
            try
            {
                using (SqlConnection cn = Syvetix.GSUtils.GreatPlains.GetSqlConnection(this.sqlserver, this.companyID, this.userid, this.password))
                {
                    SqlCommand command = new SqlCommand(sqlstr, cn);
                    using (GSSqlDataReader dr = (GSSqlDataReader)command.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            EmpStateKey key = new EmpStateKey(dr.GetString("EMPID"), dr.GetString("STATE"));
                            // When the same employee and state appear more than once, the first
                            // row read wins and later ones are ignored.
                            if (!this.worksites.Contains(key))
                            {
                                this.worksites.Add(key, dr.GetString("WORKSITE"));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                IntegrationErrors.Add("Unexpected error getting data from GSWORKSITES.  Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Loads the whole GSJOBCLASSMAP table into jobClassMap for GetJobClass. There is no catch
        /// here, so connection or query errors reach the caller.
        /// </summary>
        private void FillJobClassMap()
        {
            using (SqlConnection cn = Syvetix.GSUtils.GreatPlains.GetSqlConnection(this.sqlserver, this.companyID, this.userid, this.password))
            {
                this.jobClassMap = SqlUtils.ExecuteReader("SELECT JOBTITLE, EMPLOYEECLASS, DEPARTMENT, JOBCLASSIFICATION FROM GSJOBCLASSMAP", cn);
            }
        }

        /// <summary>
        /// Picks the job classification whose map row matches the most of title, class and
        /// department. The map values are trimmed and the arguments are compared as passed.
        /// </summary>
        private string GetJobClass(string jobtitle, string empclass, string department)
        {
            int matches = 0;
            int bestmatches = 0;
            // This default is returned when no row matches any field and no all-ALL row exists.
            string job = "ExecutiveOrSeniorManagers";
            string template = "";
            foreach (DataRow row in this.jobClassMap.Rows)
            {
                matches = 0;
                string jobtitlemap = row["JOBTITLE"].ToString().Trim();
                string empclassmap = row["EMPLOYEECLASS"].ToString().Trim();
                string departmentmap = row["DEPARTMENT"].ToString().Trim();
                string jobclassmap = row["JOBCLASSIFICATION"].ToString().Trim();
                // A row with ALL in all three fields sets the fallback classification, which is
                // used only if nothing else matches. The last such row wins.
                if (jobtitlemap == "ALL" && empclassmap == "ALL" && departmentmap == "ALL")
                {
                    job = jobclassmap;
                    continue;
                }
                if (jobtitlemap == jobtitle)
                {
                    matches++;
                }
                if (empclassmap == empclass)
                {
                    matches++;
                }
                if (departmentmap == department)
                {
                    matches++;
                }
                // Ties keep the earlier row. Example: row A matching title and class scores 2, and
                // a later row B matching class and department also scores 2, so A is kept. A row
                // matching all three fields returns at once.
                if (matches > bestmatches)
                {
                    bestmatches = matches;
                    template = jobclassmap;
                    if (bestmatches == 3)
                    {
                        return template;
                    }
                }
            }
            if (bestmatches == 0)
            {
                return job;
            }
            return template;
        }

        /// <summary>
        /// Builds the set of employees with a type 2 history row for the configured NMWorkersComp
        /// payroll code.
        /// </summary>
        private void FillWorkersCompHash()
        {
            this.workerscomp.Clear();
            // A row counts if its check date falls in the month up to ReportingDate, or if its
            // transaction period covers ReportingDate. DISTINCT gives one row per employee.
            string sqlstr = "SELECT DISTINCT EMPLOYID FROM UPR30300 WHERE PYRLRTYP = 2 AND PAYROLCD = " + SqlUtils.SqlPrep(this.otherinfo["NMWorkersComp"].ToString())
                + " AND (CHEKDATE BETWEEN " + SqlUtils.SqlPrep(this.ReportingDate.AddMonths(-1)) + " AND " + SqlUtils.SqlPrep(this.ReportingDate)
                + " OR " + SqlUtils.SqlPrep(this.ReportingDate) + " BETWEEN TRXBEGDT AND TRXENDDT)";
            try
            {
                using (SqlConnection cn = Syvetix.GSUtils.GreatPlains.GetSqlConnection(this.sqlserver, this.companyID, this.userid, this.password))
                {
                    SqlCommand command = new SqlCommand(sqlstr, cn);
                    using (GSSqlDataReader dr = (GSSqlDataReader)command.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            this.workerscomp.Add(dr.GetString("EMPLOYID"), true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                IntegrationErrors.Add("Unexpected error getting data for Workers Comp.  Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Reloads owners with each employee's ownership percentage and family code, for the 401k
        /// output.
        /// </summary>
        private void FillOwnersHash()
        {
            this.owners.Clear();
            string sqlstr = "SELECT EMPLOYEEID, PERCENTAGE, FAMILYCODE FROM GSOWNERS";
            try
            {
                using (SqlConnection cn = Syvetix.GSUtils.GreatPlains.GetSqlConnection(this.sqlserver, this.companyID, this.userid, this.password))
                {
                    SqlCommand command = new SqlCommand(sqlstr, cn);
                    using (GSSqlDataReader dr = (GSSqlDataReader)command.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            OwnerInfo info = new OwnerInfo(dr.GetDecimal("PERCENTAGE"), dr.GetString("FAMILYCODE"));
                            // A repeated employee ID makes Hashtable.Add throw, which ends the
                            // read. That error and the rows loaded before it are kept.
                            this.owners.Add(dr.GetString("EMPLOYEEID"), info);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                IntegrationErrors.Add("Unexpected error getting data from GSOWNERS.  Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Reloads officers as a set of employee IDs. The empty string values carry no meaning.
        /// </summary>
        private void FillOfficersHash()
        {
            this.officers.Clear();
            string sqlstr = "SELECT EMPLOYEEID FROM GSOFFICERS";
            try
            {
                using (SqlConnection cn = Syvetix.GSUtils.GreatPlains.GetSqlConnection(this.sqlserver, this.companyID, this.userid, this.password))
                {
                    SqlCommand command = new SqlCommand(sqlstr, cn);
                    using (GSSqlDataReader dr = (GSSqlDataReader)command.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            this.officers.Add(dr.GetString("EMPLOYEEID"), string.Empty);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                IntegrationErrors.Add("Unexpected error getting data from GSOFFICERS.  Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Reloads nonempclasses, mapping each employee class to its IS1099 flag.
        /// </summary>
        private void FillNonEmpClassesHash()
        {
            this.nonempclasses.Clear();
            string sqlstr = "SELECT EMPLOYEECLASS, IS1099 FROM GSNONEMPCLASSES";
            try
            {
                using (SqlConnection cn = Syvetix.GSUtils.GreatPlains.GetSqlConnection(this.sqlserver, this.companyID, this.userid, this.password))
                {
                    SqlCommand command = new SqlCommand(sqlstr, cn);
                    using (GSSqlDataReader dr = (GSSqlDataReader)command.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            string key = dr.GetString("EMPLOYEECLASS");
                            // The first row for a class wins, and later duplicates are skipped.
                            if (!this.nonempclasses.ContainsKey(key))
                            {
                                this.nonempclasses.Add(key, dr.GetBool("IS1099"));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                IntegrationErrors.Add("Unexpected error getting data from GSNONEMPCLASSES.  Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Builds the 401k code mappings used by FillUsingTranHist: mapD401k and mapB401k map
        /// payroll codes to a bank and mds field, and banks lists every bank seen.
        /// </summary>
        private void HashFill401kMap()
        {
            mapD401k.Clear();
            mapB401k.Clear();
            banks.Clear();

            string bank = "";
            // The non-Darwin query is filtered to the bank from the Bank401k setting.
            if (otherinfo.ContainsKey("Bank401k"))
            {
                bank = otherinfo["Bank401k"].ToString();
            }
            string sqlstr = "SELECT BANK, MDSFIELD, TYPE, PAYROLLCODE FROM GS401KMAP WHERE BANK = @bank";
            // Darwin runs read a separate table with no bank filter, so the @bank parameter added
            // below is not referenced by that query.
            if (darwin)
            {
                sqlstr = "SELECT DISTINCT BANK, MDSFIELD, TYPE, PAYROLLCODE FROM GS401KMAPDAR";
            }
            try
            {
                using (SqlConnection cn = Syvetix.GSUtils.GreatPlains.GetSqlConnection(this.sqlserver, this.companyID, this.userid, this.password))
                {
                    SqlCommand command = new SqlCommand(sqlstr, cn);
                    command.Parameters.AddWithValue("@bank", bank);
                    using (GSSqlDataReader dr = (GSSqlDataReader)command.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            string mdsfield = dr.GetString("MDSFIELD");
                            Map401k map = new Map401k(dr.GetString("BANK"), mdsfield);
                            string payrollcode = dr.GetString("PAYROLLCODE");
                            string type = dr.GetString("TYPE");
                            // The type is compared in lower case, so "Deduction" and "DEDUCTION"
                            // both match.
                            if (type.ToLower() == "deduction")
                            {
                                if (deductionin.Length > 0)
                                {
                                    deductionin += ", ";
                                }
                                // deductionin collects the codes as a comma-separated list of
                                // quoted values, e.g. 'D1', 'D2'. A code is appended before the
                                // duplicate check, so a rejected duplicate is still listed.
                                deductionin += "'" + payrollcode + "'";
                                try
                                {
                                    // In Darwin runs the first mapping for a code creates its
                                    // darMapD401k list and is also stored in mapD401k.
                                    if (darwin)
                                    {
                                        //Darwin is a little more complicated because it can have multiple fields mapped to the same deduction.
                                        if (this.mapD401k.Contains(payrollcode))
                                        {
                                            ((ArrayList)this.darMapD401k[payrollcode]).Add(map);
                                            // Extra Darwin mappings for a code already seen are
                                            // only added to the list, so mapD401k keeps the first
                                            // map; their bank is still collected.
                                            if (!banks.Contains(map.Bank))
                                            {
                                                // The continue skips the bank step at the end of the
                                                // loop, which is why the bank is collected here.
                                                banks.Add(map.Bank);
                                            }
                                            continue;
                                        }
                                        else
                                        {
                                            this.darMapD401k.Add(payrollcode, new ArrayList());
                                            ((ArrayList)this.darMapD401k[payrollcode]).Add(map);
                                        }
                                    }
                                    // Outside Darwin a second mapping for the same code makes
                                    // Hashtable.Add throw, and the catch reports it and drops that
                                    // mapping.
                                    this.mapD401k.Add(payrollcode, map);
                                }
                                catch (Exception)
                                {
                                    IntegrationErrors.Add("You have set up two 401k deduction mappings to the same deduction code.  The second mapping will be ignored. (Ignored Mapping - Code: " + dr.GetString("PAYROLLCODE") + ", Bank: " + map.Bank + ", Field: " + map.MDSField + ")");
                                }
                            }
                            else if (type.ToLower() == "benefit")
                            {
                                if (benefitin.Length > 0)
                                {
                                    benefitin += ", ";
                                }
                                // Benefit codes are collected into benefitin the same way
                                // deduction codes are collected into deductionin.
                                benefitin += "'" + payrollcode + "'";
                                try
                                {
                                    if (darwin)
                                    {
                                        //Darwin is a little more complicated because it can have multiple fields mapped to the same benefit.
                                        if (this.mapB401k.Contains(payrollcode))
                                        {
                                            ((ArrayList)this.darMapB401k[payrollcode]).Add(map);
                                            // A repeat Darwin benefit mapping is only appended to
                                            // the list, so mapB401k keeps the first one. Its bank
                                            // is collected here because the continue skips the
                                            // step below.
                                            if (!banks.Contains(map.Bank))
                                            {
                                                banks.Add(map.Bank);
                                            }
                                            continue;
                                        }
                                        else
                                        {
                                            // The list is created only if missing, so an existing
                                            // darMapB401k list for the code is reused.
                                            if (!this.darMapB401k.Contains(payrollcode))
                                            {
                                                this.darMapB401k.Add(payrollcode, new ArrayList());
                                            }
                                            ((ArrayList)this.darMapB401k[payrollcode]).Add(map);
                                        }
                                    }
                                    this.mapB401k.Add(payrollcode, map);
                                }
                                catch (Exception ex)
                                {
                                    IntegrationErrors.Add("You have set up two 401k benefit mappings to the same benefit code.  The second mapping will be ignored. (Ignored Mapping - Code: " + dr.GetString("PAYROLLCODE") + ", Bank: " + map.Bank + ", Field: " + map.MDSField + "); the exact exception was " + ex.ToString());
                                }
                            }
                            else
                            {
                                // A mapping of unknown type is logged and not stored, but its bank
                                // still reaches banks below.
                                IntegrationErrors.Add("The Type of the 401k mapping " + type + " is unknown.  Mapping will be ignored." +
                                    "(Ignored Mapping - Code: " + dr.GetString("PAYROLLCODE") + ", Bank: " + map.Bank + ", Field: " + map.MDSField + ")");
                            }
                            // Every bank read goes into banks once, and FillUsingTranHist writes
                            // one 401k row per employee for each of them.
                            if (!banks.Contains(dr.GetString("BANK")))
                            {
                                banks.Add(dr.GetString("BANK"));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                IntegrationErrors.Add("Unexpected error getting data from GS401KMAP.  Error: " + ex.Message);
            }
        }


        /// <summary>
        /// Loads the job list used by the CES work-site statistics, but only when chkCES is set.
        /// Otherwise pcnsJobs is left as it was.
        /// </summary>
        private void FillPCNSJobs()
        {
            try
            {
                if (BoolInfo("chkCES"))
                {
                    string sqlstr = "SELECT JOB FROM GSPCNSJOBS";
                    this.pcnsJobs.Clear();
                    using (SqlConnection cn = Syvetix.GSUtils.GreatPlains.GetSqlConnection(this.sqlserver, this.companyID, this.userid, this.password))
                    {
                        SqlCommand command = new SqlCommand(sqlstr, cn);
                        using (GSSqlDataReader dr = (GSSqlDataReader)command.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                this.pcnsJobs.Add(dr.GetString("JOB"));
                            }
                        }
                    }
                }
            }
            catch(Exception eX)
            {
                // Errors here go to the log file, not to IntegrationErrors, so a missing table
                // does not add an integration error.
                Logger.WriteToLog(eX, "Unexpected error filling Jobs for Current Employee Statistics (not critical) from GSPCNSJOBS.");
            }
        }
    }
}
