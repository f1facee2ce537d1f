using System;
using System.Collections.Generic;
using System.Linq;
using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;

namespace Syvetix.EFP
{
    /// <summary>
    /// The build of a filing: chooses its totaler and runs its validators, from every IEFPTotaler and IEFPValidator of
    /// this assembly (internal ones included) whose three Supports* accept the filing.
    /// </summary>
    public static partial class EFPCore
    {
        /// <summary>
        /// "Quarter-Monthly", "Semi-Monthly", "Monthly", "Quarterly" or "Annual": the frequency whose period is as
        /// long as the reporting period (both days included).
        /// </summary>
        public static string GetFilingFrequencyFromReportingDates(DateTime reportingPeriodStart, DateTime reportingPeriodEnd)
        {
            int days = (reportingPeriodEnd.Date - reportingPeriodStart.Date).Days + 1;
            return days <= 9 ? "Quarter-Monthly" : days <= 16 ? "Semi-Monthly" : days <= 31 ? "Monthly" : days <= 92 ? "Quarterly" : "Annual";
        }

        /// <summary>
        /// The totaler of the filing: of those that accept it, the one with the lowest Priority; at equal priority the
        /// first by class name, which puts the catch-all _Default totalers last. Null when none accepts it.
        /// </summary>
        public static IEFPTotaler GetTotaler(SubmissionType submissionType, string atlasType, string jurisdiction)
        {
            return Create<IEFPTotaler>().Where(t => t.SupportsSubmissionType(submissionType) && t.SupportsAtlasType(atlasType) && t.SupportsJurisdiction(jurisdiction))
                .OrderBy(t => t.Priority).ThenBy(t => t.GetType().Name, StringComparer.Ordinal).FirstOrDefault();
        }

        /// <summary>
        /// Runs every validator that accepts the filing (jurisdiction fileInfo.Jurisdiction) on each company of the
        /// provider, before the e-file is built or, with validateAfterFileBuild, after it; returns their errors.
        /// </summary>
        public static List<EFPError> Validate(IDataProvider dataProvider, SubmissionType submissionType, SourceWorkspaceType sourceWorkspaceType,
            int sourceWorkspaceID, string atlasType, int atlasID, DateTime reportingPeriodStart, DateTime reportingPeriodEnd, FilingInfo fileInfo,
            PaymentInfo payInfo, bool validateAfterFileBuild)
        {
            string jurisdiction = fileInfo.Jurisdiction;
            var errors = new List<EFPError>();
            foreach (IEFPValidator validator in Create<IEFPValidator>().Where(v => v.SupportsSubmissionType(submissionType) && v.SupportsAtlasType(atlasType) && v.SupportsJurisdiction(jurisdiction)))
                foreach (Dictionary<string, object> company in dataProvider.Companies)
                    errors.AddRange(validator.Validate(dataProvider, submissionType, sourceWorkspaceType, sourceWorkspaceID, atlasType, jurisdiction, atlasID,
                        reportingPeriodStart, reportingPeriodEnd, company.GetString("CompanyID"), company.GetString("CompanyName"), company, fileInfo, payInfo,
                        validateAfterFileBuild));
            return errors;
        }

        /// <summary>One new instance of each class of this assembly that implements T.</summary>
        static IEnumerable<T> Create<T>()
        {
            return typeof(EFPCore).Assembly.GetTypes().Where(t => typeof(T).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface)
                .Select(t => (T)Activator.CreateInstance(t, true));
        }
    }
}
