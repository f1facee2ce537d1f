/*
 * Builds rows of the in-memory report data set (mds) from Great Plains payroll and vendor tables.
 * It produces a Form 940 row per company or facility, with quarterly liabilities and per-state
 * credit reductions, plus new hire, SSNV, EEO, 401k and vendor rows. Values come from SQL
 * aggregates run on connections opened with the shared server, company and login fields, and from
 * the otherinfo settings. The binaryStream flag swaps most 940 queries for variants joined to
 * B3980200 and filtered by @FacilityID. It also makes FillCompany940Info repeat the 940 fill for
 * each facility row already in mds.CompanyInfoTable. Failures and success notes alike go into
 * IntegrationErrors, while most 940 steps log and rethrow so a failing facility stops the ones
 * after it.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Syvetix.GSUtils;
using Syvetix.Form94xWebServiceSpace;

namespace Syvetix
{
    public partial class GreatPlainsIntegration : IIntegration
    {
        private void FillCompany940Row(string compID)
        {
            Logger.WriteToLog("Filling 940");
            decimal TotalWages, ExemptedWages, State3AWages, Federal3Wages;
            bool useFringeBenefits, useGroupTermLife, useRetirement, useDependentCare, useOther;
            // Fringe benefits, dependent care and other are never set below, so their indicator
            // columns are always written as false.
            useFringeBenefits = useGroupTermLife = useRetirement = useDependentCare = useOther = false;


            using (SqlConnection conn = GreatPlains.GetSqlConnection(sqlserver, companyID, userid, password)) //q3v57
            {
                // The command is shared by every step, so each step replaces CommandText and
                // clears Parameters first; a step then sends only the parameters its own query
                // text declares. Both using blocks dispose the command and connection even when a
                // step rethrows.
                using (SqlCommand cmd = new SqlCommand("", conn)) //q3v57
                {
                    cmd.CommandTimeout = COMMANDTIMEOUT;

                    /* Filling All the Numbers */
                    #region Fill Payroll Wages for line 3
                    Logger.WriteToLog("Filling Line 3");
                    try
                    {
                        cmd.CommandText = "select SUM(GRWGPRN + Reported_Tips) from UPR30100 where VOIDED = 0 and YEAR1 = @Year";
                        if (binaryStream)
                        {
                            cmd.CommandText =
                                "select SUM(UPRTRXAM) from UPR30300 h " +
                                "join B3980200 BSEMP ON BSEMP.EMPLOYID = h.EMPLOYID " +
                                "where BSSI_Facility_ID = @FacilityID and PYRLRTYP = 1 and YEAR1 = @Year";
                            // @FacilityID is added only with the binaryStream text, because only
                            // that text declares it.
                            cmd.Parameters.AddWithValue("@FacilityID", compID);
                        }
                        cmd.Parameters.AddWithValue("@Year", ReportingDate.Year);
                        object tmpCalc = cmd.ExecuteScalar();
                        // SUM over no rows yields DBNull, which becomes 0. The cast unboxes the
                        // scalar as a decimal, so a scalar of any other type throws and is logged
                        // and rethrown below.
                        TotalWages = tmpCalc != DBNull.Value ? (decimal?)tmpCalc ?? 0 : 0;
                    }
                    catch (Exception ex)
                    {
                        Logger.WriteToLog(string.Format("Error while calculating line 3 of the 940. Thowing error. Sql: {0}", cmd.CommandText), ex);
                        throw ex;
                    }
                    #endregion

                    // Zero wages means no 940. The method returns before any Company940 or credit
                    // reduction row is added for this company or facility.
                    if (TotalWages == 0)
                    {
                        Logger.WriteToLog("Attempted to create a 940 for CompanyID " + compID + " but there were zero wages in history.");
                        return;
                    }
                    else
                    {
                        cmd.Parameters.Clear();
                        Federal3Wages = 0;
                        #region Fill Wages Over 7000 for Line 4
                        Logger.WriteToLog("Filling Line 4");
                        try
                        {
                            // 940 Screen Block 4
                            cmd.CommandText = "select SUM(PeriodWages) from GSEmployeeFutaWages f where f.[Year] = @Year";
                            if (binaryStream)
                            {
                                cmd.CommandText =
                                    "select SUM(PeriodWages) from GSEmployeeFutaWages f " +
                                    "join B3980200 BSEMP ON BSEMP.EMPLOYID = f.EmployeeID " +
                                    "where BSSI_Facility_ID = @FacilityID and f.[Year] = @Year";
                                cmd.Parameters.AddWithValue("@FacilityID", compID);
                            }
                            cmd.Parameters.AddWithValue("@Year", ReportingDate.Year);
                            object tmpCalc = cmd.ExecuteScalar();
                            Federal3Wages = tmpCalc != DBNull.Value ? (decimal?)tmpCalc ?? 0 : 0;
                        }
                        catch (Exception ex)
                        {
                            Logger.WriteToLog(string.Format("Error while calculating line 4 of the 940. Thowing error. Sql: {0}", cmd.CommandText), ex);
                            throw ex;
                        }
                        #endregion

                        // These calculations need to be done seperate so they dont fail if the previous fails
                        State3AWages = TotalWages - Federal3Wages;

                        #region Fill 4(abcde) and Retirement, Group Term, Dependent Care, Fringe Benefits and other indicators
                        Logger.WriteToLog("Filling Line 4abcde");
                        try
                        {
                            //Retirement
                            cmd.Parameters.Clear();
                            // These counts are not filtered by year or facility, so every facility
                            // in a run gets the same retirement and group term life flags. A flag
                            // is true when at least one UPR40900 row has W2BXNMBR 12 and one of
                            // the listed labels.
                            cmd.CommandText = "select count(*) from UPR40900 where W2BXNMBR = 12 and W2BXLABL in ('D', 'E', 'F', 'H', 'AA', 'BB')";
                            useRetirement = (int)cmd.ExecuteScalar() > 0;

                            //Group Term Life
                            cmd.Parameters.Clear();
                            cmd.CommandText = "select count(*) from UPR40900 where W2BXNMBR = 12 and W2BXLABL in ('M', 'N')";
                            useGroupTermLife = (int)cmd.ExecuteScalar() > 0;
                        }
                        catch (Exception ex)
                        {
                            Logger.WriteToLog(string.Format("Error while calculating line 4(abcde) of the 940. Thowing error. Sql: {0}", cmd.CommandText), ex);
                            throw ex;
                        }
                        #endregion

                        #region Fill Line 5, Exempt Wages
                        Logger.WriteToLog("Filling Line 5");
                        // Exempt Wages Totals
                        ExemptedWages = 0;  //q3v57 join BinaryStream facility querybilder
                        try
                        {
                            cmd.Parameters.Clear();
                            // Each row contributes its wages minus its taxable wages. For example,
                            // a row with 8,000 wages and 7,000 taxable adds 1,000 to
                            // ExemptedWages.
                            cmd.CommandText = "select sum(PeriodWages - PeriodTaxable) from GSEmployeeFutaWages where [Year] = @Year";
                            if (binaryStream)
                            {
                                cmd.CommandText =
                                    "select sum(PeriodWages - PeriodTaxable) from GSEmployeeFutaWages f " +
                                    "join B3980200 BSEMP ON BSEMP.EMPLOYID = f.EmployeeID " +
                                    "where BSSI_Facility_ID = @FacilityID and f.[Year] = @Year";
                                cmd.Parameters.AddWithValue("@FacilityID", compID);
                            }
                            cmd.Parameters.AddWithValue("@Year", ReportingDate.Year);
                            // A SUM aggregate always returns one row, so ExecuteScalar has a value
                            // to convert; a NULL sum does not parse as a number and ExemptedWages
                            // falls back to 0.
                            if (!Decimal.TryParse(cmd.ExecuteScalar().ToString(), out ExemptedWages))
                            {
                                ExemptedWages = 0;
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.WriteToLog(string.Format("Error while calculating line 5 of the 940. Thowing error. Sql: {0}", cmd.CommandText), ex);
                            throw ex;
                        }
                        #endregion

                        #region Fill Line 7abcd, 8
                        Logger.WriteToLog("Filling Line 7abcd, 8");

                        // line7 feeds the expected annual total outside 2011. Example: TotalWages
                        // 100,000, State3AWages 40,000 and ExemptedWages 35,000 give 100,000 -
                        // 75,000 = 25,000.
                        decimal line7 = TotalWages - (ExemptedWages + State3AWages);

                        decimal Q1Taxable = 0;
                        decimal Q2Taxable = 0;
                        decimal Q3Taxable = 0;
                        decimal Q4Taxable = 0;
                        decimal state1 = 0;
                        decimal state2 = 0;
                        decimal state3 = 0;
                        decimal state4 = 0;
                        decimal cleanstate1 = 0;
                        decimal cleanstate2 = 0;
                        // Inside the 2011 branch, rate applies to the first two quarters and
                        // altRate to the last two. The expected-total check further down uses the
                        // same two figures as literals.
                        decimal rate = 0.008m;
                        decimal altRate = 0.006m;

                        // Only 2011 outside binaryStream mode splits taxable wages by the quarter
                        // of PeriodEnd. In every other case state1-4 and cleanstate1-2 stay 0.
                        if (ReportingDate.Year == 2011 && !binaryStream)
                        {
                            Logger.WriteToLog("Filling first half of year numbers");
                            // These two dates appear only in the error message below; neither is
                            // passed to the query.
                            DateTime first_half_of_year_begin = new DateTime(ReportingDate.Year, 1, 1);
                            DateTime first_half_of_year_end = new DateTime(ReportingDate.Year, 12, 31);
                            try
                            {
                                cmd.Parameters.Clear();
                                cmd.CommandText =
                                    "select SUM(case when MONTH(PeriodEnd) in (1,2,3) then PeriodTaxable else 0 end) as Q1Taxable, " +
                                    "SUM(case when MONTH(PeriodEnd) in (4,5,6) then PeriodTaxable else 0 end) as Q2Taxable, " +
                                    "SUM(case when MONTH(PeriodEnd) in (7,8,9) then PeriodTaxable else 0 end) as Q3Taxable, " +
                                    "SUM(case when MONTH(PeriodEnd) in (10,11,12) then PeriodTaxable else 0 end) as Q4Taxable " +
                                    "from GSEmployeeFutaWages f where f.Year = @year";
                                if (binaryStream)
                                {
                                    cmd.CommandText =
                                        "select SUM(PeriodTaxable) from GSEmployeeFutaWages f " +
                                        "join B3980200 BSEMP ON BSEMP.EMPLOYID = f.EmployeeID " +
                                        "where BSSI_Facility_ID = @FacilityID and f.Year = @year";
                                    cmd.Parameters.AddWithValue("@FacilityID", compID);
                                }
                                cmd.Parameters.AddWithValue("@year", ReportingDate.Year);
                                // The aggregate query yields a single row, so the loop assigns the
                                // four quarter values once.
                                using (GSSqlDataReader reader = (GSSqlDataReader)cmd.ExecuteReader())
                                {
                                    while (reader.Read())
                                    {
                                        Q1Taxable = reader.GetDecimal("Q1Taxable");
                                        Q2Taxable = reader.GetDecimal("Q2Taxable");
                                        Q3Taxable = reader.GetDecimal("Q3Taxable");
                                        Q4Taxable = reader.GetDecimal("Q4Taxable");
                                    }
                                }
                                // cleanstate1 holds first-half taxable wages (Q1 + Q2) and
                                // cleanstate2 second-half (Q3 + Q4). They are written to
                                // FutaWagesBeforeJuly and FutaWagesAfterJune and also feed the
                                // 2011 expected total.
                                cleanstate1 = (Q1Taxable + Q2Taxable);
                                cleanstate2 = (Q3Taxable + Q4Taxable);
                            }
                            catch (Exception ex)
                            {
                                Logger.WriteToLog(string.Format("Error while calculating line 7b of the 940. Must not have had wages. FirstHalfBeginAndEnd: ({1}, {2}) Sql: {0}", cmd.CommandText, first_half_of_year_begin.ToShortDateString(), first_half_of_year_end.ToShortDateString()), ex);
                            }
                            // The catch above does not rethrow, so after a failure the rounding
                            // still runs on whatever was read, possibly 0. Rounding is to cents
                            // away from zero, e.g. Q1Taxable 12,345.67 × 0.008 = 98.76536 → 98.77
                            // and Q3Taxable 10,000 × 0.006 = 60.00.
                            state1 = Math.Round(Q1Taxable * rate, 2, MidpointRounding.AwayFromZero);
                            state2 = Math.Round(Q2Taxable * rate, 2, MidpointRounding.AwayFromZero);
                            state3 = Math.Round(Q3Taxable * altRate, 2, MidpointRounding.AwayFromZero);
                            state4 = Math.Round(Q4Taxable * altRate, 2, MidpointRounding.AwayFromZero);
                        }
                        #endregion

                        #region Fill lines 16a - d
                        Logger.WriteToLog("Filling lines 16a - d");
                        // quarters holds the four quarterly liabilities and quarterTotal their
                        // running sum, which is compared later with the expected annual total.
                        decimal[] quarters = new decimal[4];
                        decimal quarterTotal = 0;
                        DateTime beginDate = new DateTime(ReportingDate.Year, 1, 1);
                        // Quarter bounds: Jan 1 plus three months is Apr 1, minus one day gives
                        // Mar 31. The later passes cover Apr 1 to Jun 30, Jul 1 to Sep 30 and Oct
                        // 1 to Dec 31.
                        DateTime endDate = beginDate.AddMonths(3).AddDays(-1);
                        int qindex = 0;

                        // After the fourth quarter, beginDate becomes Jan 1 of the next year and
                        // the loop stops. qindex therefore runs from 0 to 3 and stays inside the
                        // four-element array.
                        while (beginDate.Year == ReportingDate.Year)
                        {
                            cmd.Parameters.Clear();
                            // Each quarter's liability is the sum of each row's taxable wages
                            // times its own TaxRate, rounded to cents in SQL, over rows whose
                            // PeriodEnd falls in the quarter.
                            cmd.CommandText 
                                = "select ROUND(SUM(PeriodTaxable * TaxRate), 2)"
                                + " from GSEmployeeFutaWages f "
                                + "where " + ((!binaryStream) ? "" : "BSSI_Facility_ID = @FacilityID AND ")
                                + "f.PeriodEnd between @BeginDate and @EndDate";
                            if (binaryStream)
                            {//q3v57
                                cmd.CommandText =
                                    "select ROUND(SUM(PeriodTaxable * TaxRate), 2) " +
                                    "from GSEmployeeFutaWages f " +
                                    "join B3980200 BSEMP ON BSEMP.EMPLOYID = f.EmployeeID " +
                                    "where BSSI_Facility_ID = @FacilityID and f.PeriodEnd between @BeginDate and @EndDate";
                                cmd.Parameters.AddWithValue("@FacilityID", compID);
                            }
                            cmd.Parameters.AddWithValue("@BeginDate", beginDate);
                            cmd.Parameters.AddWithValue("@EndDate", endDate);
                            try
                            {
                                // A quarter with no rows gives a NULL sum, which fails to parse,
                                // so that quarter is recorded as 0 and adds nothing to
                                // quarterTotal.
                                if (!Decimal.TryParse(cmd.ExecuteScalar().ToString(), out quarters[qindex]))
                                {
                                    quarters[qindex] = 0;
                                }
                                quarterTotal += quarters[qindex];
                            }
                            catch (Exception ex)
                            {
                                Logger.WriteToLog(string.Format("Error while calculating lines 16a - d of the 940. Thowing error. Sql: {0}", cmd.CommandText), ex);
                                // Rethrows to FillCompany940Info, so no 940 row is added for this
                                // company or facility.
                                throw;
                            }
                            beginDate = endDate.AddDays(1);
                            endDate = beginDate.AddMonths(3).AddDays(-1);
                            qindex++;
                        }

                        //Fill in each quarter from great plains.
                        if (ReportingDate.Year == 2011)
                        {
                            // In 2011 the queried quarter values are replaced by the rounded
                            // state1-4 figures. quarterTotal still holds the sum of the queried
                            // values, and that is what the difference check below compares
                            // against.
                            quarters[0] = state1;
                            quarters[1] = state2;
                            quarters[2] = state3;
                            quarters[3] = state4;
                        }
                        #endregion

                        #region Fill Company 940 MDS
                        Logger.WriteToLog("Filling 940 mds row");
                        // The row is filled here but added to Company940 only at the end, after
                        // the quarterly liability columns are set.
                        DataRow new940Row = mds.Company940.NewRow();
                        try
                        {
                            new940Row["CompanyID"] = compID;
                            new940Row["TotalPayments"] = TotalWages;	// Line # 3
                            new940Row["ExemptPayments"] = State3AWages;
                            new940Row["PaymentsMoreThan7000"] = ExemptedWages;
                            new940Row["FUTAFringeBenefitsIndicator"] = useFringeBenefits;
                            new940Row["FUTAGroupTermLifeIndicator"] = useGroupTermLife;
                            new940Row["FUTARetirementIndicator"] = useRetirement;
                            new940Row["FUTADependentCareIndicator"] = useDependentCare;
                            new940Row["FUTAOtherIndicator"] = useOther;
                            new940Row["SendARefundIndicator"] = true; // Always True
                            new940Row["DesigneeIndicator"] = false; // Always False
                            // The half-year wage columns are set only for 2011; in other years
                            // they are left unset.
                            if (ReportingDate.Year == 2011)
                            {
                                new940Row["FutaWagesBeforeJuly"] = cleanstate1;
                                new940Row["FutaWagesAfterJune"] = cleanstate2;
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.WriteToLog(string.Format("Error while adding 940 data to the mds."), ex);
                            throw ex;
                        }
                        #endregion

                        #region Fill Credit Reduction Information
                        // CreditReductionTotal stays 0 before 2011 and when no state rows are
                        // found. Otherwise it is added in full to the fourth quarter's liability.
                        decimal CreditReductionTotal = 0;
                        // We just need to have a column for the total.  Individual quarters aren't needed
                        if (ReportingDate.Year >= 2011)
                        {
                            Logger.WriteToLog("Schedule A for 2011 or later");
                            // Fill All the Rates
                            Dictionary<string, decimal> rates = new Dictionary<string, decimal>();
                            // Rates are requested for Dec 31 of the reporting year and stored by
                            // the State value the service returns.
                            Form94xWebService ws = new Form94xWebService();
                            try
                            {
                                string passcode = "YOUR_SERVICE_PASSCODE";
                                // If the service call fails, the error is logged and reported and
                                // the dictionary stays empty, so every state's credit reduction
                                // becomes 0. A duplicate state in the reply throws inside the
                                // loop, and the states after it are left out.
                                StateReductionRate[] reductions = ws.GetReductionRates(passcode, new DateTime(ReportingDate.Year, 12, 31));
                                foreach (StateReductionRate sr in reductions)
                                    rates.Add(sr.State, sr.ReductionRate);
                            }
                            catch (Exception ex)
                            {
                                Logger.WriteToLog("Unable to pull rates from web service: " + ex.Message);
                                IntegrationErrors.Add("Unable to pull credit reduction rates from web service. Credit reductions were not applied to the 940. Error: " + ex.Message);
                            }
                            try
                            {
                                cmd.Parameters.Clear();
                                // Groups the whole year's taxable wages by SutaState and leaves
                                // out rows whose state is blank after trimming.
                                cmd.CommandText = "select SutaState, sum(PeriodTaxable) as PeriodTaxable from GSEmployeeFutaWages f where " + ((!binaryStream) ? "" : "BSSI_Facility_ID = @FacilityID AND ") + "f.PeriodEnd between @BeginDate and @EndDate and LEN(RTRIM(SutaState)) > 0 group by SutaState";//q3v57
                                if (binaryStream)
                                {
                                    cmd.CommandText =
                                        "select SutaState, sum(PeriodTaxable) as PeriodTaxable from GSEmployeeFutaWages f " +
                                        "join B3980200 BSEMP ON BSEMP.EMPLOYID = f.EmployeeID " +
                                        "where BSSI_Facility_ID = @FacilityID and LEN(RTRIM(SutaState)) > 0 and f.PeriodEnd between @BeginDate and @EndDate group by SutaState";
                                    cmd.Parameters.AddWithValue("@FacilityID", compID);
                                }
                                cmd.Parameters.AddWithValue("@BeginDate", new DateTime(ReportingDate.Year, 1, 1));
                                cmd.Parameters.AddWithValue("@EndDate", new DateTime(ReportingDate.Year, 12, 31));
                            
                                using (GSSqlDataReader reader = (GSSqlDataReader)cmd.ExecuteReader())
                                {
                                    while (reader.Read())
                                    {
                                        DataRow row = mds.Company940StateCreditReductions.NewRow();
                                        row["CompanyID"] = compID;
                                        // Column 0 is SutaState and column 1 is the summed
                                        // PeriodTaxable, following the SELECT order.
                                        string state = reader.GetString(0);
                                        row["State"] = state;
                                        decimal taxable = reader.GetDecimal(1);
                                        row["FutaTaxableWages"] = taxable;
                                        decimal reductionRate = 0;
                                        // A state with no rate from the service gets a 0 rate and
                                        // a 0 reduction but still gets a row. When the service
                                        // call failed, this applies to every state.
                                        if (rates.ContainsKey(state))
                                            reductionRate = rates[state];
                                        row["ReductionRate"] = reductionRate;
                                        // Example: taxable 50,000 at rate 0.003 gives 150.00.
                                        // Rounding is per state, and CreditReductionTotal sums the
                                        // rounded values.
                                        decimal reduction = Math.Round(reductionRate * taxable, 2, MidpointRounding.AwayFromZero);
                                        row["CreditReduction"] = reduction;
                                        // The reduction is added to the total before AddRow, so it
                                        // still counts toward the fourth quarter even if its row
                                        // fails to be added.
                                        CreditReductionTotal += reduction;
                                        try
                                        {
                                            mds.Company940StateCreditReductions.AddRow(row);
                                        }
                                        catch (Exception ex)
                                        {
                                            IntegrationErrors.Add("Unable to add state taxable wage information to 940 reductions. Error:" + ex.Message);
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.WriteToLog(string.Format("Error while calculating Credit Reduction Rates. Thowing error. Sql: {0}", cmd.CommandText), ex);
                                throw ex;
                            }
                        }
                        #endregion

                        #region Fill Differences in Quarters between 940 match and GP Filling

                        // diffIfNeg is the gap between the annual liability computed from totals
                        // and the sum of the four quarterly results. It stays 0 when they match.
                        decimal diffIfNeg = 0;
                        {
                            decimal totalTaxableTotal = 0;
                            if (ReportingDate.Year == 2011)
                            {
                                // 2011 example: cleanstate1 20,000 and cleanstate2 10,000 give
                                // 20,000 × 0.008 + 10,000 × 0.006 = 160 + 60 = 220.
                                totalTaxableTotal = cleanstate2 * 0.006m + cleanstate1 * 0.008m;
                            }
                            else
                                totalTaxableTotal = line7 * 0.006m;  // if someone goes negative because of a big credit reduction we want it to auto add to Q4, 
                                                                     // during our tests it only happened for negative amounts

                            if (totalTaxableTotal != quarterTotal)
                            {
                                // Example: an expected 150.00 against a quarterTotal of 148.50
                                // gives 1.50. A negative gap lowers the fourth quarter instead.
                                diffIfNeg = Math.Round(totalTaxableTotal - quarterTotal, 2);
                            }

                            #endregion
                            #region Save 940 Data
                            for (int i = 0; i < quarters.Length; i++)
                            {
                                // The columns QuarterFUTALiability1 to 4 are named by index, and
                                // only the fourth gets diffIfNeg and CreditReductionTotal added.
                                // Example: quarters[3] 40.00, diffIfNeg 1.50 and reductions 150.00
                                // give 191.50.
                                new940Row["QuarterFUTALiability" + (i + 1).ToString()] = quarters[i] + (i == 3 ? diffIfNeg : 0) + (i == 3 ? CreditReductionTotal : 0);
                            }
                            // The row is added only here, so any rethrown failure above leaves
                            // this company or facility without a Company940 row.
                            mds.Company940.Rows.Add(new940Row);
                            #endregion
                        }
                    }
                }
            }

        }

        /// <summary>
        /// With binaryStream it runs FillCompany940Row for each CompanyID in mds.CompanyInfoTable,
        /// so that table must be filled first; otherwise it runs once for the companyID field. A
        /// rethrown error skips the remaining facilities and becomes one IntegrationErrors message.
        /// </summary>
        private void FillCompany940Info()
        {
            try
            {
                if (binaryStream)
                {  //q3v57
                    foreach (DataRow facility in mds.CompanyInfoTable.Rows) //q3v50
                        FillCompany940Row(facility["CompanyID"].ToString());
                }
                else FillCompany940Row(companyID);
            }
            catch (Exception ex)
            {
                IntegrationErrors.Add("There was a error reading from the SQL table GS940CAPTURE.  Error: " + ex.Message);
            }
        }
        /// <summary>
        /// Adds one CompanyNewHire row for the reporting period under the companyID field, using
        /// otherinfo settings. As a side effect it stores the parsed waiting period in the
        /// healthinsurancewaitingperiod field before the row is added.
        /// </summary>
        private void FillCompanyNewHireInfo()
        {
            try
            {
                DataRow new_hire_info = mds.CompanyNewHire.NewRow();
                new_hire_info["CompanyID"] = companyID;
                new_hire_info["StartDate"] = ReportingPeriodBeginDate;
                new_hire_info["EndDate"] = ReportingPeriodEndDate;
                new_hire_info["IowaEINSuffix"] = (string)otherinfo["IowaEINSuffix"];
                // int.Parse throws on a missing or non-numeric setting. The outer catch then
                // reports it, no row is added and the field keeps its earlier value.
                healthinsurancewaitingperiod = int.Parse((string)otherinfo["HealthInsuranceWaitingPeriod"]);
                new_hire_info["HealthInsuranceAvailableWaitingPeriod"] = healthinsurancewaitingperiod;
                try
                {
                    mds.CompanyNewHire.AddRow(new_hire_info);
                    // The success note also goes into IntegrationErrors, so that list carries
                    // informational messages as well as failures.
                    IntegrationErrors.Add("NewHire Information was added to the MDS with a date range of " +
                        this.ReportingPeriodBeginDate.ToShortDateString() + " to " +
                        this.ReportingPeriodEndDate.ToShortDateString() + ".");
                }
                catch (Exception ex)
                {
                    IntegrationErrors.Add("Error adding company new hire info. Error: " + ex.Message);
                }
            }
            catch (Exception ex)
            {
                IntegrationErrors.Add("Unexpected error adding CompanyNewHireInfo.  Error: " + ex.Message);
            }
        }
        private void FillCompanySSNVInfo()
        {
            try
            {
                DataRow new_ssnv_info = mds.CompanySSNVInfo.NewRow();
                new_ssnv_info["CompanyID"] = companyID;
                // When SSNVUseDates is set, the reporting period is used; otherwise the range is
                // DateTime.MinValue to DateTime.MaxValue. Either way, the success message below
                // prints the reporting period dates.
                if (BoolInfo("SSNVUseDates"))
                {
                    new_ssnv_info["SSNVStartDate"] = ReportingPeriodBeginDate;
                    new_ssnv_info["SSNVEndDate"] = ReportingPeriodEndDate;
                }
                else
                {
                    new_ssnv_info["SSNVStartDate"] = DateTime.MinValue;
                    new_ssnv_info["SSNVEndDate"] = DateTime.MaxValue;
                }
                new_ssnv_info["RequesterID"] = (string)otherinfo["RequesterID"];
                new_ssnv_info["IncludeInactiveIndicator"] = BoolInfo("IncludeInactiveIndicator");
                try
                {
                    mds.CompanySSNVInfo.AddRow(new_ssnv_info);
                    IntegrationErrors.Add("SSNV Information was added to the MDS with a date range of " +
                        this.ReportingPeriodBeginDate.ToShortDateString() + " to " +
                        this.ReportingPeriodEndDate.ToShortDateString() + ".");
                }
                catch (Exception ex)
                {
                    IntegrationErrors.Add("Error adding company ssnv info. Error: " + ex.Message);
                }
            }
            catch (Exception ex)
            {
                IntegrationErrors.Add("Unexpected error adding CompanySSNVInfo.  Error: " + ex.Message);
            }
        }
        /// <summary>
        /// Adds one CompanyEEOInfo row for the reporting period, with flags from BoolInfo and
        /// identifiers from otherinfo. A failed cast or any other error adds a message instead of a
        /// row.
        /// </summary>
        private void FillCompanyEEOInfo()
        {
            try
            {
                DataRow new_eeo_info = mds.CompanyEEOInfo.NewRow();
                new_eeo_info["CompanyID"] = companyID;
                new_eeo_info["EEOStartDate"] = ReportingPeriodBeginDate;
                new_eeo_info["EEOEndDate"] = ReportingPeriodEndDate;
                new_eeo_info["EEO11AIndicator"] = BoolInfo("EEOq11a");
                new_eeo_info["EEO11BIndicator"] = BoolInfo("EEOq11b");
                new_eeo_info["EEO11CIndicator"] = BoolInfo("EEOq11c");
                new_eeo_info["EEOSingleFilerIndicator"] = BoolInfo("EEOSingleFiler");
                new_eeo_info["EEOCompanyNumber"] = (string)otherinfo["EEOCompanyNumber"];
                // The main unit number column is read from the EEOUnitNumber key.
                new_eeo_info["EEOMainUnitNumber"] = (string)otherinfo["EEOUnitNumber"];
                new_eeo_info["EEOPrimaryLocationID"] = (string)otherinfo["EEOPrimaryLocationID"];
                new_eeo_info["NAICS"] = (string)otherinfo["NAICS"];
                try
                {
                    mds.CompanyEEOInfo.AddRow(new_eeo_info);
                    IntegrationErrors.Add("EEO Information was added to the MDS with a date range of " +
                        this.ReportingPeriodBeginDate.ToShortDateString() + " to " +
                        this.ReportingPeriodEndDate.ToShortDateString() + ".");
                }
                catch (Exception ex)
                {
                    IntegrationErrors.Add("Error adding company eeo info. Error: " + ex.Message);
                }
            }
            catch (Exception ex)
            {
                IntegrationErrors.Add("Unexpected error adding CompanyEEOInfo.  Error: " + ex.Message);
            }
        }
        /// <summary>
        /// Adds a CompanyContribution401k row for each entry in banks. Each plan number comes from
        /// a bank-to-plan map built from GS401KDAR when darwin is set, or from the single bank and
        /// plan pair in otherinfo.
        /// </summary>
        private void FillCompany401kInfo()
        {
            try
            {
                //This hashtable will have Bank Types as the Key and Plan Numbers as the value.
                Hashtable banktable = new Hashtable();
                if (darwin)
                {
                    string sql = "SELECT DISTINCT BANK, PLANNUMBER FROM GS401KDAR WHERE PLANNUMBER != ''";
                    using (SqlConnection conn = GreatPlains.GetSqlConnection(sqlserver, companyID, userid, password)) //q3v57
                    {
                        SqlCommand cmd = new SqlCommand(sql, conn);
                        using (GSSqlDataReader reader = (GSSqlDataReader)cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // If a bank appears with several plan numbers, only the first one
                                // read is kept.
                                if (!banktable.Contains(reader.GetString("BANK")))
                                {
                                    banktable.Add(
                                        reader.GetString("BANK"),
                                        reader.GetString("PLANNUMBER"));
                                }
                            }
                        }
                    }
                }
                else
                {
                    banktable.Add(otherinfo["Bank401k"].ToString(), otherinfo["PlanNumber401k"].ToString());
                }
                HashFill401kMap();
                // Then we loop through each bank and see if we add the Plan Number to the MDS.
                //banks is only filled with banks that have plan numbers, 
                //so the banks that dont have a planNumber (like roth contributions) are not filled below.
                //This prevents a missing plan number record from getting into the file
                foreach (string bank in banks)
                {
                    // Put the 401k bank into the MDS
                    DataRow new_401k_info = mds.CompanyContribution401k.NewRow();
                    new_401k_info["CompanyID"] = companyID;
                    new_401k_info["Type"] = bank;
                    // The Hashtable indexer returns null for a missing key, so a bank in banks
                    // without a banktable entry gets a null PlanNumber.
                    new_401k_info["PlanNumber"] = banktable[bank] as string;
                    new_401k_info["ContributionStartDate"] = ReportingPeriodBeginDate;
                    new_401k_info["ContributionEndDate"] = ReportingPeriodEndDate;
                    try
                    {
                        mds.CompanyContribution401k.AddRow(new_401k_info);
                        // Each bank added successfully gets its own message in IntegrationErrors.
                        IntegrationErrors.Add("401k Information for bank " + bank +
                            " was added to the MDS with a date range of " +
                            this.ReportingPeriodBeginDate.ToShortDateString() + " to " +
                            this.ReportingPeriodEndDate.ToShortDateString() + ".");
                    }
                    catch (Exception ex)
                    {
                        IntegrationErrors.Add("Error adding company 401k info. Error: " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                IntegrationErrors.Add("Unexpected error adding Company401kInfo.  Error: " + ex.Message);
            }
        }
        /// <summary>
        /// Copies every row of the 1099 table (GSBS1099 with binaryStream, GS1099 otherwise),
        /// left-joined to PM00200 for user fields and country. Each row becomes a VendorInfo update
        /// and a Vendor1099Info row, with reader columns matched to table columns by name. The
        /// progress bar's maximum is that table's row count, and the bar advances once per row
        /// read.
        /// </summary>
        private void FillVendorInfo(ProgressBar prog)
        {
            string table = binaryStream ? "GSBS1099" : "GS1099";

            using (SqlConnection conn = GreatPlains.GetSqlConnection(sqlserver, companyID, userid, password)) { //q3v57
                prog.Maximum = (int)GSUtils.SqlUtils.ExecuteScalar("SELECT COUNT(*) FROM " + table, conn);
                prog.Value = 0;
                // An exception outside the per-row try below ends the read loop, so vendors after
                // it are skipped and a single message is reported.
                try
                {
                    using (GSSqlDataReader reader = (GSSqlDataReader)GSUtils.SqlUtils.GetReader("SELECT t.*, v.USERDEF1 as UserDefined1, v.USERDEF2 as UserDefined2, v.COUNTRY as CountryName FROM " + table + " t left join PM00200 v on v.VENDORID = t.VENDORID", conn))
                    {
                        while (reader.Read()) //select * for each 1099 but and vendor info vendorid
                        {
                            prog.Increment(1);
                            DataRow vInfoRow = mds.VendorInfo.NewRow();
                            DataRow v1099Row = mds.Vendor1099Info.NewRow();

                            vInfoRow["CompanyID"]
                                = v1099Row["CompanyID"]
                                = companyID;
                            // In binaryStream mode each vendor row belongs to the facility in its
                            // FacilityID column, which replaces companyID.
                            if (binaryStream)
                                vInfoRow["CompanyID"]
                                    = v1099Row["CompanyID"]
                                    = (string)reader.GetString("FacilityID");

                            for (int idx = 0; idx < reader.FieldCount; idx++)
                            {
                                string column = reader.GetName(idx);
                                // BinaryStream : "v" is the pm00200 alias in query q3v57
                                if (column == "STATE")
                                    column = "vState";
                                // Renaming happens before matching: any of these four state
                                // columns maps to State, and CORRECTEDRETURN maps to
                                // Corrected1099Indicator.
                                if (column == "TEN99STATE" || column == "FILINGSTATE" || column == "VENDORSTATE" || column == "1099STATE")
                                    column = "State";
                                if (column == "CORRECTEDRETURN")
                                    column = "Corrected1099Indicator";

                                // Candidates are tried in order and the first found in either
                                // table wins: the name itself, the name with a v prefix, then the
                                // uppercased name with TEN99 removed. If none match, the name is
                                // kept and the checks below drop the value.
                                string[] mapToColumns = { column, "v" + column, column.ToUpper().Replace("TEN99", "") };

                                foreach (string col in mapToColumns)
                                {
                                    if (vInfoRow.Table.Columns.Contains(col) || v1099Row.Table.Columns.Contains(col))
                                    {
                                        column = col;
                                        break;
                                    }
                                }

                                //Set the value into the 2 different 1099 tables
                                if (vInfoRow.Table.Columns.Contains(column))
                                {
                                    vInfoRow[column] = reader.GetString(idx);
                                }
                                if (v1099Row.Table.Columns.Contains(column))
                                {
                                    v1099Row[column] = reader.GetString(idx);
                                }
                            }
                            try
                            {
                                // UpdateRow runs first; if it throws, the 1099 row is not added.
                                // That failure is only logged and never reaches IntegrationErrors.
                                mds.VendorInfo.UpdateRow(vInfoRow);
                                mds.Vendor1099Info.AddRow(v1099Row);
                            }
                            catch (Exception ex)
                            {
                                //darwin, DAR needs a record for each Facility_ID where a vendor may be valid, like the employee table below
                                //q3v57 because of that, very likely to cause errors when facilities haven't been set up on binarystream yet.
                                Logger.WriteToLog(
                                    string.Format("Unexpected error while adding vendor information for Vendor {0} for company {1}, the likely cause is that the company doesnt exist because they didnt set it up in BinaryStream."
                                        , vInfoRow["VendorID"].ToString()
                                        , vInfoRow["CompanyID"].ToString())
                                            , ex);
                                continue;
                            }
                        }
                    }
                }
                catch (UserFriendlyException ex)
                {
                    // A UserFriendlyException passes its own message to IntegrationErrors; any
                    // other exception gets a generic message, with details only in the log.
                    Logger.WriteToLog("Error filling new vendor info", ex);
                    IntegrationErrors.Add(ex.Message);
                }
                catch (Exception ex)
                {
                    Logger.WriteToLog("Error filling new vendor info", ex);
                    IntegrationErrors.Add("Unexpected error adding CompanyVendor1099Info.");
                }
            }
        }
        /// <summary>
        /// Adds a VendorInfo row for every PM00200 vendor, copying a fixed set of name and address
        /// columns. CompanyID is always the companyID field, in both modes.
        /// </summary>
        private void FillVendorCensus(ProgressBar prog)
        {
            using (SqlConnection conn = GreatPlains.GetSqlConnection(sqlserver, companyID, userid, password)) //q3v57
            {
                // The progress bar's maximum is the count of the same table the reader walks, and
                // the bar advances once per vendor.
                prog.Maximum = (int)GSUtils.SqlUtils.ExecuteScalar("SELECT COUNT(*) FROM PM00200", conn);
                prog.Value = 0;
                try
                {
                    using (GSSqlDataReader reader = (GSSqlDataReader)GSUtils.SqlUtils.GetReader("SELECT * FROM PM00200", conn))
                    {
                        while (reader.Read())
                        {
                            prog.Increment(1);
                            DataRow vInfoRow = mds.VendorInfo.NewRow();

                            vInfoRow["CompanyID"] = companyID;
                            vInfoRow["VendorID"] = reader.GetString("VENDORID");
                            vInfoRow["VendorName"] = reader.GetString("VENDNAME");
                            vInfoRow["vAddress1"] = reader.GetString("ADDRESS1");
                            vInfoRow["vAddress2"] = reader.GetString("ADDRESS2");
                            vInfoRow["vCity"] = reader.GetString("CITY");
                            vInfoRow["vState"] = reader.GetString("STATE");
                            vInfoRow["vZip"] = reader.GetString("ZIPCODE");
                            // Rows are added with Rows.Add directly, inside a try that wraps the
                            // whole loop. An exception on one vendor therefore ends the loop, and
                            // later vendors are not added.
                            mds.VendorInfo.Rows.Add(vInfoRow);
                        }
                    }
                }
                catch (UserFriendlyException ex)
                {
                    Logger.WriteToLog("Error filling new vendor info (census)", ex);
                    IntegrationErrors.Add(ex.Message);
                }
                catch (Exception ex)
                {
                    Logger.WriteToLog("Error filling new vendor info (census)", ex);
                    IntegrationErrors.Add("Unexpected error adding CompanyVendor1099Info.");
                }
            }
        }
    }
}
