using System;
using System.Collections;
using System.Windows.Forms;

namespace Syvetix.SyvetixCenter
{
	/// <summary>
	/// What the Filing Center asks of a package's core plug-in about the customer's installation.
	/// </summary>
	public interface ICenterBase
	{
		string CompanyID { get; }
		string CompanyName { get; }
		string ExtraInformation { get; }
		string PackageDisplayName { get; }
		string[] SupportedForms { get; }
		int ZipCode { get; }
		void GetDatabaseInformationForUpdates(out string server, out string database);
		DateTime GetFirstHireAfter(DateTime cutoff);
		/// <summary>
		/// The compressed files to send to Syvetix support (byte arrays) and the name each is
		/// uploaded under.
		/// </summary>
		void GetUploadFiles(string year, out ArrayList files, out ArrayList filenames, ProgressBar pb);
		bool RegistrationIsForPackage(int packageid, string vendor, string packagename, string packageversion);
		void RunNewSQL(string fname, string sapassword);
	}

	/// <summary>
	/// A plug-in of the Filing Center for one package.
	/// </summary>
	public interface ICenterCore
	{
		string DisplayName { get; }
		string ID { get; }
		string UpdateKey { get; }
		void Init(string[] args);
		void SetRegistration(object ri);
		bool SupportsPackage(string ID);
	}

	/// <summary>
	/// A package's core plug-in: both of the above.
	/// </summary>
	public interface ICenterCore2 : ICenterCore, ICenterBase
	{
	}
}
