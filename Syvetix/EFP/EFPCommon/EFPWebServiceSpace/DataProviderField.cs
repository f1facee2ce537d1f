using System.Xml.Serialization;

namespace Syvetix.EFP.EFPCommon.EFPWebServiceSpace
{
    /// <summary>
    /// A field of the data-provider catalogue that the EFP web service returns: the snapshot table and loop it
    /// belongs to, its .NET type name and its order.
    /// </summary>
    [XmlType(Namespace = DataProviderField.Ns)]
    public class DataProviderField
    {
        internal const string Ns = "http://schemas.datacontract.org/2004/07/Syvetix.EFP.WebService";

        public string Name { get; set; }
        public string SqlDataProviderTableName { get; set; }
        public string DataType { get; set; }
        public string DataProviderLoop { get; set; }
        public int OrderBy { get; set; }
    }
}
