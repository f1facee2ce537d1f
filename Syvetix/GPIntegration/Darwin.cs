/*
 * Redistributes payroll reporting data, first gathered under one submitting company, across the
 * client companies read from the SQL database behind dbcon. DarwinProcess reads settings and the
 * build version, then calls FillDarwinCompanies to add client company, SUTA, state W-2 and 401(k)
 * rows, and then RealignEmployees, which moves or drops employee wage rows by each client's PEO or
 * ASO model and the chosen filing type. The helpers share static state that DarwinProcess sets
 * first: the dataset, the submitter's company ID, the filing type, the versions and the bank map.
 * SSN wages are combined across the employee tables at the end, even when the database does not
 * validate.
 */
using System;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Collections;
using System.Text;
using System.Data;
using Syvetix.GSUtils;

namespace Syvetix.GPIntegration {
    /// <summary>
    /// some code related to Darwin.
    /// </summary>
    public class Darwin {
        /// <summary>
        /// Submitter company ID read from GSHASH; CopyEmployeeToClient uses it to find an
        /// employee's original row before copying it to the client.
        /// </summary>
        private static string CompanyID;

        /// <summary>
        /// When true, new hires are placed under their client company whatever the client's model.
        /// It stays false if the GSHASH value is missing or cannot be parsed.
        /// </summary>
        private static bool NewHireASO;

        /// <summary>
        /// Either "PEO" or "ASO", taken from the isASO setting. Rows whose client model does not
        /// fit this filing type are removed during realignment.
        /// </summary>
        private static string FilingType = "PEO";

        /// <summary>
        /// Dataset shared by every helper; DarwinProcess assigns it before the first helper runs,
        /// so the helpers must not be called on their own.
        /// </summary>
        private static MagDataSet mds;

        /// <summary>
        /// Parsed build version, or null when parsing fails; it picks the divisor for SUTA tax
        /// rates.
        /// </summary>
        private static System.Version darVersion = null;

        /// <summary>
        /// Fallback for choosing the SUTA divisor when darVersion is null.
        /// </summary>
        private static GreatPlainsIntegration.Version gpVersion = null;

        /// <summary>
        /// Always reports the database as valid; the required darwin tables are not checked.
        /// </summary>
        /// <param name="dbConn"></param>
        static private bool ValidateDarwin(SqlConnection dbConn) {
            return true;
        }

        /// <summary>
        /// A map for banks to companies; i.e. each company could have multiple 401k banks.
        /// </summary>
        private static Hashtable bankMap;

