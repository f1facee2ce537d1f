using System.Xml.Serialization;

namespace Syvetix.EFP.EFPCommon.EFPWebServiceSpace
{
    /// <summary>
    /// A filing of the EFP web service's catalogue (GetAllFilingInfos), as builds, totalers and validators read it: its
    /// AtlasID, its type ("Withholding", "Annual Withholding", "Unemployment", "1099-MISC", ...), its jurisdiction ("US",
    /// "US-OH", "US-PA-..."), its frequency ("Monthly", "Quarterly", "Annual", ... or "Calculated", which a totaler
    /// replaces by the frequency of the reporting dates) and its name; for its returns, their CRM tax type and subtype
    /// ("941", "W2", "1099" and "MISC", "SUTA" and the state, ...).
    /// </summary>
    [XmlType(Namespace = DataProviderField.Ns)]
    public class FilingInfo
    {
        public int AtlasID { get; set; }
        public string Type { get; set; }
        public string Jurisdiction { get; set; }
        public string DefaultFrequency { get; set; }
        public string FriendlyName { get; set; }
        public string CrmMagMediaType { get; set; }
        public string CrmSubType { get; set; }
    }

    /// <summary>
    /// A payment of the EFP web service, handed to the validators with its filing.
    /// </summary>
    [XmlType(Namespace = DataProviderField.Ns)]
    public class PaymentInfo
    {
    }
}
