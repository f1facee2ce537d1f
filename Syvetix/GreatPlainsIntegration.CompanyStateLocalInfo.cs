/*
 * Loads a company's tax identity data from the payroll database into the mds tables that the
 * integration uses. FillCompanyStateInfo reads federal and state setup rows. From them it writes
 * the federal EIN into an existing CompanyInfoTable row, and it adds a CompanySutaTable row and a
 * CompanyStateW2 row for each state row. FillCompanyLocalW2Info first copies Act 32 account
 * numbers into CompanyEParameters, then adds a CompanyLocalW2 row for each stored local ID, and
 * copies rows for every facility when binaryStream is set. FillContractedEducationalEmployees
 * turns the configured grouping values into a parameterized filter and collects the matching
 * employee IDs. The first two log failures to IntegrationErrors and carry on, while the third has
 * no handler.
 */
#region USING

using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

using Syvetix.GSUtils;


#endregion

namespace Syvetix
{
    public partial class GreatPlainsIntegration: IIntegration
    {
        /// <summary>
        /// Reads the company's federal and state tax setup rows and spreads them into
        /// CompanyInfoTable (federal EIN), CompanySutaTable and CompanyStateW2. When state is
        /// given, only that state and the 'FED' rows are read. Any failure is logged to
        /// IntegrationErrors, never thrown.
        /// </summary>
        void FillCompanyStateInfo(string state = null)
        {
            // Rebuilt on every call, so wage bases from an earlier load never carry over. Because
            // entries are set by key, a second row for the same state replaces the earlier wage
            // base instead of ending the load.
            sutawagebase = new Hashtable();

            // The rate is divided by 1000000 in SQL, so a stored 62000000 arrives as 62. The
            // facility column is selected only from the binaryStream table, which is why every
            // later read of BSSI_Facility_ID is guarded by binaryStream.
            string sql = "SELECT FUTASUTA, EPRIDNBR, ESTIDNBR, TXENTYCD,";
            sql += " CONVERT(DECIMAL, FUSUTXRT) / 1000000 AS FUSUTXRT, FUSUWLMT, Stat_Tax_ID";
            if (binaryStream)
            {
                sql += " , BSSI_Facility_ID FROM B3980104";
            }
            else
            {
                sql += " FROM UPR40100";
            }
            // A row is kept when it carries any usable value: a positive rate or wage limit, or
            // any ID or entity code that is not blank after trimming both ends.
            sql += " WHERE (FUSUTXRT > 0";
            sql += " OR FUSUWLMT > 0";
            sql += " OR RTRIM(LTRIM(EPRIDNBR)) != ''";
            sql += " OR RTRIM(LTRIM(ESTIDNBR)) != ''";
            sql += " OR RTRIM(LTRIM(Stat_Tax_ID)) != ''";
            sql += " OR RTRIM(LTRIM(TXENTYCD)) != '')";

            if (state != null)
            {
                // 'FED' stays in the list so that a single-state reload still refreshes the
                // federal EIN. The state value is bound as a parameter, which is added below only
                // under the same condition.
                sql += " AND FUTASUTA in ('FED',@state)";
            }

            // The progress message goes into the same IntegrationErrors list that holds failures.
            IntegrationErrors.Add("Company State Info is being loaded in the MDS.");
            try
            {
                using (SqlConnection conn = GreatPlains.GetSqlConnection(sqlserver, companyID, userid, password))
                {
                    SqlCommand cmd = new SqlCommand(sql, conn);
                    if (state != null)
                    {
                        cmd.Parameters.AddWithValue("@state", state);
                    }
                    using (GSSqlDataReader reader = (GSSqlDataReader)cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // 'FED' rows update an existing company row instead of adding one.
                            // Every other code is treated as a state and produces both a SUTA row
                            // and a W2 row.
                            if (reader.GetString("FUTASUTA") == "FED")
                            {
                                // Under binaryStream, a non-blank facility ID replaces companyID
                                // as the lookup key, so the EIN lands on that facility's company
                                // row.
                                string cFilter = "CompanyID = '" + companyID + "'";
                                if (binaryStream && reader.GetString("BSSI_Facility_ID").Length > 0)
                                {
                                    cFilter = "CompanyID = '" + reader.GetString("BSSI_Facility_ID") + "'";
                                }
                                var dr = ((DataTable)(mds.CompanyInfoTable)).Select(cFilter);
                                var EIN = reader.GetString("EPRIDNBR");
                                // Only the first matching row is updated, and a blank EIN or a
                                // missing company row leaves the table unchanged.
                                if (EIN.Length > 0 && dr.Length > 0)
                                {
                                    dr[0]["EIN"] = reader.GetString("EPRIDNBR");
                                }
                            }
                            else
                            {
                                var dr = ((DataTable)(mds.CompanySutaTable)).NewRow();
                                dr["CompanyID"] = companyID;
                                // The same facility rule as in the federal branch applies here: a
                                // non-blank facility ID overrides companyID, and the
                                // CompanyStateW2 row below follows the same rule.
                                if (binaryStream && reader.GetString("BSSI_Facility_ID").Length > 0)
                                {
                                    dr["CompanyID"] = reader.GetString("BSSI_Facility_ID");
                                }
                                dr["State"] = reader.GetString("FUTASUTA");
                                dr["StateSutaID"] = reader.GetString("ESTIDNBR");
                                dr["FilingEntityCode"] = reader.GetString("TXENTYCD");
                                decimal suta = reader.GetDecimal("FUSUTXRT");
                                dr["SutaTaxRate"] = suta;
								// DGP 8.0 stores rates as integional values (5.50 is 55), GSI expects them represented as percents (5.50 is 5.5)
								if (ver.Major >= 8) {
									// After the SQL division a value of 62 becomes 6.2 here. When
									// ver.Major is below 8, the SQL result is stored unchanged.
									suta = suta / 10M;
									dr["SutaTaxRate"] = suta;
								}
                                // Worked case: a rate of 3.5 with employmentTrainingTaxRate 0.1 is
                                // stored as 3.4, while the local suta keeps 3.5. Only CA rows are
                                // adjusted.
                                if (dr["State"].ToString() == "CA" && this.employmentTrainingTaxRate > 0)  // Certain client databases send this rate combined with the suta, only do this correction if we are told there is an actual employment training tax rate
                                {
                                    dr["SutaTaxRate"] = suta - this.employmentTrainingTaxRate;
                                }
                                if (BoolInfo("NonProfit"))
                                {
                                    // sutawagebase receives the wage limit only for nonprofit
                                    // companies, keyed by state code. For other companies it stays
                                    // empty after the reset at the top.
                                    sutawagebase[reader.GetString("FUTASUTA")] = reader.GetDecimal("FUSUWLMT");
                                }
                                // The TX county code is looked up by the row's final CompanyID, so
                                // under binaryStream it is matched against the facility ID
                                // whenever one was present.
                                if (binaryStream && (string)dr["State"] == "TX" && binaryStreamTxCountyCodes.ContainsKey((string)dr["CompanyID"]))
                                {
                                    dr["DefaultCountyCode"] = binaryStreamTxCountyCodes[(string)dr["CompanyID"]];
                                }
                                dr["SutaWageBase"] = reader.GetDecimal("FUSUWLMT");
                                try
                                {
                                    // A failed add is logged and the W2 row is still built, so a
                                    // state can appear in CompanyStateW2 without a matching
                                    // CompanySutaTable row.
                                    mds.CompanySutaTable.AddRow(dr);
                                }
                                catch (Exception eSuta)
                                {
                                    IntegrationErrors.Add("Error adding company suta info. Error: " + eSuta.Message);
                                }

                                var sw = ((DataTable)(mds.CompanyStateW2)).NewRow();
                                sw["CompanyID"] = companyID;
                                if (binaryStream && reader.GetString("BSSI_Facility_ID").Length > 0)
                                {
                                    sw["CompanyID"] = reader.GetString("BSSI_Facility_ID");
                                }
                                sw["State"] = reader.GetString("FUTASUTA");
                                sw["StateW2ID"] = reader.GetString("Stat_Tax_ID");
                                // New Jersey rows also take two plan numbers from otherinfo. Other
                                // states leave those columns unset.
                                if ((string)sw["State"] == "NJ")
                                {
                                    sw["FamilyLeaveInsurancePlanNumber"] = otherinfo["NJFamilyLeaveInsurancePlanNumber"];
                                    sw["PrivateDisabilityPlanNumber"] = otherinfo["NJPrivateDisabilityPlanNumber"];
                                }
                                try
                                {
                                    mds.CompanyStateW2.AddRow(sw);
                                }
                                catch (Exception eSwStateW2)
                                {
                                    IntegrationErrors.Add("Error adding company state w2 info. Error: " + eSwStateW2.Message);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A failure outside the per-row handlers, such as in the connection or the query,
                // ends the load at that point. Rows already added stay in the tables.
                IntegrationErrors.Add("There was an unexpected error while retriveiving from SQL table UPR40100 (CompanyStateInfo) from Dynamics GP.  Error: " + e.Message);
            }
        }

        void FillCompanyLocalW2Info()
        {
            // RTRIM of an all-space ID yields an empty string, so IDs made only of spaces are
            // excluded as well.
            string sql = "SELECT LOCALITY, STATE, LOCALID FROM GSLOCALIDS WHERE RTRIM(LOCALID) != ''";

            IntegrationErrors.Add("Company Local W2 info is being loaded in the MDS.");
            try
            {
                // Fill Act 32 Account Numbers to the CompanyEParameters table
                if (Act32CollectionBureauToAccountNumber.Count > 0)
                {
                    // These parameter rows are written before the GSLOCALIDS query and do not
                    // depend on it. Each Act 32 key gets one row for companyID.
                    Logger.WriteToLog("Adding Act32CollectionBureauToAccountNumber to CompanyLocalW2");
                    foreach (string cgi in Act32CollectionBureauToAccountNumber.Keys)
                    {
                        var row = ((DataTable)(mds.CompanyEParameters)).NewRow();
                        row["CompanyID"] = companyID;
                        // Each key is turned into a parameter name through agencyNameIDMapping,
                        // while the account number is read with the same key.
                        row["ParameterName"] = agencyNameIDMapping[cgi];
                        row["ParameterValue"] = Act32CollectionBureauToAccountNumber[cgi];
                        row["DataType"] = "string";
                        try
                        {
                            mds.CompanyEParameters.AddRow(row);
                            // Facility copies are made only after the companyID row was added. If
                            // that add throws, the facility copies for this key are skipped and a
                            // single error is logged.
                            if (binaryStream)
                            {
                                foreach (string facility in binaryStreamFacilities)
                                {
                                    row = ((DataTable)(mds.CompanyEParameters)).NewRow();
                                    row["CompanyID"] = facility;
                                    row["ParameterName"] = agencyNameIDMapping[cgi];
                                    row["ParameterValue"] = Act32CollectionBureauToAccountNumber[cgi];
                                    row["DataType"] = "string";
                                    try
                                    {
                                        mds.CompanyEParameters.AddRow(row);
                                    }
                                    catch (Exception eLocW2)
                                    {
                                        IntegrationErrors.Add("Error adding company local w2 info for facility '" + facility + ". Error: " + eLocW2.Message);
                                    }
                                }
                            }
                        }
                        catch (Exception eLocW2)
                        {
                            IntegrationErrors.Add("Error adding company local w2 info for act 32 collection account numbers. Error: " + eLocW2.Message);
                        }
                    }
                }

                // Local IDs are read only after the parameter loop has finished, so an exception
                // escaping that loop reaches the outer catch and skips this query.
                using (SqlConnection conn = GreatPlains.GetSqlConnection(sqlserver, companyID, userid, password))
                {
                    SqlCommand cmd = new SqlCommand(sql, conn);
                    using (GSSqlDataReader reader = (GSSqlDataReader)cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // LocalCode comes from LOCALITY, and MunicipalityCode is always empty
                            // in these rows.
                            var row = ((DataTable)(mds.CompanyLocalW2)).NewRow();
                            row["CompanyID"] = companyID;
                            row["State"] = reader.GetString("STATE");
                            row["LocalCode"] = reader.GetString("LOCALITY");
                            row["MunicipalityCode"] = string.Empty;
                            row["LocalW2ID"] = reader.GetString("LOCALID");
                            try
                            {
                                mds.CompanyLocalW2.AddRow(row);
                                // As with the parameters, facility copies depend on the companyID
                                // row being added. A failure for one facility is logged and does
                                // not stop the others.
                                if (binaryStream)
                                {
                                    foreach (string facility in binaryStreamFacilities)
                                    {
                                        row = ((DataTable)(mds.CompanyLocalW2)).NewRow();
                                        row["CompanyID"] = facility;
                                        row["State"] = reader.GetString("STATE");
                                        row["LocalCode"] = reader.GetString("LOCALITY");
                                        row["MunicipalityCode"] = string.Empty;
                                        row["LocalW2ID"] = reader.GetString("LOCALID");
                                        try
                                        {
                                            mds.CompanyLocalW2.AddRow(row);
                                        }
                                        catch (Exception eLocW2)
                                        {
                                            IntegrationErrors.Add("Error adding company local w2 info for facility '" + facility + ". Error: " + eLocW2.Message);
                                        }
                                    }
                                }
                            }
                            catch (Exception eLocW2)
                            {
                                IntegrationErrors.Add("Error adding company local w2 info. Error: " + eLocW2.Message);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Both loads in this method use the catch-and-log pattern, so ordinary failures
                // surface only as messages in IntegrationErrors.
                IntegrationErrors.Add("There was an unexpected error while retriveiving from SQL table GSLOCALIDS.  Error: " + e.Message);
            }
        }

        void FillContractedEducationalEmployees()
        {
            // build where clause based on filtering criteria from company info and check to see if there is any info to FILTER by
            if (EducationalEmployeeGroupingAndValues.Count > 0)
            {
                // The three grouping names map to the employee table's department, class and
                // location columns. A key in EducationalEmployeeGroupingAndValues outside these
                // three makes the dictionary lookup throw.
                string Department = "Department";
                string Location = "Location";
                string Class = "Class";
                Dictionary<string, string> EducationalEmployeeGroupingColumn = new Dictionary<string, string>();
                EducationalEmployeeGroupingColumn.Add(Department, "DEPRTMNT");
                EducationalEmployeeGroupingColumn.Add(Class, "EMPLCLAS");
                EducationalEmployeeGroupingColumn.Add(Location, "LOCATNID");
                // Starting from "where 1 = 1" lets every group be appended with " and", and each
                // group becomes one IN list.
                string where = "where 1 = 1";
                List<SqlParameter> parameters = new List<SqlParameter>();
                foreach (string key in EducationalEmployeeGroupingAndValues.Keys)
                {
                    where += string.Format(" and [{0}] in (", EducationalEmployeeGroupingColumn[key]);
                    foreach (string value in EducationalEmployeeGroupingAndValues[key])
                    {
                        // Parameter names are numbered from the running count across all groups.
                        // For example, Department [A, B] and Location [X] give "where 1 = 1 and
                        // [DEPRTMNT] in (@p0,@p1) and [LOCATNID] in (@p2)" once each trailing
                        // comma is trimmed.
                        string paramName = "@p" + parameters.Count;
                        where += paramName + ",";
                        parameters.Add(new SqlParameter(paramName, value));
                    }
                    where = where.Substring(0, where.Length - 1);
                    where += ")";
                }

                // with filter criteria retrieve employees
                string ContracteEducationalEmployees_Query = "SELECT EMPLOYID FROM UPR00100 " + where;
                // This method has no try/catch, so connection or query failures propagate to the
                // caller instead of being logged.
                using (SqlConnection conn = GreatPlains.GetSqlConnection(sqlserver, companyID, userid, password))
                {
                    // The connection is opened only if GetSqlConnection returned it in a state
                    // other than open.
                    if (conn.State != System.Data.ConnectionState.Open)
                        conn.Open();
                    SqlCommand cmd = new SqlCommand(ContracteEducationalEmployees_Query, conn);
                    cmd.Parameters.AddRange(parameters.ToArray());
                    using (GSSqlDataReader reader = (GSSqlDataReader)cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // IDs are appended to ContracteEducationalEmployees, which this method
                            // adds to without clearing first.
                            ContracteEducationalEmployees.Add(reader.GetString("EMPLOYID"));
                        }
                    }
                }
            }
        }
    }
}
