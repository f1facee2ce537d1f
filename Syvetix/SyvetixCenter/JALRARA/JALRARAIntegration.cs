/*
 * Reads tab-separated payroll export files, one line per employee, and copies company, employee,
 * federal and state W-2, local W-2, 941, SUTA, new hire, worksite and 1099 data into a MagDataSet.
 * Init reads the version number in args[0] and hands the rest of the arguments to the matching
 * InitVn or OriginalInit method, which sets the report flags, dates, PIN, submitter and input file
 * lists that Extract later reads. Extract must therefore run after a successful Init. Extract
 * first loads the local, 941 and worksite lookup files, then reads each data file line by line
 * through the fill helpers, then adds the special-info rows. The lookup tables live in fields
 * shared by all these methods, and one MagDataSet instance collects the output across all files.
 */
using System;
using System.Data;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using Syvetix.GSUtils;

namespace Syvetix.SyvetixCenter.JALRARA
{
    /// <summary>
    /// Turns the arguments from Init into flags and paths, and turns the data files into rows of
    /// one shared MagDataSet that Extract returns.
    /// </summary>
    public class JALRARAIntegration : Syvetix.IIntegration
    {
	#region SpecialWithholding
	/// <summary>
	/// One state withholding entry taken from an input line: state code, state ID, and wage and tax
	/// amounts parsed to decimals. It is built only so it can be matched against SpecialWithholding
	/// entries through CompareTo.
	/// </summary>
	class WithholdingData : IComparable
	{
		private string state;
		private string id;
		private decimal wages;
		private decimal tax;
		public string State { get { return state; } }
		public string Identifier { get { return id; } }
		public decimal Wages { get { return wages; } }
		public decimal Tax { get { return tax; } }
		public WithholdingData(string state, string id, string wages, string tax)
		{
			this.state = state;
			this.id = id;
			// An amount that does not parse, including an empty column, becomes 0 instead of
			// throwing, so a malformed amount never stops the import.
			if (!decimal.TryParse(wages, out this.wages))
				this.wages = 0;
			if (!decimal.TryParse(tax, out this.tax))
				this.tax = 0;
		}
		public override string ToString()
		{
			return state + ":" + id;
		}
		/// <summary>
		/// Accepts either a SpecialWithholding or a WithholdingData, so each type can be compared
		/// with the other. Equal state and ID give 0 + 17 * 0 = 0, which is the result
		/// isNotStateSpecialWithholding checks for.
		/// </summary>
		public int CompareTo(object obj)
		{
			SpecialWithholding test = obj as SpecialWithholding;
			WithholdingData test2 = obj as WithholdingData;
			if (test != null)
				return id.CompareTo(test.Identifier) + (17 * state.CompareTo(test.State));
			else if (test2 != null)
				return id.CompareTo(test2.Identifier) + (17 * state.CompareTo(test2.State));
			else
				throw new ArgumentOutOfRangeException("obj", "Argument must be of type SpecialWithholding or WithholdingData");
		}
	}
	/// <summary>
	/// Describes one state/ID pair whose wages and/or tax go into a named EmployeeStateW2 column
	/// instead of the usual annual or quarterly columns. Each flag says whether its node name is
	/// used.
	/// </summary>
	class SpecialWithholding : IComparable
	{
		private string state;
		private string id;
		private bool specialwages;
		private string wagesValueNode;
		private bool specialtax;
		private string taxValueNode;
		public string State { get { return state; } }
		public string Identifier { get { return id; } }
		public bool IsSpecialWage { get { return specialwages; } }
		public string SpecialWageNode { get { return wagesValueNode; } }
		public bool IsSpecialTax { get { return specialtax; } }
		public string SpecialTaxNode { get { return taxValueNode; } }
		public SpecialWithholding(string state, string id, bool wageisspec, string wagenode, bool taxisspec, string taxnode)
		{
			this.state = state;
			this.id = id;
			specialwages = wageisspec;
			wagesValueNode = wagenode;
			specialtax = taxisspec;
			taxValueNode = taxnode;
		}
		public override string ToString()
		{
			return state + ":" + id;
		}
		/// <summary>
		/// Uses the same rule as WithholdingData.CompareTo, so comparing a SpecialWithholding with
		/// a WithholdingData gives 0 when state and ID both match.
		/// </summary>
		public int CompareTo(object obj)
		{
			SpecialWithholding test = obj as SpecialWithholding;
			WithholdingData test2 = obj as WithholdingData;
			if (test != null)
				return id.CompareTo(test.Identifier) + (17 * state.CompareTo(test.State));
			else if (test2 != null)
				return id.CompareTo(test2.Identifier) + (17 * state.CompareTo(test2.State));
			else
				throw new ArgumentOutOfRangeException("obj", "Argument must be of type SpecialWithholding or WithholdingData");
		}
	}
	#endregion

		#region Fields
        /// <summary>
        /// Smallest number of tab-separated columns a data line must have. Shorter lines are logged
        /// and skipped in Extract. Some columns at higher indexes are read only after their own
        /// length checks.
        /// </summary>
        public static int NumberOfColumns = 94;
        /// <summary>
        /// Payroll data file paths, read one after another by Extract. Each InitVn clears the list
        /// before filling it. OriginalInit only appends to it.
        /// </summary>
        private ArrayList DataFiles;
        private ArrayList DataFiles1099;
        private ArrayList DataFilesJALRARAWorksites;
        private ArrayList DataFilesOracleWorksites;
        
        /// <summary>
        /// Layout version read from args[0]. It stays -1 when args[0] is not an integer, and in
        /// that case Extract matches the submitter by file name instead of by company ID.
        /// </summary>
        private int initVer = -1;
        private bool doNewHire;
        /// <summary>
        /// New hire period bounds. They keep these MinValue/MaxValue defaults unless new hire
        /// reporting is turned on in Init.
        /// </summary>
        private DateTime NHStart = System.DateTime.MinValue;
        private DateTime NHEnd = System.DateTime.MaxValue;
        private bool doBLS;
        private bool do941;
        private bool doSUTA;
        private bool doLocalW2;
        private bool doStateW2;
        private bool doFederalW2;
        private bool do1099s;
        /// <summary>
        /// Reporting date written to the submitter's company row. The constructor sets it to the
        /// end of the last finished quarter, and Init may overwrite it.
        /// </summary>
        private DateTime rdate = System.DateTime.MinValue;


        /// <summary>
        /// Submitter company ID. The InitVn methods strip hyphens from it so it can be compared
        /// with company IDs, which Extract strips the same way.
        /// </summary>
        private string submitter;
        private string submitterName;
        private string specialInfoPath;
        private string Company941InfoPath;
        private string pin;
        private string TCC;
        private MagDataSet mds;
        /// <summary>
        /// Locality code mapped to an ArrayList of [local code, state, municipality], filled by
        /// LoadLocalLookups.
        /// </summary>
        private Hashtable LocalMaps;
        /// <summary>
        /// "state~code" key mapped to a locality ID. After each file, Extract writes one
        /// CompanyLocalW2 row for each entry.
        /// </summary>
        private Hashtable LocalIds;
        /// <summary>
        /// Company ID mapped to its tab-split line from the 941 info file. It stays null when that
        /// file is missing, and then the Get941 helpers return their defaults.
        /// </summary>
        private Hashtable Comp941Info;
        #endregion

