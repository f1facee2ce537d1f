using System.Collections.Generic;
using System.IO;
using System.Linq;
using Syvetix.GPWizardCommon;
using Syvetix.GSUtils;
using Syvetix.SyvetixCenter.JALRARA.WizardPages;
using Syvetix.WizardControl;
using Syvetix.WizardControl.WizardFactories;

namespace Syvetix.SyvetixCenter.JALRARA
{
	/// <summary>
	/// The JALRARA filing wizard's pages, in order: the data files; the submitter company when the
	/// files hold more than one; the companies' 941 inputs for a 941; the local W-2 mapping and IDs
	/// for a local W-2. Leaving the last page imports the data files into the final XML and hands it to the
	/// stand-alone filer, whose output folder is the return's history folder, GSDATA\&lt;company&gt;\&lt;return&gt;.
	/// </summary>
	public class TKOEFileWizardFactory : WizardFactory
	{
		private StandAloneFiler.StandAloneFiler filer;
		private TKOEFileWizardState state;
		private List<WizardPage> pages;

		public TKOEFileWizardFactory(StandAloneFiler.StandAloneFiler filer, TKOEFileWizardState state) : base(state)
		{
			this.filer = filer;
			this.state = state;
			pages = new List<WizardPage> { new JALRARADataFiles(), new MultipleCompanies(), new Company941(), new LocalW2Mapper(), new LocalW2Id() };
		}

		/// <summary>
		/// A run starts without a final XML. The return's type names the one report it takes, as the
		/// Report fields do: FedW2, 1099, StateW2, LocalW2, Suta, 941 or NewHire.
		/// </summary>
		public override WizardPage GetFirst()
		{
			File.Delete(state.XMLfilename);
			state.ReportFedW2 = state.Type == "FedW2";
			state.Report1099 = state.Type == "1099";
			state.ReportStateW2 = state.Type == "StateW2";
			state.ReportLocalW2 = state.Type == "LocalW2";
			state.ReportSuta = state.Type == "Suta";
			state.Report941 = state.Type == "941";
			state.ReportNewHire = state.Type == "NewHire";
			return pages[0];
		}

		public override WizardPage GetNext(WizardPage current)
		{
			for (int i = pages.IndexOf(current) + 1; i < pages.Count; i++)
				if (Shows(pages[i]))
					return pages[i];
			Import();
			filer.Run(File.ReadAllBytes(state.XMLfilename), state.XMLfilename, state.AtlasID, state.SubmissionType, state.Jurisdiction, state.Type,
				state.ReportingPeriodBeginDate, state.ReportingPeriodEndDate, Path.Combine(GeneralProperties.GSCCorePath, "GSDATA", FileUtils.GetFileSafeName(state.CompanyName),
				FileUtils.GetFileSafeName(state.Jurisdiction + " " + state.Type + " " + state.ReportingPeriodEndDate.ToString("yyyy-MM-dd"))), state.reg);
			return null;
		}

		private bool Shows(WizardPage page)
		{
			if (page is MultipleCompanies)
				return state.di.Companies.Count > 1;
			return page is Company941 ? state.Report941 : state.ReportLocalW2;
		}

		/// <summary>
		/// The page after the one named currentpage; the JALRARA pages are one portion for every year.
		/// </summary>
		public object GetNextPageOfPortion(int year, string portion, string currentpage)
		{
			return GetNext(pages.Find(p => p.Name == currentpage));
		}

		/// <summary>
		/// Imports the data files for the chosen report (JALRARAIntegration argument layout 6, with
		/// the 941 inputs written beside the local W-2 files, the 1099 file for a 1099 and the worksite files given; a
		/// Suta return takes the worksites, which the import reads with the BLS flag) and writes the MagDataSet to XMLfilename.
		/// </summary>
		private void Import()
		{
			string info941 = GeneralProperties.GSCCorePath + "Company941Info.dat";
			if (state.Report941)
				state.di.WriteCompany941Data(info941);
			string[] files = state.DataFiles(), files1099 = Given(state.Report1099 ? state.DataFile1099 : null),
				jalraraWorksites = Given(state.JALRARAWorksites), oracleWorksites = Given(state.OracleWorksites);
			List<string> args = new List<string> { "6", state.ReportFedW2.ToString(), state.Report1099.ToString(), state.ReportStateW2.ToString(),
				state.ReportLocalW2.ToString(), state.ReportSuta.ToString(), state.Report941.ToString(), state.ReportSuta.ToString(), state.ReportNewHire.ToString(),
				state.ReportingPeriodEndDate.ToString(), state.ReportingPeriodBeginDate.ToString(), state.ReportingPeriodEndDate.ToString(), "",
				state.Submitter.EIN, state.Submitter.Name, "", info941, "", files.Length.ToString(), files1099.Length.ToString(),
				jalraraWorksites.Length.ToString(), oracleWorksites.Length.ToString() };
			args.AddRange(files.Concat(files1099).Concat(jalraraWorksites).Concat(oracleWorksites));
			JALRARAIntegration import = new JALRARAIntegration();
			import.Init(args.ToArray());
			import.Extract(null, null, null).WriteXml(state.XMLfilename);
		}

		private static string[] Given(string file)
		{
			return string.IsNullOrEmpty(file) ? new string[0] : new[] { file };
		}
	}
}
