using System;
using System.IO;
using System.Linq;
using Syvetix.GSUtils;
using Syvetix.Registration;
using Syvetix.WizardControl;

namespace Syvetix.SyvetixCenter.JALRARA
{
	/// <summary>
	/// What the JALRARA filing wizard's pages share: the registration and the return the host
	/// asked for, the reports it takes, the JALRARA data read from the exports in SourceData, the
	/// worksite and 1099 files (empty when none), the submitter company, and the file the final XML is written to.
	/// </summary>
	[Serializable]
	public class TKOEFileWizardState : WizardState
	{
		public string CompanyName;
		public string companyName { get { return CompanyName; } set { CompanyName = value; } }
		public RegistrationInfo reg;
		public int AtlasID;
		public bool NewWizard;
		public bool InitFilingPage;
		public string SubmissionType, Jurisdiction, Type, ReturnName, AgencyName;
		public DateTime DueDate, ReportingPeriodBeginDate, ReportingPeriodEndDate;
		public object[] OtherSubmissionInfo;
		public bool Report1099, Report401k, Report940, Report941, ReportFedW2, ReportLocalW2, ReportNewHire,
			ReportQuarterlyLocalW2, ReportSSNV, ReportStateW2, ReportSuta;
		public bool AnnualFiling, QuarterlyFiling, DateRangeFiling;
		public string SourceData;
		public string JALRARAWorksites, OracleWorksites, DataFile1099;
		public JALRARADataInfo di = new JALRARADataInfo();
		public JALRARACompanyInfo Submitter;
		public string XMLfilename = GeneralProperties.GSCCorePath + "out.xml";

		/// <summary>
		/// The JALRARA (*.txt) and Oracle (*.orc) exports in SourceData, the files the core pack
		/// uploads from there.
		/// </summary>
		public string[] DataFiles()
		{
			return Directory.GetFiles(SourceData, "*.txt").Concat(Directory.GetFiles(SourceData, "*.orc")).ToArray();
		}
	}
}
