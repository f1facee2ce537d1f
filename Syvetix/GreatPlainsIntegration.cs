/*
 * Builds a MagDataSet of Dynamics GP payroll, tax and vendor data, either for one jurisdiction's
 * liabilities and payments or for every option switched on in the other-info settings. Init must
 * run first: it stores the connection arguments, reads the GP company number and version from the
 * system database, and detects the Darwin and Binary Stream tables in the company database. The
 * full Extract loops over one company, or over every company in the combine list, calling fill
 * methods in a fixed order. It then merges companies or SSN wages, hands the result through any
 * add-on wizard modules found beside the assembly, logs an error summary and runs the Darwin step.
 * Shared state lives in instance fields, and the mds field is rebuilt on each Extract call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Reflection;
using System.Data;
using System.Data.SqlClient;
using Syvetix.GSUtils;
using Syvetix;


namespace Syvetix
{
	/// <summary>
	/// Integration for Microsoft's Dynamics GP.  It extracts the payroll, tax and vendor data
	/// of one or more GP companies into a MagDataSet.
	/// </summary>
	public partial class GreatPlainsIntegration: Syvetix.IIntegration
	{
		#region Dynamic Properties
		private System.Collections.Generic.List<string> binaryStreamFacilities = new System.Collections.Generic.List<string>();
		/// <summary>
		/// Time-out value kept for SQL commands, in seconds by the SqlCommand convention.
		/// </summary>
		private int COMMANDTIMEOUT = 1000;
		/// <summary>
		/// DateTime.MaxValue marks a date that has not been set; the year-end check in Extract
		/// depends on this starting value.
		/// </summary>
		private DateTime ReportingDate = DateTime.MaxValue;
		private DateTime ReportingPeriodBeginDate = DateTime.MaxValue;
		private DateTime ReportingPeriodEndDate = DateTime.MaxValue;

		// dynamic property hash
		private Hashtable parmhash = new Hashtable();
		/// <summary>
		/// Option values keyed by setting name; BoolInfo reads them as strings that parse to a
		/// bool.
		/// </summary>
		private Hashtable otherinfo = new Hashtable();
		// <EducationCode, <GroupingCode>>
		private Dictionary<string, List<string>> EducationalEmployeeGroupingAndValues = new Dictionary<string, List<string>>();
		private Dictionary<string, string> binaryStreamTxCountyCodes = new Dictionary<string, string>();

		Hashtable wcclasscodes = new Hashtable();

		private Dictionary<string, string> empReportingUnitNumbers = new Dictionary<string, string>();

		Hashtable darwinempinfo = new Hashtable();
		private Dictionary<string, string> binaryStreamEmpFacilities = new Dictionary<string, string>();

		private Hashtable sutawagebase = new Hashtable();
		private Dictionary<string, string> agencyNameIDMapping = new Dictionary<string, string>();

		private List<string> ContracteEducationalEmployees = new List<string>();

		private Hashtable worksites = new Hashtable();
		private DataTable jobClassMap = new DataTable();
		private Hashtable workerscomp = new Hashtable();
		private Hashtable owners = new Hashtable();
		private Hashtable officers = new Hashtable();
		private Hashtable nonempclasses = new Hashtable();
		private Hashtable mapD401k = new Hashtable();
		private Hashtable mapB401k = new Hashtable();
		ArrayList banks = new ArrayList();
		private Hashtable darMapD401k = new Hashtable();
		private Hashtable darMapB401k = new Hashtable();

		string deductionin = "";
		string benefitin = "";
		private List<string> pcnsJobs = new List<string>();

		Hashtable percent401ks = new Hashtable();
		Hashtable otherdeds = new Hashtable();
		Hashtable njdeds = new Hashtable();
		Dictionary<string, string> localDescs = new Dictionary<string, string>();
		Hashtable maplocals = new Hashtable();
		Dictionary<string, string> Act32CollectionBureauToAccountNumber = new Dictionary<string, string>();
		Dictionary<string, string> mapReportingUnits = new Dictionary<string, string>();
		private string reportingUnitMapType = "Location";


		/// <summary>
		/// Output of the current run; each Extract overload replaces it with a new MagDataSet
		/// before filling.
		/// </summary>
		private MagDataSet mds;

		int healthinsurancewaitingperiod;
		/// <summary>
		/// Set from the Database argument in Init, then overwritten with each company in turn by
		/// the multi-company loop in Extract, so after the loop it holds the last company
		/// processed.
		/// </summary>
		string companyID;
		/// <summary>
		/// GP numeric company id read from SY01500 in Init; 0 when no row matches the database
		/// name.
		/// </summary>
		short gpcompanyid;
		/// <summary>
		/// Database that holds SY01500 and GSCOMBINE; set in Init, and switched to the company
		/// database for the FAKE edition.
		/// </summary>
		string systemdb;
		/// <summary>
		/// Company that receives the merged data when companies are combined; otherwise the same as
		/// companyID.
		/// </summary>
		string submitter;

		string sqlserver;
		string userid;
		string password;
		string edition;
		Version ver;

		ArrayList arglist;
		/// <summary>
		/// Raw arguments kept so every add-on wizard can be initialised with the same values.
		/// </summary>
		string[] initargs;
		bool fake;

		/// <summary>
		/// True when the company database has table TW80507; turns on the Darwin step at the end of
		/// Extract.
		/// </summary>
		bool darwin;
		/// <summary>
		/// True when the company database has object B3980108; turns on SSN wage combining even
		/// without combined companies.
		/// </summary>
		bool binaryStream;

		decimal employmentTrainingTaxRate;
        string employeePsdCodeColumn;	

		ArrayList paycodes = new ArrayList();
		Hashtable paytypes = new Hashtable();

		Hashtable emphis;
		Hashtable emphishead;
		Dictionary<string, WorkSiteHist> workSiteHis;

		#endregion

		#region Constructor & Properties
		/// <summary> 
		/// This is a default constructor for the extract script
		/// as long as the arglist is initilized it could be changed
		/// and passed back as an instance of type ArrayList.
		/// </summary>
		public GreatPlainsIntegration()
		{
			// The order of these descriptions is the order Init reads args[0] to args[4], and
			// their count is the minimum argument count Init accepts.
			arglist = new ArrayList();
			arglist.Add(new ArgDescription("SQLServer",string.Empty.GetType(),"The physicial server name of the machine where the Sql Server resides."));
			arglist.Add(new ArgDescription("UserName",string.Empty.GetType(),"The user name of a valid Dynamics GP user."));
			arglist.Add(new ArgDescription("Password",string.Empty.GetType(),"The password for the Dynamics GP user logging in."));
			arglist.Add(new ArgDescription("Database",string.Empty.GetType(),"The Company Database name on the Sql Server."));
			arglist.Add(new ArgDescription("Edition",string.Empty.GetType(),"The edition of Dynamics GP currently installed (Professional or Standard)."));
        }

        public string PackNum
        {
            get
            {
                // ver stays null until Init has built it, so the fixed value is returned before a
                // successful Init.
                if (ver == null)
                    return "-69";
                else
                    return ver.GetPackNum();
            }
        }
		#endregion

		#region IIntegration Members
		
		public string name
		{
			get
			{
                // Display name of this integration.
                return "Dynamics GP";
			}
		}

		/// <summary>
		/// this is a pass-through to arglist, which was defined within this object's default constructor
		/// </summary>
		/// <returns>a list of arguments used to tell the extension how to connect to the database and such</returns>
		public ArrayList GetArgDescriptions()
		{
			// Returns the list itself, so a caller that changes it changes what Init checks
			// against.
			return arglist;
        }

        /// <summary>
        /// This initialize is used to verify that the program meets the requirements for the
        /// "Dynamics GP" integration.  This sets the version of the database the integration
        /// is expecting.
        /// </summary>
        public void Init(string[] args)
        {
            // Kept whole, including any extra arguments beyond the five described, for passing to
            // add-on wizards.
            initargs = args;
            String s = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

            // Starts the log only if it is not already running, so repeated Init calls share one
            // log.
            Logger.StartLoggingIfNot("GPIntegration.log");

            // check args
            if (arglist.Count > args.Length)
                throw new Exception("An incorrect number of arguments was passed to initialize the GreatPlainsIntegration. (Passed " + args.Length.ToString() + ", Expected " + arglist.Count.ToString() + ")");

            // More arguments than described are allowed; only too few fail the check above.
            string sargs = "";
            // The copy is masked so the password in args[2] still reaches the connection code
            // below.
            string[] logargs = (string[])args.Clone();
            if (logargs.Length > 2)
                logargs[2] = "****";
            string hg = String.Join(",", logargs);
            // Each character is XORed with its position before logging, e.g. 'A' (65) at position
            // 3 becomes 66 ('B'); XORing again with the same positions gives back the text.
            for (int x = 0; x < hg.Length; ++x)
            {
                char c = hg[x];
                sargs += (char)(c ^ x);
            }
            Logger.WriteToLog(sargs);
            // Logs the argument count and the Edition value; this runs before the try block.
            Logger.WriteToLog(args.Length + " '" + args[4] + "'");
            try
            {
                // Arguments are read by position in the same order as the descriptions built in
                // the constructor.
                this.sqlserver = args[0];
                this.userid = args[1];
                this.password = args[2];
                this.companyID = args[3];
                this.edition = args[4];
                // By default, company lookups go to the DYNAMICS system database.
                this.systemdb = "DYNAMICS";

                // Jira CO-6230 Test or export from a "FAKE" in GP.
                if (this.edition == "FAKE")
                {
                    // For the FAKE edition the company database also serves as the system
                    // database, so SY01500 and GSCOMBINE are read from it.
                    this.fake = true;
                    this.systemdb = this.companyID;
                    Logger.WriteToLog("This integration was started as a FAKE integration and is now switching the System DB to be " + this.systemdb + ".");
                }

                // Need to know the GP CompanyID for the CompanyID
                using (var cnn = GreatPlains.GetSqlConnection(this.sqlserver, this.systemdb, this.userid, this.password))
                {
                    // GetGPCompanyID opens its own connection to the system database; cnn here is
                    // only passed to Version.
                    this.gpcompanyid = this.GetGPCompanyID(this.companyID);
                    this.ver = new Version(this.gpcompanyid, cnn, edition);
                    Logger.WriteToLog("On Version " + ver.ToString());
                }

                // Detection queries run against the company database, not the system database.
                using (var cnn = Syvetix.GSUtils.GreatPlains.GetSqlConnection(this.sqlserver, this.companyID, this.userid, this.password))
                {
                    try
                    {
                        // A failed query is only logged, leaving darwin false, so Init still
                        // succeeds without the Darwin step.
                        this.darwin = ((int)SqlUtils.ExecuteScalar("SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'TW80507'", cnn)) > 0;
                    }
                    catch (Exception ex)
                    {
                        Logger.WriteToLog(ex, "error while detecting darwin");
                    }

                    try
                    {
                        // JIRA CO-5232 To simplify change the "detection" of Binary Stream.  We are going to look for the existance of B3980108, there is an option that will not even generate this table, so if you are not using the Binary Stream options, you will not be affected.
                        this.binaryStream = ((int)SqlUtils.ExecuteScalar("SELECT COUNT(*) FROM sysobjects WHERE name LIKE 'B3980108'", cnn)) > 0;
                    }
                    catch (Exception ex)
                    {
                        Logger.WriteToLog(ex, "error while detecting binary stream");
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure above, including a failed connection, is rethrown as one general
                // message carrying only the inner message text.
                throw new Exception("The paramaters passed into the integration did not allow the integration to connect to the database. (Inner Exception: " + ex.Message + ")");
            }
		}
		#endregion

		#region Integration Methods

        /// <summary>
        /// Looks up the GP numeric company id for an INTERID in SY01500 of the system database,
        /// using the first row returned and 0 when no row matches.
        /// </summary>
        private short GetGPCompanyID(string companyid)
        {
            string sql = "SELECT CMPANYID";
            sql += " FROM SY01500";//DYNAMICS.dbo.SY01500 <-- system wide view of all companys, thier names, CMPANYID, INTERID, address, etc...
            sql += " WHERE INTERID = @INTERID";// <-- target company as passed in by user 

            using (var cnn = GreatPlains.GetSqlConnection(sqlserver, this.systemdb, userid, password))
            {
                SqlCommand cmd = new SqlCommand(sql, cnn);
                // A null company id is sent as an empty string, so the parameter always carries a
                // value.
                cmd.Parameters.AddWithValue("@INTERID", companyid ?? string.Empty);
                using (GSSqlDataReader reader = (GSSqlDataReader)cmd.ExecuteReader())
                {
                    if (reader.Read())
                        return reader.GetShort("CMPANYID");
                }
                return 0;
            }
        }

		#region MagDataSet getters

        /// <summary>
        /// This combines the company, state and liability/payment fills for one jurisdiction.
        /// </summary>
        public MagDataSet Extract(string jurisdiction, string type, string submissionType, DateTime reportingPeriodBeginDate, DateTime reportingPeriodEndDate)
        {
            // new mds
            mds = new MagDataSet();
            // Clears errors left over from earlier runs, so the list holds only this run's
            // messages.
            IntegrationErrors.Clear();
            // Option settings are loaded before the company fill.
            FillOtherInfo();
            // This overload always treats the current company as the submitter, with no combining.
            submitter = companyID;

            FillCompanyInfo();

            bool isFiling = submissionType.Contains("Filing");
            bool isPayment = submissionType.Contains("Payment");

            // Only a five-character code starting with US selects a state: e.g. "US-TX" gives
            // Substring(3, 2) = "TX". Any other code skips the state fill.
            if (jurisdiction.StartsWith("US") && jurisdiction.Length == 5)
                FillCompanyStateInfo(jurisdiction.Substring(3, 2));

            // The isPayment flag decides whether payment data is included with the liabilities for
            // the given period.
            FillLiabilitiesAndPayments(jurisdiction, type, reportingPeriodBeginDate, reportingPeriodEndDate, isPayment);

            return mds;
        }

        /// <summary>
        /// Extracts everything selected in the other info options for each company,
        /// then runs any additional integration modules found next to this assembly.
        /// </summary>
        public MagDataSet Extract(ProgressBar curbar, ProgressBar totbar, Label curlab)
        {
            // The file version of this assembly is logged at the start of each full extract.
            string assemblyFile = System.Reflection.Assembly.GetExecutingAssembly().Location;
            string assemblyVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(assemblyFile).ToString();
            string message = String.Format("About to start extracting from GPIntegration, file is {0}", assemblyVersion);
            Logger.WriteToLog(message);

            // to prevent crazy crashes all over the place
            if (curbar == null)
                curbar = new ProgressBar();
            if (totbar == null)
                totbar = new ProgressBar();
            if (curlab == null)
                curlab = new Label();

            // new mds!
            mds = new MagDataSet();
            IntegrationErrors.Clear();

            try
            {
                // The dohash flags are set on these tables before any fill writes to them.
                mds.EmployeeFedW2.dohash = true;
                mds.EmployeeStateW2.dohash = true;
                mds.EmployeeLocalW2.dohash = true;
                mds.EmployeeSutaInfo.dohash = true;
                mds.EmployeeStateOtherInfo.dohash = true;
                mds.CompanySutaTable.dohash = true;
                mds.VendorInfo.dohash = true;

                // 01 OtherInfo
                totbar.Maximum = 20;
                totbar.Value = 0;



                curlab.Text = "Filling OtherInfo";
                FillOtherInfo();
                totbar.Increment(1);


                ArrayList thesecos = new ArrayList();
                thesecos.Add(this.companyID);
                // Without CombineCompanies only the current company is processed and it is also
                // the submitter.
                if (this.BoolInfo("CombineCompanies") == true)
                {
                    thesecos.Clear();
                    string logerr = "Combine companies has been selected.  The following companies are being combined ";

                    using (var cnn = GreatPlains.GetSqlConnection(sqlserver, this.systemdb, userid, password))
                    {
                        // Every GSCOMBINE row with INCLUDE 'True' is processed; a row with
                        // SUBMITTER 'True' becomes the submitter, the last such row wins, and if
                        // none is flagged submitter keeps its earlier value.
                        DataTable dt = SqlUtils.ExecuteReader("SELECT COMPANYID, SUBMITTER FROM GSCOMBINE WHERE INCLUDE = 'True'", cnn);
                        foreach (DataRow dr in dt.Rows)
                        {
                            string rv = dr["COMPANYID"].ToString();
                            thesecos.Add(rv);
                            logerr += rv + " ";
                            if (dr["SUBMITTER"].ToString() == "True")
                            {
                                this.submitter = rv;
                            }
                        }
                    }
                    // The combined-company list is recorded in the error list so it shows up in
                    // the final summary.
                    GreatPlainsIntegration.IntegrationErrors.Add(logerr);
                }
                else
                {
                    this.submitter = this.companyID;
                }

                // Leaves 19 steps for each company: e.g. three companies give a maximum of (20 -
                // 1) * 3 = 57.
                totbar.Maximum = (totbar.Maximum - 1) * (thesecos.Count);

                foreach (string thisco in thesecos)
                {
                    // Every fill below reads companyID, so switching it here points each fill at
                    // the next company.
                    companyID = thisco;
                    curlab.Text = "Filling CompanyInfo";
                    FillCompanyInfo();
                    FillSpecialInfo();
                    totbar.Increment(1);

                    // Each optional block adds a progress step whether or not it runs, so the bar
                    // advances at the same rate per company.
                    if (BoolInfo("chk941") == true)
                    {
                        curlab.Text = "Filling Company941Info";
                        FillCompany941Info();
                    }
                    totbar.Increment(1);

                    if (BoolInfo("chk940") == true)
                    {
                        curlab.Text = "Filling Company940Info";
                        FillCompany940Info();
                    }
                    totbar.Increment(1);

                    curlab.Text = "Filling CompanyStateInfo";
                    FillCompanyStateInfo(null);
                    totbar.Increment(1);

                    // 02 VendorInfo
                    if (BoolInfo("chk1099Census") == true)
                    {
                        curlab.Text = "Filling Company1099Info";
                        FillVendorCensus(curbar);
                    }
                    else if (BoolInfo("chk1099") == true || BoolInfo("chk1099R") == true || BoolInfo("chkDE542") == true)
                    {
                        curlab.Text = "Filling Company1099Info";
                        FillVendorInfo(curbar);
                    }
                    totbar.Increment(1);

                    // 03 EmployeeInfo??
                    if (BoolInfo("chkW2Census") == true)
                    {
                        //  EmployeeInfo
                        curlab.Text = "Filling Employee Census Info";
                        // The census fill counts as ten progress steps.
                        FillEmployeeInfo(curbar);
                        totbar.Increment(10);
                    }

                    // Any one of these ten options runs the employee pipeline below; otherwise ten
                    // steps are added in the else branch to keep the bar moving.
                    if (BoolInfo("chkSuta") == true || BoolInfo("chk401k") == true || BoolInfo("chkNewHire") == true || BoolInfo("chkSSNV") == true || BoolInfo("chkEEO") == true || BoolInfo("chkW2") == true || BoolInfo("chkQuarterlyLocal") == true || BoolInfo("chkCES") == true || BoolInfo("chkMonthlyAct32") == true || BoolInfo("chkQuarterlyAct32") == true)
                    {
                        // 04 CompanyNewHireInfo
                        if (BoolInfo("chkNewHire") == true)
                        {
                            curlab.Text = "Filling CompanyNewHireInfo";
                            FillCompanyNewHireInfo();
                        }
                        totbar.Increment(1);

                        // 05 CompanySSNVInfo
                        if (BoolInfo("chkSSNV") == true)
                        {
                            curlab.Text = "Filling CompanySSNVInfo";
                            FillCompanySSNVInfo();
                        }
                        totbar.Increment(1);

                        // 06 CompanyEEOInfo
                        if (BoolInfo("chkEEO") == true)
                        {
                            curlab.Text = "Filling CompanyEEOInfo";
                            // DoEvents lets the UI thread repaint the label before the long fill
                            // runs.
                            Application.DoEvents();
                            FillCompanyEEOInfo();
                        }
                        totbar.Increment(1);

                        if (BoolInfo("chk401k") == true)
                        {
                            curlab.Text = "Using History";
                            Application.DoEvents();
                            FillCompany401kInfo();
                        }
                        totbar.Increment(1);

                        // Pay types are loaded before the employee fill.
                        HashFillPayType();
                        // 07 EmployeeInfo
                        curlab.Text = "Filling EmployeeInfo";
                        Application.DoEvents();
                        FillEmployeeInfo(curbar);

                        totbar.Increment(1);
                        if (BoolInfo("chkSuta") == true)
                        {
                            // Workers comp data is loaded only when the NMWorkersComp setting is
                            // non-empty.
                            if (otherinfo["NMWorkersComp"].ToString().Length > 0)
                                FillWorkersCompHash();

                            // Contracted educational employees are loaded before the SUTA fill.
                            FillContractedEducationalEmployees();

                            // 08 EmployeeSutaInfo
                            curlab.Text = "Filling EmployeeSutaInfo";
                            Application.DoEvents();
                            FillEmployeeSutaInfo(curbar, null);

                            totbar.Increment(1);

                            curlab.Text = "Filling TaxDepositInfo";
                            // The SUTA path then fills tax deposits, the history header and the
                            // history detail in this order.
                            FillTaxDepositInfo();
                            totbar.Increment(1);

                            Application.DoEvents();
                            curlab.Text = "Using History Header";
                            FillUsingTranHisHead(curbar);
                            totbar.Increment(1);


                            Application.DoEvents();
                            curlab.Text = "Using History";
                            FillUsingTranHist(curbar);
                            totbar.Increment(1);

                            // year end info when the reporting date is the end of the year
                            DateTime rves = this.ReportingDate;
                            // Year end info is filled here only when the reporting date is
                            // December 31 and chkW2 does not fill it below. ReportingDate starts at
                            // DateTime.MaxValue, whose month and day are also 12 and 31, so a date
                            // that is never set still passes this check.
                            if (rves.Month == 12 && rves.Day == 31 && BoolInfo("chkW2") == false)
                            {
                                Application.DoEvents();
                                curlab.Text = "Filling EmployeeYearEndInfo";
                                FillEmployeeYearEndInfo(curbar);
                            }

                            totbar.Increment(1);
                        }
                        else
                        {
                            // Outside the SUTA path, history detail is read only for the 401k or
                            // CES options.
                            if (BoolInfo("chk401k") == true || BoolInfo("chkCES") == true)
                            {
                                curlab.Text = "Using History";
                                Application.DoEvents();
                                FillUsingTranHist(curbar);
                            }
                            totbar.Increment(1);

                            // NJ and other deduction maps are loaded whenever the SUTA option is
                            // off.
                            HashFillNJDeds();
                            HashFillOtherDeds();
                            if (BoolInfo("chkW2") == true || BoolInfo("chkQuarterlyLocal") == true || BoolInfo("chkQuarterlyAct32") == true || BoolInfo("chkMonthlyAct32") == true)
                            {
                                curlab.Text = "Using History Header";
                                Application.DoEvents();
                                FillUsingTranHisHead(curbar);
                            }
                            // Four steps stand in for the header fill and the SUTA steps that were
                            // skipped.
                            totbar.Increment(4);
                        }

                        // 08 EmployeeYearEndInfo
                        if (BoolInfo("chkW2") == true)
                        {
                            curlab.Text = "Filling EmployeeYearEndInfo";
                            Application.DoEvents();
                            // With chkW2 the year-end fill always runs here, which is why the SUTA
                            // branch skips it when chkW2 is on.
                            FillEmployeeYearEndInfo(curbar);


                            totbar.Increment(1);

                            // remove employees in EmployeeInfo that have no year end info
                            curlab.Text = "Removing Employees not in YearEndInfo";
                            Application.DoEvents();
                            // Must follow the year-end fill, since it removes employees that have
                            // no row in the year-end data.
                            DeleteEmployeesNotInYearEndInfo(curbar);
                            totbar.Increment(1);

                            // 014 CompanyLocalW2Info
                            curlab.Text = "Filling CompanyLocalW2Info";
                            Application.DoEvents();
                            this.FillCompanyLocalW2Info();

                            totbar.Increment(1);
                        }
                        else
                        {
                            // Without W2, local W2 company data is still needed for the quarterly
                            // local and Act 32 options.
                            if (BoolInfo("chkQuarterlyLocal") == true || BoolInfo("chkMonthlyAct32") == true || BoolInfo("chkQuarterlyAct32") == true)
                            {
                                curlab.Text = "Filling CompanyLocalW2Info";
                                this.FillCompanyLocalW2Info();
                                totbar.Increment(4);
                            }
                        }


                        // Location master data is loaded for the EEO, SUTA, CES, Act 32 and local
                        // W2 options.
                        if (BoolInfo("chkEEO") == true || BoolInfo("chkSuta") == true || BoolInfo("chkCES") == true || BoolInfo("chkQuarterlyAct32") || BoolInfo("chkMonthlyAct32") || BoolInfo("chkLocalW2") == true)
                        {
                            curlab.Text = "Using Location Master";
                            Application.DoEvents();
                            FillMultiWorkSiteInfo();
                        }
                    }
                    else
                    {
                        totbar.Increment(10);

                    }
                }

                // This step runs only when the marker file exists in the startup folder; it
                // removes employees whose inactivation reason contains "trn13", in any case.
                if (File.Exists(Application.StartupPath + "\\FenterioTrn13.dat"))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append("Fenterio Customization:\r\nRemoved the following employees for having a value of TRN13 in their Reason Employee Inactivated.\r\n");
                    for (int i = 0; i < mds.EmployeeInfoTable.Rows.Count; ++i)
                    {
                        DataRow ie = mds.EmployeeInfoTable.Rows[i];
                        if (ie["ReasonEmployeeInactivated"] != System.DBNull.Value)
                        {
                            string rie = ie["ReasonEmployeeInactivated"].ToString();
                            if (rie.ToLower().IndexOf("trn13") > -1)
                            {
                                sb.Append(ie["EmployeeID"].ToString() + "\r\n");
                                mds.EmployeeInfoTable.Rows.Remove(ie);
                                // Removing a row shifts the next one into index i, so i is stepped
                                // back to keep that row from being skipped.
                                i--;
                            }
                        }
                    }
                    Logger.WriteToLog(sb.ToString());
                }

                if (this.BoolInfo("CombineCompanies") == true && this.BoolInfo("CombineToOneCompany") == true)
                {
                    // The submitter is taken out of the list so only the other companies are
                    // merged into it.
                    thesecos.Remove(this.submitter);

                    // The merge writes its log to combinecomp.log in the core path, replacing any
                    // earlier file.
                    StreamWriter sw = new StreamWriter(GeneralProperties.GSCCorePath + "\\combinecomp.log");
                    mds.CombineCompanies(this.submitter, thesecos, sw, curbar, curlab, false);
                    sw.Close();

                    if (BoolInfo("CombineSSNWages") == true)
                    {
                        // After combining the data, check to see if all the SSN wages got aggregated appropriately
                        mds.CombineSSNWages(mds.EmployeeFedW2);
                        mds.CombineSSNWages(mds.EmployeeStateW2);
                        mds.CombineSSNWages(mds.EmployeeLocalW2);
                        mds.CombineSSNWages(mds.EmployeeSutaInfo);
                        mds.CombineSSNWages(mds.EmployeeContribution401k);

                        // Re-calculate Taxable Suta Wages Here
                        curlab.Text = "Checking Taxable Suta Wages";
                        Logger.WriteToLog(mds.ReCalculateTaxableSutaWages(curbar));
                    }
                }
                else if (this.binaryStream == true)
                {
                    // With Binary Stream, SSN wages are combined and taxable SUTA wages
                    // recalculated even when companies are not combined.
                    mds.CombineSSNWages(mds.EmployeeFedW2);
                    mds.CombineSSNWages(mds.EmployeeStateW2);
                    mds.CombineSSNWages(mds.EmployeeLocalW2);
                    mds.CombineSSNWages(mds.EmployeeSutaInfo);
                    mds.CombineSSNWages(mds.EmployeeContribution401k);
                    
                    // Re-calculate Taxable Suta Wages Here
                    curlab.Text = "Checking Taxable Suta Wages";
                    Logger.WriteToLog(mds.ReCalculateTaxableSutaWages(curbar));
                }

                totbar.Increment(1);
            }
            catch (Exception ex)
            {
                // Any unhandled error ends the company loop and the merge, but add-on modules, the
                // summary and the Darwin step below still run on whatever mds holds.
                IntegrationErrors.Add("Unexpected error occured that was not handled by any parts of the integration.  The integration is terminating prematurely.  Error: " + ex.Message);
            }

            #region Integration Dynamic DLL Loads
            try
            {
                // Modules are searched for in this assembly's folder, fixed names first and then
                // any cGS_*.dll not already listed.
                string s = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                ArrayList al = new ArrayList();
                al.Add(s + "\\AddCompanies.dll");
                al.Add(s + "\\Alderbrook401k.dll");
                al.Add(s + "\\Sysatra.dll");
                al.Add(s + "\\Calnomex.dll");

                al.Add(s + "\\HSwizard.dll");
                al.Add(s + "\\ElleTia.dll");
                al.Add(s + "\\TorraDex.dll");
                al.Add(s + "\\Excel8027.dll");
                al.Add(s + "\\cSelneVex.dll");
                al.Add(s + "\\cRennoNo401k.dll");
                al.Add(s + "\\cBrightfield.dll");
                al.Add(s + "\\cTorbeNor.dll");
                al.Add(s + "\\Jalvibex401kWizard.dll");
                al.Add(s + "\\HSMedWiz.dll");
                al.Add(s + "\\cCobaltNewHire.dll");
                al.Add(s + "\\cFennotix.dll");
                al.Add(s + "\\cValvario.dll");
                al.Add(s + "\\GalteBex401k.dll");
                al.Add(s + "\\cBrineLix.dll");
                al.Add(s + "\\ValraRia401k.dll");
                al.Add(s + "\\cLorvezo.dll");
                al.Add(s + "\\cLinkwell.dll");
                al.Add(s + "\\cLorroRen401k.dll");
                al.Add(s + "\\ADPWizard.dll");
                al.Add(s + "\\cFernhill401k.dll");
                al.Add(s + "\\cQRT401k.dll");
                al.Add(s + "\\cRenneRia401k.dll");
                al.Add(s + "\\cSolveTro.dll");
                al.Add(s + "\\cSolstice.dll");
                al.Add(s + "\\cFenterio.dll");
                al.Add(s + "\\cMVX401k.dll");
                al.Add(s + "\\cCallaNor.dll");
                al.Add(s + "\\cGreenway.dll");
                al.Add(s + "\\cTimberline.dll");
                al.Add(s + "\\cAmalgam.dll");
                al.Add(s + "\\cMirazo401k.dll");
                al.Add(s + "\\cNestEgg.dll");
                al.Add(s + "\\cLorbeVel401k.dll");
                al.Add(s + "\\cALVELIX401k.dll");
                al.Add(s + "\\cTalreTra.dll");
                al.Add(s + "\\cSCHWAB-LORROVO.dll");
                al.Add(s + "\\cDradeRen.dll");
                al.Add(s + "\\cGarveNia.dll");
                al.Add(s + "\\cGARLATIX401k.dll");
                al.Add(s + "\\cAON-ZPQ401k.dll");
                al.Add(s + "\\cScheduleR-941Wiz.dll");
                al.Add(s + "\\cLMTS401kCR.dll");
                al.Add(s + "\\cGARDAZA-Maple.dll");
                al.Add(s + "\\cZenteMex.dll");
                al.Add(s + "\\cTorriRel401k.dll");
                al.Add(s + "\\cPVH.dll");
                al.Add(s + "\\cSoldavik401k.dll");
                al.Add(s + "\\cBriredex.dll");
                al.Add(s + "\\cWach401kLORLATIX.dll");
                al.Add(s + "\\cCybenia.dll");
                al.Add(s + "\\cGarmeLia.dll");
                al.Add(s + "\\cGSArSuta.dll");
                al.Add(s + "\\cGARDAZA-Cedar.dll");
                al.Add(s + "\\cDratador401k.dll");
                al.Add(s + "\\cGuardian401k.dll");
                al.Add(s + "\\cGARDAZA.dll");
                al.Add(s + "\\cOsprey.dll");
                al.Add(s + "\\cTaldalor.dll");
                al.Add(s + "\\cBrareDexXP401k.dll");
                al.Add(s + "\\cBinaryStreamMerge.dll");
                al.Add(s + "\\cTwinkle.dll");
                al.Add(s + "\\cBELROZO401kRaldaLor.dll");
                al.Add(s + "\\cVega.dll");
                // Catch-all for wildcard match
                try
                {
                    String[] fileList = System.IO.Directory.GetFiles(s, "cGS_*.dll");
                    foreach (String imc in fileList)
                    {
                        if (imc.Contains("cGS_"))
                        {
                            // The check compares full path strings, so a listed file is only
                            // skipped when the path text matches exactly.
                            if (!al.Contains(imc))
                                al.Add(imc);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.WriteToLog("Unable to load DLL customs.", ex);
                }


                foreach (string file in al)
                {
                    // Listed files that are not present are passed over.
                    if (File.Exists(file))
                    {
                        System.Diagnostics.FileVersionInfo dllVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(file);
                        Logger.WriteToLog("DLL found: " + file + " Version " + (dllVersion.FileVersion != null ? dllVersion.FileVersion : "No version found"));
                        System.Reflection.Assembly asm = System.Reflection.Assembly.LoadFrom(file);
                        foreach (Type atype in asm.GetTypes())
                        {
                            // Every type assignable to IIntegrationWizard is created with its
                            // parameterless constructor and given the Init arguments.
                            if (typeof(Syvetix.IIntegrationWizard).IsAssignableFrom(atype))
                            {
                                Syvetix.IIntegrationWizard wizard =
                                    (Syvetix.IIntegrationWizard)Activator.CreateInstance(atype);
                                wizard.Init(this.initargs);
                                // Each wizard returns the data set the next one receives, so
                                // modules run in list order and each sees the changes of those
                                // before it.
                                mds = wizard.ShowWizard(mds);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception from any module ends the loop, so later modules in the list are not
                // run; the error and its stack trace go to the summary.
                IntegrationErrors.Add("There was an error during the loading of additional integration modules.\n\nError: " + ex.Message + "\n\nStackTrace: " + ex.StackTrace);
            }
            #endregion
            
            // The summary opens with the error count, followed by each error on its own line.
            StringBuilder summary = new StringBuilder("The Dynamics GP Integration completed with " + IntegrationErrors.Count.ToString() + " errors.\n\n");
            int gtl = summary.Length;
            int j = 0;
            for (; j < IntegrationErrors.Count; j++)
            {
                gtl += ((string)IntegrationErrors[j]).Length;
            }
            // Capacity is pre-sized from the header and error text lengths before the appends.
            summary.Capacity = gtl;
            for (j = 0; j < IntegrationErrors.Count; j++)
            {
                summary.Append(IntegrationErrors[j] + "\n");
            }
            Logger.WriteToLog(summary.ToString());

            if (this.darwin)
            {
                curlab.Text = "Processing Darwin Tables";
                // The bar is set full and then extended by five steps for the Darwin stage.
                totbar.Value = totbar.Maximum;
                totbar.Maximum += 5;
                try
                {
                    // Darwin processing uses two separate connections to the database of
                    // companyID, which after the loop is the last company processed.
                    using (var cnn = Syvetix.GSUtils.GreatPlains.GetSqlConnection(sqlserver, companyID, userid, password))
                    using (var cnn2 = Syvetix.GSUtils.GreatPlains.GetSqlConnection(sqlserver, companyID, userid, password))
                    {
                        Syvetix.GPIntegration.Darwin.DarwinProcess(mds, cnn, cnn2, curbar, ver);
                    }
                }
                catch (UserFriendlyException ex)
                {
                    // A UserFriendlyException shows its own message; any other exception shows a
                    // general message. Both are logged, and the data set is still returned.
                    Logger.WriteToLog(ex, "Error in Darwin Process");
                    MessageBox.Show(ex.Message, "Error in Darwin Process", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                catch (Exception ex)
                {
                    Logger.WriteToLog(ex, "Error in Darwin Process");
                    MessageBox.Show("An unexpected error occured during the Darwin Process.", "Error in Darwin Process", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            // The row is built from the EmployeeInfo schema with a fixed employee id and the
            // current companyID, then passed to GetUpdateRows.
            DataRow newRow = this.mds.EmployeeInfoTable.NewRow();
            newRow["EmployeeId"] = "479179921";
            newRow["CompanyId"] = companyID;
            mds.EmployeeInfoTable.GetUpdateRows(newRow);

            return mds;
        }
		#endregion

		#endregion

		/// <summary>
		/// Returns true only when the option exists and its string value parses as true; a missing
		/// key, a non-string value or unparsable text all give false.
		/// </summary>
		private bool BoolInfo(string otherinfokey)
		{
			try
			{
				if (otherinfo[otherinfokey] != null)
					return bool.Parse((string)otherinfo[otherinfokey]);
				else
					return false;
			}
			catch (Exception e)
			{
				e.ToString();
				return false;
			}
		}
	}
}