        public JALRARAIntegration()
		{
			DataFiles = new ArrayList();
			DataFiles1099 = new ArrayList();
			DataFilesJALRARAWorksites = new ArrayList();
			DataFilesOracleWorksites = new ArrayList();
			mds = new MagDataSet();
			// Moving to the startup folder makes Directory.GetCurrentDirectory below, and so the
			// import.log path, point at the application folder.
			Directory.SetCurrentDirectory(Application.StartupPath);
			// Sets dohash to true on these MagDataSet tables before any rows are added. The tables
			// are then filled through UpdateRow and AddandCombine during Extract.
			mds.CompanyInfoTable.dohash = true;
			mds.EmployeeInfoTable.dohash = true;
			mds.CompanyFedW2.dohash = true;
			mds.EmployeeFedW2.dohash = true;
			mds.CompanyStateW2.dohash = true;
			mds.CompanySutaTable.dohash = true;
            mds.EmployeeSutaInfo.dohash = true;

            // The old log is deleted so each import starts a fresh log. A failed delete is
            // ignored, and MakeLog is still called.
            if (File.Exists(Directory.GetCurrentDirectory() + "\\import.log"))
            {
                try
                {
                    File.Delete(Directory.GetCurrentDirectory() + "\\import.log");
                }
                catch { }
            }
            MagDataSet.MakeLog(Directory.GetCurrentDirectory() + "\\import.log");

            //find the last quarter since that is all we do here...
            int month, day, year;
            DateTime d = System.DateTime.Now;
            // Gives the last month of the previous quarter. Example: in May, (5 - 1) / 3 = 1 and 1
            // * 3 = 3, so the date is March 31. In January the result is 0, which becomes month 12
            // of the previous year.
            month = (((d.Month - 1) / 3 + 1 - 1) * 3);
            if (month == 0)
            {
                month = 12; //last quarter of previous year...
            }
            // Only quarter-end months 3, 6, 9 and 12 can occur here. Of these, March and December
            // have 31 days, and June and September have 30.
            day = 30;
            if ((month == 3) || (month == 12))
			{ day = 31; }
            year = System.DateTime.Now.Year;
            if (month == 12)
            {
                year--;
            }
            rdate = new DateTime(year, month, day);
        }
        /// <summary>
        /// Calls exactly one layout parser, chosen by args[0]. Every parser throws
        /// ArgumentException when the arguments are bad, so fields may be left partly set after a
        /// failure.
        /// </summary>
        public void Init(string[] args)
		{
			#region check argument length
			if (args == null || args.Length < 1)
			{
				throw new ArgumentException("No arguments passed to Init.");
			}
			#endregion
			#region determine version
			initVer = -1;
			// A failed parse is swallowed on purpose. A non-numeric first argument keeps initVer
			// at -1 and selects OriginalInit, which reads args[0] as a directory.
			try
			{
				initVer = int.Parse(args[0]);
			}
			catch
			{ }
			#endregion
			switch (initVer)
			{
				case -1:
					OriginalInit(args);
					break;
				case 1:
					InitV1(args);
					break;
				case 2:
					InitV2(args);
					break;
				case 3:
					InitV3(args);
					break;
				case 4:
					InitV4(args);
					break;
				case 5:
					InitV5(args);
					break;
				case 6:
					InitV6(args);
					break;
				// Any number other than 1 to 6, such as 0 or 7, is rejected here and is not
				// treated as the directory layout.
				default:
					throw new ArgumentException("Unsupported argument version detected for JALRARA Integration Init.");
			}
		}
		/// <summary>
		/// Layout 1: args[1..7] are the federal W-2, state W-2, local W-2, SUTA, 941, BLS and new
		/// hire flags. args[8] is the reporting date, args[9..10] the new hire period, args[11] the
		/// PIN, args[12..13] the submitter ID and name, args[14] the file count, and data file
		/// paths start at args[15].
		/// </summary>
		public void InitV1(string[] args)
		{
			#region check argument length
			if (args.Length < 15)
			{
				throw new ArgumentException("To few arguments passed to Init.");
			}
			#endregion
			#region get boolean values for options
			// bool.Parse accepts only "True" or "False" in any case, with surrounding whitespace.
			// Any other text, such as "1" or "yes", fails here.
			try
			{
				doFederalW2 = bool.Parse(args[1]);
				doStateW2 = bool.Parse(args[2]);
				doLocalW2 = bool.Parse(args[3]);
				doSUTA = bool.Parse(args[4]);
				do941 = bool.Parse(args[5]);
				doBLS = bool.Parse(args[6]);
				doNewHire = bool.Parse(args[7]);
			}
			catch
			{ throw new ArgumentException("Unable to parse boolean parameters."); }
			#endregion
			#region get DateTime values for reporting period
			try
			{
				rdate = DateTime.Parse(args[8]);
			}
			catch
			{ throw new ArgumentException("Unable to parse reporting date parameter."); }
			// The new hire bounds are read only when new hire reporting is on. Otherwise they keep
			// their MinValue/MaxValue defaults.
			if (doNewHire)
			{
				if (args[9] == null || args[10] == null) { throw new ArgumentException("No parameters for the reporting period were specified."); }
				try
				{
					NHStart = DateTime.Parse(args[9]);
					NHEnd = DateTime.Parse(args[10]);
				}
				catch
				{ throw new ArgumentException("Unable to parse reporting period parameters."); }
			}
			#endregion
			#region process PIN parameter for W2s
			// The PIN must trim to exactly 8 characters, all letters or digits. For example
			// "ab12CD34" passes, while "ab12-D34" and "ab12CD3" fail.
			if (doFederalW2 || doStateW2)
			{
				if (args[11] == null) { throw new ArgumentException("No parameter for the SSA PIN was specified."); }
				bool ischars = true;
				char tchar;
				string pintrim = args[11].Trim();
				for (int j = 0; j < pintrim.Length; j++)
				{
					tchar = pintrim[j];
					if (!char.IsLetterOrDigit(tchar))
					{
						ischars = false;
						break;
					}
				}

				if (((args[11].Trim().Length != 8) || (!ischars)))
				{
					throw new ArgumentException("The SSA PIN is not valid.  Must be 8 letters or digits.");
				}
				pin = args[11].Trim();
			}
			#endregion

			submitter = args[12].Trim().Replace("-", string.Empty);
			submitterName = args[13].Trim();

			int numberOfDataFiles = 0;
			try
			{
				numberOfDataFiles = int.Parse(args[14]);
			}
			catch
			{
				throw new ArgumentException("Unable to parse number of input files for Init.");
			}
			// Extra arguments after the counted files are allowed and ignored. Only too few
			// arguments raise an error.
			if (args.Length < (15 + numberOfDataFiles))
			{
				throw new ArgumentException("Too few datafiles. Parameters specify " + numberOfDataFiles + " but there are only " + (args.Length - 15) + " input files.");
			}
			DataFiles.Clear();
			for (int dfi = 15; dfi < 15 + numberOfDataFiles; dfi++)
			{
				DataFiles.Add(args[dfi]);
			}
		}
		/// <summary>
		/// Layout 2 is layout 1 with a special-info file path added at args[14]. The file count
		/// therefore moves to args[15] and the paths start at args[16].
		/// </summary>
		public void InitV2(string[] args)
		{
			#region check argument length
			if (args.Length < 16)
			{
				throw new ArgumentException("To few arguments passed to Init.");
			}
			#endregion
			#region get boolean values for options
			try
			{
				doFederalW2 = bool.Parse(args[1]);
				doStateW2 = bool.Parse(args[2]);
				doLocalW2 = bool.Parse(args[3]);
				doSUTA = bool.Parse(args[4]);
				do941 = bool.Parse(args[5]);
				doBLS = bool.Parse(args[6]);
				doNewHire = bool.Parse(args[7]);
			}
			catch
			{ throw new ArgumentException("Unable to parse boolean parameters."); }
			#endregion
			#region get DateTime values for reporting period
			try
			{
				rdate = DateTime.Parse(args[8]);
			}
			catch
			{ throw new ArgumentException("Unable to parse reporting date parameter."); }
			if (doNewHire)
			{
				if (args[9] == null || args[10] == null) { throw new ArgumentException("No parameters for the reporting period were specified."); }
				try
				{
					NHStart = DateTime.Parse(args[9]);
					NHEnd = DateTime.Parse(args[10]);
				}
				catch
				{ throw new ArgumentException("Unable to parse reporting period parameters."); }
			}
			#endregion
			#region process PIN parameter for W2s
			if (doFederalW2 || doStateW2)
			{
				if (args[11] == null) { throw new ArgumentException("No parameter for the SSA PIN was specified."); }
				bool ischars = true;
				char tchar;
				string pintrim = args[11].Trim();
				for (int j = 0; j < pintrim.Length; j++)
				{
					tchar = pintrim[j];
					if (!char.IsLetterOrDigit(tchar))
					{
						ischars = false;
						break;
					}
				}

				if (((args[11].Trim().Length != 8) || (!ischars)))
				{
					throw new ArgumentException("The SSA PIN is not valid.  Must be 8 letters or digits.");
				}
				pin = args[11].Trim();
			}
			#endregion
			submitter = args[12].Trim().Replace("-", string.Empty);
			submitterName = args[13].Trim();
			// FillSpecialInfo reads this path at the end of Extract. A missing file is skipped
			// there, not rejected here.
			specialInfoPath = args[14];
			int numberOfDataFiles = 0;
			try
			{
				numberOfDataFiles = int.Parse(args[15]);
			}
			catch
			{
				throw new ArgumentException("Unable to parse number of input files for Init.");
			}
			if (args.Length < (16 + numberOfDataFiles))
			{
				throw new ArgumentException("Too few datafiles. Parameters specify " + numberOfDataFiles + " but there are only " + (args.Length - 16) + " input files.");
			}
			DataFiles.Clear();
			for (int dfi = 16; dfi < 16 + numberOfDataFiles; dfi++)
			{
				DataFiles.Add(args[dfi]);
			}
		}
		/// <summary>
		/// Layout 3 puts the 1099 flag at args[2], which moves every later option one slot up. The
		/// PIN is at args[12] and is needed only for federal W-2s. args[16] and args[17] hold the
		/// data and 1099 file counts, and all paths start at args[18].
		/// </summary>
		public void InitV3(string[] args)
		{
			#region check argument length
			if (args.Length < 19)
			{
				throw new ArgumentException("To few arguments passed to Init.");
			}
			#endregion
			#region get boolean values for options
			try
			{
				doFederalW2 = bool.Parse(args[1]);
				do1099s = bool.Parse(args[2]);
				doStateW2 = bool.Parse(args[3]);
				doLocalW2 = bool.Parse(args[4]);
				doSUTA = bool.Parse(args[5]);
				do941 = bool.Parse(args[6]);
				doBLS = bool.Parse(args[7]);
				doNewHire = bool.Parse(args[8]);
			}
			catch
			{ throw new ArgumentException("Unable to parse boolean parameters."); }
			#endregion
			#region get DateTime values for reporting period
			try
			{
				rdate = DateTime.Parse(args[9]);
			}
			catch
			{ throw new ArgumentException("Unable to parse reporting date parameter."); }
			if (doNewHire)
			{
				if (args[10] == null || args[11] == null) { throw new ArgumentException("No parameters for the reporting period were specified."); }
				try
				{
					NHStart = DateTime.Parse(args[10]);
					NHEnd = DateTime.Parse(args[11]);
				}
				catch
				{ throw new ArgumentException("Unable to parse reporting period parameters."); }
			}
			#endregion
			#region process PIN parameter for W2s
			// From this layout on, a state-only W-2 run no longer needs a PIN. Only the federal
			// W-2 flag triggers the check.
			if (doFederalW2)
			{
				if (args[12] == null) { throw new ArgumentException("No parameter for the SSA PIN was specified."); }
				bool ischars = true;
				char tchar;
				string pintrim = args[12].Trim();
				for (int j = 0; j < pintrim.Length; j++)
				{
					tchar = pintrim[j];
					if (!char.IsLetterOrDigit(tchar))
					{
						ischars = false;
						break;
					}
				}

				if (((args[12].Trim().Length != 8) || (!ischars)))
				{
					throw new ArgumentException("The SSA PIN is not valid.  Must be 8 letters or digits.");
				}
				pin = args[12].Trim();
			}
			#endregion
			submitter = args[13].Trim().Replace("-", string.Empty);
			submitterName = args[14].Trim();
			specialInfoPath = args[15];
			int numberOfDataFiles = 0;
			try
			{
				numberOfDataFiles = int.Parse(args[16]);
			}
			catch
			{
				throw new ArgumentException("Unable to parse number of input files for Init.");
			}
			int number1099datafiles = 0;
			try
			{
				number1099datafiles = int.Parse(args[17]);
			}
			catch
			{
				throw new ArgumentException("Unable to parse number of 1099 input files for Init.");
			}
			// Both groups of paths must fit. With 2 data files and 1 1099 file, args must hold at
			// least 18 + 3 = 21 entries.
			if (args.Length < (18 + numberOfDataFiles + number1099datafiles))
			{
				throw new ArgumentException("Too few datafiles. Parameters specify " + (numberOfDataFiles + number1099datafiles) + " but there are only " + (args.Length - 18) + " input files.");
			}
			DataFiles.Clear();
			// Data paths fill slots 18 up to 18 + count. The 1099 paths follow straight after
			// them, so with 2 data files the 1099 paths start at args[20].
			for (int i = 18; i < 18 + numberOfDataFiles; i++)
				DataFiles.Add(args[i]);
			DataFiles1099.Clear();
			for (int i = 18 + numberOfDataFiles; i < 18 + numberOfDataFiles + number1099datafiles; i++)
				DataFiles1099.Add(args[i]);
		}
		/// <summary>
		/// Layout 4 adds the JALRARA and Oracle worksite file counts at args[18] and args[19]. Paths
		/// start at args[20] in this order: data, 1099, JALRARA worksite, Oracle worksite.
		/// </summary>
		public void InitV4(string[] args)
		{
			#region check argument length
			if (args.Length < 21)
			{
				throw new ArgumentException("To few arguments passed to Init.");
			}
			#endregion
			#region get boolean values for options
			try
			{
				doFederalW2 = bool.Parse(args[1]);
				do1099s = bool.Parse(args[2]);
				doStateW2 = bool.Parse(args[3]);
				doLocalW2 = bool.Parse(args[4]);
				doSUTA = bool.Parse(args[5]);
				do941 = bool.Parse(args[6]);
				doBLS = bool.Parse(args[7]);
				doNewHire = bool.Parse(args[8]);
			}
			catch
			{ throw new ArgumentException("Unable to parse boolean parameters."); }
			#endregion
			#region get DateTime values for reporting period
			try
			{
				rdate = DateTime.Parse(args[9]);
			}
			catch
			{ throw new ArgumentException("Unable to parse reporting date parameter."); }

			// BLS worksite handling in Extract sits inside the SUTA employee branch, so BLS output
			// needs SUTA processing turned on as well.
			if (doBLS)
				doSUTA = true;

			if (doNewHire)
			{
				if (args[10] == null || args[11] == null) { throw new ArgumentException("No parameters for the reporting period were specified."); }
				try
				{
					NHStart = DateTime.Parse(args[10]);
					NHEnd = DateTime.Parse(args[11]);
				}
				catch
				{ throw new ArgumentException("Unable to parse reporting period parameters."); }
			}
			#endregion
			#region process PIN parameter for W2s
			if (doFederalW2)
			{
				if (args[12] == null) { throw new ArgumentException("No parameter for the SSA PIN was specified."); }
				bool ischars = true;
				char tchar;
				string pintrim = args[12].Trim();
				for (int j = 0; j < pintrim.Length; j++)
				{
					tchar = pintrim[j];
					if (!char.IsLetterOrDigit(tchar))
					{
						ischars = false;
						break;
					}
				}

				if (((args[12].Trim().Length != 8) || (!ischars)))
				{
					throw new ArgumentException("The SSA PIN is not valid.  Must be 8 letters or digits.");
				}
				pin = args[12].Trim();
			}
			#endregion
			submitter = args[13].Trim().Replace("-", string.Empty);
			submitterName = args[14].Trim();
			specialInfoPath = args[15];
			int numberOfDataFiles = 0;
			try
			{
				numberOfDataFiles = int.Parse(args[16]);
			}
			catch
			{
				throw new ArgumentException("Unable to parse number of input files for Init.");
			}
			int number1099datafiles = 0;
			try
			{
				number1099datafiles = int.Parse(args[17]);
			}
			catch
			{
				throw new ArgumentException("Unable to parse number of 1099 input files for Init.");
			}
			int numberTKOdatafiles = 0;
			try
			{
				numberTKOdatafiles = int.Parse(args[18]);
			}
			catch
			{
				throw new ArgumentException("Unable to parse number of JALRARA worksite data files for Init.");
			}
			int numberOracledatafiles = 0;
			try
			{
				numberOracledatafiles = int.Parse(args[19]);
			}
			catch
			{
				throw new ArgumentException("Unable to parse number of Oracle worksite data files for Init.");
			}
			if (args.Length < (20 + numberOfDataFiles + number1099datafiles + numberTKOdatafiles + numberOracledatafiles))
			{
				throw new ArgumentException("Too few datafiles. Parameters specify " + (numberOfDataFiles + number1099datafiles + numberOracledatafiles + numberTKOdatafiles)+ " but there are only " + (args.Length - 20) + " input files.");
			}
			// Each group of paths begins where the one before it ended. With 2 data files, 1 1099
			// file, 1 JALRARA file and 0 Oracle files, the slots are 20-21, 22, 23, and none.
			int firstSlot = 20, lastSlot = firstSlot + numberOfDataFiles;
			DataFiles.Clear();
			for (int i = firstSlot; i < lastSlot; i++)
				DataFiles.Add(args[i]);
			firstSlot = lastSlot; lastSlot += number1099datafiles;
			DataFiles1099.Clear();
			for (int i = firstSlot; i < lastSlot; i++)
				DataFiles1099.Add(args[i]);
			firstSlot = lastSlot; lastSlot += numberTKOdatafiles;
			DataFilesJALRARAWorksites.Clear();
			for (int i = firstSlot; i < lastSlot; i++)
				DataFilesJALRARAWorksites.Add(args[i]);
			firstSlot = lastSlot; lastSlot += numberOracledatafiles;
			DataFilesOracleWorksites.Clear();
			for (int i = firstSlot; i < lastSlot; i++)
				DataFilesOracleWorksites.Add(args[i]);
		}
		/// <summary>
		/// Layout 5 is layout 4 with a 941 company info file path added at args[16]. The four file
		/// counts move to args[17..20], and the paths start at args[21] in the same group order.
		/// </summary>
		public void InitV5(string[] args)
		{
			#region check argument length
			if (args.Length < 22)
			{
				throw new ArgumentException("To few arguments passed to Init.");
			}
			#endregion
			#region get boolean values for options
			try
			{
				doFederalW2 = bool.Parse(args[1]);
				do1099s = bool.Parse(args[2]);
				doStateW2 = bool.Parse(args[3]);
				doLocalW2 = bool.Parse(args[4]);
				doSUTA = bool.Parse(args[5]);
				do941 = bool.Parse(args[6]);
				doBLS = bool.Parse(args[7]);
				doNewHire = bool.Parse(args[8]);
			}
			catch
			{ throw new ArgumentException("Unable to parse boolean parameters."); }
			#endregion
			#region get DateTime values for reporting period
			try
			{
				rdate = DateTime.Parse(args[9]);
			}
			catch
			{ throw new ArgumentException("Unable to parse reporting date parameter."); }

			if (doBLS)
				doSUTA = true;

			if (doNewHire)
			{
				if (args[10] == null || args[11] == null) { throw new ArgumentException("No parameters for the reporting period were specified."); }
				try
				{
					NHStart = DateTime.Parse(args[10]);
					NHEnd = DateTime.Parse(args[11]);
				}
				catch
				{ throw new ArgumentException("Unable to parse reporting period parameters."); }
			}
			#endregion
			#region process PIN parameter for W2s
			if (doFederalW2)
			{
				if (args[12] == null) { throw new ArgumentException("No parameter for the SSA PIN was specified."); }
				bool ischars = true;
				char tchar;
				string pintrim = args[12].Trim();
				for (int j = 0; j < pintrim.Length; j++)
				{
					tchar = pintrim[j];
					if (!char.IsLetterOrDigit(tchar))
					{
						ischars = false;
						break;
					}
				}

				if (((args[12].Trim().Length != 8) || (!ischars)))
				{
					throw new ArgumentException("The SSA PIN is not valid.  Must be 8 letters or digits.");
				}
				pin = args[12].Trim();
			}
			#endregion
			submitter = args[13].Trim().Replace("-", string.Empty);
			submitterName = args[14].Trim();
			specialInfoPath = args[15];
			// Load941InfoHash reads this path at the start of Extract. A missing file is only
			// logged there, and the 941 extras then take default values.
			Company941InfoPath = args[16];
			int numberOfDataFiles = 0;
			try
			{
				numberOfDataFiles = int.Parse(args[17]);
			}
			catch
			{
				throw new ArgumentException("Unable to parse number of input files for Init.");
			}
			int number1099datafiles = 0;
			try
			{
				number1099datafiles = int.Parse(args[18]);
			}
			catch
			{
				throw new ArgumentException("Unable to parse number of 1099 input files for Init.");
			}
			int numberTKOdatafiles = 0;
			try
			{
				numberTKOdatafiles = int.Parse(args[19]);
			}
			catch
			{
				throw new ArgumentException("Unable to parse number of JALRARA worksite data files for Init.");
			}
			int numberOracledatafiles = 0;
			try
			{
				numberOracledatafiles = int.Parse(args[20]);
			}
			catch
			{
				throw new ArgumentException("Unable to parse number of Oracle worksite data files for Init.");
			}
			// The four counts are added together, so the arguments need 21 + their sum entries.
			// The error message prints the same total.
			if (args.Length < (21 + numberOfDataFiles + number1099datafiles + numberTKOdatafiles + numberOracledatafiles))
			{
				throw new ArgumentException("Too few datafiles. Parameters specify " + (numberOfDataFiles + number1099datafiles + numberOracledatafiles + numberTKOdatafiles) + " but there are only " + (args.Length - 21) + " input files.");
			}
			int firstSlot = 21, lastSlot = firstSlot + numberOfDataFiles;
			DataFiles.Clear();
			for (int i = firstSlot; i < lastSlot; i++)
				DataFiles.Add(args[i]);
			firstSlot = lastSlot; lastSlot += number1099datafiles;
			DataFiles1099.Clear();
			for (int i = firstSlot; i < lastSlot; i++)
				DataFiles1099.Add(args[i]);
			firstSlot = lastSlot; lastSlot += numberTKOdatafiles;
			DataFilesJALRARAWorksites.Clear();
			for (int i = firstSlot; i < lastSlot; i++)
				DataFilesJALRARAWorksites.Add(args[i]);
			firstSlot = lastSlot; lastSlot += numberOracledatafiles;
			DataFilesOracleWorksites.Clear();
			for (int i = firstSlot; i < lastSlot; i++)
				DataFilesOracleWorksites.Add(args[i]);
		}
		/// <summary>
		/// Layout 6 is layout 5 with a transmitter control code added at args[17]. The counts move
		/// to args[18..21], and the paths start at args[22].
		/// </summary>
		public void InitV6(string[] args)
		{
			#region check argument length
			if (args.Length < 23)
			{
				throw new ArgumentException("To few arguments passed to Init.");
			}
			#endregion
			#region get boolean values for options
			try
			{
				doFederalW2 = bool.Parse(args[1]);
				do1099s = bool.Parse(args[2]);
				doStateW2 = bool.Parse(args[3]);
				doLocalW2 = bool.Parse(args[4]);
				doSUTA = bool.Parse(args[5]);
				do941 = bool.Parse(args[6]);
				doBLS = bool.Parse(args[7]);
				doNewHire = bool.Parse(args[8]);
			}
			catch
			{ throw new ArgumentException("Unable to parse boolean parameters."); }
			#endregion
			#region get DateTime values for reporting period
			try
			{
				rdate = DateTime.Parse(args[9]);
			}
			catch
			{ throw new ArgumentException("Unable to parse reporting date parameter."); }

			if (doBLS)
				doSUTA = true;

			if (doNewHire)
			{
				if (args[10] == null || args[11] == null) { throw new ArgumentException("No parameters for the reporting period were specified."); }
				try
				{
					NHStart = DateTime.Parse(args[10]);
					NHEnd = DateTime.Parse(args[11]);
				}
				catch
				{ throw new ArgumentException("Unable to parse reporting period parameters."); }
			}
			#endregion
			#region process PIN parameter for W2s
			if (doFederalW2)
			{
				if (args[12] == null) { throw new ArgumentException("No parameter for the SSA PIN was specified."); }
				bool ischars = true;
				char tchar;
				string pintrim = args[12].Trim();
				for (int j = 0; j < pintrim.Length; j++)
				{
					tchar = pintrim[j];
					if (!char.IsLetterOrDigit(tchar))
					{
						ischars = false;
						break;
					}
				}

				if (((args[12].Trim().Length != 8) || (!ischars)))
				{
					throw new ArgumentException("The SSA PIN is not valid.  Must be 8 letters or digits.");
				}
				pin = args[12].Trim();
			}
			#endregion
			submitter = args[13].Trim().Replace("-", string.Empty);
			submitterName = args[14].Trim();
			specialInfoPath = args[15];
			Company941InfoPath = args[16];
			// Copied as given. Extract writes it to the Company1099Info row made for the submitter
			// when 1099s are on.
			TCC = args[17];
			int numberOfDataFiles = 0;
			try
			{
				numberOfDataFiles = int.Parse(args[18]);
			}
			catch
			{
				throw new ArgumentException("Unable to parse number of input files for Init.");
			}
			int number1099datafiles = 0;
			try
			{
				number1099datafiles = int.Parse(args[19]);
			}
			catch
			{
				throw new ArgumentException("Unable to parse number of 1099 input files for Init.");
			}
			int numberTKOdatafiles = 0;
			try
			{
				numberTKOdatafiles = int.Parse(args[20]);
			}
			catch
			{
				throw new ArgumentException("Unable to parse number of JALRARA worksite data files for Init.");
			}
			int numberOracledatafiles = 0;
			try
			{
				numberOracledatafiles = int.Parse(args[21]);
			}
			catch
			{
				throw new ArgumentException("Unable to parse number of Oracle worksite data files for Init.");
			}
			if (args.Length < (22 + numberOfDataFiles + number1099datafiles + numberTKOdatafiles + numberOracledatafiles))
			{
				throw new ArgumentException("Too few datafiles. Parameters specify " + (numberOfDataFiles + number1099datafiles + numberOracledatafiles + numberTKOdatafiles) + " but there are only " + (args.Length - 22) + " input files.");
			}
			int firstSlot = 22, lastSlot = firstSlot + numberOfDataFiles;
			DataFiles.Clear();
			for (int i = firstSlot; i < lastSlot; i++)
				DataFiles.Add(args[i]);
			firstSlot = lastSlot; lastSlot += number1099datafiles;
			DataFiles1099.Clear();
			for (int i = firstSlot; i < lastSlot; i++)
				DataFiles1099.Add(args[i]);
			firstSlot = lastSlot; lastSlot += numberTKOdatafiles;
			DataFilesJALRARAWorksites.Clear();
			for (int i = firstSlot; i < lastSlot; i++)
				DataFilesJALRARAWorksites.Add(args[i]);
			firstSlot = lastSlot; lastSlot += numberOracledatafiles;
			DataFilesOracleWorksites.Clear();
			for (int i = firstSlot; i < lastSlot; i++)
				DataFilesOracleWorksites.Add(args[i]);
		}
		/// <summary>
		/// Layout with no version number: args[0] is a folder whose *.txt files all become data
		/// files. args[1..4] are the federal W-2, state W-2, SUTA and new hire flags. args[5..6]
		/// hold the quarter and year, args[7] the PIN, args[8..9] the new hire period, and args[10]
		/// the submitter.
		/// </summary>
		public void OriginalInit(string[] args)
		{
			if (args.Length < 11)
			{
				throw new ArgumentException("To few arguments passed to Init.");
			}
			if (!Directory.Exists(args[0]))
			{
				throw new ArgumentException("Unable to import data from the following directory:  " + args[0] + ".  The directory does not exist.");
			}
			string[] files = Directory.GetFiles(args[0], "*.txt");
			if (files == null || files.Length == 0)
			{
				throw new ArgumentException("Unable to import data from the following directory: " + args[0] + ".  No files (*.txt) exist which can be imported.");
			}
			// Files are appended, not cleared first. Directory.GetFiles returns the folder's .txt
			// files in no guaranteed order.
			foreach (string str in files)
			{
				this.DataFiles.Add(str);
			}
			try
			{
				doFederalW2 = bool.Parse(args[1]);
				doStateW2 = bool.Parse(args[2]);
				doSUTA = bool.Parse(args[3]);
				doNewHire = bool.Parse(args[4]);
			}
			catch
			{ throw new ArgumentException("Unable to parse boolean parameters."); }
			// The quarter and year are read only when a W-2 or SUTA report is on. Otherwise rdate
			// keeps the last-quarter default from the constructor.
			if (doFederalW2 || doStateW2 || doSUTA)
			{
				int q;
				int y;
				string qstrt;
				try
				{
					q = int.Parse(args[5]);
					y = int.Parse(args[6]);
					qstrt = null;
					// The quarter maps to its last day. For example q = 3 builds "09/30/" + y,
					// which DateTime.Parse then reads in the current culture. A quarter outside 1
					// to 4 leaves qstrt null.
					switch (q)
					{
						case 1: qstrt = "03/31/"; break;
						case 2: qstrt = "06/30/"; break;
						case 3: qstrt = "09/30/"; break;
						case 4: qstrt = "12/31/"; break;
					}
					if (qstrt == null)
					{
						throw new ArgumentException("The quarter specified for the reporting date is invalid.");
					}
					rdate = DateTime.Parse(qstrt + y);
				}
				catch
				{ throw new ArgumentException("Unable to parse reporting date parameters."); }
			}
			if (doFederalW2 || doStateW2)
			{
				if (args[7] == null) { throw new ArgumentException("No parameter for the SSA PIN was specified."); }
				bool ischars = true;
				char tchar;
				string pintrim = args[7].Trim();
				for (int j = 0; j < pintrim.Length; j++)
				{
					tchar = pintrim[j];
					if (!char.IsLetterOrDigit(tchar))
					{
						ischars = false;
						break;
					}
				}

				if (((args[7].Trim().Length != 8) || (!ischars)))
				{
					throw new ArgumentException("The SSA PIN is not valid.  Must be 8 letters or digits.");
				}
				pin = args[7].Trim();
			}
			if (doNewHire)
			{
				if (args[8] == null || args[9] == null) { throw new ArgumentException("No parameters for the New Hire reporting period were specified."); }
				try
				{
					NHStart = DateTime.Parse(args[8]);
					NHEnd = DateTime.Parse(args[9]);
				}
				catch
				{ throw new ArgumentException("Unable to parse New Hire reporting period parameters."); }
			}
			// Unlike the numbered layouts, the submitter is kept as given, without trimming or
			// hyphen removal. With initVer -1, Extract matches it against the end of the data file
			// name.
			submitter = args[10];
		}
		/// <summary>
		/// Builds the data set in three stages: load the lookups, read every data file line by
		/// line, then add the special-info rows. The bars and label may be null. The total bar
		/// advances once per file, and the current bar follows the read position within a file.
		/// </summary>
		public MagDataSet Extract(System.Windows.Forms.ProgressBar curbar, System.Windows.Forms.ProgressBar totbar, System.Windows.Forms.Label curlab)
		{
			if (totbar != null)
			{
				totbar.Maximum = DataFiles.Count;
			}
			setProgressBarValue(0, totbar);
			DataRow row = null;
			// The lookups must be loaded before the file loop, because the fill helpers and the
			// 941 getters read LocalMaps, LocalIds and Comp941Info on every line.
			LoadLocalLookups();
			Load941InfoHash();
			// Worksite tables for both worksite file groups are built once here and then reused
			// for every BLS line. Which one a line uses depends on its data file's extension.
			Hashtable oracleData = GalnedorWorksite.collectWorksiteData(DataFilesOracleWorksites, "Oracle");
			Hashtable jalraraData = GalnedorWorksite.collectWorksiteData(DataFilesJALRARAWorksites, "JALRARA");
			// Makes sure the Company1099Info row and the 1099 file processing happen at most once
			// per Extract call, even when several files match the submitter.
			bool is1099Info = false;
			foreach (string df in DataFiles)
			{
				setLabelText("Importing company: " + Path.GetFileName(df), curlab);
				// With every report flag off, the file is not opened and the total bar is not
				// advanced for it.
				if (doFederalW2 || doStateW2 || doSUTA || doNewHire || do941 || doBLS || do1099s || doLocalW2)
				{
					using (StreamReader sr = new StreamReader(df))
					{
						if (curbar != null)
						{
							curbar.Maximum = (int)sr.BaseStream.Length;
						}
						setProgressBarValue(0, curbar);

						string line = null;
						string[] split = null;
						string cid = string.Empty;
						string cname = string.Empty;
						int lineNum = 0;
						while ((line = sr.ReadLine()) != null)
						{
							lineNum++;
							setProgressBarValue((int)sr.BaseStream.Position, curbar);
							if (line.Trim() == string.Empty) { continue; }
							// All double quotes are removed before the line is split on tabs, so
							// quoted fields come through as plain text.
							string testsplit = line.Replace("\"", string.Empty);
							split = testsplit.Split('\t');
							if (split.Length < NumberOfColumns)
							{
								MagDataSet.WriteIfLogging(string.Format("The following line from {0} does not contain all the necessary columns.\r\n{1}\r\n", df, line));
								continue;
							}
							// Company and employee IDs lose their hyphens. The employee ID is also
							// left-padded to 9 characters, so "12-345" becomes "000012345".
							cid = split[0].Trim().Replace("-", string.Empty);
							cname = split[1].Trim();
							string empid = split[7].Trim().Replace("-", string.Empty).PadLeft(9, '0');
							if (cid == string.Empty)
							{
								MagDataSet.WriteIfLogging(string.Format("The following line from {0} does not contain a CompanyID.\r\n{1}\r\n", df, line));
								continue;
							}
							// The emptiness test uses the unpadded value, because PadLeft would
							// turn an empty ID into "000000000".
							if (split[7].Trim().Replace("-", string.Empty) == string.Empty)
							{
								MagDataSet.WriteIfLogging(string.Format("The following line from {0} does not contain an EmployeeID.\r\n{1}\r\n", df, line));
								continue;
							}
							row = mds.CompanyInfoTable.NewRow();
							row["CompanyID"] = cid;
							row["EIN"] = cid;
							row["CompanyName"] = cleanCompanyName(split[1].Trim());
							row["cAddress1"] = split[2].Trim();
							row["cAddress2"] = split[3].Trim();
							row["cCity"] = split[4].Trim();
							row["cState"] = split[5].Trim();
							string czip = split[6].Trim();
							// "1234-56" gives a zip of "01234" and an extension of "0056". Without
							// a hyphen, no extension is written.
							string[] czsplit = czip.Split('-');
							row["cZip"] = czsplit[0].PadLeft(5, '0');
							if (czsplit.Length > 1)
							{
								row["cZipExtension"] = czsplit[1].PadLeft(4, '0');
							}
							// In the folder layout the submitter is the only file or the file
							// whose name ends with the submitter text, compared without case. In
							// numbered layouts it is the line whose company ID equals the
							// submitter ID.
							bool issubmitter = false;
							if (initVer == -1)
							{//just single employer
								if ((DataFiles.Count == 1) || df.ToUpper().Trim().EndsWith(submitter.ToUpper().Trim()))
								{
									issubmitter = true;
								}
							}
							else
							{
								if (submitter == cid)
									issubmitter = true;
							}
							if (issubmitter)
							{
								row["IsSubmitter"] = "1";
								row["ReportingDate"] = rdate.ToString();
								row["CreationDate"] = System.DateTime.Now.ToString();
								// Contact details come from columns 90 to 92, which every accepted
								// line has because lines need at least 94 columns.
								row["ContactName"] = split[90].ToString();
								row["ContactPhone"] = split[91].ToString();
								row["ContactEmail"] = split[92].ToString();
								// Overwrites the company name from column 1 with the submitter
								// name from Init, cleaned the same way.
								row["CompanyName"] = cleanCompanyName(submitterName);
							}
							mds.CompanyInfoTable.UpdateRow(row);

							if (doNewHire)
							{
								row = mds.CompanyNewHire.NewRow();
								row["CompanyID"] = cid;
								row["StartDate"] = NHStart.ToString("MM/dd/yyyy");
								row["EndDate"] = NHEnd.ToString("MM/dd/yyyy");
								mds.CompanyNewHire.UpdateRow(row);
							}

							if (doFederalW2)
							{
								if (issubmitter)
								{
									row = mds.CompanyFedW2.NewRow();
									row["CompanyID"] = cid;
									// pin is set only when Init's PIN check ran. Layouts 1, 2 and
									// the folder layout run it for federal or state W-2s, and
									// layouts 3 to 6 run it for federal W-2s only.
									row["MMREFPin"] = pin.Trim();
									mds.CompanyFedW2.UpdateRow(row);
								}
							}
							#region fill the employee table... always do this.
							row = mds.EmployeeInfoTable.NewRow();
							row["CompanyID"] = cid;
							row["EmployeeID"] = empid;
							row["SSN"] = empid;
							row["LastName"] = split[8].Trim();
							row["FirstName"] = split[9].Trim();
							row["MiddleName"] = split[10].Trim();
							row["eAddress1"] = split[11].Trim();
							row["eAddress2"] = split[12].Trim();
							row["eCity"] = split[13].Trim();
							row["eState"] = split[14].Trim();
							string ezip = split[15].Trim();
							string[] ezsplit = ezip.Split('-');
							row["eZip"] = ezsplit[0].PadLeft(5, '0');
							if (ezsplit.Length > 1)
							{
								row["eZipExtension"] = ezsplit[1].PadLeft(4, '0');
							}
							row["HireDate"] = split[89].Trim();
							row["BirthDate"] = split[88].Trim();
							row["Gender"] = split[87].Trim();
							row["StateEmployed"] = split[30].Trim();
							// Exemptions are read only from lines with at least 109 columns. When
							// column 53 holds MD or RI, column 108 is used instead of 107.
							if (split.Length >= 109)
							{
								if (split[53].Trim() == "MD" || split[53].Trim() == "RI")
								{
									row["NumberOfExemptions"] = split[108].Trim();
								}
								else
								{
									row["NumberOfExemptions"] = split[107].Trim();
								}
							}
							mds.EmployeeInfoTable.UpdateRow(row);
							#endregion
							if (do941)
							{
								row = mds.Company941.NewRow();
								row["CompanyID"] = cid;
								// Looks for a 941 row already held for this company. If none is
								// found the new row is added, otherwise the first match is reused,
								// so the totals below grow with each line of that company.
								DataRow[] rows = mds.Company941.GetUpdateRows(row);
								if (rows.Length == 0)
								{
									mds.Company941.AddRow(row);
								}
								else
								{
									row = rows[0];
								}
								row["CompanyID"] = cid;
								row["DepositStateCode"] = split[5];
								// Adds one per line, so a company with 3 lines ends with "3". The
								// other totals add that line's column to the stored value, with
								// "0" used when nothing is stored yet.
								row["Total941Employees"] = addStringValues("1", row["Total941Employees"] != DBNull.Value ? (string)row["Total941Employees"] : "0");
								row["Total941Wages"] = addStringValues(split[24], row["Total941Wages"] != DBNull.Value ? (string)row["Total941Wages"] : "0");
								row["Total941IncomeTaxWithheld"] = addStringValues(split[25], row["Total941IncomeTaxWithheld"] != DBNull.Value ? (string)row["Total941IncomeTaxWithheld"] : "0");
								row["TaxableSocialSecurityWages"] = addStringValues(split[26], row["TaxableSocialSecurityWages"] != DBNull.Value ? (string)row["TaxableSocialSecurityWages"] : "0");
								row["TaxableMedicareWagesTips"] = addStringValues(split[28], row["TaxableMedicareWagesTips"] != DBNull.Value ? (string)row["TaxableMedicareWagesTips"] : "0");
								// These values come from the 941 info file for the company, not
								// from the line. They are set again from the same lookup on every
								// line, so the last write equals the first.
								row["TaxableSocialSecurityTips"] = Get941SSTips(cid);
								row["AdvancedEICPayments"] = Get941EICPayements(cid);
								row["MonthlyDepositorIndicator"] = Get941MonthlyDepositorIndicator(cid);
								// Always the opposite of the monthly flag, so a company with no
								// 941 info counts as semiweekly.
								row["SemiweeklyDepositorIndicator"] = !Get941MonthlyDepositorIndicator(cid);
								row["Total941Deposits"] = Get941Deposits(cid).ToString();
							}
							if (doFederalW2 || doStateW2)
							{
								row = mds.EmployeeFedW2.NewRow();
								row["EmployeeID"] = empid;
								row["CompanyID"] = cid;
								// Any non-empty text in the indicator columns, even "N" or "0",
								// counts as "True".
								row["StatutoryEmployeeIndicator"] = (split[16].Trim() != string.Empty ? "True" : "False");
								row["RetirementPlanIndicator"] = (split[17].Trim() != string.Empty ? "True" : "False");
								row["ThirdPartySickPayIndicator"] = (split[18].Trim() != string.Empty ? "True" : "False");
								row["SocialSecurityTips"] = formatNumberString(split[19].Trim());
								row["AllocatedTips"] = formatNumberString(split[20].Trim());
								row["AdvancedEarnedIncomeCredit"] = formatNumberString(split[21].Trim());
								row["DependentCareBenefits"] = formatNumberString(split[22].Trim());
								row["NonQualifiedPlan457"] = formatNumberString(split[23].Trim());
								row["FederalWages"] = formatNumberString(split[43].Trim());
								row["FederalTaxWithheld"] = formatNumberString(split[44].Trim());
								row["SocialSecurityWages"] = formatNumberString(split[45].Trim());
								row["SocialSecurityTaxWithheld"] = formatNumberString(split[46].Trim());
								row["MedicareWages"] = formatNumberString(split[47].Trim());
								row["MedicareTaxWithheld"] = formatNumberString(split[48].Trim());
								//fill 12
								for (int i = 63; i < 70; i += 2)
								{
									string ltr = split[i].Trim().ToUpper();
									if (ltr == string.Empty) continue;
									string col = "Box12" + ltr;
									if (mds.EmployeeFedW2.Columns.Contains(col))
									{
										row[col] = formatNumberString(split[i + 1].Trim());
									}
									else
									{
										MagDataSet.WriteIfLogging("No column in the MDS for " + col + ".");
									}
								}
								//fill 14
								int k = 1;
								// Box 14 cells are at columns 73, 76 and 79. A cell "UNION 42.00"
								// gives the label "UNION" and the amount "42.00" (first and last
								// space-separated parts). k grows only when a pair is stored, so
								// stored entries fill Box14Label1, 2, 3 in order.
								for (int i = 73; i < 80; i += 3)
								{
									if (split[i].Trim() == string.Empty) continue;
									string[] lwa = split[i].Split(' ');
									if (lwa.Length == 1)
									{
										MagDataSet.WriteIfLogging("A Box 14 Label and Amount could not be found for EIN: " + empid + ", SSN: " + empid + ".");
									}
									else if (mds.EmployeeFedW2.Columns.Contains("Box14Label" + k) && mds.EmployeeFedW2.Columns.Contains("Box14Amount" + k))
									{
										row["Box14Label" + k] = lwa[0].Trim();
										row["Box14Amount" + k] = formatNumberString(lwa[lwa.Length - 1].Trim());
										k++;
									}
									else
									{
										MagDataSet.WriteIfLogging("No column in the MDS for Box 14 Label and Amount " + k + ".");
									}
								}
								mds.EmployeeFedW2.AddandCombine(row);
							}
							if (doStateW2 || doSUTA)
							{
								// Columns 49 and 53 each start a state block of state, ID, annual
								// wages and annual tax.
								fillYTDStateWages(split, cid, empid, 49);
								fillYTDStateWages(split, cid, empid, 53);
								// Quarterly amounts need the wider layout. With 102 or more
								// columns they are read for 49 and 53 from columns 98/99 and
								// 100/101. Otherwise the state in column 30 is used with amounts
								// from columns 32/33.
								if (split.Length < 102)
								{
									//no quarterly wages exist...
									fillQTDStateWages(split, cid, empid, 30);
								}
								else
								{
									fillQTDStateWages(split, cid, empid, 49);
									fillQTDStateWages(split, cid, empid, 53);
								}
							}
							if (doLocalW2)
							{
								// Two local blocks of code, wages and tax, at columns 57 to 59 and
								// 60 to 62.
								fillYTDLocalW2(split, cid, empid, 57);
								fillYTDLocalW2(split, cid, empid, 60);
							}
							if (doSUTA || doNewHire)
							{
								string csi = split[30].Trim();
								if (csi != string.Empty)
								{
									row = mds.CompanySutaTable.NewRow();
									row["CompanyID"] = cid;
									row["State"] = csi;
									row["StateSutaID"] = split[31].Trim();
									decimal rate = 0;
									try
									{
										// Column 93 holds a percent. "3.5" becomes 0.035, and a
										// value that cannot be parsed leaves the rate at 0.
										rate = decimal.Parse(split[93].Trim());
									}
									catch
									{ }
									rate /= 100;
									row["SutaTaxRate"] = rate;
									mds.CompanySutaTable.UpdateRow(row);
									if (doSUTA)
									{
										row = mds.EmployeeSutaInfo.NewRow();
										row["CompanyID"] = cid;
										row["EmployeeID"] = empid;
										row["State"] = csi;
										double qwages = 0d;
										double qtwages = 0d;
										// An empty or non-numeric value counts as 0. Excess wages
										// are SUTA wages minus taxable wages, so 1000 and 800 give
										// 200.
										try { if(split[38].Trim().Length >0)qwages = double.Parse(split[38].Trim()); else qwages = 0d; }
										catch { qwages = 0d; }
										try { if(split[39].Trim().Length >0)qtwages = double.Parse(split[39].Trim()); else qtwages = 0d; }
										catch { qtwages = 0d; }
										row["QuarterlySutaWages"] = qwages.ToString();
										row["QuarterlyTaxableWages"] = qtwages.ToString();
										row["QuarterlySutaExcessWages"] = qwages - qtwages;
										row["AnnualSutaWages"] = formatNumberString(split[40].Trim());
										row["AnnualTaxableWages"] = formatNumberString(split[41].Trim());
										row["WeeksWorked"] = formatNumberString(split[42].Trim());
										// Hours come from column 97, which only lines with at
										// least 98 columns have.
										if (split.Length >= 98)
										{
											row["HoursWorked"] = formatNumberString(split[97].Trim());
										}
										// Columns 84 to 86 hold the worked-on-the-12th answers for
										// the quarter's three months.
										row["WorkedOn12th1"] = determineWorkedOn12th(split[84]);
										row["WorkedOn12th2"] = determineWorkedOn12th(split[85]);
										row["WorkedOn12th3"] = determineWorkedOn12th(split[86]);
										if (doBLS)
										{
											Hashtable data;
											// Worksite IDs are in column 94, which exists only on
											// lines longer than 94 columns. Files with the .orc
											// extension are looked up in the Oracle worksite data,
											// and all others in the JALRARA data.
											if (split.Length > 94)
											{
												string extn = Path.GetExtension(df);
												string fp;
												if (extn.ToLower() == ".orc")
												{
													data = oracleData;
													fp = "Oracle";
												}
												else
												{
													data = jalraraData;
													fp = "JALRARA";
												}
												// A missing ID returns null from the Hashtable, and
												// the cast lets that null through to the check
												// below.
												Worksite w = (Worksite)data[split[94]];
												if (w != null)
												{
													GalnedorWorksite.addWorksiteToCompany(mds, w, cid);
													// The worksite ID is tagged with its source, because
													// the same ID can appear in both the Oracle and the
													// JALRARA worksite data.
													row["SutaWorksiteID"] = split[94] + " " + fp;
												}
												else
												{
													Logger.WriteToLog("No Worksite information found for " + (extn.ToLower() == ".orc" ? "Oracle" : "JALRARA") + " worksite with ID:" + split[94] + " for Employee:" + empid + " in data file:" + df);
												}
											}
											else
											{
												Logger.WriteToLog("Warning: User selected BLS report, but line " + lineNum + " in " + df + " does not contain extended data for worksite information.");
											}
										}

										mds.EmployeeSutaInfo.AddandCombine(row);
									}
								}
							}
						}//looping through all the lines in a company file
						#region fill things after all lines in the file are read
						// Runs once per file, after its lines, and uses cid from the last line
						// read. Every entry in LocalIds is written for that company.
						if (doLocalW2)
						{
							foreach (string key in LocalIds.Keys)
							{
								row = mds.CompanyLocalW2.NewRow();
								string localw2id = (string)LocalIds[key];
								string[] keysplit = key.Split("~".ToCharArray());
								row["CompanyID"] = cid;
								row["State"] = keysplit[0];
								row["LocalCode"] = keysplit[1];
								row["MunicipalityCode"] = string.Empty;
								row["LocalW2ID"] = localw2id;
								mds.CompanyLocalW2.AddandCombine(row);
							}
						}
						if (do1099s)
						{
							// Only when the last line's company ID and name equal the submitter ID
							// and name from Init. The name must match exactly, after column 1 was
							// trimmed.
							if ((submitter == cid) && (submitterName == cname) && (!is1099Info))
							{
								row = mds.Company1099Info.NewRow();
								row["CompanyID"] = cid;
								row["TransmitterControlCode"] = TCC;
								row["TransmitterControlCode"] = TCC;
								mds.Company1099Info.AddRow(row);
								foreach (string fn1099 in DataFiles1099)
								{
									// Every 1099 file is processed for this one company, once per
									// Extract call because of is1099Info.
									Galnedor1099.do1099Stuff(mds, fn1099, cid);
								}
								is1099Info = true;
							}
						}
						#endregion
						// Sets the current bar to full, because the last line read may not have
						// advanced Position to the end.
						setProgressBarValue((int)sr.BaseStream.Length, curbar);
					}
					incrementProgressBarValue(totbar);
				}
			}//looping thru all the data files
			// Special-info rows are added after all data files have been read.
			FillSpecialInfo();
			setLabelText("Finished importing data", curlab);
			return mds;
		}
		public System.Collections.ArrayList GetArgDescriptions()
		{
			return null;
		}
		public string PackNum
		{ get { return "45"; } }
		public string name
		{ get { return "JALRARA Integration"; } }
		#region Private Methods

