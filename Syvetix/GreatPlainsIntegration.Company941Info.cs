/*
 * Reads one quarter of Form 941 payroll tax figures from a Great Plains SQL database into the mds
 * Company941 and Company941ScheduleB tables, and supplies FUTA rate and wage limit lookups.
 * FillCompany941Info uses one connection and one reused command in a fixed order: schema probes
 * for optional columns, a per-employee Medicare wage sum that yields the additional Medicare
 * wages, and then the captured 941 rows for the quarter end. The captured rows come from
 * GS941CAPTURE, or from B3980109 when binaryStream is set, with columns aliased to the same names
 * so one reading loop serves both. Each captured row adds one Company941 row and 93 schedule B
 * rows, and errors are collected in IntegrationErrors instead of being thrown.
 */
using System;
using System.Data;
using System.Web.Services;
using System.Windows.Forms;
using System.Data.SqlClient;
using Syvetix.GSUtils;
using System.Text;

namespace Syvetix
{
    public partial class GreatPlainsIntegration : Syvetix.IIntegration
    {
        /// <summary>
        /// Treats ReportingDate as the last day of the quarter and reads the sqlserver, companyID,
        /// userid, password, binaryStream, ver and mds fields of the instance.
        /// </summary>
        private void FillCompany941Info()
        {
            // Any failure in connecting, querying or reading ends the whole method with a single
            // message that names GS941CAPTURE, even on the B3980109 path, and rows already added
            // to mds stay in place.
            try
            {
                // The using block closes the connection on every exit path, including an exception
                // caught below.
                using (SqlConnection conn = GSUtils.GreatPlains.GetSqlConnection(sqlserver, companyID, userid, password))
                {
                    // Each query below reuses this command by replacing its text, so its
                    // parameters carry over from one step to the next until they are cleared.
                    SqlCommand comm = new SqlCommand("", conn);
                    // Counts whether GS941CAPTURE has a TotalQualifiedQuarter column, and the
                    // result decides whether the COBRA and HIRE columns are added to the capture
                    // query.
                    comm.CommandText = "select COUNT(*) from syscolumns sc join sysobjects so on so.id = sc.id where so.name = 'GS941CAPTURE' and sc.name = 'TotalQualifiedQuarter'";
                    bool a13ExistsOnGS941CAPTURE = (int)comm.ExecuteScalar() > 0;

                    // If UPR30100 has FICAMed_TipsPay_Run, the fragment " + FICAMed_TipsPay_Run"
                    // is placed inside each SUM below, giving SUM(FICAMWGP + FICAMed_TipsPay_Run),
                    // and otherwise only FICAMWGP is summed.
                    comm.CommandText = "SELECT COUNT(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE COLUMN_NAME = 'FICAMed_TipsPay_Run' AND TABLE_NAME = 'UPR30100'";
                    string fICAMed_TipsPay_Run_Select = (int)comm.ExecuteScalar() > 0 ? " + FICAMed_TipsPay_Run" : "";

                    // Company-wide total of additional Medicare wages, which stays 0 when no check
                    // rows exist or no employee passes the threshold.
                    decimal additionalTaxWages = 0;

                    // Builds one row per employee covering non-voided checks from YearStart
                    // through QtrEnd (BETWEEN includes both ends), split into checks dated on or
                    // after QtrStart (this quarter) and those before it (earlier quarters of the
                    // year).
                    comm.CommandText = "	SELECT EMPLOYID AS EmployeeID ";
                    comm.CommandText += string.Format(",SUM(FICAMWGP{0}) AS AnnualWages ",fICAMed_TipsPay_Run_Select);
                    comm.CommandText += string.Format(",SUM(case when CHEKDATE >= @QtrStart then FICAMWGP{0} else 0 end) as QuartersWages ", fICAMed_TipsPay_Run_Select);
                    comm.CommandText += string.Format(",SUM(case when CHEKDATE < @QtrStart then FICAMWGP{0} else 0 end) as PrevQuartersWages ", fICAMed_TipsPay_Run_Select);
                    comm.CommandText += "FROM UPR30100 ";
                    comm.CommandText += "WHERE CHEKDATE BETWEEN @YearStart ";
                    comm.CommandText += "AND @QtrEnd ";
                    comm.CommandText += "AND VOIDED = 0 ";
                    comm.CommandText += "GROUP BY EMPLOYID ";

                    // Adding one day moves a quarter-end date to the first day of the next
                    // quarter, and going back three months gives the first day of this quarter:
                    // 2013-06-30 becomes 2013-07-01 and then 2013-04-01, and 2013-03-31 becomes
                    // 2013-01-01.
                    comm.Parameters.AddWithValue("QtrStart", ReportingDate.AddDays(1).AddMonths(-3));
                    comm.Parameters.AddWithValue("QtrEnd", ReportingDate);
                    // Calendar year start, so AnnualWages is year-to-date through the reporting
                    // date.
                    comm.Parameters.AddWithValue("YearStart", new DateTime(ReportingDate.Year, 1, 1));
                    comm.Parameters.AddWithValue("PrevQtrEnd", ReportingDate.AddDays(1).AddMonths(-3).AddDays(-1));

                    GSUtils.Logger.WriteToLog("Calc Additional Med Wages");

                    // Columns are read by name through GSSqlDataReader's GetDecimal(string).
                    using (GSSqlDataReader sqlReader = (GSSqlDataReader)comm.ExecuteReader())
                    {
                        decimal currQtrWages;
                        decimal annualWages;
                        decimal prevQtrWages;
                        // Per-employee wage threshold for the additional Medicare wages.
                        decimal taxFreeAmount = new decimal(200000);
                        decimal additionalMedWages = new decimal(0);

                        while (sqlReader.Read())
                        {
                            // Reset for each employee, so an employee at or below the threshold
                            // adds nothing.
                            additionalMedWages = new decimal(0);
                            prevQtrWages = sqlReader.GetDecimal("PrevQuartersWages");
                            currQtrWages = sqlReader.GetDecimal("QuartersWages");
                            annualWages = sqlReader.GetDecimal("AnnualWages");

                            // Room left under the threshold at quarter start is max(200000 - prev,
                            // 0), and current wages above that room count. For example, with prev
                            // 150000, curr 80000 and annual 230000, the room is 50000 and the
                            // result is 30000. With prev 250000 and curr 40000, the room is 0 and
                            // all 40000 counts.
                            if (annualWages > taxFreeAmount)
                                additionalMedWages = Math.Min(currQtrWages - Math.Max(taxFreeAmount - prevQtrWages, 0), currQtrWages);


                            additionalTaxWages += additionalMedWages;
                        }

                        
                    }

                    // Formats the total as currency under the current culture.
                    GSUtils.Logger.WriteToLog("Additional Med Wages amount: " + additionalTaxWages.ToString("c"));

                    // Drops QtrStart, QtrEnd, YearStart and PrevQtrEnd so the capture query and
                    // the B3980109 probe run with only @QuarterEnd.
                    comm.Parameters.Clear();
                    comm.Parameters.AddWithValue("QuarterEnd", this.ReportingDate);
                    // Each fragment starts with a space and ends with a comma so the pieces join
                    // into valid SQL. The per-day columns LIABILITYMONTHm_d for months 1 to 3 and
                    // days 1 to 31 match the names built in the schedule B loop.
                    string lsSql = "SELECT QUARTEREND, EMPCOUNT, WAGESTIPSOTHER, FEDTAXWH, FEDTAXADJ,";
                    lsSql += " SSWAGES, FICASSTAXRATE, SSTAX, TAXABLETIPS, TAXONTOPS,";
                    lsSql += " MEDICAREWAGESANDTIPS, FICAMEDICARETAXRATE, MEDICARETAX,";
                    lsSql += " FICATAXTOTAL, FICATAXTOTALADJUSTMENT, FICATAXOTHERADJUSMENET, FICATAXFRACTIONERROR, FICATAXTOTALADJUSTED,";
                    lsSql += " TAXTOTALS, EICPAYMENTSQTD, TAXNETQTD,";
                    lsSql += " TAXLIABILITYMONTH1, TAXLIABILITYMONTH2, TAXLIABILITYMONTH3, TAXLIABILITYTOTAL,";
                    lsSql += " LIABILITYMONTH1_1, LIABILITYMONTH1_2, LIABILITYMONTH1_3, LIABILITYMONTH1_4, LIABILITYMONTH1_5, LIABILITYMONTH1_6, LIABILITYMONTH1_7, LIABILITYMONTH1_8, LIABILITYMONTH1_9, LIABILITYMONTH1_10,";
                    lsSql += " LIABILITYMONTH1_11, LIABILITYMONTH1_12, LIABILITYMONTH1_13, LIABILITYMONTH1_14, LIABILITYMONTH1_15, LIABILITYMONTH1_16, LIABILITYMONTH1_17, LIABILITYMONTH1_18, LIABILITYMONTH1_19, LIABILITYMONTH1_20,";
                    lsSql += " LIABILITYMONTH1_21, LIABILITYMONTH1_22, LIABILITYMONTH1_23, LIABILITYMONTH1_24, LIABILITYMONTH1_25, LIABILITYMONTH1_26, LIABILITYMONTH1_27, LIABILITYMONTH1_28, LIABILITYMONTH1_29, LIABILITYMONTH1_30, LIABILITYMONTH1_31,";

                    lsSql += " LIABILITYMONTH2_1, LIABILITYMONTH2_2, LIABILITYMONTH2_3, LIABILITYMONTH2_4, LIABILITYMONTH2_5, LIABILITYMONTH2_6, LIABILITYMONTH2_7, LIABILITYMONTH2_8, LIABILITYMONTH2_9, LIABILITYMONTH2_10,";
                    lsSql += " LIABILITYMONTH2_11, LIABILITYMONTH2_12, LIABILITYMONTH2_13, LIABILITYMONTH2_14, LIABILITYMONTH2_15, LIABILITYMONTH2_16, LIABILITYMONTH2_17, LIABILITYMONTH2_18, LIABILITYMONTH2_19, LIABILITYMONTH2_20,";
                    lsSql += " LIABILITYMONTH2_21, LIABILITYMONTH2_22, LIABILITYMONTH2_23, LIABILITYMONTH2_24, LIABILITYMONTH2_25, LIABILITYMONTH2_26, LIABILITYMONTH2_27, LIABILITYMONTH2_28, LIABILITYMONTH2_29, LIABILITYMONTH2_30, LIABILITYMONTH2_31,";

                    lsSql += " LIABILITYMONTH3_1, LIABILITYMONTH3_2, LIABILITYMONTH3_3, LIABILITYMONTH3_4, LIABILITYMONTH3_5, LIABILITYMONTH3_6, LIABILITYMONTH3_7, LIABILITYMONTH3_8, LIABILITYMONTH3_9, LIABILITYMONTH3_10,";
                    lsSql += " LIABILITYMONTH3_11, LIABILITYMONTH3_12, LIABILITYMONTH3_13, LIABILITYMONTH3_14, LIABILITYMONTH3_15, LIABILITYMONTH3_16, LIABILITYMONTH3_17, LIABILITYMONTH3_18, LIABILITYMONTH3_19, LIABILITYMONTH3_20,";
                    lsSql += " LIABILITYMONTH3_21, LIABILITYMONTH3_22, LIABILITYMONTH3_23, LIABILITYMONTH3_24, LIABILITYMONTH3_25, LIABILITYMONTH3_26, LIABILITYMONTH3_27, LIABILITYMONTH3_28, LIABILITYMONTH3_29, LIABILITYMONTH3_30, LIABILITYMONTH3_31,";
                    // The optional block keeps its trailing comma because the final column list on
                    // the next line always follows it.
                    if (a13ExistsOnGS941CAPTURE)
                    {
                        lsSql += " EmployeeCobra, CobraPremiumTotal, NumberQualifiedThisQuarter, TotalQualifiedQuarter, NumberExemptEmpMarch, ExemptFicaWages, ExemptFicaWagesMarch,";
                    }
                    // This last column list has no trailing comma, which ends the select list
                    // before FROM.
                    lsSql += " FILINGSCHEDULEB, COMPANYNAME, EINYEAREND, RANDATE, FRACTIONERROR";
                    lsSql += " FROM GS941CAPTURE";
                    lsSql += " WHERE QUARTEREND = @QuarterEnd";

                    // In binaryStream mode the whole query is replaced by one against B3980109
                    // that aliases each source column to its GS941CAPTURE name and also returns
                    // BSSI_Facility_ID, so the reading loop below works unchanged.
                    if (binaryStream)
                    {
                        // Overwrites the flag with a probe of B3980109, so the optional column
                        // block follows that table's schema, and the @QuarterEnd parameter still
                        // attached does not affect this count.
                        comm.CommandText = "select COUNT(*) from syscolumns sc join sysobjects so on so.id = sc.id where so.name = 'B3980109' and sc.name = 'TotalQualifiedQuarter'";
                        a13ExistsOnGS941CAPTURE = (int)comm.ExecuteScalar() > 0;

                        lsSql = " SELECT QRTRENDT AS QUARTEREND, BSSI_Facility_ID, EMPCOUNT,";
                        lsSql += " WGTPCOMP AS WAGESTIPSOTHER, FEDITXWH AS FEDTAXWH, FITXWHAD AS FEDTAXADJ, SSECWAGS AS SSWAGES,";
                        lsSql += " FICASSTR AS FICASSTAXRATE, SSECTAX AS SSTAX, TXBLTIPS AS TAXABLETIPS, TXONTIPS AS TAXONTOPS,";
                        lsSql += " MCRWGTPS AS MEDICAREWAGESANDTIPS, TICAMTRT AS FICAMEDICARETAXRATE, MDICRTAX AS MEDICARETAX,";
                        lsSql += " FICATXTL AS FICATAXTOTAL, FICATTAJ AS FICATAXTOTALADJUSTMENT, FRCTNERR AS FRACTIONERROR,";
                        lsSql += " FICATXFERR AS FICATAXFRACTIONERROR, FICA_Tax_Other_Adj As FICATAXOTHERADJUSMENET, FICATTAD AS FICATAXTOTALADJUSTED,";
                        lsSql += " TAXTOTAL AS TAXTOTALS, EICPYQTD AS EICPAYMENTSQTD, TXNETQTD AS TAXNETQTD,";
                        lsSql += " TXLBTYM1 AS TAXLIABILITYMONTH1, TXLBTYM2 AS TAXLIABILITYMONTH2, TXLBTYM3 AS TAXLIABILITYMONTH3, TXLBTYTL AS TAXLIABILITYTOTAL,";
                        lsSql += " LIA941M1_1 AS LIABILITYMONTH1_1, LIA941M1_2 AS LIABILITYMONTH1_2, LIA941M1_3 AS LIABILITYMONTH1_3, LIA941M1_4 AS LIABILITYMONTH1_4,";
                        lsSql += " LIA941M1_5 AS LIABILITYMONTH1_5, LIA941M1_6 AS LIABILITYMONTH1_6, LIA941M1_7 AS LIABILITYMONTH1_7, LIA941M1_8 AS LIABILITYMONTH1_8,";
                        lsSql += " LIA941M1_9 AS LIABILITYMONTH1_9, LIA941M1_10 AS LIABILITYMONTH1_10, LIA941M1_11 AS LIABILITYMONTH1_11, LIA941M1_12 AS LIABILITYMONTH1_12,";
                        lsSql += " LIA941M1_13 AS LIABILITYMONTH1_13, LIA941M1_14 AS LIABILITYMONTH1_14, LIA941M1_15 AS LIABILITYMONTH1_15, LIA941M1_16 AS LIABILITYMONTH1_16,";
                        lsSql += " LIA941M1_17 AS LIABILITYMONTH1_17, LIA941M1_18 AS LIABILITYMONTH1_18, LIA941M1_19 AS LIABILITYMONTH1_19, LIA941M1_20 AS LIABILITYMONTH1_20,";
                        lsSql += " LIA941M1_21 AS LIABILITYMONTH1_21, LIA941M1_22 AS LIABILITYMONTH1_22, LIA941M1_23 AS LIABILITYMONTH1_23, LIA941M1_24 AS LIABILITYMONTH1_24,";
                        lsSql += " LIA941M1_25 AS LIABILITYMONTH1_25, LIA941M1_26 AS LIABILITYMONTH1_26, LIA941M1_27 AS LIABILITYMONTH1_27, LIA941M1_28 AS LIABILITYMONTH1_28,";
                        lsSql += " LIA941M1_29 AS LIABILITYMONTH1_29, LIA941M1_30 AS LIABILITYMONTH1_30, LIA941M1_31 AS LIABILITYMONTH1_31,";
                        lsSql += " LIA941M2_1 AS LIABILITYMONTH2_1, LIA941M2_2 AS LIABILITYMONTH2_2, LIA941M2_3 AS LIABILITYMONTH2_3, LIA941M2_4 AS LIABILITYMONTH2_4,";
                        lsSql += " LIA941M2_5 AS LIABILITYMONTH2_5, LIA941M2_6 AS LIABILITYMONTH2_6, LIA941M2_7 AS LIABILITYMONTH2_7, LIA941M2_8 AS LIABILITYMONTH2_8,";
                        lsSql += " LIA941M2_9 AS LIABILITYMONTH2_9, LIA941M2_10 AS LIABILITYMONTH2_10, LIA941M2_11 AS LIABILITYMONTH2_11, LIA941M2_12 AS LIABILITYMONTH2_12,";
                        lsSql += " LIA941M2_13 AS LIABILITYMONTH2_13, LIA941M2_14 AS LIABILITYMONTH2_14, LIA941M2_15 AS LIABILITYMONTH2_15, LIA941M2_16 AS LIABILITYMONTH2_16,";
                        lsSql += " LIA941M2_17 AS LIABILITYMONTH2_17, LIA941M2_18 AS LIABILITYMONTH2_18, LIA941M2_19 AS LIABILITYMONTH2_19, LIA941M2_20 AS LIABILITYMONTH2_20,";
                        lsSql += " LIA941M2_21 AS LIABILITYMONTH2_21, LIA941M2_22 AS LIABILITYMONTH2_22, LIA941M2_23 AS LIABILITYMONTH2_23, LIA941M2_24 AS LIABILITYMONTH2_24,";
                        lsSql += " LIA941M2_25 AS LIABILITYMONTH2_25, LIA941M2_26 AS LIABILITYMONTH2_26, LIA941M2_27 AS LIABILITYMONTH2_27, LIA941M2_28 AS LIABILITYMONTH2_28,";
                        lsSql += " LIA941M2_29 AS LIABILITYMONTH2_29, LIA941M2_30 AS LIABILITYMONTH2_30, LIA941M2_31 AS LIABILITYMONTH2_31,";
                        lsSql += " LIA941M3_1 AS LIABILITYMONTH3_1, LIA941M3_2 AS LIABILITYMONTH3_2, LIA941M3_3 AS LIABILITYMONTH3_3, LIA941M3_4 AS LIABILITYMONTH3_4,";
                        lsSql += " LIA941M3_5 AS LIABILITYMONTH3_5, LIA941M3_6 AS LIABILITYMONTH3_6, LIA941M3_7 AS LIABILITYMONTH3_7, LIA941M3_8 AS LIABILITYMONTH3_8,";
                        lsSql += " LIA941M3_9 AS LIABILITYMONTH3_9, LIA941M3_10 AS LIABILITYMONTH3_10, LIA941M3_11 AS LIABILITYMONTH3_11, LIA941M3_12 AS LIABILITYMONTH3_12,";
                        lsSql += " LIA941M3_13 AS LIABILITYMONTH3_13, LIA941M3_14 AS LIABILITYMONTH3_14, LIA941M3_15 AS LIABILITYMONTH3_15, LIA941M3_16 AS LIABILITYMONTH3_16,";
                        lsSql += " LIA941M3_17 AS LIABILITYMONTH3_17, LIA941M3_18 AS LIABILITYMONTH3_18, LIA941M3_19 AS LIABILITYMONTH3_19, LIA941M3_20 AS LIABILITYMONTH3_20,";
                        lsSql += " LIA941M3_21 AS LIABILITYMONTH3_21, LIA941M3_22 AS LIABILITYMONTH3_22, LIA941M3_23 AS LIABILITYMONTH3_23, LIA941M3_24 AS LIABILITYMONTH3_24,";
                        lsSql += " LIA941M3_25 AS LIABILITYMONTH3_25, LIA941M3_26 AS LIABILITYMONTH3_26, LIA941M3_27 AS LIABILITYMONTH3_27, LIA941M3_28 AS LIABILITYMONTH3_28,";
                        lsSql += " LIA941M3_29 AS LIABILITYMONTH3_29, LIA941M3_30 AS LIABILITYMONTH3_30, LIA941M3_31 AS LIABILITYMONTH3_31,";
                        if (a13ExistsOnGS941CAPTURE)
                        {
                            lsSql += " EmployeeCobra, CobraPremiumTotal, NumberQualifiedThisQuarter, TotalQualifiedQuarter, NumberExemptEmpMarch, ExemptFicaWages, ExemptFicaWagesMarch,";
                        }
                        lsSql += " FIL941SB AS FILINGSCHEDULEB, CMPNYNAM AS COMPANYNAME, EIDNBRYE AS EINYEAREND";
                        lsSql += " FROM B3980109";
                        // Filters on the source column QRTRENDT because SQL Server does not allow
                        // a select-list alias in WHERE.
                        lsSql += " WHERE QRTRENDT = @QuarterEnd";
                    }
                    // The same @QuarterEnd parameter serves whichever query was built.
                    comm.CommandText = lsSql;
                    using (GSSqlDataReader sqlReader = (GSSqlDataReader)comm.ExecuteReader())
                    {
                        while (sqlReader.Read())
                        {
                            // Processes pending Windows Forms messages on each row so a hosting
                            // form can stay responsive during a long read.
                            System.Windows.Forms.Application.DoEvents();
                            //fill the row
                            DataRow row = this.mds.Company941.NewRow();
                            // Defaults to the configured company. In binaryStream mode, a
                            // non-empty facility ID replaces it, and the && short-circuit means
                            // BSSI_Facility_ID is only read on the path whose query selects it.
                            row["CompanyID"] = this.companyID;
                            if (binaryStream && sqlReader.GetString("BSSI_Facility_ID").Length > 0)
                            {
                                row["CompanyID"] = sqlReader.GetString("BSSI_Facility_ID");
                            }
                            // Money fields are stored as strings rounded to two decimals with F2,
                            // so 1234.5 becomes "1234.50".
                            row["Total941Employees"] = sqlReader.GetInt("EMPCOUNT");
                            row["Total941Wages"] = sqlReader.GetDecimal("WAGESTIPSOTHER").ToString("F2");
                            row["Total941IncomeTaxWithheld"] = sqlReader.GetDecimal("FEDTAXWH").ToString("F2");
                            // Stores FEDTAXWH minus FEDTAXADJ, so 5000 and 4990 give "10.00".
                            row["IncomeTaxWithheldAdjustment"] = (sqlReader.GetDecimal("FEDTAXWH") - sqlReader.GetDecimal("FEDTAXADJ")).ToString("F2");
                            row["TaxableSocialSecurityWages"] = sqlReader.GetDecimal("SSWAGES").ToString("F2");
                            row["TaxableSocialSecurityTips"] = sqlReader.GetDecimal("TAXABLETIPS").ToString("F2");
                            row["TaxableMedicareWagesTips"] = sqlReader.GetDecimal("MEDICAREWAGESANDTIPS").ToString("F2");
                            row["OtherAdjustment"] = sqlReader.GetDecimal("FICATAXOTHERADJUSMENET").ToString("F2");
                            // When ver.Major is below 8, the fraction-of-cents value is
                            // FICATAXTOTAL minus FICATAXFRACTIONERROR (for example, 1530.06 -
                            // 1530.00 = "0.06"), and from 8 on the stored FICATAXFRACTIONERROR is
                            // used as is.
                            if (this.ver.Major < 8)
                            {
                                row["FractionOfCentsAdjustment"] = (sqlReader.GetDecimal("FICATAXTOTAL") - sqlReader.GetDecimal("FICATAXFRACTIONERROR")).ToString("F2");
                            }
                            else
                            {
                                row["FractionOfCentsAdjustment"] = sqlReader.GetDecimal("FICATAXFRACTIONERROR").ToString("F2");
                            }
                            row["AdvancedEICPayments"] = sqlReader.GetDecimal("EICPAYMENTSQTD").ToString("F2");

                            row["FirstMonthLiability"] = sqlReader.GetDecimal("TAXLIABILITYMONTH1").ToString("F2");
                            row["SecondMonthLiability"] = sqlReader.GetDecimal("TAXLIABILITYMONTH2").ToString("F2");
                            row["ThirdMonthLiability"] = sqlReader.GetDecimal("TAXLIABILITYMONTH3").ToString("F2");
                            row["Total941Deposits"] = sqlReader.GetDecimal("TAXLIABILITYTOTAL").ToString("F2");

                            // Only an exact "X" marks a semiweekly depositor, and any other value,
                            // including empty or lowercase, marks a monthly depositor, so exactly
                            // one of the two indicators is "X".
                            row["SemiweeklyDepositorIndicator"] = sqlReader.GetString("FILINGSCHEDULEB") == "X" ?
                                "X" : "";
                            row["MonthlyDepositorIndicator"] = sqlReader.GetString("FILINGSCHEDULEB") == "X" ?
                                "" : "X";

                            // These COBRA and HIRE values are stored as raw decimals and ints, not
                            // F2 strings.
                            row["CobraPayments"] = sqlReader.GetDecimal("CobraPremiumTotal");
                            row["TotalCobraRecipients"] = sqlReader.GetInt("EmployeeCobra");
                            row["HIREQualEmployeesFirstPaidQtr"] = sqlReader.GetInt("NumberQualifiedThisQuarter");
                            row["HIREQualEmployeesPaidQtr"] = sqlReader.GetInt("TotalQualifiedQuarter");
                            row["HIREexemptWagesPaidQtr"] = sqlReader.GetDecimal("ExemptFicaWages");
                            row["HIREQualEmployeesPaidMar19"] = sqlReader.GetInt("NumberExemptEmpMarch");
                            row["HIREQualEmployeesFirstPaidMar19"] = sqlReader.GetInt("NumberExemptEmpMarch");
                            row["HIREexemptWagesPaidMar19"] = sqlReader.GetDecimal("ExemptFicaWagesMarch");

                            // Logs whether the additional Medicare fields will be filled for this
                            // reporting year.
                            GSUtils.Logger.WriteToLog("Filling Additional Taxable Med Wages: " + (ReportingDate.Year >= 2013).ToString());

                            // Only years from 2013 on get the additional Medicare fields. The same
                            // company-wide total from the first query is written to every row this
                            // loop reads.
                            if (ReportingDate.Year >= 2013)
                            {
                                row["AdditionalTaxableMedicareWagesTips"] = additionalTaxWages.ToString();
                                // Unlike the F2 fields, these use the default ToString, so the
                                // decimal keeps its scale: 30000.00 × 0.009 gives "270.00000".
                                row["AdditionalTaxOnMedicareWagesTips"] = (additionalTaxWages * .009M).ToString();
                                row["AdditionalMedicareTaxRate"] = "0.009";
                            }
                            

                            // A failed add is recorded and the loop goes on to the schedule B
                            // rows. Each successful add records its own message.
                            try { this.mds.Company941.AddRow(row); IntegrationErrors.Add("941 Information was added to the MDS."); }
                            catch (Exception err) { IntegrationErrors.Add("Error adding company 941 info. Error: " + err.Message); }

                            //fill the schedule B info, if any'
                            for (int month = 1; month < 4; month++)
                            {
                                // Writes 93 rows for every captured row (3 months × 31 days)
                                // whatever the month length, so days past a month's end are read
                                // and added too. Month 2, day 14 reads LIABILITYMONTH2_14.
                                for (int day = 1; day < 32; day++)
                                {
                                    DataRow schedBRow = this.mds.Company941ScheduleB.NewRow();
                                    // Uses the same company or facility choice as the main row so
                                    // the schedule B rows pair with it.
                                    schedBRow["CompanyID"] = this.companyID;
                                    if (binaryStream && sqlReader.GetString("BSSI_Facility_ID").Length > 0)
                                    {
                                        schedBRow["CompanyID"] = sqlReader.GetString("BSSI_Facility_ID");
                                    }
                                    schedBRow["Month"] = month;
                                    schedBRow["Day"] = day;
                                    schedBRow["DailyTaxLiability"] = sqlReader.GetDecimal("LIABILITYMONTH" + month.ToString() + "_" + day.ToString()).ToString("F2");
                                    // Each day is added on its own, so one failure does not stop
                                    // the remaining days.
                                    try { this.mds.Company941ScheduleB.AddRow(schedBRow); }
                                    catch (Exception err) { IntegrationErrors.Add("Error adding company 941 schedule B info. Error: " + err.Message); }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception err) { IntegrationErrors.Add("There was a error reading from the SQL table GS941CAPTURE.  Error: " + err.Message); }
        }

        /// <summary>
        /// This returns the FUTA rate for a quarter end date: 0.006 for quarter ends from 1
        /// July 2011 onward, and 0.008 before that.
        /// </summary>
        private decimal GetFutaTaxRate(DateTime quarterEndDate)
        {

            // Dates in years before 2011 return .008 here. For example, a quarter end of
            // 2010-12-31 returns .008.
            if (quarterEndDate.Year < 2011)
            {
                return .008M;
            }
            // Compares whole dates, so a 2011-06-30 quarter end returns .008 and any later 2011
            // date falls through.
            if (quarterEndDate < new DateTime(2011, 07, 01))
            {
                return .008M;
            }
            // Every path past the check above returns .006, so 2011-09-30 and any later year give
            // the same rate.
            if (quarterEndDate.Year < 2012)
            {
                return .006M;
            }
            return .006M;
        }

        /// <summary>
        /// Returns the fixed 7000 wage base for every date.
        /// </summary>
        private decimal GetFutaWageLimit(DateTime quarterEndDate)
        {
            return 7000M;
        }
    }
}
