/*
 * Supplies a new-hire count for each company in any two-letter US jurisdiction filed as a plain
 * filing. Its Priority is 3, whereas the state withholding totalers return 1.
 */
using System.Collections.Generic;
using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;

namespace Syvetix.EFP
{
	public class _DefaultNewHireTotaler : IEFPTotaler
	{
		#region IEFPTotaler Members

		public bool SupportsSubmissionType(SubmissionType submissionType)
		{
			// FilingAndPayment is not accepted here, unlike in the withholding totalers.
			return submissionType == SubmissionType.Filing;
		}

		public bool SupportsAtlasType(string atlasType)
		{
			return atlasType == "New Hire";
		}

		public bool SupportsJurisdiction(string jurisdiction)
		{
			return jurisdiction.StartsWith("US-") && jurisdiction.Length == 5;
		}

		public int Priority
		{
			get { return 3; }
		}

		public List<EFPTotal> GetTotals(IDataProvider dataProvider, FilingInfo eFiling, System.DateTime reportingPeriodStart, System.DateTime reportingPeriodEnd, List<EFPTotal> totalsFromCreator, List<EFPError> additionalErrors, SourceWorkspaceType sourceWorkspaceType)
		{
			var totals = new List<EFPTotal>();
			// The length check in SupportsJurisdiction keeps this Substring in range: US-TX yields
			// TX, which selects the companies to count.
			var state = eFiling.Jurisdiction.Substring(3, 2);

			foreach (var company in dataProvider.CompaniesForState(state))
			{
				var coID = company.GetString("CompanyID");
				var stateCount = dataProvider.TotalNewHireEmployees(coID, reportingPeriodStart, reportingPeriodEnd);
				totals.Add(new EFPTotal("Total New Hire Employees", stateCount, coID, TotalType.None));
			}

			return totals;
		}

		#endregion
	}
}
