/*
 * Loads lookup maps from the company's SQL tables and from a GS web service into instance
 * collections, then accumulates payroll history rows into per-employee and per-worksite totals.
 * The HashFill methods clear and rebuild maps such as paytypes, maplocals, njdeds and otherdeds.
 * ProcHisHead.AddHistoryHeadRow takes maps of the same names as parameters, keyed the same way
 * (PayTypeKey, NJDedKey, GP pay code), so the maps have to be filled before any history row is
 * routed. WorkSiteHist reads the PayType map to decide which transaction rows count toward
 * worksite head counts, hours and pay. Load failures go into the static IntegrationErrors list,
 * not up to the caller, so a failed load only leaves its map partly or wholly empty. Small helpers
 * keep only digits or letters and split zip codes and phone numbers into two parts.
 */
namespace Syvetix
{
    using Syvetix.InternetFilers.com.syvetix.www;
    using Syvetix.GSUtils;
    using PayType = Syvetix.DynamicsGpIntegration.PayType;
    using PayTypeKey = Syvetix.DynamicsGpIntegration.PayTypeKey;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Web.Services;
    using System.Windows.Forms;

    public partial class GreatPlainsIntegration : IIntegration
    {
        /// <summary>
        /// Static, so every instance shares one list. Each HashFill method appends a message here
        /// instead of throwing, which lets a run continue with whatever maps did load; callers read
        /// this list to learn what failed.
        /// </summary>
        public static ArrayList IntegrationErrors = new ArrayList();

        /// <summary>
        /// Stores one deduction or benefit code's percentage per employee in percent401ks. Each key
        /// is the employee ID, a tilde and contribamount, so employee "E1" with contribamount "X"
        /// gives "E1~X". The map is not cleared here, so keys from earlier calls stay and the first
        /// value stored for a key wins.
        /// </summary>
        private void HashFillPercent401ks(string contribamount, string code, string type)
        {
            SqlConnection con = null;
            GSSqlDataReader dr = null;
            try
            {
                string sql;
                // Any type other than exactly "Benefit" reads deduction percentages from UPR00500;
                // "Benefit" reads UPR00600. Both queries drop rows whose percentage is null.
                if (type != "Benefit")
                {
                    sql = "SELECT EMPLOYID, DEDNPRCT_1 AS PERCENTAGE FROM UPR00500 WHERE DEDNPRCT_1 IS NOT NULL AND DEDUCTON = @code";
                }
                else
                {
                    sql = "SELECT EMPLOYID, BNFPRCNT_1 AS PERCENTAGE FROM UPR00600 WHERE BNFPRCNT_1 IS NOT NULL AND BENEFIT = @code";
                }
                con = GreatPlains.GetSqlConnection(this.sqlserver, this.companyID, this.userid, this.password);
                SqlCommand cmd = new SqlCommand(sql, con);
                // A null code is sent as an empty string, because a SqlParameter whose Value is
                // null counts as not supplied and makes the command fail.
                cmd.Parameters.AddWithValue("@code", code ?? string.Empty);
                dr = (GSSqlDataReader)cmd.ExecuteReader();
                while (dr.Read())
                {
                    // The Contains check skips an employee who already has a key for this
                    // contribamount, so Add never meets a key that is already there.
                    if (!this.percent401ks.Contains(dr.GetString("EMPLOYID") + "~" + contribamount))
                    {
                        this.percent401ks.Add(dr.GetString("EMPLOYID") + "~" + contribamount, dr.GetString("PERCENTAGE"));
                    }
                }
            }
            catch (Exception exp)
            {
                // Failures here go only to the log and never to IntegrationErrors, so they don't
                // show up among integration errors.
                Syvetix.GSUtils.Logger.WriteToLog(exp, "Unexpected error filling 401k Percentages (not critical) from UPR00500.");
            }
            finally
            {
                // The finally block runs on success and on failure. The null checks cover a
                // failure that happens before the reader or the connection was created, and the
                // reader is closed before its connection is disposed.
                if (dr != null)
                {
                    dr.Close();
                }
                if (con != null)
                {
                    con.Dispose();
                }
            }
        }

