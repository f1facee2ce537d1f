/*
 * Loads one reporting year of W-2 data from the Great Plains payroll database into the in-memory
 * mds tables, removes loaded employees who have no qualifying year-end wages, and loads tax
 * deposit rows. FillEmployeeYearEndInfo runs five queries in a fixed order on one connection and
 * one command: employee year-end rows, box 12 amounts, box 14 amounts, state wages, then local
 * wages. The box 12 and box 14 passes only fill federal W-2 rows that the first pass created, so
 * that order matters. The darwin flag switches the year-end queries to the TWUPR tables. When
 * binaryStream is set, binaryStreamEmpFacilities replaces the CompanyID key for mapped employees
 * in every table written. Problems are mostly collected in IntegrationErrors instead of being
 * thrown.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using Syvetix.GSUtils;

#endregion Using Directives

namespace Syvetix
{
    public partial class GreatPlainsIntegration : IIntegration
    {
        /// <summary>
        /// Progress runs across all five passes: the first count sets prog.Maximum, each later
        /// count is added to it, and each handled row adds one. Any exception that is not caught
        /// inside a loop ends every remaining pass and becomes one message at the outer catch.
        /// </summary>
        private void FillEmployeeYearEndInfo(ProgressBar prog)
        {
            // IntegrationErrors also carries informational notes like this one, not only failures.
            IntegrationErrors.Add("Year End Information is being loaded in the MDS.");
            // The shared column list is read from both table sources, and COUNTRY is a constant
            // literal, so every row reports it as 'USA'.
            string SQL = "SELECT EMPLOYID, DEPRTMNT, LASTNAME, FRSTNAME, MIDLNAME,";
            SQL += " ADDRESS1, ADDRESS2, ADDRESS3, CITY, STATE, ZIPCODE,";
            SQL += " Foreign_Address, Foreign_StateProvince, Foreign_Postal_Code, CCode, 'USA' as COUNTRY,";
            SQL += " W2CTRNBR, SOCSCNUM, W2BFSTEM, W2BFPPLN,";
            SQL += " W2BFDCSD, W2BFLREP, W2BF942E, W2BFSTTL, W2BFDCMP,";
            SQL += " WGTPCOMP, FEDITXWH, SSECWAGS, SSTXWHLD, MCRWGTPS, MDCRTXWH, SSECTIPS,";
            SQL += " ALOCTIPS, ADEICPMT, DEPCRBFT, NQLFPLNS, BNINCWGS";
            if (darwin)
            {
                SQL += ", SPC1BNUM, SPC1CODE, SPCL1AMT, SPC2BNUM, SPC2CODE, SPCL2AMT, SPC3BNUM, SPC3CODE, SPCL3AMT";
                SQL += ", OTH1BNUM, OTH1CODE, OTHR1AMT, OTH2BNUM, OTH2CODE, OTHR2AMT, OTH3BNUM, OTH3CODE, OTHR3AMT";
                SQL += " FROM TWUPR101";
            }
            else
            {
                SQL += " FROM UPR10101";
            }
            // The reporting year is concatenated in as an integer. The wage filter keeps an
            // employee only if federal, social security or Medicare wages are above zero, so a row
            // with all three at 0 is skipped entirely.
            SQL += " WHERE RPTNGYR = " + ReportingDate.Year.ToString();
            SQL += " AND (WGTPCOMP > 0 OR SSECWAGS > 0 OR MCRWGTPS > 0)";
            SQL += " ORDER BY EMPLOYID";

            DataRow dr;
            DataRow drState;
            DataRow drCompanyState;

            try
            {
                dr = mds.EmployeeFedW2.NewRow();
                using (var conn = GreatPlains.GetSqlConnection(sqlserver, companyID, userid, password))
                {
                    // GetCountSql turns the data query into a row-count query, which sizes the
                    // progress bar before reading. This same cmd is reused for every later pass by
                    // swapping CommandText between count SQL and data SQL.
                    var cmd = new SqlCommand(SqlUtils.GetCountSql(SQL), conn);
                    cmd.CommandTimeout = this.COMMANDTIMEOUT;
                    prog.Value = 0;
                    prog.Maximum = Convert.ToInt32(cmd.ExecuteScalar());
                    cmd.CommandText = SQL;
                    using (var reader = (GSSqlDataReader)cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Lets the form repaint and handle input while this long loop runs on
                            // the UI thread.
                            Application.DoEvents();

                            // This new row is first used only as a lookup key (CompanyID,
                            // EmployeeID). It is replaced by the existing employee row when
                            // GetUpdateRows finds one.
                            dr = mds.EmployeeInfoTable.NewRow();
                            dr["CompanyID"] = companyID;

                            string employeeID = reader.GetString("EMPLOYID");

                            // This is the per-employee company override. If binaryStream is on and
                            // the employee is in the map, the mapped value becomes CompanyID. The
                            // same check is repeated for every table below, so one employee's rows
                            // share one key.
                            if (binaryStream && binaryStreamEmpFacilities.ContainsKey(employeeID))
                            {
                                dr["CompanyID"] = binaryStreamEmpFacilities[employeeID];
                            }

                            dr["EmployeeID"] = employeeID;
                            // An ID whose first character has a code above 126 (past '~') is
                            // logged and skipped, so no employee info or federal row is written
                            // for it. An empty ID passes this check and is processed.
                            if (employeeID.Length > 0 && employeeID[0] > 126)
                            {
                                IntegrationErrors.Add("There was a record with an invalid employee id in the Year End W2 table (UPR10101) that is being ignored.  EmployeeID - " + employeeID);
                            }
                            else
                            {

                                // When a matching master row exists, the year-end fields below
                                // overwrite its values. Otherwise the key-only row is filled in
                                // and handed to UpdateRow, after a message noting the employee was
                                // missing from the master.
                                DataRow[] drs = mds.EmployeeInfoTable.GetUpdateRows(dr);
                                if (drs.Length > 0)
                                    dr = drs[0];
                                else
                                    IntegrationErrors.Add("An Employee was found in the Year End W2 table (UPR10101) that was not in the Employee Master table (UPR00100).  This employee (" + employeeID + ") is being added with employee information from the year end table.");

                                // SSN, name and address are taken from the year-end row, not the
                                // master, so they reflect what was reported for the year.
                                dr["SSN"] = reader.GetString("SOCSCNUM");
                                dr["LastName"] = reader.GetString("LASTNAME");
                                dr["FirstName"] = reader.GetString("FRSTNAME");
                                dr["MiddleName"] = reader.GetString("MIDLNAME");
                                dr["eAddress1"] = reader.GetString("ADDRESS1");
                                dr["eAddress2"] = reader.GetString("ADDRESS2");
                                dr["eCity"] = reader.GetString("CITY");
                                // A Foreign_Address value of 1 writes only the foreign postal
                                // code, province and CCode, and leaves the domestic state and ZIP
                                // fields untouched. Any other value writes the domestic fields and
                                // fixes the country code to "US".
                                if (reader.GetByte("Foreign_Address") == 1)
                                {
                                    dr["eForeignAddressIndicator"] = "True";
                                    dr["eForeignPostal"] = reader.GetString("Foreign_Postal_Code");
                                    dr["eForeignState"] = reader.GetString("Foreign_StateProvince");
                                    dr["eCountryCode"] = reader.GetString("CCode");
                                }
                                else
                                {
                                    dr["eState"] = reader.GetString("STATE");
                                    // Only the first two elements of the SplitZip result are read:
                                    // base ZIP in index 0 and extension in index 1.
                                    string[] sa = SplitZip(reader.GetString("ZIPCODE"));
                                    dr["eZip"] = sa[0];
                                    // When COUNTRY trims to "CA", eZip becomes the whole trimmed
                                    // ZIP with dashes removed, so "K1A-0B1" becomes "K1A0B1".
                                    // eZipExtension is still set from sa[1] afterwards.
                                    if (reader.GetString("COUNTRY") != null && reader.GetString("COUNTRY").Trim() == "CA" && reader.GetString("COUNTRY") != "")
                                    {
                                        dr["eZip"] = reader.GetString("ZIPCODE").Trim().Replace("-", "");
                                    }
                                    dr["eZipExtension"] = sa[1];

                                    // UPR10001 stores countries as 2 Char Alpha, needed for W2C for AEM
                                    dr["eCountryCode"] = "US";
                                }
                                dr["Department"] = reader.GetString("DEPRTMNT");
                                // The employee row is written back before dr is reused, because
                                // the next line points dr at a new federal row.
                                mds.EmployeeInfoTable.UpdateRow(dr);

                                // The federal W-2 row uses the same CompanyID and EmployeeID key,
                                // so the box 12 and box 14 passes can find it again through
                                // GetUpdateRows.
                                dr = mds.EmployeeFedW2.NewRow();
                                dr["CompanyID"] = companyID;

                                if (binaryStream && binaryStreamEmpFacilities.ContainsKey(employeeID))
                                {
                                    dr["CompanyID"] = binaryStreamEmpFacilities[employeeID];
                                }

                                dr["EmployeeID"] = employeeID;
                                dr["FederalWages"] = reader.GetDecimal("WGTPCOMP");

                                dr["FederalTaxWithheld"] = reader.GetDecimal("FEDITXWH");
                                dr["SocialSecurityWages"] = reader.GetDecimal("SSECWAGS");
                                dr["SocialSecurityTaxWithheld"] = reader.GetDecimal("SSTXWHLD");
                                dr["MedicareWages"] = reader.GetDecimal("MCRWGTPS");
                                dr["MedicareTaxWithheld"] = reader.GetDecimal("MDCRTXWH");
                                dr["SocialSecurityTips"] = reader.GetDecimal("SSECTIPS");
                                dr["AllocatedTips"] = reader.GetDecimal("ALOCTIPS");
                                dr["AdvancedEarnedIncomeCredit"] = reader.GetDecimal("ADEICPMT");
                                dr["DependentCareBenefits"] = reader.GetDecimal("DEPCRBFT");
                                dr["NonQualifiedPlan457"] = reader.GetDecimal("NQLFPLNS");
                                // Only a stored byte of exactly 1 sets these indicators. Any other
                                // value gives false.
                                dr["StatutoryEmployeeIndicator"] = reader.GetByte("W2BFSTEM") == 1;
                                dr["RetirementPlanIndicator"] = reader.GetByte("W2BFPPLN") == 1;
                                dr["ControlNumberW2"] = reader.GetString("W2CTRNBR");

                                if (darwin)
                                {
                                    // Slots 1 to 3 are read by building the column name, e.g. x =
                                    // 2 reads SPCL2AMT, SPC2CODE and SPC2BNUM. A box 12 slot with
                                    // code "D" and amount 500.00 sets Box12D to 500.00. Codes with
                                    // no matching Box12 column, and zero or negative amounts, are
                                    // dropped without a message.
                                    for (int x = 1; x < 4; x++)
                                    {
                                        decimal amount = reader.GetDecimal("SPCL" + x + "AMT");

                                        if (amount > 0)
                                        {
                                            string code = reader.GetString("SPC" + x + "CODE");
                                            // Must be 12
                                            if (reader.GetInt("SPC" + x + "BNUM") == 12 && dr.Table.Columns.Contains("Box12" + code))
                                            {
                                                dr["Box12" + code] = amount;
                                            }
                                        }

                                        // A box 14 slot keeps its position: slot 2 fills
                                        // Box14Label2 and Box14Amount2 even if slot 1 was empty.
                                        // This matters for the first-empty-slot search in the box
                                        // 14 pass.
                                        decimal amount2 = reader.GetDecimal("OTHR" + x + "AMT");
                                        if (amount2 > 0)
                                        {
                                            // Must be 14
                                            if (reader.GetInt("OTH" + x + "BNUM") == 14)
                                            {
                                                dr["Box14Label" + x] = reader.GetString("OTH" + x + "CODE");
                                                dr["Box14Amount" + x] = amount2;
                                            }
                                        }
                                    }
                                }

                                // This hands the federal row to EmployeeFedW2 through
                                // AddandCombine. The later box passes look it up by the same key.
                                mds.EmployeeFedW2.AddandCombine(dr);

                                // Progress advances only for rows that passed the employee ID
                                // check.
                                prog.Increment(1);
                            }
                        }
                    }

                    #region W2 Boxes

                    // This is the box 12 pass, limited to positive amounts for the reporting year.
                    // It has no ORDER BY, so when two rows hit the same column the last one read
                    // wins.
                    SQL = "SELECT RPTNGYR, EMPLOYID, SPCLCODE, SPCLBNUM, SPCLAMNT";
                    if (darwin)
                        SQL += " FROM TWUPR104";
                    else
                    {
                        SQL += " FROM UPR10104";
                    }
                    SQL += " WHERE RPTNGYR = " + ReportingDate.Year.ToString();
                    SQL += " AND SPCLAMNT > 0";

                    cmd.CommandText = SqlUtils.GetCountSql(SQL);
                    // Adding to Maximum instead of resetting it keeps the bar's position
                    // meaningful across passes.
                    prog.Maximum += Convert.ToInt32(cmd.ExecuteScalar());

                    cmd.CommandText = SQL;

                    using (var reader = (GSSqlDataReader)cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            dr = mds.EmployeeFedW2.NewRow();
                            dr["CompanyID"] = companyID;

                            var empID = reader.GetString("EMPLOYID");

                            if (binaryStream && binaryStreamEmpFacilities.ContainsKey(empID))
                            {
                                dr["CompanyID"] = binaryStreamEmpFacilities[empID];
                            }

                            dr["EmployeeID"] = empID;
                            // Amounts are applied only to employees who already have a federal row
                            // from the first pass. Others are skipped without a message but still
                            // advance the progress bar.
                            DataRow[] drs = mds.EmployeeFedW2.GetUpdateRows(dr);
                            if (drs.Length > 0)
                            {
                                dr = drs[0];

                                // The column name is built from box number and code, so SPCLBNUM
                                // 12 with SPCLCODE "DD" gives "Box12DD". An existing value,
                                // including one set from a darwin slot, is overwritten.
                                string exp = "Box" + reader.GetShort("SPCLBNUM").ToString() + reader.GetString("SPCLCODE");

                                // Syvetix Box labels will exactly match XML elements so we should just test to see if they are there and fill appropriate Box 12 amount
                                if (dr.Table.Columns.Contains(exp))
                                {
                                    dr[exp] = reader.GetDecimal("SPCLAMNT");
                                }
                                else
                                {
                                    IntegrationErrors.Add("W2 Special Box Information is being excluded because a Box was found that didnt exist. '" + exp + "'");
                                }
                            }
                            prog.Increment(1);
                        }
                    }
                    #endregion

                    #region Box 14 Miscellaneous Money

                    // In this box 14 pass, ordering by employee and then code means each
                    // employee's labels fill the free slots in code order.
                    SQL = "SELECT RPTNGYR, EMPLOYID, OTHRCODE, OTHBXNUM, OTHRAMNT";
                    if (darwin)
                        SQL += " FROM TWUPR107";
                    else
                        SQL += " FROM UPR10107";
                    SQL += " WHERE RPTNGYR = " + ReportingDate.Year.ToString();
                    SQL += " AND OTHRAMNT > 0";
                    SQL += " ORDER BY EMPLOYID, OTHRCODE";

                    cmd.CommandText = SqlUtils.GetCountSql(SQL);
                    prog.Maximum += Convert.ToInt32(cmd.ExecuteScalar());

                    cmd.CommandText = SQL;

                    using (var reader = (GSSqlDataReader)cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            dr = mds.EmployeeFedW2.NewRow();
                            dr["CompanyID"] = companyID;

                            var empID = reader.GetString("EMPLOYID");

                            if (binaryStream && binaryStreamEmpFacilities.ContainsKey(empID))
                            {
                                dr["CompanyID"] = binaryStreamEmpFacilities[empID];
                            }

                            dr["EmployeeID"] = empID;
                            DataRow[] drs = mds.EmployeeFedW2.GetUpdateRows(dr);
                            if (drs.Length > 0)
                            {
                                dr = drs[0];
                                // Rows whose box number is not 14 are read but ignored.
                                if (reader.GetShort("OTHBXNUM") == 14)
                                {
                                    // z becomes the first slot, of six, whose label is still
                                    // DBNull. If labels 1 and 2 are already set, z is 3. When all
                                    // six are filled, z stays 0 and the amount is dropped without
                                    // a message.
                                    int z = 0;
                                    if (dr["Box14Label1"] == DBNull.Value)
                                        z = 1;
                                    else if (dr["Box14Label2"] == DBNull.Value)
                                        z = 2;
                                    else if (dr["Box14Label3"] == DBNull.Value)
                                        z = 3;
                                    else if (dr["Box14Label4"] == DBNull.Value)
                                        z = 4;
                                    else if (dr["Box14Label5"] == DBNull.Value)
                                        z = 5;
                                    else if (dr["Box14Label6"] == DBNull.Value)
                                        z = 6;

                                    if (z > 0)
                                    {
                                        dr["Box14Label" + z.ToString()] = reader.GetString("OTHRCODE");
                                        dr["Box14Amount" + z.ToString()] = reader.GetDecimal("OTHRAMNT");
                                    }
                                }
                            }
                            prog.Increment(1);
                        }
                    }
                    #endregion

                    // This is the state pass, limited to rows with positive state wages.
                    SQL = "SELECT RPTNGYR, EMPLOYID, STATECD, STATINTX, STATEWGS, ESTIDNBR";
                    if (darwin)
                        SQL += " FROM TWUPR105";
                    else
                    {
                        SQL += " FROM UPR10105";
                    }
                    SQL += " WHERE RPTNGYR = " + ReportingDate.Year.ToString();
                    SQL += " AND STATEWGS > 0";

                    // modif_ids maps each state code to the first non-empty employer state ID read
                    // for it, and later rows for that state are ignored. With no ORDER BY, which
                    // employee's ESTIDNBR wins is up to the database.
                    Hashtable modif_ids = new Hashtable();

                    cmd.CommandText = SqlUtils.GetCountSql(SQL);
                    prog.Maximum += Convert.ToInt32(cmd.ExecuteScalar());

                    cmd.CommandText = SQL;

                    using (var reader = (GSSqlDataReader)cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {

                            Application.DoEvents();

                            drState = mds.EmployeeStateW2.NewRow();
                            drState["CompanyID"] = companyID;

                            string employeeID = reader.GetString("EMPLOYID");

                            if (binaryStream && binaryStreamEmpFacilities.ContainsKey(employeeID))
                            {
                                drState["CompanyID"] = binaryStreamEmpFacilities[employeeID];
                            }

                            drState["EmployeeID"] = employeeID;
                            drState["State"] = reader.GetString("STATECD");

                            // If the employee already has a row for this state, it is reused so
                            // wages and tax overwrite it. Otherwise the new row is sent to
                            // UpdateRow.
                            DataRow[] drs = mds.EmployeeStateW2.GetUpdateRows(drState);
                            if (drs.Length > 0)
                            {
                                drState = drs[0];
                            }

                            drState["AnnualStateWages"] = reader.GetDecimal("STATEWGS");
                            drState["AnnualStateTaxWithheld"] = reader.GetDecimal("STATINTX");

                            if (!modif_ids.Contains((string)drState["State"]) && reader.GetString("ESTIDNBR") != string.Empty)
                            {
                                modif_ids.Add((string)drState["State"], reader.GetString("ESTIDNBR"));
                            }

                            // Each New York row also adds an EmployeeSutaInfo row for the employee
                            // and state, with both quarterly amounts set to zero, through
                            // AddandCombine.
                            if (reader.GetString("STATECD") == "NY")
                            {
                                drCompanyState = mds.EmployeeSutaInfo.NewRow();
                                drCompanyState["CompanyID"] = companyID;

                                if (binaryStream && binaryStreamEmpFacilities.ContainsKey(employeeID))
                                {
                                    drCompanyState["CompanyID"] = binaryStreamEmpFacilities[employeeID];
                                }

                                drCompanyState["EmployeeID"] = employeeID;
                                drCompanyState["State"] = reader.GetString("STATECD");
                                drCompanyState["QuarterlySutaWages"] = 0.0M;
                                drCompanyState["QuarterlyTaxableWages"] = 0.0M;
                                mds.EmployeeSutaInfo.AddandCombine(drCompanyState);
                            }

                            // Only the UpdateRow failure is caught per row. It goes to the Logger
                            // rather than IntegrationErrors, that row does not advance the
                            // progress bar, and the loop continues.
                            try
                            {
                                mds.EmployeeStateW2.UpdateRow(drState);
                                prog.Increment(1);
                            }
                            catch (Exception ex)
                            {
                                Logger.WriteToLog(ex, "Unable to properly set annual state wages for " + reader.GetString("EMPLOYID") + " in " + reader.GetString("STATECD"));
                            }
                        }
                    }

                    // Employer state IDs are written as CompanyStateW2 rows under the main
                    // companyID only when binaryStream is off. With it on, the collected IDs are
                    // not written.
                    if (!binaryStream)
                    {
                        foreach (string state in modif_ids.Keys)
                        {
                            drCompanyState = mds.CompanyStateW2.NewRow();
                            drCompanyState["CompanyID"] = companyID;
                            drCompanyState["State"] = state;
                            drCompanyState["StateW2ID"] = (string)modif_ids[state];
                            mds.CompanyStateW2.UpdateRow(drCompanyState);
                        }
                    }

                    // The LEFT JOIN keeps local rows that have no UPR41400 description. That
                    // description table is used for both darwin and non-darwin sources.
                    SQL = "SELECT RPTNGYR, EMPLOYID, LOCLCODE, LOCLWGES, LCLINTAX, L.TAXTYPE, LD.DSCRIPTN";
                    if (darwin)
                        SQL += " FROM TWUPR106 L";
                    else
                        SQL += " FROM UPR10106 L";
                    SQL += " LEFT JOIN UPR41400 LD on LD.LOCALTAX = L.LOCLCODE";
                    SQL += " WHERE RPTNGYR = " + ReportingDate.Year.ToString();
                    // A local row is kept when either wages or tax is positive, e.g. wages 0 with
                    // tax 12.50 is still read.
                    SQL += " AND (LOCLWGES > 0 OR LCLINTAX > 0)";
                    cmd.CommandText = SqlUtils.GetCountSql(SQL);
                    prog.Maximum += Convert.ToInt32(cmd.ExecuteScalar());
                    cmd.CommandText = SQL;

                    using (var reader = (GSSqlDataReader)cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var localW2 = mds.EmployeeLocalW2.NewRow();

                            localW2["CompanyID"] = companyID;

                            var empID = reader.GetString("EMPLOYID");

                            if (binaryStream && binaryStreamEmpFacilities.ContainsKey(empID))
                            {
                                localW2["CompanyID"] = binaryStreamEmpFacilities[empID];
                            }

                            localW2["EmployeeID"] = empID;

                            string lc = reader.GetString("LOCLCODE");
                            decimal localtax = reader.GetDecimal("LCLINTAX");
                            // LocalityName starts as the trimmed description, or the raw local
                            // code when that is blank. A maplocals match below can replace it.
                            if (reader.GetString("DSCRIPTN").Trim().Length > 0)
                                localW2["LocalityName"] = reader.GetString("DSCRIPTN").Trim();
                            else
                                localW2["LocalityName"] = lc;

                            // When njdeds has an entry for this local code and the local tax is
                            // positive, the tax is also written onto the employee's NJ state W-2
                            // row in the field njdeds names. Values are stored as two-decimal
                            // strings.
                            var njKey = new NJDedKey(lc, 5);
                            if (njdeds.Contains(njKey) && localtax > 0)
                            {
                                var rowState = mds.EmployeeStateW2.NewRow();

                                rowState["CompanyID"] = companyID;

                                if (binaryStream && binaryStreamEmpFacilities.ContainsKey(empID))
                                {
                                    rowState["CompanyID"] = binaryStreamEmpFacilities[empID];
                                }

                                rowState["EmployeeID"] = empID;
                                rowState["State"] = "NJ";

                                string field = (string)njdeds[njKey];

                                // 39365 StateW2MiscMoney1 - money fields for New Jersey
                                if (field == "StateW2MiscMoney1")
                                    rowState["StateW2MiscMoney1"] = localtax.ToString("f2");
                                else if (field == "StateW2MiscMoney2")
                                    rowState["StateW2MiscMoney2"] = localtax.ToString("f2");
                                else if (field == "StateW2MiscMoney3")
                                    rowState["StateW2MiscMoney3"] = localtax.ToString("f2");
                                else if (field == "Split")
                                {
                                    // Split divides the tax across two fields with fixed factors,
                                    // each rounded separately. For example, 100.00 gives "45.95"
                                    // and "54.05".
                                    rowState["StateW2MiscMoney1"] = (localtax * .4594594594594594594594594595m).ToString("f2");
                                    rowState["StateW2MiscMoney2"] = (localtax * .5405405405405405405405405405m).ToString("f2");
                                }

                                // The NJ row carries only its key and the chosen money field, and
                                // is passed to UpdateRow keyed by company, employee and "NJ".
                                mds.EmployeeStateW2.UpdateRow(rowState);
                            }

                            // The forms-wizard flag is re-read for each local row. A missing or
                            // failing otherinfo entry is logged and leaves it false.
                            bool fromFormsWizard = false;
                            try
                            {
                                fromFormsWizard = otherinfo["FromFormsWizard"].ToString().ToLower() == "true";
                            }
                            catch (Exception ex)
                            {
                                GSUtils.Logger.WriteToLog("Before mapping the local codes in the mds I wanted to find out if I came from the forms wizard but I fail while checking", ex);
                            }
                            // maplocals maps a raw local code to a LocalKey. Outside the forms
                            // wizard every mapped code is applied; from the wizard, only PA
                            // mappings are applied. Unmapped or skipped codes get an empty state
                            // and keep the raw code.
                            if (maplocals.Contains(lc))
                            {
                                LocalKey key = (LocalKey)maplocals[lc];
                                if (!fromFormsWizard || key.State == "PA")
                                {
                                    localW2["State"] = key.State;
                                    localW2["LocalCode"] = key.Local;
                                    localW2["MunicipalityCode"] = string.Empty;

                                    // For PA the municipality also goes to PSDCode. A municipality
                                    // of "N/A" leaves MunicipalityCode empty for every state.
                                    if (key.State == "PA")
                                        localW2["PSDCode"] = key.Municipality;

                                    localW2["LocalityName"] = key.LocalityName;

                                    if (key.Municipality != "N/A")
                                        localW2["MunicipalityCode"] = key.Municipality;
                                }
                                else
                                {
                                    localW2["State"] = string.Empty;
                                    localW2["LocalCode"] = lc;
                                    localW2["MunicipalityCode"] = string.Empty;
                                }
                            }
                            else
                            {
                                localW2["State"] = string.Empty;
                                localW2["LocalCode"] = lc;
                                localW2["MunicipalityCode"] = string.Empty;
                            }

                            // The short TAXTYPE is cast to LocalTaxType. ToString gives the member
                            // name, or the bare number when no member has that value.
                            GreatPlains.LocalTaxType taxType = (GreatPlains.LocalTaxType)reader.GetShort("TAXTYPE");

                            localW2["LocalTaxType"] = taxType.ToString();

                            var localwages = reader.GetDecimal("LOCLWGES");
                            localW2["AnnualLocalWages"] = localwages;
                            localW2["AnnualLocalTaxWithheld"] = localtax;

                            // This guard checks wages plus tax, so a zero-sum row is not added.
                            if (localwages + localtax > 0)
                            {
                                //Local W2 for PA is on Employee Primary State tab and shoud not be displayed on local W2
                                //Data in the table is used to calculate the PA-Pleadle box on the employee primary state tab.
                                if (!(localW2["State"].ToString() == "PA" && localW2["LocalCode"].ToString().ToLower().Contains("us-pa-")))
                                {
                                    mds.EmployeeLocalW2.AddandCombine(localW2);
                                }
                            }
                            // Every local row advances progress, including rows that were not
                            // added.
                            prog.Increment(1);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is kept, so the failing pass and row are not
                // recorded.
                IntegrationErrors.Add("There was a error reading from the Year End Files.  Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Removes from EmployeeInfoTable every master employee who has no year-end row meeting the
        /// same wage filter as the first pass of FillEmployeeYearEndInfo. Master employees not
        /// loaded in mds are skipped quietly.
        /// </summary>
        private void DeleteEmployeesNotInYearEndInfo(ProgressBar prog)
        {
            String SQL = "SELECT EMPLOYID FROM UPR00100 WHERE EMPLOYID NOT IN (SELECT EMPLOYID FROM UPR10101 WHERE RPTNGYR = " + ReportingDate.Year + " AND (WGTPCOMP > 0 OR SSECWAGS > 0 OR MCRWGTPS > 0))";

            // Only the subquery table is swapped for darwin; the master list still comes from
            // UPR00100.
            if (darwin)
                SQL = SQL.Replace("UPR10101", "TWUPR101");

            try
            {
                using (var conn = GreatPlains.GetSqlConnection(sqlserver, companyID, userid, password))
                {
                    // The count query sizes the progress bar before the reader opens on the same
                    // connection.
                    prog.Maximum = SqlUtils.ExecuteScalarInt(SqlUtils.GetCountSql(SQL), conn);

                    using (var cmd = new SqlCommand(SQL, conn))
                    {
                        using (var reader = (GSSqlDataReader)cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                string employeeID = reader.GetString("EMPLOYID");

                                try
                                {
                                    // The key-only row finds the loaded employee, and only the
                                    // first match is removed from the table's rows.
                                    DataRow drEmployee = mds.EmployeeInfoTable.NewRow();
                                    drEmployee["CompanyID"] = companyID;
                                    drEmployee["EmployeeID"] = employeeID;
                                    DataRow[] drs = mds.EmployeeInfoTable.GetUpdateRows(drEmployee);
                                    if (drs.Length > 0)
                                        mds.EmployeeInfoTable.Rows.Remove(drs[0]);
                                    prog.Increment(1);
                                }
                                catch (Exception ex)
                                {
                                    ex.ToString();
                                    // A failure removing one employee is recorded under that ID,
                                    // and the loop moves on to the next employee.
                                    IntegrationErrors.Add("Error attempting to delete employee '" + employeeID + "' because they are not in the year end table.");
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
                // A failure while connecting or reading stops all further removals, and only this
                // generic message is recorded.
                IntegrationErrors.Add("Unexpected error getting employees that are not in the year end file for removal.");
            }
        }

        /// <summary>
        /// Copies every row of GSTAXDEPOSITS, with no year filter, into PayrollTaxTable under the
        /// main companyID. Each AddRow failure is recorded with its message and the loop continues,
        /// while connection or read failures end the load with one message.
        /// </summary>
        private void FillTaxDepositInfo()
        {
            String SQL = "SELECT STATE, PAIDDATE, TAXWITHHELD, TAXDEPOSITED";
            SQL += " FROM GSTAXDEPOSITS";
            IntegrationErrors.Add("Tax Deposit Info is being loaded in the MDS.");

            try
            {
                using (var conn = GreatPlains.GetSqlConnection(sqlserver, companyID, userid, password))
                {
                    var cmd = new SqlCommand(SQL, conn);

                    using (var reader = (GSSqlDataReader)cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var dr = mds.PayrollTaxTable.NewRow();

                            dr["CompanyID"] = companyID;
                            dr["State"] = reader.GetString("STATE");
                            // The date and both amounts are read with GetString and stored as
                            // those strings.
                            dr["WagesPaidDate"] = reader.GetString("PAIDDATE");
                            dr["AmountWithheld"] = reader.GetString("TAXWITHHELD");
                            dr["AmountDeposited"] = reader.GetString("TAXDEPOSITED");

                            try
                            {
                                mds.PayrollTaxTable.AddRow(dr);
                            }
                            catch (Exception ex)
                            {
                                IntegrationErrors.Add("Error adding payroll tax table info. Error: " + ex.Message);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                IntegrationErrors.Add("Unexpected error getting data from GSTAXDEPOSITS (PayrollTaxDeposits).  Error: " + ex.Message);
            }
        }
    }
}
