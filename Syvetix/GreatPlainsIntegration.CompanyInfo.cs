/*
 * Loads company settings and payroll tax data from a Great Plains SQL Server database into the
 * in-memory dataset mds and into several instance fields. FillOtherInfo reads the GSHASH key/value
 * table into otherinfo and EducationalEmployeeGroupingAndValues. It also sets binaryStream and the
 * reporting dates, and on a fake database it replaces companyID and sets darwin. FillCompanyInfo
 * reads many of those values, so FillOtherInfo has to run before it. FillSpecialInfo copies
 * GSSPECIALINFO rows into SpecialTable, and FillLiabilitiesAndPayments copies liability view rows
 * for one jurisdiction and type. Most database failures are recorded in IntegrationErrors or the
 * log rather than thrown.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Syvetix.GSUtils;

namespace Syvetix
{
    public partial class GreatPlainsIntegration : IIntegration
    {
        private void FillOtherInfo()
        {
            try
            {
                // Only otherinfo is cleared; EducationalEmployeeGroupingAndValues keeps its lists,
                // so a second call appends the same values to them again.
                otherinfo.Clear();
                string sql = @"SELECT [KEY], [VALUE] FROM GSHASH";

                // Connects to the company database named by companyID as it stands before the
                // fake-database branch below may change it.
                using (SqlConnection conn = GreatPlains.GetSqlConnection(sqlserver, companyID, userid, password))
                {
                    SqlCommand cmd = new SqlCommand(sql, conn);
                    using (GSSqlDataReader dr = (GSSqlDataReader)cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // strip prefix of FLContractorDesigator
                            string key = dr.GetString("KEY");
                            // Substring(21) drops the first 21 characters, the length of the
                            // marker, so "FLContractorDesigatorX" becomes group "X". Rows sharing
                            // a suffix collect their VALUEs in one list. Contains also matches the
                            // marker mid-key, and the cut is still taken from the start.
                            if (key.Contains("FLContractorDesigator"))
                            {
                                key = key.Substring(21);
                                if (!EducationalEmployeeGroupingAndValues.ContainsKey(key))
                                {
                                    EducationalEmployeeGroupingAndValues.Add(key, new System.Collections.Generic.List<string>());
                                }
                                EducationalEmployeeGroupingAndValues[key].Add(dr.GetString("VALUE"));
                            }
                            else
                            {
                                // Any exception here, such as from a duplicate key, ends the read
                                // loop and is reported by the outer catch, leaving otherinfo
                                // partly filled.
                                otherinfo.Add(dr.GetString("KEY"), dr.GetString("VALUE"));
                            }
                        }
                    }

                    // On a fake database, companyID is swapped for the CompanyID stored in GSHASH.
                    // Every later connection and row in this class then uses that value, and
                    // darwin is only ever read from GSHASH on this path.
                    if (fake)
                    {
                        //Dynamics returns CompanyID = 'something' + interID
                        //to be consistent here with magtapes get just the real companyID
                        //and use interID in the where clause for direct queries
                        IntegrationErrors.Add("This integration is being run on a FAKE database");
                        companyID = (string)otherinfo["CompanyID"];
                        darwin = BoolInfo("Darwin");
                    }

                    // Read whether or not the database is fake; FillCompanyInfo uses it to decide
                    // whether to load facility rows as extra companies.
                    binaryStream = BoolInfo("BinaryStream");
                }

            }
            catch (Exception e)
            {
                IntegrationErrors.Add("There was a error reading from the SQL table GSHASH which contains 'OtherInfo'.  Processing will most likely not complete accurately without this table being restored.  Error: " + e.Message);
            }
            // A separate try lets the dates be attempted even when reading GSHASH failed. The
            // assignments run in order: if RangeBegin fails to parse, ReportingDate and its
            // message are already set while both range dates keep their earlier values.
            try
            {
                ReportingDate = DateTime.Parse((string)otherinfo["ReportingDate"]);
                IntegrationErrors.Add("This integration has a reporting date of " + ReportingDate.ToShortDateString());

                // reporting period begin and end dates aren't always avaiable.  If they are, store them for use later.
                ReportingPeriodBeginDate = DateTime.Parse((string)otherinfo["RangeBegin"]);
                ReportingPeriodEndDate = DateTime.Parse((string)otherinfo["RangeEnd"]);
            }
            catch (Exception e)
            {
                e.ToString();
                IntegrationErrors.Add("Could not parse either the ReportingDate, RangeBegin, or RangeEnd from GSHASH into 'OtherInfo'.  It is likely processing will not complete accurately.");
            }

        }

        // if existing, set the SpecialInfo to override other info.
        private void FillSpecialInfo()
        {
            // Each row becomes one SpecialTable row tagged with the current companyID. Columns
            // come straight from the reader by name.
            string sql = "SELECT JURISDICTION, MAGMEDIATYPE, FIELDNAME, [VALUE] AS VAL FROM GSSPECIALINFO";
            try
            {
                using (SqlConnection conn = GreatPlains.GetSqlConnection(sqlserver, companyID, userid, password))
                {
                    SqlCommand cmd = new SqlCommand(sql, conn);
                    using (GSSqlDataReader dr = (GSSqlDataReader)cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            DataRow dtRow = mds.SpecialTable.NewRow();

                            dtRow["CompanyID"] = companyID;
                            dtRow["Jurisdiction"] = dr.GetString("JURISDICTION");
                            dtRow["MagMediatype"] = dr.GetString("MAGMEDIATYPE");
                            dtRow["FieldName"] = dr.GetString("FIELDNAME");
                            dtRow["Value"] = dr.GetString("VAL");

                            try
                            {
                                // Only the CA EmploymentTrainingTaxRate row sets the rate.
                                // TryParse leaves 0 when the text is not a number, so "0.1" gives
                                // 0.1 and "n/a" gives 0. If several such rows exist, the last one
                                // read wins.
                                if (dtRow["Jurisdiction"].ToString() == "CA" && dtRow["FieldName"].ToString() == "EmploymentTrainingTaxRate" && dtRow["Value"] != DBNull.Value)
                                {
                                    decimal.TryParse(dtRow["Value"].ToString(), out employmentTrainingTaxRate);
                                }

                                // Failures are caught per row so later rows still load. The notice
                                // below is added once for each row added, so three rows give three
                                // identical messages.
                                mds.SpecialTable.AddRow(dtRow);
                                IntegrationErrors.Add("Special Information was used in this Integration which may override other company info.");
                            }
                            catch (Exception e1)
                            {
                                IntegrationErrors.Add("Error adding special info. Error: " + e1.Message);
                            }
                        }
                    }
                }
            }
            catch (Exception e2)
            //table may not exist.  If error, let integration know but continue
            {
                // Covers connection, query and read failures; rows added before the failure stay
                // in SpecialTable.
                IntegrationErrors.Add("There was an unexpected error while retriveiving from SQL table GSSPECIALINFO.  Error: " + e2.Message);
            }
        }

        /// <summary>
        /// Copies rows for one jurisdiction and type whose Date lies in the inclusive BETWEEN
        /// range. Every value is passed as a parameter, and each row is tagged with companyID.
        /// </summary>
        private void FillLiabilitiesAndPayments(string jurisdiction, string type, DateTime reportingPeriodBeginDate, DateTime reportingPeriodEndDate, bool fillPayments)
        {
            // we use this view to make sure that each of these rows are unique based on this
            try
            {
                using (SqlConnection conn = GreatPlains.GetSqlConnection(sqlserver, companyID, userid, password))
                {
                    string sql = @"select [Date], [SubType], [LiabilityAmount], [SubjectWages] from EFP_LiabilitiesWithSubTypes where Jurisdiction = @Jurisdiction and [Type] = @Type and [Date] between @BeginDate and @EndDate";

                    SqlCommand cmd = new SqlCommand(sql, conn);
                    cmd.Parameters.AddWithValue("@Jurisdiction", jurisdiction);
                    cmd.Parameters.AddWithValue("@Type", type);
                    cmd.Parameters.AddWithValue("@BeginDate", reportingPeriodBeginDate);
                    cmd.Parameters.AddWithValue("@EndDate", reportingPeriodEndDate);
                    // CommandTimeout is in seconds.
                    cmd.CommandTimeout = COMMANDTIMEOUT;

                    using (GSSqlDataReader dr = (GSSqlDataReader)cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            DataRow dtRow = mds.Liabilities.NewRow();

                            dtRow["CompanyID"] = companyID;
                            dtRow["Jurisdiction"] = jurisdiction;
                            dtRow["Type"] = type;

                            // Columns are read by ordinal, so they must stay in the SELECT order:
                            // Date, SubType, LiabilityAmount, SubjectWages.
                            dtRow["LiabilityDate"] = dr.GetDate(0);
                            dtRow["SubType"] = dr.GetString(1);
                            dtRow["LiabilityAmount"] = dr.GetDecimal(2);
                            dtRow["SubjectWages"] = dr.GetDecimal(3);
                            mds.Liabilities.Rows.Add(dtRow);

                            // With fillPayments, each liability is mirrored as a payment of the
                            // full amount, paid and paid-through on the liability date.
                            // SubjectWages has no payment counterpart.
                            if (fillPayments)
                            {
                                DataRow dtRow2 = mds.Payments.NewRow();

                                dtRow2["CompanyID"] = companyID;
                                dtRow2["Jurisdiction"] = jurisdiction;
                                dtRow2["Type"] = type;
                                dtRow2["PaymentDate"] = dr.GetDate(0);
                                dtRow2["LiabilityPaidThroughDate"] = dr.GetDate(0);
                                dtRow2["SubType"] = dr.GetString(1);
                                dtRow2["PaymentAmount"] = dr.GetDecimal(2);

                                mds.Payments.Rows.Add(dtRow2);
                            }
                        }
                    }
                }
            }
            catch (Exception e3)
            {
                // A failure partway through leaves the rows already added in Liabilities and
                // Payments.
                IntegrationErrors.Add("There was a error reading from the SQL view EFP_LiabilitiesWithSubType.  Processing will most likely not complete accurately without this view being restored.  Error: " + e3.Message);
            }
        }

        /// <summary>
        /// Builds one CompanyInfoTable, CompanyFedW2 and Company1099Info row from the company's
        /// SY01500 record plus otherinfo values. When binaryStream is set, it then adds a
        /// CompanyInfoTable row for each facility, cloned from the company row.
        /// </summary>
        private void FillCompanyInfo()
        {
            // create a row to add to CompanyInfo
            DataRow dtRowCoInfo = mds.CompanyInfoTable.NewRow();
            // These rows stay detached until the AddRow calls inside the read loop, so if no
            // SY01500 row matches, none of the three tables gets a row.
            DataRow dtRowFedW2 = mds.CompanyFedW2.NewRow();
            DataRow dtRow1099 = mds.Company1099Info.NewRow();

            dtRowCoInfo["CompanyID"] = companyID;
            // Strips the characters < > + - / * and ^, so "A-B/C Co." becomes "ABC Co.". The line
            // is outside any try, so a null CompanyName makes ToString throw out of this method.
            dtRowCoInfo["CompanyName"] = ((string)otherinfo["CompanyName"]).ToString().Replace("<", "").Replace(">", "").Replace("+", "").Replace("-", "").Replace("/", "").Replace("*", "").Replace("^", "");

            dtRowFedW2["CompanyID"] = companyID;
            dtRow1099["CompanyID"] = companyID;

            // get the rest of the company information from GP

            string sql = "SELECT CMPANYID, CMPNYNAM,"
            + " TAXREGTN,"
            + " ADRCNTCT, PHONE1, PHONE2, FAXNUMBR,"
            + " ADDRESS1, ADDRESS2, ADDRESS3,"
            + " CITY, COUNTY, STATE, ZIPCODE, CMPCNTRY, LOCATNID"
            + " FROM SY01500" // revised to company table from Mainenance table: it has all of the info wanted
            + " WHERE INTERID = @InterID";
               
            Logger.WriteToLog(string.Format("Filling CompanyInfo for: {0}\r\nIsBinaryStream: {1}", companyID, binaryStream));

            try
            {
                // Queries systemdb rather than the company database, matching the company by
                // INTERID against companyID.
                using (SqlConnection conn = GreatPlains.GetSqlConnection(sqlserver, systemdb, userid, password))
                {
                    SqlCommand cmd = new SqlCommand(sql, conn);
                    // A null companyID is sent as an empty string, which leaves this method with
                    // only the facility step below.
                    cmd.Parameters.AddWithValue("@InterID", companyID ?? string.Empty);
                    cmd.CommandTimeout = COMMANDTIMEOUT;
                    using (GSSqlDataReader dr = (GSSqlDataReader)cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // Saved for the SY00600 join in the facility query below.
                            gpcompanyid = dr.GetShort("CMPANYID");
                            // The submitter keeps the cleaned name from otherinfo and falls back
                            // to CMPNYNAM only when that is blank; any other company always takes
                            // the cleaned CMPNYNAM.
                            if (companyID == submitter)
                            {
                                dtRowCoInfo["IsSubmitter"] = "1";
                                // The company name in the magtape should reflect the name registered, so we will use
                                // the company name from the maintenance screens if process/file are not picking it up.
                                if (String.IsNullOrEmpty(dtRowCoInfo["CompanyName"].ToString().Trim()))
                                {
                                    dtRowCoInfo["CompanyName"] =
                                        dr.GetString("CMPNYNAM").ToString().Replace("<", "").Replace(">", "").Replace("+", "").Replace("-", "").Replace("/", "").Replace("*", "").Replace("^", "");
                                }
                            }
                            else
                            {
                                dtRowCoInfo["IsSubmitter"] = "0";
                                dtRowCoInfo["CompanyName"] =
                                    dr.GetString("CMPNYNAM").ToString().Replace("<", "").Replace(">", "").Replace("+", "").Replace("-", "").Replace("/", "").Replace("*", "").Replace("^", "");
                            }
                            // Uses the ReportingDate set by FillOtherInfo; CreationDate is the
                            // local date at run time.
                            dtRowCoInfo["ReportingDate"] = ReportingDate.ToShortDateString();
                            dtRowCoInfo["CreationDate"] = DateTime.Now.ToShortDateString();

                            dtRowCoInfo["EIN"] = dr.GetString("TAXREGTN");
                            dtRowCoInfo["ContactName"] = dr.GetString("ADRCNTCT");
                            // The first element of the split is stored as the number and the
                            // second as the extension; for the fax only the number is kept.
                            string[] phone = SplitPhone(dr.GetString("PHONE1"));
                            dtRowCoInfo["ContactPhone"] = phone[0];
                            dtRowCoInfo["ContactPhoneExt"] = phone[1];
                            string[] fax = SplitPhone(dr.GetString("FAXNUMBR"));
                            dtRowCoInfo["ContactFax"] = fax[0];
                            dtRowCoInfo["cAddress1"] = dr.GetString("ADDRESS1");
                            dtRowCoInfo["cAddress2"] = dr.GetString("ADDRESS2");
                            dtRowCoInfo["cCity"] = dr.GetString("CITY");
                            dtRowCoInfo["cCountyCode"] = dr.GetString("COUNTY");
                            dtRowCoInfo["cState"] = dr.GetString("STATE");
                            string[] zip = SplitZip(dr.GetString("ZIPCODE"));
                            dtRowCoInfo["cZip"] = zip[0];
                            dtRowCoInfo["cZipExtension"] = zip[1];

                            // These otherinfo values are copied as stored, with no parsing or
                            // cleanup.
                            dtRowCoInfo["TerminatingBusinessIndicator"] = otherinfo["TerminatingBusinessIndicator"];
                            dtRowCoInfo["ContactEmail"] = otherinfo["ContactEmail"];

                            dtRowCoInfo["PeoAsoDyn"] = "Dyn";
                            // Defaults to "Dyn". When darwin is set, an isASO value of "true" in
                            // any letter case gives "Aso" and anything else gives "Peo".
                            if (darwin)
                            {
                                dtRowCoInfo["PeoAsoDyn"] = ((string)otherinfo["isASO"]).ToLower() == "true" ? "Aso" : "Peo";
                            }

                            dtRowCoInfo["DefaultHealthInsuranceAvailableIndicator"] = otherinfo["HealthInsuranceAvailable"];
                            dtRowCoInfo["DefaultDependentHealthInsuranceAvailableIndicator"] = otherinfo["DependentHealthInsuranceAvailable"];

                            // The PSD code is looked up only when any of the three Act 32 or local
                            // W2 options is on. It uses a second connection to the company
                            // database, which is disposed in finally even if the lookup throws.
                            if (BoolInfo("chkQuarterlyAct32") || BoolInfo("chkMonthlyAct32") || BoolInfo("chkLocalW2"))
                            {
                                SqlConnection second_conn = GreatPlains.GetSqlConnection(sqlserver, companyID, userid, password);
                                try
                                {
                                    dtRowCoInfo["cPSDCode"] = Act32Utils.GetValueFromAct32Hash("HQPSD", second_conn);
                                }
                                finally
                                {
                                    if (second_conn != null) second_conn.Dispose();
                                }
                            }
                            try
                            {
                                // Each of the three AddRow calls has its own try, so a failure in
                                // one table does not stop the other two from being filled.
                                mds.CompanyInfoTable.AddRow(dtRowCoInfo);
                            }
                            catch (Exception e4)
                            {
                                IntegrationErrors.Add("Error adding company info. Error: " + e4.Message);
                            }

                            
                            dtRowFedW2["MMREFPin"] = otherinfo["Pin"];
                            dtRowFedW2["ResubIndicator"] = otherinfo["ResubIndicator"];
                            dtRowFedW2["ResubWFID"] = otherinfo["ResubWFID"];
                            dtRowFedW2["OtherEIN"] = otherinfo["OtherEIN"];
                            dtRowFedW2["CompanyThirdPartySickPayIndicator"] = otherinfo["CompanyThirdPartySickPayIndicator"];
                            // Defaults to "N" and becomes "Y" when the NonProfit setting is true.
                            dtRowFedW2["KindOfEmployer"] = "N";

                            if (BoolInfo("NonProfit")) dtRowFedW2["KindOfEmployer"] = "Y";

                            try
                            {
                                mds.CompanyFedW2.AddRow(dtRowFedW2);
                            }
                            catch (Exception e5)
                            {
                                IntegrationErrors.Add("Error adding company fed w2 info. Error: " + e5.Message);
                            }

                            dtRow1099["TransmitterControlCode"] = otherinfo["TCC"];

                            try
                            {
                                mds.Company1099Info.AddRow(dtRow1099);
                            }
                            catch (Exception e6)
                            {
                                IntegrationErrors.Add("Error adding company 1099 info. Error: " + e6.Message);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Also catches failures from the PSD lookup and from reading otherinfo values
                // inside the loop, skipping whatever rows were not yet added.
                IntegrationErrors.Add("There was a error reading from the SQL table SY01500 (CompanyTable).  Processing will most likely not complete accurately without this table being restored.  Error: " + e.Message);
            }

            // Runs even when the SY01500 step failed; the facility rows are then cloned from
            // whatever dtRowCoInfo holds.
            if (binaryStream)
            {
                try
                {
                    using (SqlConnection conn = GreatPlains.GetSqlConnection(sqlserver, companyID, userid, password))
                    using (SqlCommand cmd = new SqlCommand("", conn))
                    {
                        cmd.CommandText = "select BSSI_Facility_Segment from B3900100";
                        string s_facility_seg = SqlUtils.ExecuteScalarString(cmd);
                        int n_facility_seg = 0;
                        bool b_facility_seg = false;
                        // The first space-separated token of the setting is taken as the segment
                        // number, so "3 Facility" gives 3. A leading space gives an empty first
                        // token, TryParse fails, and no segment filter is added.
                        string[] s_fs = s_facility_seg.Split(" ".ToCharArray());
                        if (s_fs.Length > 0)
                            b_facility_seg = int.TryParse(s_fs[0], out n_facility_seg);

                        // Only when table B3900208 exists does the query join it for a tax ID;
                        // otherwise TaxID is an empty literal.
                        cmd.CommandText = "select COUNT(*) from INFORMATION_SCHEMA.TABLES where TABLE_NAME = 'B3900208'";
                        bool us_connector_exists = SqlUtils.ExecuteScalarInt(cmd) > 0;
                        binaryStreamFacilities.Clear();

                        // Facility IDs are right-trimmed to match GL40200 segment IDs, and the
                        // segment description becomes the company name.
                        cmd.CommandText = String.Format("select ad.BSSI_Facility_ID, g.DSCRIPTN as CompanyName, {0} as TaxID, ADDRESS1, ADDRESS2, CITY, STATE, ZIPCODE, COUNTY", us_connector_exists ? "ISNULL(tax.[TAXREGTN], '')" : "''") +
                            " from B3900400 ad inner join GL40200 g on g.SGMNTID = rtrim(ad.BSSI_Facility_ID)";
                        // This is appended to the inner join's ON clause, so only GL40200 rows for
                        // that segment number match.
                        if (b_facility_seg) cmd.CommandText += " and sgmtnumb = " + n_facility_seg;

                        if (us_connector_exists)
                        {
                            cmd.CommandText += " left join B3900208 tax on tax.BSSI_Facility_ID = ad.BSSI_Facility_ID";
                        }

                        // Joins on the GP company number read from SY01500 earlier; if that read
                        // failed, gpcompanyid keeps whatever value it held before.
                        cmd.CommandText += " left join SY00600 loc on loc.LOCATNID = ad.PRBTADCD and loc.CMPANYID = " + this.gpcompanyid;

                        using (GSSqlDataReader dr = (GSSqlDataReader)cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                // Each candidate starts as a full copy of the main company row,
                                // marked as not the submitter, so fields not set below are
                                // inherited.
                                DataRow dr1 = mds.CompanyInfoTable.NewRow();
                                foreach (DataColumn dc in mds.CompanyInfoTable.Columns)
                                    dr1[dc] = dtRowCoInfo[dc];
                                dr1["IsSubmitter"] = "0";

                                // A facility is skipped if it has a blank ID or name or was
                                // already added, so when the joins return repeated IDs, only the
                                // first row counts.
                                if (!binaryStreamFacilities.Contains(dr.GetString("BSSI_Facility_ID")) &&
                                    !String.IsNullOrEmpty(dr.GetString("BSSI_Facility_ID")) &&
                                    !String.IsNullOrEmpty(dr.GetString("CompanyName")))
                                {
                                    binaryStreamFacilities.Add(dr.GetString("BSSI_Facility_ID"));

                                    string facilityID = dr.GetString("BSSI_Facility_ID");
                                    dr1["CompanyID"] = facilityID;
                                    dr1["CompanyName"] = dr.GetString("CompanyName");

                                    if (us_connector_exists)
                                    {
                                        // Without the connector table the facility keeps the main
                                        // company's EIN.
                                        dr1["EIN"] = dr.GetString("TaxID");
                                    }

                                    // Address fields are replaced only when the facility has an
                                    // ADDRESS1. ZIPCODE is stored unsplit, and cZipExtension stays
                                    // as copied from the company row.
                                    if (dr.GetString("ADDRESS1").Length > 0)
                                    {
                                        dr1["cAddress1"] = dr.GetString("ADDRESS1");
                                        dr1["cAddress2"] = dr.GetString("ADDRESS2");
                                        dr1["cCity"] = dr.GetString("CITY");
                                        dr1["cState"] = dr.GetString("STATE");
                                        dr1["cZip"] = dr.GetString("ZIPCODE");

                                        string countyCode = dr.GetString("COUNTY").Trim();
                                        // A county code is recorded only if it is three characters
                                        // that parse as an integer, such as "029"; "29" or "ABC"
                                        // is ignored. The first code seen for a facility is kept.
                                        if (countyCode.Length == 3)
                                        {
                                            int n;
                                            if (int.TryParse(countyCode, out n) && !binaryStreamTxCountyCodes.ContainsKey(facilityID))
                                            {
                                                binaryStreamTxCountyCodes.Add(facilityID, countyCode);
                                            }
                                        }
                                    }

                                    mds.CompanyInfoTable.Rows.Add(dr1);
                                }
                            }
                        }
                    }
                }
                catch (Exception x)
                {
                    // Errors here go only to the log, not to IntegrationErrors, and facility rows
                    // already added stay in the table.
                    Logger.WriteToLog("Error while loading BS Facility information", x);
                }
            }

            // The count includes the main company row and every facility row added above.
            Logger.WriteToLog(String.Format("CompanyInfo table has {0} companies loaded", mds.CompanyInfoTable.Rows.Count));
        }
    }
}
