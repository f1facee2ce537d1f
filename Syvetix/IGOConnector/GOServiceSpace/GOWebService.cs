// The project's client proxy for the Syvetix GO web service (SOAP 1.1, document/literal), written in the form of a
// generated web reference. Its address is the appSetting "GOWebServiceUrl" of the running program's .config.
namespace IGOConnector.GOServiceSpace {
    using System.Configuration;
    using System.Web.Services;
    using System.Web.Services.Protocols;

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [WebServiceBindingAttribute(Name="GOWebServiceSoap", Namespace=GOWebService.Ns)]
    public partial class GOWebService : SoapHttpClientProtocol {

        internal const string Ns = "http://www.syvetix.com/webservices/gowebservice/";

        public GOWebService() {
            this.Url = ConfigurationManager.AppSettings["GOWebServiceUrl"];
        }

        [SoapDocumentMethodAttribute(Ns + "UploadSyncDataFile")]
        public void UploadSyncDataFile(string key, int parentCompanyID, int syncID, byte[] file, string fileName, bool compressed, string destination) {
            this.Invoke("UploadSyncDataFile", new object[] { key, parentCompanyID, syncID, file, fileName, compressed, destination });
        }
    }
}