        /// <summary>
        /// Entry point for the run. FillDarwinCompanies must run before RealignEmployees, because
        /// realignment looks up clients in CompanyInfoTable and uses the bankMap built while
        /// filling companies. Setup and both stages log their errors and rethrow, but the SSN
        /// combine step only logs.
        /// </summary>
        public static void DarwinProcess(MagDataSet mds, SqlConnection dbcon,
            SqlConnection dbcon2, ProgressBar prog, GreatPlainsIntegration.Version gpVersion) {
            // Stored statically so FillDarwinCompanies can use it when the build version is
            // unknown.
            Darwin.gpVersion = gpVersion;
            if (ValidateDarwin(dbcon)) {
                try { // Get the darwin version too.
                    string darVerString = null;
                    try {
                        // Reads the newest Darwin_Build row by DATE1.
                        darVerString = SqlUtils.ExecuteAndGetString(
                            "SELECT TOP 1 Darwin_Build from TW000090 ORDER BY DATE1 DESC", dbcon);
                        // Takes the second space-separated token and splits it on dots. For
                        // example, "word 9.0.12" gives parts 9, 0 and 12. A null result, a missing
                        // token, fewer than three parts or a non-numeric part throws, and the
                        // catch below leaves darVersion unset.
                        string[] parts = darVerString.Trim().Split(' ')[1].Split('.');
                        darVersion = new System.Version(int.Parse(parts[0]), int.Parse(parts[1]), int.Parse(parts[2]));
                        Logger.WriteToLog("Version from darwin is (raw: " + darVerString + "; parsed: " + darVersion.Major + "." +
                            darVersion.Minor + "." + darVersion.Build);
                    } catch (Exception exptryVersionDarwin) {
                        Logger.WriteToLog(exptryVersionDarwin, "Error while trying to figure out what the darwin version is.  Raw was " + darVerString);
                        Logger.WriteToLog("Will have to use GP version instead.");
                    }//END CATCH
                    // The submitter ID must be set before any CopyEmployeeToClient call, because
                    // employee rows are found by it.
                    CompanyID = SqlUtils.ExecuteAndGetString("SELECT VALUE FROM GSHASH WHERE [KEY] like 'CompanyID'", dbcon);
                    // The parameter shadows the static field, so it is copied here for the
                    // helpers; the combine step further down uses the parameter directly.
                    Darwin.mds = mds;
                    // bool.Parse throws on a missing or non-boolean value. That aborts the whole
                    // run through the outer catch, unlike the NewHireASO lookup below, which only
                    // logs.
                    FilingType = bool.Parse(SqlUtils.ExecuteAndGetString(
                        "SELECT VALUE FROM GSHASH WHERE [KEY] like 'isASO'", dbcon)) ? "ASO" : "PEO";
                    try {
                        NewHireASO = bool.Parse(SqlUtils.ExecuteAndGetString(
                            "SELECT VALUE FROM GSHASH WHERE [KEY] like 'NewHireASO'", dbcon));
                    } catch (Exception exptryNewaHireASOget) {
                        Logger.WriteToLog(exptryNewaHireASOget, "Error while getting newhire aso.  Will be considered not ASO");
                    }//END CATCH
                } catch (Exception exceptioninit) {
                    Logger.WriteToLog(exceptioninit, "Error while preparing to do darwin processing.");
                    throw;
                }//END CATCH
                 //Filling Company Info
                try {
                    Logger.WriteToLog("Starting to deal with Darwin Companies.");
                    FillDarwinCompanies(dbcon, dbcon2, prog);
                } catch (Exception exptryfillcompanies) {
                    Logger.WriteToLog(exptryfillcompanies, "Error while filling companies");
                    throw;
                }//END CATCH
                 //Filling Employee Info
                try {
                    Logger.WriteToLog("Starting to deal with Darwin Employees.");
                    RealignEmployees(dbcon, prog);
                } catch (Exception exptryrealignEmps) {
                    Logger.WriteToLog(exptryrealignEmps, "Error while realigning employees.");
                    throw;
                }//END CATCH
            } else {
                Logger.WriteToLog(null, "Darwin did not validate.");
            }//END ELSE

            // Runs whether or not validation passed; a failure here is logged and not rethrown.
            try {
                Logger.WriteToLog("Combining Employee Suta Info");
                mds.CombineSSNWages(mds.EmployeeSutaInfo);
                mds.CombineSSNWages(mds.EmployeeStateOtherInfo);
                mds.CombineSSNWages(mds.EmployeeStateW2);
                mds.CombineSSNWages(mds.EmployeeLocalW2);
                mds.CombineSSNWages(mds.EmployeeFedW2);
            } catch (Exception exceptionCombine) {
                Logger.WriteToLog(exceptionCombine, "Error combining SSN Wages");
            }//END CATCH
            Logger.WriteToLog("Done Dealing with Darwin.");
        }

