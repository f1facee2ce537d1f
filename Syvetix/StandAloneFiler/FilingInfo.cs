using System;
using System.Collections.Generic;
using System.IO;
using Syvetix.EFP;

namespace Syvetix.StandAloneFiler
{
    /// <summary>
    /// One return as the stand-alone filer built it: its output folder and e-file, its tax type and subtype (the filing
    /// catalogue's CRM names), its e-file options and the chosen one, the contact, and the agency's ID of its submission.
    /// The filer keeps it in the output folder as the filing's history (HistoryFile) once it has been submitted.
    /// </summary>
    public class FilingInfo
    {
        public const string HistoryFile = "FilingInfo.xml";

        public string OutputDirectory { get; set; }
        /// <summary>The e-file; null when the build made none.</summary>
        public string OutputFileName { get; set; }
        public string MediaLabelPath { get; set; }
        public string JurisdictionAbbr { get; set; }
        public string TaxType { get; set; }
        public string SubType { get; set; }
        /// <summary>The MagDataSet XML file the return was built from.</summary>
        public string InputXML { get; set; }
        /// <summary>The end of the reporting period.</summary>
        public DateTime RepDate { get; set; }
        public int TotalEmployees { get; set; }
        public EFileOption[] EFileOptions { get; set; }
        public EFileOption SelectedEFileOption { get; set; }
        public ContactInfo ContactInfo { get; set; } = new ContactInfo();
        public List<TransmittalFormInfo> TransmittalFormInfos { get; set; } = new List<TransmittalFormInfo>();
        /// <summary>Read back from the filing's history rather than built.</summary>
        public bool FromHistory { get; set; }
        /// <summary>The agency's ID of the submission (SSA's WFID, the FIRE file name), when it gave one.</summary>
        public string EFileID { get; set; }

        public string GetTotalsFile() { return Path.Combine(OutputDirectory, EFPBuilder.TotalsFile); }

        public string GetMessagesFile() { return Path.Combine(OutputDirectory, EFPBuilder.MessagesFile); }
    }

    /// <summary>
    /// A way to file a return, from the filing catalogue and the spec that builds it: the e-file (SpecID, the spec's ID
    /// attribute; Description, its Name; the catalogue's name where there is no spec) or, beside it, the same e-file filed
    /// by the user (Format "MANUAL"; its Description says "manually").
    /// </summary>
    public class EFileOption
    {
        public string TaxType { get; set; }
        public int SpecID { get; set; }
        public string Description { get; set; }
        public string Format { get; set; }

        public override string ToString() { return Description; }
    }

    public class ContactInfo
    {
        public string Name, Phone, PhoneExt, Email;
    }

    /// <summary>A transmittal form that goes with a return; the returns built here have none.</summary>
    public class TransmittalFormInfo
    {
    }
}
