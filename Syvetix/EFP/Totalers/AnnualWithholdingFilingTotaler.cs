using System;
using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;

namespace Syvetix.EFP.Totalers
{
	/// <summary>
	/// Totaler for the Annual Withholding.
	/// </summary>
	/// <seealso cref="Syvetix.EFP.IEFPTotaler" />
	public partial class AnnualWithholdingFilingTotaler : IEFPTotaler
	{
		/// <summary>
		/// Determines whether a particular submission type is supported.
		/// </summary>
		/// <param name="submissionType">Type of the submission.</param>
		/// <returns>
		///   <c>true</c> if the specified submission type is supported; otherwise, <c>false</c>.
		/// </returns>
		public bool SupportsSubmissionType(SubmissionType submissionType)
		{
			// Both a plain filing and a combined filing-and-payment go through this totaler, while
			// a payment alone does not.
			if (submissionType == SubmissionType.Filing || submissionType == SubmissionType.FilingAndPayment)
				return true;
			return false;
		}

		/// <summary>
		/// Determines whether a particular atlas type is supported.
		/// </summary>
		/// <param name="atlasType">Type of the atlas.</param>
		/// <returns>
		///   <c>true</c> if the specified atlas type is supported; otherwise, <c>false</c>.
		/// </returns>
		public bool SupportsAtlasType(string atlasType)
		{
			// The match is exact and case-sensitive, and a null atlas type returns false. Any
			// change to the caption string must be made here as well.
			if (atlasType == "Annual Withholding")
				return true;
			return false;
		}

		/// <summary>
		/// Determines whether a particular jurisdiction is supported.
		/// </summary>
		/// <param name="jurisdiction">The jurisdiction.</param>
		/// <returns>
		///   <c>true</c> if the specified jurisdiction is supported; otherwise, <c>false</c>.
		/// </returns>
		public bool SupportsJurisdiction(string jurisdiction)
		{
			// Every jurisdiction is accepted, so the submission type and atlas type are the only
			// filters.
			return true;
		}
	}
}
