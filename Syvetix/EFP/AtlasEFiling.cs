using System;

namespace Syvetix.EFP
{
    /// <summary>
    /// One return to build: a filing of the catalogue (AtlasID, Jurisdiction, Type) for a reporting period, as the
    /// stand-alone filer hands it to its builder.
    /// </summary>
    public class AtlasEFiling
    {
        public int AtlasID { get; set; }
        public SubmissionType SubmissionType { get; set; }
        public string Jurisdiction { get; set; }
        public string Type { get; set; }
        public string FriendlyDisplayName { get; set; }
        public DateTime ReportingPeriodBeginDate { get; set; }
        public DateTime ReportingPeriodEndDate { get; set; }
        public string CrmMagMediaType { get; set; }
        public string CrmSubType { get; set; }
    }
}