        /// <summary>
        /// Rebuilds otherdeds from GSOTHERDEDMAP. Each key is a GP code and each value an
        /// OtherDedMap built from type, GS code, amount and municipality. AddHistoryHeadRow looks
        /// up record-type-2 rows by pay code in a map of this shape.
        /// </summary>
        private void HashFillOtherDeds()
        {
            this.otherdeds.Clear();
            string sql = "SELECT TYPE, GPCODE, GSCODE, DEDUCTIONAMOUNT, MUNICIPALITYCODE FROM GSOTHERDEDMAP";
            try
            {
                SqlConnection sq = GreatPlains.GetSqlConnection(this.sqlserver, this.companyID, this.userid, this.password);
                using (sq)
                {
                    SqlCommand com = new SqlCommand(sql, sq);
                    GSSqlDataReader dr = (GSSqlDataReader)com.ExecuteReader();
                    using (dr)
                    {
                        while (dr.Read())
                        {
                            // A row with an empty GSCODE has no GS mapping and is skipped.
                            if (dr.GetString("GSCODE") != string.Empty)
                            {
                                OtherDedMap map = new OtherDedMap(dr.GetString("TYPE"), dr.GetString("GSCODE"), dr.GetString("DEDUCTIONAMOUNT"), dr.GetString("MUNICIPALITYCODE"));
                                // There is no ContainsKey check here. If Add rejects a repeated GP
                                // code, the catch below records the error; rows read before it
                                // stay in the map and rows after it are not loaded.
                                this.otherdeds.Add(dr.GetString("GPCODE"), map);
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                IntegrationErrors.Add("Unexpected error getting data from GSOTHERDEDMAP.  Error: " + exp.Message);
            }
        }

        /// <summary>
        /// Rebuilds njdeds from GSNJW2. Each key is an NJDedKey (GP code plus record type) and each
        /// value the MDSFIELD name. AddNJDeduction uses that name to choose which money total
        /// receives the amount.
        /// </summary>
        private void HashFillNJDeds()
        {
            this.njdeds.Clear();
            string sql = "SELECT GSCODE, MDSFIELD, TYPE, GPCODE FROM GSNJW2";
            try
            {
                using (SqlConnection con = GreatPlains.GetSqlConnection(this.sqlserver, this.companyID, this.userid, this.password))
                {
                    using (SqlCommand cmd = new SqlCommand(sql, con))
                    {
                        using (GSSqlDataReader dr = (GSSqlDataReader)cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                // Turns the TYPE text into the record type numbers that
                                // AddHistoryHeadRow reads from PYRLRTYP: "Deduction" gives 2 and
                                // "Local Tax" gives 5. Any other text leaves 0, and the check
                                // below then skips the row.
                                int recordType = 0;
                                if (dr.GetString("TYPE") == "Deduction")
                                {
                                    recordType = 2;
                                }
                                else if (dr.GetString("TYPE") == "Local Tax")
                                {
                                    recordType = 5;
                                }
                                string gsCode = dr.GetString("GSCODE");
                                string gpCode = dr.GetString("GPCODE");
                                if ((gsCode != string.Empty) && (recordType > 0))
                                {
                                    NJDedKey key = new NJDedKey(gpCode, recordType);
                                    // When two rows give the same key, the first row's MDSFIELD is
                                    // kept and later ones are dropped without an error.
                                    if (!this.njdeds.ContainsKey(key))
                                    {
                                        this.njdeds.Add(key, dr.GetString("MDSFIELD"));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                IntegrationErrors.Add("Unexpected error getting data from GSNJW2.  Error: " + exp.Message);
            }
        }

        /// <summary>
        /// Rebuilds maplocals, which maps a GP local tax code to a LocalKey, from two sources in
        /// order. Service mappings linked through gslmapping come first, then GSLOCALMAP. Every Add
        /// is guarded by ContainsKey, so a code mapped in the first pass keeps that mapping.
        /// Between the passes it also fills agencyNameIDMapping and
        /// Act32CollectionBureauToAccountNumber.
        /// </summary>
        private void HashFillLocalMap()
        {
            this.maplocals.Clear();
            string GSPass = "GS_SERVICE_PASSWORD";
            GSService service = new GSService();
            // Starts as an empty array so that, if the service call fails, the loop below adds
            // nothing and the first query maps no codes. The GSLOCALMAP pass still runs in that
            // case.
            GSLocalTaxCodeMapping[] mappings = new GSLocalTaxCodeMapping[0];
            try
            {
                // A failure here is recorded in IntegrationErrors and the method carries on with
                // no service mappings.
                mappings = service.GetAllPaAct32GSLocalTaxCodeMappings(GSPass);
            }
            catch (Exception exp)
            {
                IntegrationErrors.Add("Unexpected error getting the Act 32 local tax code mappings from the GS service.  Error: " + exp.Message);
            }

            Dictionary<string, GSLocalTaxCodeMapping> gsLocalMap = new Dictionary<string, GSLocalTaxCodeMapping>();

            // This loop is outside any try. Dictionary.Add throws on a repeated GSLocalTaxCode,
            // and that exception leaves the method before either SQL pass runs.
            foreach (GSLocalTaxCodeMapping ltcm in mappings)
            {
                gsLocalMap.Add(ltcm.GSLocalTaxCode, ltcm);
            }

            // The inner join keeps only gslmapping rows whose GP local code exists in UPR41400.
            string sql = "select MAP.gplocaltax, MAP.gslocaltax from gslmapping MAP join UPR41400 LOC on LOC.LOCALTAX = MAP.gplocaltax";
            try
            {
                using (SqlConnection con1 = GreatPlains.GetSqlConnection(this.sqlserver, this.companyID, this.userid, this.password))
                {
                    SqlCommand cmd1 = new SqlCommand(sql, con1);
                    using (GSSqlDataReader dr1 = (GSSqlDataReader)cmd1.ExecuteReader())
                    {
                        while (dr1.Read())
                        {
                            string gpLocalTax = dr1.GetString("gplocaltax");
                            string gsLocalTax = dr1.GetString("gslocaltax");

                            // A GS code that the service did not return is skipped, so its GP code
                            // can still be mapped by the GSLOCALMAP pass.
                            if (gsLocalMap.ContainsKey(gsLocalTax))
                            {
                                GSLocalTaxCodeMapping ltcm = gsLocalMap[gsLocalTax];

                                // State, code, municipality and description come from the service
                                // record. The TaxCodeMapping type tells these entries apart from
                                // GSLOCALMAP entries, which take their type from TAXTYPE.
                                LocalKey localKey = new LocalKey(ltcm.State, ltcm.LocalCode, ltcm.MunicipalityCode, ltcm.Description, GreatPlains.LocalTaxType.TaxCodeMapping);
                                if (!this.maplocals.ContainsKey(gpLocalTax))
                                {
                                    this.maplocals.Add(gpLocalTax, localKey);
                                }
                            }
                        }
                    }

                    // Maps three collection agency display names to the names of their account ID
                    // settings.
                    agencyNameIDMapping.Add("Centax Tax Collection", "CentaxAccountID");
                    agencyNameIDMapping.Add("Keystone Collections Group", "KeystoneAccountID");
                    agencyNameIDMapping.Add("Jordan Tax Service, Inc.", "JordanAccountID");

                    // cmd1 can be reused because dr1 was disposed when its using block ended. A
                    // SqlConnection without multiple active result sets allows only one open
                    // reader at a time.
                    cmd1.CommandText = "SELECT [KEY], [VALUE] FROM GSHASH WHERE [KEY] LIKE 'Act32AgencyAccount%'";
                    using (GSSqlDataReader dr2 = (GSSqlDataReader)cmd1.ExecuteReader())
                    {
                        while (dr2.Read())
                        {
                            string agency = dr2.GetString("KEY");
                            string accountNumber = dr2.GetString("VALUE");

                            // Strips the 18-character prefix "Act32AgencyAccount", so a key
                            // "Act32AgencyAccountX" gives "X". The LIKE filter ensures every key
                            // starts with that prefix, so Substring never runs past the end.
                            agency = agency.Substring(18);

                            // Keeps the first account number found for each agency and skips empty
                            // ones. This map is not cleared in this method, so entries from
                            // earlier calls stay.
                            if (!Act32CollectionBureauToAccountNumber.ContainsKey(agency) && accountNumber.Length > 0)
                            {
                                Act32CollectionBureauToAccountNumber.Add(agency, accountNumber);
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                IntegrationErrors.Add("Unexpected error getting data from gslmapping (Act 32 Local Mapping).  Error: " + exp.Message);
            }

            // The LEFT JOINs keep every GSLOCALMAP row even when UPR41400 or GSLOCALITIES has no
            // matching row.
            sql = "SELECT MAP.LOCALCODE, MAP.LOCALITY, MAP.STATE, MAP.MUNICIPALITY, LOC.TAXTYPE, LOC.DSCRIPTN, GL.[DESC] FROM GSLOCALMAP MAP LEFT JOIN UPR41400 LOC ON LOC.LOCALTAX = MAP.LOCALCODE LEFT JOIN GSLOCALITIES GL ON GL.LOCALITY = MAP.LOCALITY";
            try
            {
                using (SqlConnection con1 = GreatPlains.GetSqlConnection(this.sqlserver, this.companyID, this.userid, this.password))
                {
                    SqlCommand cmd1 = new SqlCommand(sql, con1);
                    using (GSSqlDataReader dr1 = (GSSqlDataReader)cmd1.ExecuteReader())
                    {
                        while (dr1.Read())
                        {
                            string description = dr1.GetString("DSCRIPTN");
                            // When UPR41400 gives no description, the locality name from
                            // GSLOCALMAP is used in its place.
                            if (description.Length == 0)
                            {
                                description = dr1.GetString("LOCALITY");
                            }
                            // The TAXTYPE integer is cast straight to LocalTaxType with no range
                            // check, so a number the enum does not define becomes an unnamed enum
                            // value.
                            LocalKey localKey = new LocalKey(dr1.GetString("STATE"), dr1.GetString("LOCALITY"), dr1.GetString("MUNICIPALITY"), description, (GreatPlains.LocalTaxType)dr1.GetInt("TAXTYPE"));
                            // A code already mapped by the service pass is skipped, which gives
                            // the service mapping priority over GSLOCALMAP.
                            if (!this.maplocals.ContainsKey(dr1.GetString("LOCALCODE")))
                            {
                                this.maplocals.Add(dr1.GetString("LOCALCODE"), localKey);
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                IntegrationErrors.Add("Unexpected error getting data from GSLOCALMAP.  Error: " + exp.Message);
            }
        }

        /// <summary>
        /// Rebuilds mapReportingUnits, which maps a GP code to a reporting unit number. It reads
        /// only when a user table named GSREPORTINGUNITMAP exists; without that table the map stays
        /// empty and no error is recorded.
        /// </summary>
        private void HashFillReportingUnitMap()
        {
            mapReportingUnits.Clear();

            // In sysobjects, xtype 'U' marks a user table. The pattern holds no wildcard, so the
            // LIKE matches the name exactly.
            string mapCheckQuery = "select count(*) from sysobjects where name like 'GSREPORTINGUNITMAP' and xtype = 'U'";
            try
            {
                using (SqlConnection conn = GreatPlains.GetSqlConnection(this.sqlserver, this.companyID, this.userid, this.password))
                {
                    SqlCommand conCommand = new SqlCommand(mapCheckQuery, conn);

                    Logger.WriteToLog("Looking for GSFILINGINFO");
                    if (SqlUtils.ExecuteScalarInt(conCommand) > 0)
                    {
                        Logger.WriteToLog("Found GSFILINGINFO. Now grabbing GSREPORTINGUNITMAP");
                        conCommand.CommandText = "select GPCode, DeptLoc, ReportingUnitNumber from GSREPORTINGUNITMAP";
                        using (GSSqlDataReader sqlReader = (GSSqlDataReader)conCommand.ExecuteReader())
                        {
                            while (sqlReader.Read())
                            {
                                // This is overwritten on every row, so the map type ends as the
                                // last row's DeptLoc. With no rows it keeps whatever value it had
                                // before, because this method never resets it.
                                reportingUnitMapType = sqlReader.GetString("DeptLoc");

                                // There is no duplicate check. If Add rejects a repeated GPCode,
                                // the catch below records the error and the summary log line is
                                // skipped.
                                mapReportingUnits.Add(sqlReader.GetString("GPCode"), sqlReader.GetString("ReportingUnitNumber"));
                            }
                        }
                    }
                }

                // Runs after the connection is closed. It also runs when the table is missing, and
                // then it logs a count of 0.
                Logger.WriteToLog(String.Format("Finished filling the reporting unit mapping. (Number of mappings, MapType): ({0}, {1})", mapReportingUnits.Count, reportingUnitMapType));
            }
            catch(Exception exp)
            {
                IntegrationErrors.Add("Unexpected error getting data from GSREPORTINGUNITMAP.  Error: " + exp.Message);
            }
        }

        /// <summary>
        /// Rebuilds paytypes (PayTypeKey to PayType) and the paycodes list from UPR00400.
        /// WorkSiteHist and AddHistoryHeadRow later look up a PayType by a key built from a company
        /// ID, an employee ID and a pay code.
        /// </summary>
        private void HashFillPayType()
        {
            this.paycodes.Clear();
            this.paytypes.Clear();
            string sql = "SELECT PT.EMPLOYID, PT.PAYRCORD, INACTIVE, PAYTYPE,";
            // With binaryStream the query becomes "SELECT PT.EMPLOYID, PT.PAYRCORD, INACTIVE,
            // PAYTYPE, BSSI_Facility_ID, BSPAYRCD, … FROM UPR00400 PT LEFT JOIN B3980111 BSPT ON
            // …". Without it, both the column and the join are left out, so the two binaryStream
            // checks must stay in step.
            if (this.binaryStream)
            {
                sql += " BSSI_Facility_ID,";
            }
            sql = (sql + " BSPAYRCD, PAYRTAMT, PAYPEROD, SBJTSUTA") + " FROM UPR00400 PT";
            if (this.binaryStream)
            {
                sql += " LEFT JOIN B3980111 BSPT ON BSPT.EMPLOYID = PT.EMPLOYID AND BSPT.PAYRCORD = PT.PAYRCORD";
            }
            try
            {
                using (SqlConnection con = GreatPlains.GetSqlConnection(this.sqlserver, this.companyID, this.userid, this.password))
                {
                    SqlCommand cmd = new SqlCommand(sql, con);
                    using (GSSqlDataReader dr = (GSSqlDataReader)cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // The try inside the loop means a row that fails to read or to be
                            // added is recorded, and loading goes on with the next row.
                            try
                            {
                                PayType payType = new PayType(dr.GetByte("SBJTSUTA") == 1, dr.GetDecimal("PAYRTAMT"), dr.GetShort("PAYTYPE"), dr.GetShort("PAYPEROD"));
                                PayTypeKey key;
                                // When binaryStream is on and the facility ID is not empty, that
                                // ID takes the company ID's place in the key. A lookup that builds
                                // its key from a company ID then matches only rows keyed with that
                                // same value.
                                if (this.binaryStream && (dr.GetString("BSSI_Facility_ID").Length > 0))
                                {
                                    key = new PayTypeKey(dr.GetString("BSSI_Facility_ID"), dr.GetString("EMPLOYID"), dr.GetString("PAYRCORD"));
                                }
                                else
                                {
                                    key = new PayTypeKey(this.companyID, dr.GetString("EMPLOYID"), dr.GetString("PAYRCORD"));
                                }
                                // Pay codes whose PayTypeID is 1, 2 or 3 are collected in
                                // paycodes, each code only once.
                                if (((payType.PayTypeID == 1) || (payType.PayTypeID == 2)) || (payType.PayTypeID == 3))
                                {
                                    if (!this.paycodes.Contains(key.PayCode))
                                    {
                                        this.paycodes.Add(key.PayCode);
                                    }
                                }
                                // There is no duplicate check here. If Add rejects a repeated key,
                                // the catch inside the loop records it and that row is dropped.
                                this.paytypes.Add(key, payType);
                            }
                            catch (Exception exception)
                            {
                                IntegrationErrors.Add("Error loading PayType.  Error: " + exception.Message);
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                IntegrationErrors.Add("Unexpected error getting data from UPR00400 (PayTypes).  Error: " + exp.Message);
            }
        }

        /// <summary>
        /// Keeps only the digits, then returns up to five as the first part and the next up to four
        /// as the second. For example, "12345-6789" gives ["12345","6789"], "1234" gives
        /// ["1234",""] and "1234567890123" gives ["12345","6789"].
        /// </summary>
        private string[] SplitZip(string zip)
        {
            zip = this.GetNumericChars(zip);
            string[] parts = new string[2];
            parts[1] = string.Empty;
            if (zip.Length > 5)
            {
                parts[0] = zip.Substring(0, 5);
            }
            else
            {
                parts[0] = zip;
            }
            // The second part stays empty unless the input holds more than five digits.
            if (zip.Length > 5)
            {
                parts[1] = zip.Substring(5);
                if (parts[1].Length > 4)
                {
                    parts[1] = parts[1].Substring(0, 4);
                }
            }
            return parts;
        }

        /// <summary>
        /// Keeps only the digits and splits them after the tenth. For example, "(555) 010-0000 x12"
        /// gives "555010000012", which splits to ["5550100000","12"]. With ten or fewer digits the
        /// whole string becomes parts[0] and the all-zero checks below do not apply.
        /// </summary>
        private string[] SplitPhone(string phone)
        {
            phone = this.GetNumericChars(phone);
            string[] parts = new string[2];
            parts[1] = string.Empty;
            if (phone.Length > 10)
            {
                parts[0] = phone.Substring(0, 10);
                // The all-zero number is blanked only on this path, where more than ten digits
                // were found.
                if (parts[0] == "0000000000")
                {
                    parts[0] = "";
                }
                parts[1] = phone.Substring(10);
                // Only an extension of exactly "0000" is blanked; "00000" or "000" is kept as it
                // is.
                if (parts[1] == "0000")
                {
                    parts[1] = "";
                }
            }
            else
            {
                parts[0] = phone;
            }
            return parts;
        }

        /// <summary>
        /// Returns the digits in their original order. A null val throws NullReferenceException at
        /// val.Length. char.IsDigit accepts any Unicode decimal digit, not only ASCII 0 to 9.
        /// </summary>
        private string GetNumericChars(string val)
        {
            string result = string.Empty;
            for (int i = 0; i < val.Length; i++)
            {
                if (char.IsDigit(val[i]))
                {
                    result += val[i].ToString();
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the letters in their original order. char.IsLetter also accepts non-ASCII
        /// letters, and a null val throws at val.Length.
        /// </summary>
        private string GetAlphaChars(string val)
        {
            string result = string.Empty;
            for (int i = 0; i < val.Length; i++)
            {
                if (char.IsLetter(val[i]))
                {
                    result += val[i].ToString();
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the letters and digits in their original order, with the same Unicode and null
        /// behavior as the two helpers above.
        /// </summary>
        private string GetAlphaNumericChars(string val)
        {
            string result = string.Empty;
            for (int i = 0; i < val.Length; i++)
            {
                if (char.IsLetterOrDigit(val[i]))
                {
                    result += val[i].ToString();
                }
            }
            return result;
        }

        public class CompanyAddress
        {
            public CompanyAddress()
            {
            }
        }

        public class EmployeeFutaWage
        {
            public int Year { get; set; }

            public DateTime PeriodBegin { get; set; }

            public DateTime PeriodEnd { get; set; }

            public string EmployeeID { get; set; }

            public string SutaState { get; set; }

            public decimal PeriodWages { get; set; }

            public decimal PeriodTaxable { get; set; }

            public decimal AnnualWages { get; set; }

            public decimal AnnualTaxable { get; set; }

            public decimal WageLimit { get; set; }

            public decimal TaxRate { get; set; }

            public void InsertRow(SqlConnection con)
            {
            }
        }

        /// <summary>
        /// Accumulates one worksite's figures from payroll transaction rows passed in one at a time
        /// through AddCurrentEmployeeStatistics. Head counts go up once per distinct employee,
        /// while money and hours are added for every qualifying row. Each figure is kept both for
        /// all employees and for those whose job title is in pcnsJobs, and money and hours are
        /// returned rounded to whole numbers.
        /// </summary>
        public class WorkSiteHist
        {
            private int allEmployees;
            private int allFemaleEmployees;
            private decimal allEmployeesPayroll;
            private decimal allEmployeesHours;
            private decimal allEmployeesOvertimeHours;
            private decimal allEmployeesCommissions;
            private int pCNSEmployees;
            private decimal pCNSEmployeesPayroll;
            private decimal pCNSEmployeesHours;
            private decimal pCNSEmployeesOvertimeHours;
            private decimal pCNSEmployeesCommissions;
            private decimal previousMonthsEarnings;
            /// <summary>
            /// Holds the employee IDs already counted, so head counts rise only on an employee's
            /// first qualifying row. List.Contains scans the whole list, so each check costs time
            /// in proportion to its length.
            /// </summary>
            private List<string> emps = new List<string>();
            /// <summary>
            /// These dates stay at DateTime.MinValue until a qualifying row sets them.
            /// </summary>
            private DateTime startDate = DateTime.MinValue;
            private DateTime endDate = DateTime.MinValue;
            private DateTime commissionsStartDate = DateTime.MinValue;
            private DateTime commissionsEndDate = DateTime.MinValue;

            public WorkSiteHist()
            {
            }

            /// <summary>
            /// A row counts only if its transaction period covers the 12th of reportingDate's
            /// month, its PYRLRTYP is at most 1, its PayType is found in paytypes and is subject to
            /// SUTA, and its amount is positive. For example, with a reportingDate in March, a row
            /// dated 1 to 14 March counts and a row dated 13 to 31 March does not.
            /// </summary>
            public void AddCurrentEmployeeStatistics(string compID, DateTime reportingDate, Hashtable paytypes, GSSqlDataReader dr, bool calculateSalaryHours, List<string> pcnsJobs)
            {
                // The cutoff is always the 12th of the month, whatever day reportingDate falls on.
                DateTime reportingDateFirst = new DateTime(reportingDate.Year, reportingDate.Month, 12);
                DateTime transactionBeginDate = dr.GetDate("TRXBEGDT");
                DateTime transactionEndDate = dr.GetDate("TRXENDDT");
                if ((transactionBeginDate > reportingDateFirst) || (transactionEndDate < reportingDateFirst))
                {
                    return;
                }
                if (dr.GetInt("PYRLRTYP") > 1)
                {
                    return;
                }
                string employeeID = dr.GetString("EMPLOYID");
                string jobTitle = dr.GetString("JOBTITLE");
                string payCode = dr.GetString("PAYROLCD");
                PayTypeKey ptKey = new PayTypeKey(compID, employeeID, payCode);
                PayType pType = (PayType)paytypes[ptKey];
                if ((pType == null) || !pType.SubjectToSuta)
                {
                    return;
                }

                // These are set before the amount check, so a row with a zero or negative amount
                // still moves StartDate and EndDate. Each qualifying row overwrites them, so they
                // end as the last such row's period.
                this.startDate = transactionBeginDate;
                this.endDate = transactionEndDate;

                decimal payrollAmount = dr.GetDecimal("UPRTRXAM");
                if (payrollAmount <= decimal.Zero)
                {
                    return;
                }
                decimal hours = dr.GetDecimal("UNTSTOPY");

                // PayTypeID is cast to the GSUtils PayType enum, and the switch below decides
                // which hours figure the row contributes.
                Syvetix.GSUtils.GreatPlains.PayType gpPayType = (Syvetix.GSUtils.GreatPlains.PayType)pType.PayTypeID;
                switch (gpPayType)
                {
                    case Syvetix.GSUtils.GreatPlains.PayType.Hourly:
                        break;
                    case Syvetix.GSUtils.GreatPlains.PayType.Overtime:
                        break;
                    // For Salary with calculateSalaryHours set, fixed hours replace UNTSTOPY
                    // according to PayUnitPeriod: 1 gives 40, 2 gives 80, 3 gives 86, 4 gives 172,
                    // 5 gives 688 and any other value gives 0. Without the flag, UNTSTOPY is kept.
                    case Syvetix.GSUtils.GreatPlains.PayType.Salary:
                        if (calculateSalaryHours)
                        {
                            switch (pType.PayUnitPeriod)
                            {
                                case 1:
                                    hours = 40M;
                                    break;
                                case 2:
                                    hours = 80M;
                                    break;
                                case 3:
                                    hours = 86.0M;
                                    break;
                                case 4:
                                    hours = 172.0M;
                                    break;
                                case 5:
                                    hours = 688.0M;
                                    break;
                                default:
                                    hours = 0M;
                                    break;
                            }
                        }
                        break;
                    // Every other pay type, Commission included, adds no hours but still adds its
                    // amount to payroll below.
                    default:
                        hours = 0M;
                        break;
                }
                var hoursWorked = hours;

                // Head counts rise only on an employee's first qualifying row. Gender and PCNS
                // membership for the head count are taken from that row alone.
                if (!this.emps.Contains(employeeID))
                {
                    this.emps.Add(employeeID);
                    this.allEmployees++;
                    if (dr.GetShort("GENDER") == (short)GSUtils.GreatPlains.Gender.Female)
                    {
                        this.allFemaleEmployees++;
                    }
                    if (pcnsJobs.Contains(jobTitle))
                    {
                        this.pCNSEmployees++;
                    }
                }
                // Hours and payroll are added on every qualifying row, so an employee with two
                // rows contributes both amounts.
                this.allEmployeesHours += hoursWorked;
                this.allEmployeesPayroll += payrollAmount;
                // A commission amount is counted twice over: once in payroll and once in
                // commissions. The commission dates hold the period of the last commission row.
                if (gpPayType == Syvetix.GSUtils.GreatPlains.PayType.Commission)
                {
                    this.commissionsStartDate = transactionBeginDate;
                    this.commissionsEndDate = transactionEndDate;

                    this.allEmployeesCommissions += payrollAmount;
                }
                if (gpPayType == Syvetix.GSUtils.GreatPlains.PayType.Overtime)
                {
                    this.allEmployeesOvertimeHours += hoursWorked;
                }
                // PCNS membership is checked again on each row from that row's job title, so these
                // totals can include rows from an employee who was not counted in the PCNS head
                // count.
                if (pcnsJobs.Contains(jobTitle))
                {
                    this.pCNSEmployeesHours += hoursWorked;
                    this.pCNSEmployeesPayroll += payrollAmount;
                    if (gpPayType == Syvetix.GSUtils.GreatPlains.PayType.Commission)
                    {
                        this.pCNSEmployeesCommissions += payrollAmount;
                    }
                    if (gpPayType == Syvetix.GSUtils.GreatPlains.PayType.Overtime)
                    {
                        this.pCNSEmployeesOvertimeHours += hoursWorked;
                    }
                }
            }

            public DateTime StartDate
            {
                get
                {
                    return startDate;
                }
                set
                {
                    startDate = value;
                }
            }

            public DateTime EndDate
            {
                get
                {
                    return endDate;
                }
                set
                {
                    endDate = value;
                }
            }

            public DateTime CommissionsStartDate
            {
                get
                {
                    return commissionsStartDate;
                }
                set
                {
                    commissionsStartDate = value;
                }
            }

            public DateTime CommissionsEndDate
            {
                get
                {
                    return commissionsEndDate;
                }
                set
                {
                    commissionsEndDate = value;
                }
            }

            public int AllEmployees
            {
                get
                {
                    return this.allEmployees;
                }
                set
                {
                    this.allEmployees = value;
                }
            }

            public int AllFemaleEmployees
            {
                get
                {
                    return this.allFemaleEmployees;
                }
                set
                {
                    this.allFemaleEmployees = value;
                }
            }

            /// <summary>
            /// Rounds halves away from zero, so 1234.5 gives 1235 and 1234.49 gives 1234. The cast
            /// to int throws OverflowException when a total is outside the int range. These totals
            /// are read-only, unlike the counts.
            /// </summary>
            public int AllEmployeesPayroll
            {
                get
                {
                    return (int)Math.Round(this.allEmployeesPayroll, 0, MidpointRounding.AwayFromZero);
                }
            }

            public int AllEmployeesHours
            {
                get
                {
                    return (int)Math.Round(this.allEmployeesHours, 0, MidpointRounding.AwayFromZero);
                }
            }

            public int AllEmployeesOvertimeHours
            {
                get
                {
                    return (int)Math.Round(this.allEmployeesOvertimeHours, 0, MidpointRounding.AwayFromZero);
                }
            }

            public int AllEmployeesCommissions
            {
                get
                {
                    return (int)Math.Round(this.allEmployeesCommissions, 0, MidpointRounding.AwayFromZero);
                }
            }

            public int PCNSEmployees
            {
                get
                {
                    return this.pCNSEmployees;
                }
                set
                {
                    this.pCNSEmployees = value;
                }
            }

            public int PCNSEmployeesPayroll
            {
                get
                {
                    return (int)Math.Round(this.pCNSEmployeesPayroll, 0, MidpointRounding.AwayFromZero);
                }
            }

            public int PCNSEmployeesHours
            {
                get
                {
                    return (int)Math.Round(this.pCNSEmployeesHours, 0, MidpointRounding.AwayFromZero);
                }
            }

            public int PCNSEmployeesOvertimeHours
            {
                get
                {
                    return (int)Math.Round(this.pCNSEmployeesOvertimeHours, 0, MidpointRounding.AwayFromZero);
                }
            }

            public int PCNSEmployeesCommissions
            {
                get
                {
                    return (int)Math.Round(this.pCNSEmployeesCommissions, 0, MidpointRounding.AwayFromZero);
                }
            }

            /// <summary>
            /// Only code outside this class sets this value; AddCurrentEmployeeStatistics never
            /// touches it.
            /// </summary>
            public decimal PreviousMonthsEarnings
            {
                get
                {
                    return this.previousMonthsEarnings;
                }
                set
                {
                    this.previousMonthsEarnings = value;
                }
            }
        }

        private partial class ProcHisHead
        {
            /// <summary>
            /// States maps a pay code to a StateHisHead, StateOthers maps a state code ("NJ") to a
            /// StateOther, Locals maps a LocalKey to a LocalHisHead, and OtherDeds lists
            /// OtherDedHisHead entries.
            /// </summary>
            public Hashtable States = new Hashtable();
            public Hashtable StateOthers = new Hashtable();
            public Hashtable Locals = new Hashtable();
            public ArrayList OtherDeds = new ArrayList();
            private decimal hours;
            private decimal tips;

            public ProcHisHead()
            {
            }

            /// <summary>
            /// Routes one history row by its PYRLRTYP: 1 adds hours, 2 adds mapped other
            /// deductions, 4 adds a state and 5 adds to a mapped local. Apart from that switch, NJ
            /// deductions and tips are checked on every row.
            /// </summary>
            public void AddHistoryHeadRow(GSSqlDataReader dr, string compid, Hashtable maplocals, Hashtable njdeds, Hashtable paytypes, Hashtable otherdeds)
            {
                int recordType = dr.GetShort("PYRLRTYP");
                // The pay code is upper-cased and trimmed, so map keys built from GP codes match
                // only when they are stored in that same form.
                string payCode = dr.GetString("PAYROLCD").ToUpper().Trim();
                string employeeId = dr.GetString("EMPLOYID");

                NJDedKey njDedKey = new NJDedKey(payCode, recordType);

                // This check runs before the switch and does not depend on it, so a row can feed
                // the NJ totals and also its own case below.
                if (njdeds.Contains(njDedKey))
                {
                    StateOther stateOther = new StateOther();

                    if (StateOthers.Contains("NJ"))
                    {
                        stateOther = (StateOther)StateOthers["NJ"];
                    }
                    else
                    {
                        StateOthers.Add("NJ", stateOther);
                    }
                    // Adds to the existing NJ StateOther, or to a new one registered just above.
                    // The MDSFIELD name selects which total receives the amount.
                    stateOther.AddNJDeduction(dr, (string)njdeds[njDedKey]);
                    StateOthers["NJ"] = stateOther;
                }

                PayTypeKey payTypeKey = new PayTypeKey(compid, employeeId, payCode);
                PayType payType = (PayType)paytypes[payTypeKey];

                switch (recordType)
                {
                    // Hours are added only for pay types subject to SUTA whose ID is below 3, or
                    // is 6 or 7. A pay code missing from paytypes adds no hours.
                    case 1:
                        if (((payType != null) && payType.SubjectToSuta) && ((payType.PayTypeID < 3) || (payType.PayTypeID == 6) || (payType.PayTypeID == 7)))
                        {
                            this.AddHours(dr);
                        }
                        break;

                    case 2:
                        if (otherdeds.Contains(payCode))
                        {
                            OtherDedMap map = (OtherDedMap)otherdeds[payCode];
                            this.OtherDeds.Add(new OtherDedHisHead(dr, map));
                        }
                        break;

                    case 4:
                        // Hashtable.Add throws ArgumentException when this head already has a
                        // state row for the pay code. Nothing catches it here, so it reaches the
                        // caller.
                        this.States.Add(payCode, new StateHisHead(dr));
                        break;

                    case 5:
                        // Only local codes present in maplocals are kept. Rows are grouped by the
                        // LocalKey the code maps to, so rows whose keys are equal, going by
                        // LocalKey's own equality, accumulate into one LocalHisHead.
                        if (maplocals.Contains(payCode))
                        {
                            if (employeeId == "EMP10001")
                                Logger.WriteToLog(String.Format("Processing EMP10001 ({0}). Mapped value: {1}", payCode, ((LocalKey)maplocals[payCode]).Local));
                            ProcHisHead.LocalHisHead localHead;
                            if (this.Locals.Contains(maplocals[payCode]))
                            {
                                localHead = (LocalHisHead)this.Locals[maplocals[payCode]];
                            }
                            else
                            {
                                localHead = new LocalHisHead();
                                this.Locals.Add(maplocals[payCode], localHead);
                            }
                            localHead.AddLocalRow(dr);
                        }
                        break;
                }

                // Tips are added for pay type 14 or 15 whatever the record type is. A pay code
                // missing from paytypes adds no tips.
                if ((payType != null) && ((payType.PayTypeID == 14) || (payType.PayTypeID == 15)))
                {
                    this.AddTips(dr);
                }
            }

            public decimal Hours
            {
                get
                {
                    return this.hours;
                }
            }

            public decimal Tips
            {
                get
                {
                    return this.tips;
                }
            }

            /// <summary>
            /// Sums the three months of the quarter starting at ProcHis.FirstOfQuarter. For
            /// example, April reads MTDWAGES_4, MTDWAGES_5 and MTDWAGES_6. ProcHis.FirstOfQuarter
            /// must be set before any row is processed.
            /// </summary>
            private void AddTips(GSSqlDataReader dr)
            {
                for (int month = ProcHis.FirstOfQuarter.Month; month < (ProcHis.FirstOfQuarter.Month + 3); month++)
                {
                    this.tips += dr.GetDecimal("MTDWAGES_" + month.ToString());
                }
            }

            private void AddHours(GSSqlDataReader dr)
            {
                for (int month = ProcHis.FirstOfQuarter.Month; month < (ProcHis.FirstOfQuarter.Month + 3); month++)
                {
                    // Hours count only for months with nonzero wages. MTDHOURS holds hundredths of
                    // an hour, so 4025 gives 40.25.
                    decimal wages = dr.GetDecimal("MTDWAGES_" + month.ToString());
                    if (wages != 0M)
                    {
                        this.hours += ((decimal)dr.GetInt("MTDHOURS_" + month.ToString())) / 100M;
                    }
                }
                // The cap applies to the running total, so once hours reach 999 later calls add
                // nothing more.
                this.hours = Math.Min(999M, this.hours);
            }

            /// <summary>
            /// Accumulates extra money totals for one state from history rows; AddNJDeduction fills
            /// them and the getters expose them.
            /// </summary>
            public class StateOther
            {
                private decimal miscmoney1;
                private decimal miscmoney2;
                private decimal miscmoney3;
                private decimal miscmoney4;
                private string misc1 = string.Empty;
                private string misc2 = string.Empty;

                public StateOther()
                {
                }

                /// <summary>
                /// Sums all twelve months, not only the quarter, then adds the sum to the total
                /// named by whereitgoes. Any name not handled below drops the amount.
                /// </summary>
                public void AddNJDeduction(GSSqlDataReader dr, string whereitgoes)
                {
                    decimal amount = 0M;
                    for (int month = 1; month < 13; month++)
                    {
                        amount += dr.GetDecimal("MTDWAGES_" + month.ToString());
                    }
                    if (whereitgoes == "StateW2MiscMoney1")
                    {
                        this.miscmoney1 += amount;
                    }
                    else if (whereitgoes == "StateW2MiscMoney2")
                    {
                        this.miscmoney2 += amount;
                    }
                    else if (whereitgoes == "StateW2MiscMoney3")
                    {
                        this.miscmoney3 += amount;
                    }
                    else if (whereitgoes == "Split")
                    {
                        // "Split" divides the amount 17 to 20 between the first and second totals.
                        // For example, 370 gives 170 to the first and 200 to the second. 17m/37m
                        // is a rounded decimal, so the two shares can differ from the amount in
                        // the last digit.
                        this.miscmoney1 = this.miscmoney1 + (amount * (17m / 37m));
                        this.miscmoney2 = this.miscmoney2 + (amount * (20m / 37m));
                    }
                }

                public string StateW2Misc1
                {
                    get
                    {
                        return this.misc1;
                    }
                }

                public string StateW2Misc2
                {
                    get
                    {
                        return this.misc2;
                    }
                }

                public decimal StateW2MiscMoney1
                {
                    get
                    {
                        return this.miscmoney1;
                    }
                }

                public decimal StateW2MiscMoney2
                {
                    get
                    {
                        return this.miscmoney2;
                    }
                }

                public decimal StateW2MiscMoney3
                {
                    get
                    {
                        return this.miscmoney3;
                    }
                }

                public decimal StateW2MiscMoney4
                {
                    get
                    {
                        return this.miscmoney4;
                    }
                }
            }

            public partial class LocalHisHead
            {
                /// <summary>
                /// Quarterly and annual wage and tax totals for one mapped local, grouped in
                /// ProcHisHead.Locals.
                /// </summary>
                private decimal qtrwages;
                private decimal qtrtax;
                private decimal annualwages;
                private decimal annualtax;

                public LocalHisHead()
                {
                }
            }
        }
    }
}