        /// <summary>
        /// Returns the three characters at index 2 through 4 of the employee ID. For example,
        /// "01A10100000080" gives "A10", which is compared with CUSTNMBR values in
        /// CompanyInfoTable. For IDs shorter than five characters, the warning is logged and
        /// Substring then throws ArgumentOutOfRangeException, so the caller's handler decides the
        /// outcome.
        /// </summary>
        private static string DarwinClient(string employeeid) {
            if (employeeid.Length < 5) {
                Logger.WriteToLog("Found an employee whose employee ID was invalid within Darwin! Emp#" + employeeid);
            }
            return employeeid.Substring(2, 3);
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a quoted T-SQL literal: "O'Neil"
        /// becomes "O''Neil". Null is passed through as null.
        /// </summary>
        private static string SqlQuote(string value) {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Builds company-level rows from three sources and then the 401(k) bank map. The sources
        /// are customer master rows joined with options, SUTA rates (only when employee SUTA rows
        /// exist) and state W-2 IDs (only when any employee W-2 table has rows). Each row's failure
        /// is logged and skipped, so one bad record does not stop the loop.
        /// </summary>
        private static void FillDarwinCompanies(SqlConnection dbcon, SqlConnection dbcon2, ProgressBar prog) {
            prog.Value = 0;
            string cmd =
                "select * from RM00101 mstr left join TWRM101 opt " +
                "on mstr.CUSTNMBR = opt.CUSTNMBR left join TW00154 cust on cust.CUSTNMBR = mstr.CUSTNMBR";
            // The left joins keep customers that lack option or TW00154 rows; their columns then
            // come back empty.
            using (GSSqlDataReader darCom = SqlUtils.GetReader(cmd, dbcon)) {
                while (darCom.Read()) {
                    DataRow darrow = mds.CompanyInfoTable.NewRow();
                    try {
                        bool DarwinComInactive = darCom.GetBool("Inactive");
                        bool DarwinHOLD = darCom.GetBool("Hold");
                        // Inactive clients are skipped unless they are on hold. Inactive and not
                        // on hold means skipped; inactive and on hold means kept.
                        if (DarwinComInactive && !DarwinHOLD) {
                            continue;
                        }
                        darrow["CompanyID"] = darCom.GetString("CUSTNMBR");
                        if (darCom.GetString("CUSTNMBR") == "284") {
                            darrow.ToString();
                        }//END IF
                        darrow["IsSubmitter"] = 0;
                        darrow["CompanyName"] = darCom.GetString("CUSTNAME");
                        darrow["ContactName"] = darCom.GetString("CNTCPRSN");

                        darrow["cAddress1"] = darCom.GetString("ADDRESS1");
                        // Address2 and Address3 are joined with a space. If this fails, cAddress2
                        // is simply left unset.
                        try {
                            darrow["cAddress2"] = darCom.GetString("ADDRESS2") + " " + darCom.GetString("ADDRESS3");
                            //  an Address3 cannot be queried from every database
                        } catch {
                        }
                        darrow["cCity"] = darCom.GetString("City");
                        darrow["cState"] = darCom.GetString("State");
                        string darstring = darCom.GetString("Zip");
                        string _out_normalZip = "";
                        string _out_zipExtension = "";
                        // Splits the stored zip into the five-digit part and the extension through
                        // ref outputs, which start as empty strings.
                        MathUtils.ParseZip(darstring, ref _out_normalZip, ref _out_zipExtension);
                        darrow["cZip"] = _out_normalZip;
                        darrow["cZipExtension"] = _out_zipExtension;
                        string darphonestring = darCom.GetString("Phone1");
                        // The first ten characters are the phone number and the remainder is the
                        // extension. For example, "5551234567123" gives "5551234567" and "123",
                        // and exactly ten characters gives an empty extension. Shorter values are
                        // stored whole with no extension.
                        if (darphonestring.Length > 9) {
                            darrow["ContactPhone"] = darphonestring.Substring(0, 10);
                        } else {
                            darrow["ContactPhone"] = darphonestring;
                        }//END ELSE
                        if (darphonestring.Length >= 10) {
                            darrow["ContactPhoneExt"] = darphonestring.Substring(10);
                        }//END IF

                        // A null client type defaults to "2". Only "2" means PEO; any other value
                        // is treated as ASO.
                        string peoasostring = darCom.GetString("TW_Client_Type");
                        if (peoasostring == null) {
                            Logger.WriteToLog("Could not find peo/aso for client# " + darrow["CompanyID"] + ", PEO will be assumed.");
                            peoasostring = "2";
                        }
                        darrow["PeoAsoDyn"] = peoasostring == "2"
                            ? "PEO" : "ASO";

                        string FEDidnumber = null;
                        try {
                            // These lookups run on dbcon2 while the company reader still holds
                            // dbcon open. The first choice is the FED row's EPRIDNBR.
                            FEDidnumber = SqlUtils.ExecuteAndGetString(
                                "select EPRIDNBR from TW80504 where FUTASUTA = 'FED' and CUSTNMBR = '"
                                + SqlQuote(darCom.GetString("CUSTNMBR")) + "'", dbcon2);
                        } catch (Exception exceptInner) {
                            Logger.WriteToLog(exceptInner, "ERror while getting fedidnumber for " + darCom.GetString("CUSTNMBR"));
                        }
                        //When no fed id was found, fall back to the options table
                        try {
                            // Falls back to ESTIDNBR in TW00154 when the FED lookup failed,
                            // returned null or returned only whitespace.
                            if (FEDidnumber == null || FEDidnumber.Trim() == String.Empty) {
                                FEDidnumber = SqlUtils.ExecuteAndGetString(
                                    "select ESTIDNBR from TW00154 where CUSTNMBR = '"
                                    + SqlQuote(darCom.GetString("CUSTNMBR")) + "'", dbcon2);
                            }
                        } catch (Exception exceptInner) {
                            Logger.WriteToLog(exceptInner, "Error trying to get fedid number from options table for " + darCom.GetString("CUSTNMBR"));
                        }
                        darrow["EIN"] = FEDidnumber;
                        try {
                            // The company is added only when GetUpdateRows finds no matching row,
                            // so a repeated CUSTNMBR adds at most one company.
                            if (mds.CompanyInfoTable.GetUpdateRows(darrow).Length == 0) {
                                mds.CompanyInfoTable.AddRow(darrow);
                            }
                            // The first existing CompanyNewHire row acts as a template. Its dates,
                            // batch number, waiting period and Iowa suffix are copied to a new row
                            // for this client. With no template row, no client new-hire rows are
                            // made.
                            if (mds.CompanyNewHire.Rows.Count > 0) {
                                try {
                                    DataRow r = mds.CompanyNewHire.NewRow();
                                    r["CompanyID"] = darrow["CompanyID"];
                                    r["StartDate"] = mds.CompanyNewHire.Rows[0]["StartDate"];
                                    r["EndDate"] = mds.CompanyNewHire.Rows[0]["EndDate"];
                                    r["BatchNumber"] = mds.CompanyNewHire.Rows[0]["BatchNumber"];
                                    r["HealthInsuranceAvailableWaitingPeriod"]
                                        = mds.CompanyNewHire.Rows[0]["HealthInsuranceAvailableWaitingPeriod"];
                                    r["IowaEINSuffix"] = mds.CompanyNewHire.Rows[0]["IowaEINSuffix"];
                                    mds.CompanyNewHire.AddRow(r);
                                } catch (Exception newerr) {
                                    Logger.WriteToLog(newerr, "Error while adding company new hire information for client #"
                                        + darrow["CompanyID"].ToString());
                                }
                            }
                        } catch (Exception inerr) {
                            Logger.WriteToLog(inerr, "Error while adding client company #"
                                + darrow["CompanyID"].ToString());
                        }
                    } catch (Exception darreadererr) {
                        Logger.WriteToLog(darreadererr, "error while adding a client" + darrow["CompanyID"]);
                    }
                } //end while
            } //end darcom using
            //Suta rows
            if (mds.EmployeeSutaInfo.Rows.Count == 0) {
                Logger.WriteToLog("There were no employee suta rows in the mds, so I won't be adding any Company Suta Information.");
            } else {
                cmd = "select * from TW40100";
                using (GSSqlDataReader reader = SqlUtils.GetReader(cmd, dbcon)) {
                    while (reader.Read()) {
                        DataRow row = mds.CompanySutaTable.NewRow();
                        try {
                            row["CompanyID"] = reader.GetString("CUSTNMBR");
                            row["State"] = reader.GetString("FutaSuta");
                            if (row["CompanyID"] == System.DBNull.Value || row["CompanyID"].ToString().Trim() == string.Empty) {
                                MagDataSet.WriteIfLogging("Can not add some company suta information from the futasuta table table because the CompanyID was blank.");
                                continue;
                            }
                            row["StateSutaID"] = reader.GetString("ESTIDNBR");

                            // Stored rates are scaled integers. The divisor is 1,000,000, or
                            // 10,000,000 when darVersion's major is 9 or more, or when darVersion
                            // is null and gpVersion's major is 9 or more. The two conditions
                            // exclude each other, so it is multiplied by ten at most once. For
                            // example, 27000000 on version 9 gives 2.7.
                            double divisor = 1000000;
                            if (darVersion != null && darVersion.Major >= 9) {
                                Logger.WriteToLog("Darwin is 9.x; will be using 10 mil for sutataxrate.");
                                divisor *= 10;
                            }
                            if (darVersion == null && gpVersion.Major >= 9) {
                                Logger.WriteToLog("Don't know our darwin version, but GP is 9 or later, so i'm using 10 mil for the sutataxrate.");
                                divisor *= 10;
                            }
                            double temp = reader.GetDouble("FUSUTXRT") / divisor;
                            row["SutaTaxRate"] = temp.ToString();
                            row["SutaWageBase"] = reader.GetString("FUSUWLMT");
                            // UpdateRow may throw. The catch logs a message containing "ICE" as
                            // SUTA data for a missing company, and logs any other failure as a
                            // duplicate for that client and state.
                            mds.CompanySutaTable.UpdateRow(row);
                        } catch (Exception exceptionSuta) {
                            if (exceptionSuta.Message.IndexOf("ICE") != -1) {
                                Logger.WriteToLog(exceptionSuta, "Company SUTA information was found in the TW Futa Suta tables that applied to a non-existant company.  The company was "
                                    + reader.GetString("CUSTNMBR") + ".  This information will be skipped.");
                            } else {
                                Logger.WriteToLog(exceptionSuta, "Duplicate Company SUTA information was found in the TW Futa Suta tables for "
                                    + reader.GetString("CUSTNMBR") + " in " + reader.GetString("FutaSuta"));
                            }//END ELSE
                        }//END CATCH
                    } //end while
                } //end readers using
            }
            //W2 rows
            if (mds.EmployeeFedW2.Rows.Count == 0 && mds.EmployeeStateW2.Rows.Count == 0 && mds.EmployeeLocalW2.Rows.Count == 0) {
                Logger.WriteToLog("There were no employee w2 rows in the mds, so I won't be adding any Company W2 Information.");
            } else {
                // TW80504 holds one row per client and tax jurisdiction, including the FED rows
                // read earlier for the EIN.
                cmd = "select * from TW80504";
                using (GSSqlDataReader drCom = SqlUtils.GetReader(cmd, dbcon)) {
                    while (drCom.Read()) {
                        DataRow darrow = mds.CompanyStateW2.NewRow();
                        try {
                            darrow["CompanyID"] = drCom.GetString("CUSTNMBR");
                            darrow["State"] = drCom.GetString("FutaSuta");
                            if (darrow["CompanyID"] == System.DBNull.Value || darrow["CompanyID"].ToString().Trim() == string.Empty) {
                                MagDataSet.WriteIfLogging("Can not add some state w2 company information from the client tax table because the CompanyID was blank.");
                                continue;
                            }
                            darrow["StateW2ID"] = drCom.GetString("ESTIDNBR");
                            string fedIDnumber = drCom.GetString("EPRIDNBR");
                            // FED rows are not stored as state W-2 rows. A non-empty EPRIDNBR
                            // overwrites EIN on the client returned by GetUpdateRows, which takes
                            // precedence over the value chosen while filling companies.
                            if (darrow["State"].ToString().ToUpper() == "FED") {
                                if (fedIDnumber != null && fedIDnumber != String.Empty) {
                                    DataRow findClient = mds.CompanyInfoTable.NewRow();
                                    findClient["CompanyID"] = darrow["CompanyID"];
                                    DataRow[] upda = mds.CompanyInfoTable.GetUpdateRows(findClient);
                                    if (upda.Length != 0) {
                                        findClient = upda[0];
                                        findClient["EIN"] = fedIDnumber;
                                    }//END IF
                                }//END IF
                            } else {
                                mds.CompanyStateW2.UpdateRow(darrow);
                            }//END IF
                        } catch (Exception darreadererr) {
                            Logger.WriteToLog(darreadererr, "error while adding a company statew2 for " + darrow["CompanyID"]);
                        }//END CATCH
                    } //end while
                } //end readers using
            }//END IF

            // Rebuilt on every run; it maps a client number to the list of bank names read for it.
            // RealignEmployees keeps an employee 401(k) row only when its Type is in this list.
            bankMap = new Hashtable();
            using (GSSqlDataReader rdr = SqlUtils.GetReader("select * from GS401KDAR", dbcon)) {
                while (rdr.Read()) {
                    DataRow row401k = mds.CompanyContribution401k.NewRow();
                    row401k["CompanyID"] = rdr.GetString("Client");
                    row401k["Type"] = rdr.GetString("Bank");
                    row401k["PlanNumber"] = rdr.GetString("PlanNumber");
                    try {
                        // The contribution row is added once per match, but the bank name is
                        // appended on every read, so a list can hold repeats.
                        if (mds.CompanyContribution401k.GetUpdateRows(row401k).Length == 0) {
                            mds.CompanyContribution401k.AddRow(row401k);
                        }
                        if (!bankMap.Contains(rdr.GetString("Client"))) {
                            bankMap.Add(rdr.GetString("Client"), new ArrayList());
                        }//END IF
                        ((ArrayList)bankMap[rdr.GetString("Client")]).Add(rdr.GetString("Bank"));
                    } catch (Exception expt401k) {
                        Logger.WriteToLog(expt401k, "Error adding 401k Bank information.");
                    }//END ELSE
                } //end while (rdr.Read())
            } //endreader
        }


        /// <summary>
        /// This method must come AFTER the CompanyStateOther information is populated b/c it depends on it.
        /// </summary>
        /// <param name="dbcon"></param>
        private static void RealignEmployees(SqlConnection dbcon, ProgressBar pb) {
            // States whose PEO clients are handled like ASO clients, states where this applies
            // only to officers, and the IDs listed in GSOFFICERS. Hashtable.Add throws on a
            // repeated key, which aborts realignment through DarwinProcess's rethrow.
            Hashtable peoaso = new Hashtable();
            Hashtable officerpeoaso = new Hashtable();
            Hashtable quarterlyPeoAso = new Hashtable();
            using (GSSqlDataReader reader = SqlUtils.GetReader("select * from GSSTATEOPTIONSDAR", dbcon)) {
                while (reader.Read()) {
                    if (reader.GetBool("PEOASASO"))
                        peoaso.Add(reader.GetString("STATE"), true);
                    if (reader.GetBool("OFFICERPEOASASO"))
                        officerpeoaso.Add(reader.GetString("STATE"), true);
                } //end while
            } //end readers using
            using (GSSqlDataReader reader = SqlUtils.GetReader("select * from GSOFFICERS", dbcon)) {
                while (reader.Read()) {
                    // The first column is compared with employee IDs below.
                    quarterlyPeoAso.Add(reader.GetString(0), true);
                } //end while
            } //end readers using
            // Rows are removed in place, so i is decremented after each RemoveAt to re-read the
            // row that shifted into that index.
            for (int i = 0; i < mds.EmployeeSutaInfo.Rows.Count; ++i) {
                DataRow row = mds.EmployeeSutaInfo.Rows[i];
                try {
                    string emp = (string)row["EmployeeID"];
                    string client = DarwinClient(emp);  //this actually gets the darwin client...
                    //check state options before changing company suta information...
                    string state = (string)row["State"];
                    bool statePeoAso = peoaso.Contains(state);
                    bool stateOfficerPeoAso = officerpeoaso.Contains(state);
                    bool quarterlyOption = quarterlyPeoAso.Contains(emp);

                    DataRow findClient = mds.CompanyInfoTable.NewRow();
                    findClient["CompanyID"] = client;
                    // Indexing [0] throws when the client is not in CompanyInfoTable. The catch
                    // then logs it, and the row stays under its current company.
                    findClient = mds.CompanyInfoTable.GetUpdateRows(findClient)[0];
                    string clientModel = (string)findClient["PeoAsoDyn"];
                    if (clientModel == "PEO" && state == "ME") {
                        clientModel.ToString();
                    }//END IF
                    // A row moves to the client when the client is ASO, when the state treats PEO
                    // as ASO, or when the employee is an officer in a state with the officer
                    // option. For example, under a PEO filing, a PEO client in a PEO-as-ASO state
                    // moves to the client, but an ASO client's row is dropped.
                    if (clientModel == "ASO" || statePeoAso || (quarterlyOption && stateOfficerPeoAso)) { //check accounting formula for PEO companies before changing company numbers
                        if (FilingType == "PEO" && clientModel == "ASO") {
                            Logger.WriteToLog("Syvetix did not include State Unemployment wages of "
                                + row["QuarterlySutaWages"] + " for " + emp + " in state " + state
                                + " because their company was a ASO and the client selected to create an PEO filing.");
                            mds.EmployeeSutaInfo.Rows.RemoveAt(i);
                            --i;
                            continue;
                        } else {
                            // The employee must exist under the client before the wage row points
                            // there, because the final pruning step removes clients with no
                            // employees.
                            CopyEmployeeToClient(emp);
                            row["CompanyID"] = client;
                        } //end else
                    } else {//check accounting formula for ASO companies before changing company ids
                        // Not moved: a PEO filing keeps the row under the submitter, and an ASO
                        // filing removes it.
                        if (FilingType == "ASO") {
                            Logger.WriteToLog("Syvetix did not include State Unemployment wages of "
                                + row["QuarterlySutaWages"] + " for " + emp + " in state " + state
                                + " because their company was a PEO and the client selected to create an ASO filing.");
                            mds.EmployeeSutaInfo.Rows.RemoveAt(i);
                            --i;
                            continue;
                        }
                    } //end else
                } catch (Exception unempException) {
                    Logger.WriteToLog("An error occurred while realigning unemployment wages for employee #"
                        + row["EmployeeID"] + " in state " + row["state"], unempException);
                } //end catch
            } //end for

            #region
            // Each W-2 table is realigned separately, so a failure in one does not stop the
            // others.
            try {
                RealignW2Rows(mds.EmployeeStateW2, "QuarterlyStateWages");
            } catch (Exception stateW2Exception) {
                Logger.WriteToLog("An error occurred while realigning state w2 wages.", stateW2Exception);
            }
            try {
                RealignW2Rows(mds.EmployeeFedW2, "FederalWages");
            } catch (Exception fedW2Exception) {
                Logger.WriteToLog("An error occurred while realigning fed w2 wages.", fedW2Exception);
            }
            try {
                RealignW2Rows(mds.EmployeeLocalW2, "QuarterlyLocalWages");
            } catch (Exception localW2Exception) {
                Logger.WriteToLog("An error occurred while realigning local w2 wages", localW2Exception);
            }
            #endregion
            //401K table
            for (int i = 0; i < mds.EmployeeContribution401k.Rows.Count; i++) {
                try {
                    DataRow r401k = mds.EmployeeContribution401k.Rows[i];
                    string id = r401k["EmployeeID"].ToString();
                    //For testing
                    if (id.Substring(2, 3) == "REN") {
                        id.ToString();
                    }//END IF
                    CopyEmployeeToClient(id);
                    if (bankMap.Contains(DarwinClient(id))
                        && ((ArrayList)bankMap[DarwinClient(id)]).Contains(r401k["Type"].ToString())) {
                        r401k["CompanyID"] = DarwinClient(id);
                    } else {
                        mds.EmployeeContribution401k.Rows.RemoveAt(i);
                        i--;
                    }//END ELSE
                } catch (Exception exceptionr401k) {
                    Logger.WriteToLog(exceptionr401k, "Error while realinging employee 401(k) values.");
                }//END CATCH
            }//END FOR
            //EmployeeInfoTable
            if (mds.CompanyNewHire.Rows.Count > 0) {
                foreach (DataRow r in mds.EmployeeInfoTable.Rows) {
                    string id = r["EmployeeID"].ToString();
                    // This loop has no per-row catch, so a short employee ID here propagates to
                    // DarwinProcess, which rethrows.
                    string darClient = DarwinClient(id);
                    DataRow clientRow = mds.CompanyInfoTable.NewRow();
                    clientRow["CompanyID"] = darClient;
                    DataRow[] dra = mds.CompanyInfoTable.GetUpdateRows(clientRow);
                    if (dra.Length > 0) {
                        clientRow = dra[0];
                        string peoAsoModel = (string)clientRow["PeoAsoDyn"];
                        if (peoAsoModel == "ASO" || NewHireASO) {
                            try {
                                r["CompanyID"] = darClient;
                            } catch (Exception exceptionCopy) {
                                Logger.WriteToLog(exceptionCopy, "Error while placing a newly hired employee for an ASO client under his client company.  Possibly there's related data for SUTA or something else that's been selected.");
                            }
                        }//END IF
                    }//END IF
                }//END FOREACH
            }//END IF

            // get rid of companies having no employees...
            for (int i = 0; i < mds.CompanyInfoTable.Rows.Count; i++) {
                // The submitter row, marked by IsSubmitter "1", is never pruned.
                if (mds.CompanyInfoTable.Rows[i]["IsSubmitter"].ToString() != "1") {
                    DataRow[] empsOfComp = mds.EmployeeInfoTable.Select("CompanyID = '" + mds.CompanyInfoTable.Rows[i]["CompanyID"].ToString() + "'");
                    if (empsOfComp.Length == 0) {
                        foreach (DataTable curTable in mds.Tables) {
                            // Related rows are found in every table whose name contains "Company",
                            // except CompanyInfo. A related row is deleted only when exactly one
                            // matches, so tables with several rows for the client keep them.
                            if (curTable.TableName != "CompanyInfo" && curTable.TableName.Contains("Company")) {
                                DataRow[] rows = mds.Tables[curTable.TableName].Select("CompanyID = '" + mds.CompanyInfoTable.Rows[i]["CompanyID"].ToString() + "'");
                                if (rows.Length == 1) {
                                    rows[0].Delete();
                                }//END IF
                            }//END IF
                        }//END FOREACH
                        mds.CompanyInfoTable.Rows[i].Delete();
                        i--;
                    }//END IF
                }//END IF
            }//END FOR

        }//end function

        /// <summary>
        /// Same PEO/ASO rule as the SUTA pass, without state or officer options. wagerow names the
        /// wage column used only in log messages. Rows whose client is not in CompanyInfoTable are
        /// logged and left as they are.
        /// </summary>
        private static void RealignW2Rows(DataTableEx table, string wagerow) {
            //We are combining data from PEO Emps on PEO clients + Free Emps + S-Corp's
            //Also, we are STRIPPING all data solely in the name of PEO from other records
            //note: not all are aso/peo...(s-corps,free people) so we have to split based on 'PeoType' clientID match (see below)
            Logger.WriteToLog("I've been asked to realign the " + table.Rows.Count
                + " rows of W-2 data in " + table.TableName.ToString() + " with a wagerow of " + wagerow);
            // i is decremented after each RemoveAt so the next row, now at the same index, is not
            // skipped.
            for (int i = 0; i < table.Rows.Count; i++) {
                DataRow row = table.Rows[i];
                try {
                    string emp = (string)row["EmployeeID"];
                    string client = DarwinClient(emp);
                    if (emp == "01A10100000080") {
                        emp.ToString();
                    }//END IF
                    if (client == "284") {
                        client.ToCharArray();
                    }//end if
                    string empState = null;
                    // Only state and local tables have a State column; for the federal table
                    // empState stays null.
                    if (table.Columns.Contains("State")) {
                        empState = (string)row["State"];
                    }
                    DataRow findClient = mds.CompanyInfoTable.NewRow();
                    findClient["CompanyID"] = client;
                    DataRow[] dra = mds.CompanyInfoTable.GetUpdateRows(findClient);
                    if (dra.Length == 0) {
                        Logger.WriteToLog("An employee in the " + table.TableName + " table did not have a valid Client listed.  Their employee# was "
                            + row["EmployeeID"].ToString() + ", and had " + row[wagerow] + " of wages in " + empState);
                        continue;
                    }
                    findClient = dra[0];
                    string clientModel = (string)findClient["PeoAsoDyn"];
                    // An ASO client's row is dropped under a PEO filing. Otherwise the employee is
                    // copied to the client and the row moves there.
                    if (clientModel == "ASO") {//check accounting formula for PEO companies before changing company numbers
                        if (FilingType == "PEO") {
                            //delete the row and skip it
                            string msg = "Syvetix did not include W2 wages of " + row[wagerow].ToString() + " for " + row["EmployeeID"];
                            if (table.Columns.Contains("State")) {
                                msg = msg + " in " + row["State"].ToString();
                            }
                            msg = msg + " because their company was a ASO and the client selected to create an PEO filing.";
                            Logger.WriteToLog(msg);
                            table.Rows.RemoveAt(i);
                            --i;
                            continue;
                        } else {
                            CopyEmployeeToClient(emp);
                            row["CompanyID"] = client;
                        } //end else
                    } else {//check accounting formula for ASO companies before changing company ids
                        // A non-ASO client's row is kept under the submitter for a PEO filing and
                        // dropped for an ASO filing.
                        if (FilingType == "ASO") {
                            string msg = "Syvetix did not include W2 wages of " + row[wagerow].ToString() + " for " + row["EmployeeID"];

                            if (table.Columns.Contains("State")) {
                                msg = msg + " in " + row["State"];
                            }
                            msg = msg + " because their company was a PEO and the client selected to create an ASO filing.";
                            Logger.WriteToLog(msg);
                            table.Rows.RemoveAt(i);
                            --i;
                        } //end if
                    }
                } catch (Exception aComException) {
                    // The message adds State and LocalCode only when the table has those columns.
                    string msh = "An error occurred while realigning W2 wages for an employee in the "
                        + table.TableName + " table.  Employee# " + row["EmployeeID"].ToString();
                    if (table.Columns.Contains("State")) {
                        msh = msh + " in state " + row["State"];
                    }
                    if (table.Columns.Contains("LocalCode")) {
                        msh = msh + " in locality " + row["LocalCode"];
                    }
                    msh = msh + " with wages of " + row[wagerow];
                    Logger.WriteToLog(aComException, msh);
                } //end catch
            }//end for
            Logger.WriteToLog("After realign there are now " + table.Rows.Count + " rows in this table.");
        }//end function

        //MUST BE one of the first functions called so the EmployeeInfoTble holds ALL EmployeeInfo (even if now situated under its own client company)
        private static void CopyEmployeeToClient(string empid) {
            //First find the employee under their SubClient
            DataRow empRow = mds.EmployeeInfoTable.NewRow();
            // The lookup key is the employee plus the submitter ID. GetUpdateRows(...)[0] throws
            // if the employee is not under the submitter, and the caller's catch handles it.
            empRow["EmployeeID"] = empid;
            empRow["CompanyID"] = CompanyID;
            empRow = mds.EmployeeInfoTable.GetUpdateRows(empRow)[0];

            DataRow newRow = mds.EmployeeInfoTable.NewRow();
            // Copies every column by index, so the copy matches the original except for CompanyID,
            // set next.
            for (int i = 0; i < empRow.ItemArray.Length; i++) {
                newRow[i] = empRow[i];
            }
            newRow["CompanyID"] = DarwinClient(empid);
            // Added only when no row already matches, so repeated calls for the same employee
            // leave one client copy; the submitter row is kept as well.
            if (mds.EmployeeInfoTable.GetUpdateRows(newRow).Length == 0) {
                mds.EmployeeInfoTable.AddRow(newRow);
            }
        }//end function
    }//end class
}//end namespace
