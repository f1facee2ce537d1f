/*
 * Serves as the center core component for the JALRARA package, answering the ICenterBase and
 * ICenterCore members. Most members return fixed values. CompanyName and ZipCode read the
 * component's key under HKEY_LOCAL_MACHINE. CompanyName caches its result after the first
 * successful read. GetUploadFiles gathers history files, source data files and the two worksite
 * files, compressing each one into parallel lists of bytes and upload names.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.IO;
using Microsoft.Win32;
using Syvetix.GSUtils;
using Syvetix.SyvetixCenter;

namespace Syvetix.SyvetixCenter.JALRARA
{

	/// <summary>
	/// Summary description for JALRARACenterCore.
	/// </summary>
	public class JALRARACenterCore : ICenterCore2, ICenterCore, ICenterBase
	{
		private const string packageID = "JALRARA";

		#region ICenterBase Members
		
		/// <summary>
		/// Both values are always empty for this package.
		/// </summary>
		public void GetDatabaseInformationForUpdates(out string server, out string database)
		{
			// JALRARA doesn't make for database updates, so we don't need to know...
			server = string.Empty;
			database = string.Empty;
		}

		private string compID = "default";
		public string CompanyID
		{
			get 
			{ 
				return this.compID;
			}
		}

		private string compName = "default";
		public string CompanyName
		{
			get 
			{
				// The read is retried on each call while the cached value is still "default". That
				// covers a missing key or value, and also a stored value that is itself "default".
				if (this.compName == "default")
				{
					string c;
					try
					{
						RegistryKey reg = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Syvetix\\SyvetixCenter\\Components\\JALRARA",
							false);
						c = reg.GetValue("CompanyName").ToString();
					}
					catch
					{
						c = "default";
					}
					this.compName = c;
				}
				return this.compName;
			}
		}

		public string ExtraInformation
		{
			get { return string.Empty; }
		}

		/// <summary>
		/// Returns DateTime.MinValue whatever the cutoff is.
		/// </summary>
		public DateTime GetFirstHireAfter(DateTime cutoff)
		{
			return DateTime.MinValue;
		}

		/// <summary>
		/// The files and filenames lists are filled in step: a name is added only after its file
		/// compresses, so equal indexes always describe the same file. A null progress bar is
		/// swapped for an unseen one so the Increment calls need no null checks.
		/// </summary>
		public void GetUploadFiles(string year, out ArrayList files, out ArrayList filenames, ProgressBar pb)
		{
			files = new ArrayList();
			filenames = new ArrayList();
			if (pb == null) 
				pb = new ProgressBar();
			// The company folder name comes from CompanyName, so this reads the registry when the
			// name is not yet cached.
			string companyFolder = GeneralProperties.GSCCorePath + "\\GSDATA\\" + FileUtils.GetFileSafeName(this.CompanyName);
			if (Directory.Exists(companyFolder))
				pb.Maximum += Directory.GetDirectories(companyFolder).Length;
			// One step for the JALRARA worksite file and one for the Oracle worksite file, each
			// counted whether or not it exists.
			pb.Maximum += 2;

			ArrayList filetypes = new ArrayList();
			filetypes.Add(".log");
			filetypes.Add(".dat");
			filetypes.Add(".xml");

			// Add the History files & the log file if it exists
			try
			{
				string path = GeneralProperties.GSCCorePath + "\\GSDATA\\" + FileUtils.GetFileSafeName(this.CompanyName);
				if (Directory.Exists(path))
				{
					foreach (string d in Directory.GetDirectories(path))
					{
						foreach (string f in Directory.GetFiles(d))
						{
							// The extension is lowercased before matching, so ".LOG" is accepted
							// as well.
							if (filetypes.Contains(Path.GetExtension(f).ToLower()))
							{
								try
								{
									files.Add(Crypto.CompressFileToBytes( f ));
									// Upload names carry the subfolder, so a file "a.log" in
									// history folder "2009" becomes "2009.a.log".
									filenames.Add(Path.GetFileName(d) + "." + Path.GetFileName(f));
								}
								catch (Exception ex)
								{
									Logger.WriteToLog(ex,"Error while compressing file (" + d + @"\" + f + ") for upload.");
								}
							}
						}
						pb.Increment(1);
					}
				}
			}
			catch(Exception ex)
			{
				Logger.WriteToLog(ex,"Error while collecting history files for Upload.");
			}

			// Add the Data
			filetypes.Clear();
			filetypes.Add(".txt");
			filetypes.Add(".orc");
			try
			{
				// Any failure here is logged and only skips the data files.
				string path = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Syvetix\\SyvetixCenter\\Components\\JALRARA", 
					false).GetValue("SourceData").ToString();
				if (Directory.Exists(path))
				{
					foreach (string f in Directory.GetFiles(path))
					{
						if (filetypes.Contains(Path.GetExtension(f).ToLower()))
						{
							try
							{
								files.Add(Crypto.CompressFileToBytes(f));
								filenames.Add("Data." + Path.GetFileName(f));
							}
							catch (Exception ex)
							{
								Logger.WriteToLog(ex,"Error while compressing file (" + f + ") for upload.");
							}
							pb.Increment(1);
						}
					}
				}
			}
			catch(Exception ex)
			{
				Logger.WriteToLog(ex,"Error while collecting history files for Upload.");
			}

			//Add the JALRARA WS file
			string file = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Syvetix\\SyvetixCenter\\Components\\JALRARA",
				false)?.GetValue("JALRARAWorksites")?.ToString();
			if (File.Exists(file))
			{
				try
				{
					files.Add(Crypto.CompressFileToBytes(file));
					filenames.Add(Path.GetFileName(file));
				}
				catch(Exception ex)
				{
					Logger.WriteToLog(ex,"Error gettting JALRARA worksite file for upload");
				}
			}
			// The bar advances even when the file is absent, matching the 2 added to Maximum.
			pb.Increment(1);

			//Add the Oracle WS file
			file = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Syvetix\\SyvetixCenter\\Components\\JALRARA", 
				false)?.GetValue("OracleWorksites")?.ToString();
			if (File.Exists(file))
			{
				try
				{
					files.Add(Crypto.CompressFileToBytes(file));
					filenames.Add(Path.GetFileName(file));
				}
				catch(Exception ex)
				{
					Logger.WriteToLog(ex,"Error gettting Oracle worksite file for upload");
				}
			}
			pb.Increment(1);
		}

		public string PackageDisplayName
		{
			get{return JALRARACenterCore.packageID;}
		}

		public bool RegistrationIsForPackage (int packageid, String vendor, string packagename, string packageversion)
		{
			// Accepts every registration, whatever arguments are passed.
			return true;
		}

		public void RunNewSQL(string fname, string sapassword)
		{
			//JALRARA doesn't store to SQL
		}

		public string[] SupportedForms
		{
			get
			{
				string[] tmpAry = {"W2", "1099"};
				return tmpAry;
			}
		}

		public int ZipCode
		{
			get{
				try
				{
					RegistryKey reg = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Syvetix\\SyvetixCenter\\Components\\JALRARA",
						false);
					// Returns 0 when the key or value is missing or the stored text is not an
					// integer.
					return int.Parse(reg.GetValue("ZipCode").ToString());
				}
				catch{
					return 0;
				}
			}
		}
		#endregion


        #region ICenterCore Members


        public string DisplayName
        {
            get { return "JALRARA Core"; }
        }

        public string ID
        {
            get { return packageID; }
        }

        public void Init(string[] args)
        {
        }

        public void SetRegistration(object ri)
        {
        }

        /// <summary>
        /// The match with "JALRARA" is exact and case-sensitive.
        /// </summary>
        public bool SupportsPackage(string ID)
        {
            return ID == packageID;
        }

        public string UpdateKey
        {
            get { return @"SyvetixCenter\JALRARA"; }
        }

        #endregion
	}
}
