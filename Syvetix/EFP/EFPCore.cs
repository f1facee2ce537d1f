using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using Syvetix.EFP.EFPCommon;
using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;

namespace Syvetix.EFP
{
    /// <summary>
    /// The build of a filing: chooses its totaler and runs its validators, from every IEFPTotaler and IEFPValidator of
    /// this assembly (internal ones included) whose three Supports* accept the filing.
    /// </summary>
    public static class EFPCore
    {
        /// <summary>
        /// What a build gives: the e-file (IsPrimary) and its friendly copy, the errors and warnings of the
        /// validators, the creator and the totaler, the totals, and the snapshot's e-parameters.
        /// </summary>
        public class BuildResult
        {
            public List<EFile> Files = new List<EFile>();
            public List<EFPError> Errors = new List<EFPError>();
            public List<EFPTotal> Totals = new List<EFPTotal>();
            [XmlIgnore]
            public List<SubmissionParameter> Parameters = new List<SubmissionParameter>();
        }

        /// <summary>
        /// Builds the filing of the catalogue (EFP web service) with that AtlasID: runs the validators, creates the
        /// e-file from the spec of the filing's jurisdiction and type (GetSpecFile) with the creator the spec names, totals
        /// it with the filing's totaler and runs the validators again. What cannot run (no such filing, no spec or
        /// creator, no totaler) is an error in the result; the rest still runs.
        /// </summary>
        public static BuildResult BuildForSelfSubmit(IDataProvider dataProvider, SubmissionType submissionType, int atlasID, DateTime reportingPeriodStart,
            DateTime reportingPeriodEnd, SourceWorkspaceType sourceWorkspaceType)
        {
            var result = new BuildResult();
            FilingInfo filing = EFPWebService.Client.GetAllFilingInfos().FirstOrDefault(f => f.AtlasID == atlasID);
            if (filing == null)
            {
                result.Errors.Add(new EFPError("The filing catalogue has no filing with AtlasID " + atlasID + "."));
                return result;
            }
            string name = filing.FriendlyName + " (" + filing.Jurisdiction + ", " + filing.Type + ")";
            result.Errors.AddRange(Validate(dataProvider, submissionType, sourceWorkspaceType, 0, filing.Type, atlasID, reportingPeriodStart, reportingPeriodEnd, filing, null, false));
            string spec = GetSpecFile(filing.Jurisdiction, filing.Type), creatorType = spec == null ? null : (string)XElement.Load(spec).Attribute("Creator");
            EFileCreator creator = Create<EFileCreator>().FirstOrDefault(c => spec != null && c.CreatorType == creatorType);
            if (creator == null)
                result.Errors.Add(new EFPError(spec == null ? "No spec builds " + name + "." : "No e-file creator is " + creatorType + ", which " + Path.GetFileName(spec) + " names."));
            else
            {
                byte[] friendly, file = creator.CreateEFile(File.ReadAllBytes(spec), dataProvider, out friendly);
                result.Errors.AddRange(creator.Errors);
                if (file != null)
                {
                    result.Files.Add(new EFile { FileName = creator.FileName, FileBytes = file, IsPrimary = true });
                    result.Files.Add(new EFile("Friendly") { FileName = "Friendly " + creator.FileName, FileBytes = friendly });
                }
            }
            IEFPTotaler totaler = GetTotaler(submissionType, filing.Type, filing.Jurisdiction);
            if (totaler == null)
                result.Errors.Add(new EFPError("No totaler totals " + name + " for " + submissionType + "."));
            else
                result.Totals.AddRange(totaler.GetTotals(dataProvider, filing, reportingPeriodStart, reportingPeriodEnd, creator == null ? null : creator.Totals,
                    result.Errors, sourceWorkspaceType) ?? new List<EFPTotal>());
            result.Errors.AddRange(Validate(dataProvider, submissionType, sourceWorkspaceType, 0, filing.Type, atlasID, reportingPeriodStart, reportingPeriodEnd, filing, null, true));
            result.Parameters.AddRange(dataProvider.EParameters.Select(p => new SubmissionParameter(p.GetString("Name"), p.GetString("Value"), null)));
            return result;
        }

        /// <summary>
        /// The shipped spec (Specs/ beside Syvetix.dll) whose root names that jurisdiction and type; null when none does.
        /// </summary>
        public static string GetSpecFile(string jurisdiction, string type)
        {
            return Directory.GetFiles(Path.Combine(Path.GetDirectoryName(typeof(EFPCore).Assembly.Location), "Specs"), "*.xml").FirstOrDefault(f =>
            {
                XElement root = XElement.Load(f);
                return (string)root.Attribute("Jurisdiction") == jurisdiction && (string)root.Attribute("Type") == type;
            });
        }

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
        internal static IEnumerable<T> Create<T>()
        {
            return typeof(EFPCore).Assembly.GetTypes().Where(t => typeof(T).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface)
                .Select(t => (T)Activator.CreateInstance(t, true));
        }
    }
}
