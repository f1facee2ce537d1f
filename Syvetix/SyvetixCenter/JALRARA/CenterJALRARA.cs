/*
 * Collects company and locality information from tab-separated JALRARA export files, fills a year
 * picker, and turns a quarter and year into its start and end dates. GetJALRARADataInfo reads each
 * file into one JALRARADataInfo, which holds company entries and locality entries, each
 * de-duplicated by its own Equals. A company is matched on the digits of its EIN and can collect
 * several names. A locality is matched on its exact trimmed name. WriteCompany941Data writes the
 * companies' 941 values back out as tab-separated lines.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace Syvetix.SyvetixCenter.JALRARA
{
	/// <summary>
	/// Summary description for CenterJALRARA.
	/// </summary>
	public class CenterJALRARA
	{
		/// <summary>
		/// The year combo starts at this year, and the fallback list holds YearSpan years from
		/// here.
		/// </summary>
		public const int FirstYear = 2004;		//when SW was first developed
		public const int YearSpan = 10;			//X years to keep accessible for viewing

		/// <summary>
		/// Zero-based column positions within a split export row.
		/// </summary>
		private const int TKOposCompanyEIN = 0;
		private const int TKOposCompanyName = 1;

		private const int TKOposLocality1 = 57;
		private const int TKOposLocality2 = 60;
		/// <summary>
		/// Minimum column count for a row to be read.
		/// </summary>
		private const int JALRARAFields = 94;

		/// <summary>
		/// Each of these paths is built by appending a file name directly to GSCCorePath, so
		/// GSCCorePath must end with a path separator.
		/// </summary>
		public static string LocalityIDsFileName
		{
			get { return Syvetix.GSUtils.GeneralProperties.GSCCorePath + "LocalityIds.dat"; }
		}
		public static string LocalMappingFileName
		{
			get { return Syvetix.GSUtils.GeneralProperties.GSCCorePath + "LocalMappingFile.dat"; }
		}
		
		public static string SupportedLocalitiesFileName
		{
			get { return Syvetix.GSUtils.GeneralProperties.GSCCorePath + "Localities.dtx";}
		}
		
		public static string SupportedMunicipalitiesFileName
		{
			get { return Syvetix.GSUtils.GeneralProperties.GSCCorePath + "Municipalities.dtx";}
		}

		public static void FillYearCmb(ComboBox cmbYear, int lastyear)
		{
			FillYearCmb(cmbYear, lastyear, false);
		}

		/// <summary>
		/// Lists years from FirstYear up to last year, or up to this year when useCrntYear is true.
		/// For example, when the current year is FirstYear + 6 and useCrntYear is false, the list
		/// runs from FirstYear to FirstYear + 5.
		/// </summary>
		public static void FillYearCmb(ComboBox cmbYear, int lastyear, bool useCrntYear)
		{
			cmbYear.Items.Clear();
			int Year = FirstYear;
			while (Year <= DateTime.Now.Year - (useCrntYear ? 0 : 1))
			{
				cmbYear.Items.Add(Year++);
			}

			//doesn't appear to have any more years in the actual data folders, so we'll just set the year to the default 10 years range
			//so that they can, if for some reason, enter a new year.
			if(cmbYear.Items.Count <= 0)
				{for(int i = 0; i < YearSpan;++i){cmbYear.Items.Add(i + FirstYear);}}

			// A lastyear inside the listed range is selected; any other value, such as 0, selects
			// the newest listed year.
			if (lastyear >= FirstYear && lastyear <= (int)cmbYear.Items[cmbYear.Items.Count-1])
				cmbYear.SelectedItem = lastyear;
			else
				cmbYear.SelectedItem = cmbYear.Items[cmbYear.Items.Count-1]; //therefore the max - which should be 
																			//the last year with data - or current year.
		}

		/// <summary>
		/// Files that do not exist are passed over. A file that fails partway is logged, rows
		/// already taken from it stay in the result, and reading goes on with the next path.
		/// </summary>
		public static JALRARADataInfo GetJALRARADataInfo(string[] Data)
		{
			JALRARADataInfo ret = new JALRARADataInfo();
			foreach (string filepath in Data)
			{
				if (File.Exists(filepath))
				{
					try
					{
						using(StreamReader rdr = new StreamReader(filepath))
						{
							while (!rdr.EndOfStream)
							{
								string rec = rdr.ReadLine();
								// Quotes are removed before splitting, so a quoted field keeps
								// only its text.
								string[] fields = rec.Replace("\"", "").Split(new char[] {'\t'});
								// Lines with fewer than JALRARAFields columns, such as headers or
								// short rows, are skipped.
								if (fields.Length >= JALRARAFields)
								{
									JALRARACompanyInfo ci = new JALRARACompanyInfo(fields[TKOposCompanyName].Trim(), fields[TKOposCompanyEIN].Trim(), filepath);
									// Contains compares by EIN digits. A new company needs a
									// non-empty EIN and name. For a company already held, the Name
									// setter adds this row's name and makes it current, so the
									// latest row's name wins.
									if (!ret.Companies.Contains(ci) && ci.EIN != string.Empty && ci.Name != string.Empty)
										ret.Companies.Add(ci);
									else if (ret.Companies.Contains(ci))
										((JALRARACompanyInfo)ret.Companies[ret.Companies.IndexOf(ci)]).Name = ci.Name;

									// Both locality columns feed one list. An entry keeps the
									// DataSource of the first file that named it.
									JALRARALocalW2Info l = new JALRARALocalW2Info(fields[TKOposLocality1].Trim(), filepath);
									if (!ret.Localities.Contains(l) && l.Name != string.Empty)
									{
										ret.Localities.Add(l);
									}
									l = new JALRARALocalW2Info(fields[TKOposLocality2].Trim(), filepath);
									if (!ret.Localities.Contains(l) && l.Name != string.Empty)
									{
										ret.Localities.Add(l);
									}
								}
							}
						}
					}
					catch(Exception ex)
					{
						Syvetix.GSUtils.Logger.WriteToLog(ex,"Could not open file ("+filepath+") to load JALRARAInfo");
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Any quarter other than 1 to 4 throws ArgumentException.
		/// </summary>
		public static DateTime PeriodEndDate(int qtr, int year)
		{
			string qtrDateString = null;

			switch (qtr)
			{
				case 1: qtrDateString = "03/31/"; break;
				case 2: qtrDateString = "06/30/"; break;
				case 3: qtrDateString = "09/30/"; break;
				case 4: qtrDateString = "12/31/"; break;
				default: break;
			}
			if (qtrDateString == null)
				throw new ArgumentException("Cannot get Qtr End Date the quarter specified is invalid.");

			// The string is parsed in month/day/year order with the invariant culture; year 2010,
			// quarter 2 gives "06/30/2010".
			return DateTime.Parse(qtrDateString + year, CultureInfo.InvariantCulture);
		}

		public static DateTime PeriodStartDate(int qtr, int year)
		{
			string qtrDateString = null;

			switch (qtr)
			{
				case 1: qtrDateString = "01/01/"; break;
				case 2: qtrDateString = "04/01/"; break;
				case 3: qtrDateString = "07/01/"; break;
				case 4: qtrDateString = "10/01/"; break;
				default: break;
			}
			if (qtrDateString == null)
				throw new ArgumentException("Cannot get Qtr Start Date the quarter specified is invalid.");
			
			// Same invariant-culture parse as PeriodEndDate; quarter 3 of 2010 gives "07/01/2010".
			return DateTime.Parse(qtrDateString + year, CultureInfo.InvariantCulture);
		}
	}

	[Serializable]
		public class JALRARADataInfo
	{
		/// <summary>
		/// Holds JALRARACompanyInfo entries.
		/// </summary>
		public ArrayList Companies;
		/// <summary>
		/// Holds JALRARALocalW2Info entries.
		/// </summary>
		public ArrayList Localities;

		public JALRARADataInfo()
		{
			Companies = new ArrayList();
			Localities = new ArrayList();
		}

		/// <summary>
		/// Overwrites the file at path with one line per company: EIN, monthly-depositor flag,
		/// deposits, EIC payments and SS tips, separated by tabs. Errors are logged and not
		/// rethrown.
		/// </summary>
		public void WriteCompany941Data(string path)
		{
			try
			{
				using (StreamWriter wr = new StreamWriter(path, false))
				{
					foreach (JALRARACompanyInfo ci in this.Companies)
					{
						wr.WriteLine(ci.EIN +
							"\t" + ci.MonthlyDepositor941 +
							"\t" + ci.QtrDeposits941 +
							"\t" + ci.QtrEICpayments941 +
							"\t" + ci.QtrSStips941);
					}
				}
			}
			catch (Exception ex)
			{
				Syvetix.GSUtils.Logger.WriteToLog(ex,"Error writting Company 941 data");
			}
		}
	}

	[Serializable]
		public class JALRARACompanyInfo : IComparable
	{
		/// <summary>
		/// Index into names of the name Name currently returns.
		/// </summary>
		private int nameIndex;
		private ArrayList names;
		public string EIN;
		public string DataSource;
		public bool MonthlyDepositor941;
		public decimal QtrDeposits941;
		public decimal QtrEICpayments941;
		public decimal QtrSStips941;
		
		public string Name
		{
			get{return this.Names[this.nameIndex];}
			// A value already in the list is not added again; it only becomes the current name.
			set
			{
				if(!this.names.Contains(value))
					this.names.Add(value);
				this.nameIndex = this.names.IndexOf(value);
			}
		}
		public string[] Names
		{
			// Returns a new array on each call.
			get{return (string[])this.names.ToArray(typeof(string));}
		}
		public JALRARACompanyInfo()
		{

		}
		public JALRARACompanyInfo(string name, string ein, string source)
		{
			this.names = new ArrayList();
			this.Name = name;
			// Only digits are kept, so "12-3456789" becomes "123456789".
			this.EIN = this.getNumbsOnly(ein);
			this.DataSource = source;
		}
		private string getNumbsOnly(string input)
		{
			string output = string.Empty;
			foreach(char c in input.ToCharArray())
			{
				if(char.IsDigit(c))
					output += c;
			}
			return output;
		}
		public override string ToString()
		{
			return this.Name + " (" + this.EIN + ")";
		}

		public int CompareTo(object obj) 
		{ 
			JALRARACompanyInfo ci = obj as JALRARACompanyInfo;
			if (ci == null)
				return -1;
			return string.Compare(ci.EIN, this.EIN);
		}
		public override bool Equals(object obj) 
		{ 
			JALRARACompanyInfo ci = obj as JALRARACompanyInfo;
			if (ci == null)
				return false;
			// Equality and the hash code both use only EIN, so two entries with different names
			// but the same EIN digits count as the same company.
			return ci.EIN == this.EIN;
		}
		public override int GetHashCode() 
		{ 
			return this.EIN.GetHashCode();
		}

	}

	[Serializable]
	public class JALRARALocalW2Info : IComparable
	{
		public string Name;
		public string DataSource;

		public JALRARALocalW2Info()
		{

		}
		public JALRARALocalW2Info(string name, string source)
		{
			this.Name = name;
			this.DataSource = source;
		}
		public int CompareTo(object obj) 
		{ 
			JALRARALocalW2Info l = obj as JALRARALocalW2Info;
			if (l == null)
				return -1;
			return string.Compare(l.Name, this.Name);
		}
		public override bool Equals(object obj) 
		{ 
			JALRARALocalW2Info l = obj as JALRARALocalW2Info;
			if (l == null)
				return false;
			// Names are compared exactly and case-sensitively, so "Aa" and "AA" are two
			// localities.
			return l.Name == this.Name;
		}
		public override int GetHashCode() 
		{ 
			return this.Name.GetHashCode();
		}
	}
}