		#region fill methods
		/// <summary>
		/// Writes one local W-2 row from a code column and the two columns after it. A code mapped
		/// in LocalMaps gives its local code, state and municipality. An unmapped code is stored as
		/// the local code, with an empty state and municipality.
		/// </summary>
		private void fillYTDLocalW2(string[] split, string companyID, string employeeID, int index)
		{
			if (split[index].Trim() != string.Empty)
			{
				DataRow row = mds.EmployeeLocalW2.NewRow();
				ArrayList vals = (ArrayList)LocalMaps[split[index]];
				row["CompanyID"] = companyID;
				row["EmployeeID"] = employeeID;
				row["State"] = vals == null ? string.Empty : (string)vals[1];
				row["LocalCode"] = vals == null ? split[index] : (string)vals[0];
				row["MunicipalityCode"] = vals == null ? string.Empty : (string)vals[2];
				row["AnnualLocalWages"] = formatNumberString(split[index + 1].Trim());
				row["AnnualLocalTaxWithheld"] = formatNumberString(split[index + 2].Trim());
				mds.EmployeeLocalW2.AddandCombine(row);
			}
		}
		/// <summary>
		/// Sends a state block that matches a special withholding entry to its named column, and
		/// returns false so the caller skips the normal wage row. The list holds one entry, NJ with
		/// ID "FLI P.P.#", whose tax goes to StateW2MiscMoney3 and whose wages are not written.
		/// </summary>
		private bool isNotStateSpecialWithholding(string[] split, string companyID, string employeeId, int index, bool isYTD)
		{
			List<SpecialWithholding> specialWithholdings = new List<SpecialWithholding>();
			specialWithholdings.Add(new SpecialWithholding("NJ", "FLI P.P.#", false, "", true, "StateW2MiscMoney3"));
			bool normal = true;
			WithholdingData tmp = null;
			if (isYTD)
				tmp = new WithholdingData(split[index], split[index + 1].Trim(), split[index + 2], split[index + 3]);
			else
			{
				// These offsets must match the ones in fillQTDStateWages. Index 49 reads amounts
				// from 98/99, 53 from 100/101 and 30 from 32/33.
				int offset = 0;
				if (index == 30)
					offset = 2;
				else if (index == 49)
					offset = 49;
				else if (index == 53)
					offset = 47;
				tmp = new WithholdingData(split[index], split[index + 1], split[index + offset], split[index + offset + 1]);
			}
			foreach (SpecialWithholding sw in specialWithholdings)
			{
				if (sw.CompareTo(tmp) == 0)
				{
					DataRow swrow = null;
					swrow = mds.EmployeeStateW2.NewRow();
					swrow["CompanyID"] = companyID;
					swrow["EmployeeID"] = employeeId;
					swrow["State"] = sw.State;
					if(sw.IsSpecialWage)
						swrow[sw.SpecialWageNode] = tmp.Wages;
					if(sw.IsSpecialTax)
						swrow[sw.SpecialTaxNode] = tmp.Tax;
					mds.EmployeeStateW2.AddandCombine(swrow);
					normal = false;
				}
			}
			// Returns true when no entry matched, which tells the caller to write its usual row.
			return normal;
		}
		/// <summary>
		/// Writes quarterly state wages and tax for the state block that starts at index. The
		/// amounts sit at the index plus an offset: 30 uses +2, 49 uses +49 and 53 uses +47. Any
		/// other index adds nothing.
		/// </summary>
		private void fillQTDStateWages(string[] split, string companyID, string employeeID, int index)
		{
			if (split[index].Trim() != string.Empty)
			{
				DataRow row = mds.EmployeeStateW2.NewRow();
				int offset = 0;
				row["CompanyID"] = companyID;
				row["EmployeeID"] = employeeID;
				if (index == 30)
				{
					offset = 2;
				}
				else if (index == 49)
				{
					offset = 49;
				}
				else if (index == 53)
				{
					offset = 47;
				}
				else
				{
					return;
				}
				row["State"] = split[index].Trim();
				if (isNotStateSpecialWithholding(split, companyID, employeeID, index, false))
				{
					row["QuarterlyStateWages"] = formatNumberString(split[index + offset].Trim());
					row["QuarterlyStateTaxWithheld"] = formatNumberString(split[index + offset + 1].Trim());
					mds.EmployeeStateW2.AddandCombine(row);
				}
			}
		}
		/// <summary>
		/// Records the state ID on the company's state row, then writes annual state wages and tax
		/// for the employee unless the block is a special withholding. A null or empty split, a
		/// null ID or an index out of range adds nothing.
		/// </summary>
		private void fillYTDStateWages(string[] split, string companyID, string employeeID, int index)
		{
			if (split == null || split.Length == 0 || index < 0 || index >= split.Length || companyID == null || employeeID == null)
				return;
			string state = split[index].Trim();
			// An empty state in the first block at 49 falls back to the employee's state in column
			// 30. The ID and amounts are still read from 50 to 52.
			if (index == 49 && state == string.Empty)
				state = split[30].Trim();
			DataRow row = null;
			if (state != string.Empty)
			{
				row = mds.CompanyStateW2.NewRow();
				row["CompanyID"] = companyID;
				row["State"] = state;
				row["StateW2ID"] = split[index + 1].Trim();
				mds.CompanyStateW2.UpdateRow(row);

				row = mds.EmployeeStateW2.NewRow();
				row["CompanyID"] = companyID;
				row["EmployeeID"] = employeeID;
				row["State"] = state;
				if (isNotStateSpecialWithholding(split, companyID, employeeID, index, true))
				{
					// The amounts are not trimmed here, but formatNumberString's decimal parse
					// accepts surrounding whitespace.
					row["AnnualStateWages"] = formatNumberString(split[index + 2]);
					row["AnnualStateTaxWithheld"] = formatNumberString(split[index + 3]);
					mds.EmployeeStateW2.AddandCombine(row);
				}
			}
		}
		#endregion
		/// <summary>
		/// True when the trimmed value starts with Y, T, X or 1 in any case, so "yes" and "10" give
		/// true, while "N", "0", null or blank give false.
		/// </summary>
		private bool determineWorkedOn12th(string s)
		{
			if (s == null || s.Trim() == string.Empty) { return false; }
			s = s.Trim().ToUpper();
			if (s.StartsWith("Y") || s.StartsWith("T") || s.StartsWith("X") || s.StartsWith("1")) { return true; }
			return false;
		}
		private void setLabelText(string text, System.Windows.Forms.Label l)
		{
			if (l != null)
			{
				l.Text = text;
				// DoEvents lets the form repaint during the long import, which runs on the calling
				// thread.
				Application.DoEvents();
			}
		}
		private void setProgressBarValue(int i, System.Windows.Forms.ProgressBar pb)
		{
			if (pb != null)
			{
				pb.Value = i;
				Application.DoEvents();
			}
		}
		private void incrementProgressBarValue(System.Windows.Forms.ProgressBar pb)
		{
			if (pb != null)
			{
				pb.Value += 1;
				Application.DoEvents();
			}
		}
		/// <summary>
		/// Keeps only letters, digits and whitespace from the trimmed name, so "A&amp;B, Inc."
		/// becomes "AB Inc". A null name returns null.
		/// </summary>
		private string cleanCompanyName(string cname)
		{
			if (cname == null)
			{ return null; }
			string ret = string.Empty;
			char c;
			string cn = cname.Trim();
			for (int j = 0; j < cn.Length; j++)
			{
				c = cn[j];
				if (char.IsLetterOrDigit(c) || char.IsWhiteSpace(c))
				{
					ret += c.ToString();
				}
			}
			return ret;
		}
		/// <summary>
		/// Adds one SpecialTable row per line of the special-info file after its header line, using
		/// columns 0 to 3 and 5. Column 4 is not read. A row whose add throws, such as a repeated
		/// key, is skipped.
		/// </summary>
		private void FillSpecialInfo()
		{
			if (specialInfoPath == null || !File.Exists(specialInfoPath)) { return; }
			try
			{
				using (StreamReader sr = new StreamReader(specialInfoPath))
				{
					string line = sr.ReadLine(); //skip the header line
					while ((line = sr.ReadLine()) != null)
					{
						string ts = line.Replace("\"", string.Empty);
						string[] split = ts.Split('\t');
						DataRow row = mds.SpecialTable.NewRow();
						row["CompanyID"] = split[0];
						row["Jurisdiction"] = split[1];
						row["MagMediatype"] = split[2];
						row["FieldName"] = split[3];
						row["Value"] = split[5];
						try
						{
							mds.SpecialTable.AddRow(row);
						}
						catch
						{
							//might be the primary key being violated.  Just skip it.
						}
					}
				}
			}
			catch
			{ }
		}
		/// <summary>
		/// The mapping file maps a locality code to its state, local code and municipality. The ID
		/// file maps a "state~code" key to a locality ID. Bad or duplicate lines are logged and
		/// skipped one at a time, and a missing file leaves its table empty.
		/// </summary>
		private void LoadLocalLookups()
		{
			LocalMaps = new Hashtable();
			LocalIds = new Hashtable();
			try
			{
				using (StreamReader sr = new StreamReader(CenterJALRARA.LocalMappingFileName))
				{
					int lineCount = 0;
					while (!sr.EndOfStream)
					{
						try
						{
							lineCount++;
							string line = sr.ReadLine();
							string[] split = line.Split("\t".ToCharArray());
							if (split.Length < 4)
							{
								Logger.WriteToLog("Skipping Line " + lineCount + " in Local Mapping File, too few fields.\r\n" + line);
								continue;
							}
							ArrayList lookupValues = new ArrayList();
							lookupValues.Add(split[1]);
							lookupValues.Add(split[2]);
							lookupValues.Add(split[3]);
							// Hashtable.Add throws on a repeated locality code. The catch below
							// logs that line and goes on, so the first mapping for a code wins.
							LocalMaps.Add(split[0], lookupValues);
						}
						catch (Exception ex)
						{
							Logger.WriteToLog("Error processing Local Mapping file.  Line: " + lineCount, ex);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Logger.WriteToLog("Error reading Local Mapping file.", ex);
			}

			try
			{
				using (StreamReader sr = new StreamReader(CenterJALRARA.LocalityIDsFileName))
				{
					int lineCount = 0;
					while (!sr.EndOfStream)
					{
						try
						{
							string line = sr.ReadLine();
							lineCount++;
							string[] split = line.Split("\t".ToCharArray());
							if (split.Length < 3)
							{
								Logger.WriteToLog("Skipping Line " + lineCount + " in Local ID File, too few fields.\r\n" + line);
								continue;
							}
							// Columns "XX", "100" and "ID7" give the key "XX~100". A repeated key
							// throws and is logged and skipped, like the mapping file's repeats.
							LocalIds.Add(split[0] + "~" + split[1], split[2]);
						}
						catch (Exception ex)
						{
							Logger.WriteToLog("Error processing Local ID file.  Line: " + lineCount, ex);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Logger.WriteToLog("Error reading Local ID file.", ex);
			}
		}
		/// <summary>
		/// Adds two numeric strings as doubles and returns the sum as text, so "2" and "3.5" give
		/// "5.5". Null or empty inputs count as 0. Any other non-numeric text throws from
		/// double.Parse.
		/// </summary>
		private string addStringValues(string val1, string val2)
		{
			double d = 0d;
			if (val1 != null && val1 != string.Empty)
			{
				d += double.Parse(val1);
			}
			if (val2 != null && val2 != string.Empty)
			{
				d += double.Parse(val2);
			}
			return d.ToString();
		}
		/// <summary>
		/// Loads the 941 info file into Comp941Info keyed by column 0, which the getters compare
		/// with the hyphen-free company ID. Column 1 is the monthly depositor flag, 2 the deposits,
		/// 3 the EIC payments and 4 the social security tips.
		/// </summary>
		private void Load941InfoHash()
		{
			if (Company941InfoPath == null || Company941InfoPath == string.Empty || !File.Exists(Company941InfoPath))
			{
				Logger.WriteToLog("No 941 Info to Load. Check the path (" + Company941InfoPath + ").");
				return;
			}
			Comp941Info = new Hashtable();
			try
			{
				using (StreamReader sr = new StreamReader(Company941InfoPath))
				{
					while (!sr.EndOfStream)
					{
						string line = sr.ReadLine();
						string[] split = line.Split("\t".ToCharArray());
						// A repeated key throws, and the catch below then ends loading for the
						// rest of the file, keeping the lines before it.
						Comp941Info.Add(split[0], split);
					}
				}
			}
			catch (Exception ex)
			{
				Logger.WriteToLog(ex, "Error collecting 941 Information from file (" + Company941InfoPath + ").");
			}
		}
		/// <summary>
		/// False when the table or company is missing, or when column 1 is not "True" or "False". A
		/// line too short for column 1 also gives false, through the same catch.
		/// </summary>
		private bool Get941MonthlyDepositorIndicator(string ein)
		{
			if (Comp941Info == null)
				return false;
			string[] splits = Comp941Info[ein] as string[];
			if (splits == null)
			{
				Logger.WriteToLog("No 941 Info found for company (" + ein + ").");
				return false;
			}
			bool val = false;
			try
			{
				val = bool.Parse(splits[1]);
			}
			catch { }
			return val;
		}
		/// <summary>
		/// Zero when the table or company is missing. A value that does not parse, or a line
		/// without column 2, also gives zero without logging.
		/// </summary>
		private decimal Get941Deposits(string ein)
		{
			if (Comp941Info == null)
				return 0;
			string[] splits = Comp941Info[ein] as string[];
			if (splits == null)
			{
				Logger.WriteToLog("No 941 Info found for company (" + ein + ").");
				return 0;
			}
			decimal val = 0;
			try
			{
				val = decimal.Parse(splits[2]);
			}
			catch { }
			return val;
		}
		/// <summary>
		/// Reads column 3 under the same rules as Get941Deposits: zero when the company is missing
		/// or the value does not parse.
		/// </summary>
		private decimal Get941EICPayements(string ein)
		{
			if (Comp941Info == null)
				return 0;
			string[] splits = Comp941Info[ein] as string[];
			if (splits == null)
			{
				Logger.WriteToLog("No 941 Info found for company (" + ein + ").");
				return 0;
			}
			decimal val = 0;
			try
			{
				val = decimal.Parse(splits[3]);
			}
			catch { }
			return val;
		}
		/// <summary>
		/// Reads column 4 under the same rules: zero when the table or company is missing or the
		/// value cannot be parsed.
		/// </summary>
		private decimal Get941SSTips(string ein)
		{
			if (Comp941Info == null)
				return 0;
			string[] splits = Comp941Info[ein] as string[];
			if (splits == null)
			{
				Logger.WriteToLog("No 941 Info found for company (" + ein + ").");
				return 0;
			}
			decimal val = 0;
			try
			{
				val = decimal.Parse(splits[4]);
			}
			catch { }
			return val;
		}
		/// <summary>
		/// Returns a normalized decimal string. Text that cannot be parsed, including empty text,
		/// becomes "0". Under a culture that uses comma grouping, "1,234.50" becomes "1234.50",
		/// because the decimal keeps its scale.
		/// </summary>
		private string formatNumberString(string input)
		{
			decimal d = 0;
			decimal.TryParse(input, out d);
			return d.ToString();
		}
		#endregion
	}
}
