using System;
using System.IO;

namespace Syvetix.SyvetixCenter
{
	/// <summary>
	/// A filing wizard plug-in of the Filing Center. The host calls Init, SetRegistration,
	/// GetWizardState, InitNewReturn (or InitOldReturnWithNewInfo), ShowWizard and then
	/// GetFinalXML.
	/// </summary>
	public interface IFilingWizard6 : ICenterCore
	{
		object PayrollViewer { get; }
		bool SupportsPayrollViewer { get; }
		object WizardFactory { get; }
		bool IsAbleToCombineCompanies { get; }
		void InitNewReturn(int atlasID, string submissionType, string jurisdiction, string type, string returnName,
			string agencyName, DateTime dueDate, DateTime reportingBeginDate, DateTime reportingEndDate, object[] infos);
		void InitOldReturnWithNewInfo(string submissionType, string jurisdiction, string type, DateTime reportingBeginDate, DateTime reportingEndDate);
		void ResetWizard();
		object GetWizardState();
		object GetNextPageOfPortion(int year, string portion, string currentpage);
		void ShowWizard();
		Stream GetFinalXML();
	}
}
