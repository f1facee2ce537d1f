// The project's client proxy for the Syvetix EFP web service (SOAP 1.1 basic binding, document/literal), written in
// the form of a generated web reference. Its address is the appSetting "EFPWebServiceUrl" of the running program's
// .config; its data contracts are in Syvetix.EFP.EFPCommon.EFPWebServiceSpace.
namespace Syvetix.EFP.EFPCommon {
    using System.Configuration;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using Syvetix.EFP.EFPCommon.EFPWebServiceSpace;

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [WebServiceBindingAttribute(Name="BasicHttpBinding_IEFPWebService", Namespace=EFPWebService.Ns)]
    public partial class EFPWebService : SoapHttpClientProtocol {

        internal const string Ns = "http://tempuri.org/";

        /// <summary>
        /// A client for each call, so it always reads the current address setting.
        /// </summary>
        public static EFPWebService Client {
            get { return new EFPWebService(); }
        }

        public EFPWebService() {
            this.Url = ConfigurationManager.AppSettings["EFPWebServiceUrl"];
        }

        [SoapDocumentMethodAttribute(Ns + "IEFPWebService/GetTransmitterControlCode")]
        public string GetTransmitterControlCode(string filingType) {
            object[] results = this.Invoke("GetTransmitterControlCode", new object[] { filingType });
            return ((string)(results[0]));
        }

        [SoapDocumentMethodAttribute(Ns + "IEFPWebService/GetAllDataProviderFields")]
        [return: XmlArrayItemAttribute(Namespace=DataProviderField.Ns)]
        public DataProviderField[] GetAllDataProviderFields() {
            object[] results = this.Invoke("GetAllDataProviderFields", new object[0]);
            return ((DataProviderField[])(results[0]));
        }

        /// <summary>
        /// The filing catalogue: every filing the service knows, with its AtlasID, type, jurisdiction and frequency.
        /// </summary>
        [SoapDocumentMethodAttribute(Ns + "IEFPWebService/GetAllFilingInfos")]
        [return: XmlArrayItemAttribute(Namespace=DataProviderField.Ns)]
        public FilingInfo[] GetAllFilingInfos() {
            object[] results = this.Invoke("GetAllFilingInfos", new object[0]);
            return ((FilingInfo[])(results[0]));
        }
    }
}
