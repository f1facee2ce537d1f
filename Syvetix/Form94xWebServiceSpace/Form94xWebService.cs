// The project's client proxy for the Syvetix Form 94x web service (SOAP 1.1, document/literal), written in the form
// of a generated web reference. Its address is the appSetting "Form94xWebServiceUrl" of the running program's .config.
namespace Syvetix.Form94xWebServiceSpace {
    using System;
    using System.Configuration;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [WebServiceBindingAttribute(Name="Form94xWebServiceSoap", Namespace=Form94xWebService.Ns)]
    public partial class Form94xWebService : SoapHttpClientProtocol {

        internal const string Ns = "http://www.syvetix.com/webservices/form94xwebservice/";

        public Form94xWebService() {
            this.Url = ConfigurationManager.AppSettings["Form94xWebServiceUrl"];
        }

        [SoapDocumentMethodAttribute(Ns + "GetReductionRates")]
        public StateReductionRate[] GetReductionRates(string passcode, DateTime yearEnd) {
            object[] results = this.Invoke("GetReductionRates", new object[] { passcode, yearEnd });
            return ((StateReductionRate[])(results[0]));
        }
    }

    [System.SerializableAttribute()]
    [XmlTypeAttribute(Namespace=Form94xWebService.Ns)]
    public class StateReductionRate {
        public string State { get; set; }
        public decimal ReductionRate { get; set; }
    }
}
