// The project's client proxy for the Syvetix GSService web service (SOAP 1.1, document/literal), written in the form
// of a generated web reference. Its address is the appSetting "GSServiceUrl" of the running program's .config.
namespace Syvetix.InternetFilers.com.syvetix.www {
    using System;
    using System.Configuration;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [WebServiceBindingAttribute(Name="GSServiceSoap", Namespace=GSService.Ns)]
    public partial class GSService : SoapHttpClientProtocol {

        /// <summary>
        /// This one constant is the binding's namespace, the prefix of every SOAPAction (Ns plus
        /// the method name) and the XML namespace of EFileInfo and GSLocalTaxCodeMapping, so
        /// changing it changes all three.
        /// </summary>
        internal const string Ns = "http://www.syvetix.com/webservices/gsservice/";

        public GSService() {
            // The address is read once per instance, at construction. AppSettings gives null for a
            // missing key, which leaves Url unset until the caller assigns one.
            this.Url = ConfigurationManager.AppSettings["GSServiceUrl"];
        }

        [SoapDocumentMethodAttribute(Ns + "StoreEFileSubmissionEncrypted2")]
        public void StoreEFileSubmissionEncrypted2(string key, EFileInfo info, string companyName) {
            // Invoke sends the arguments as the request's elements in this order. Nothing is
            // returned, and a SOAP fault from the service surfaces as an exception.
            this.Invoke("StoreEFileSubmissionEncrypted2", new object[] { key, info, companyName });
        }

        [SoapDocumentMethodAttribute(Ns + "GetLastEFileSubmission")]
        public DateTime GetLastEFileSubmission(string key, EFileInfo info) {
            // results[0] holds the deserialized return element, and the cast throws if the
            // response carries another type. The other calls read their result the same way.
            object[] results = this.Invoke("GetLastEFileSubmission", new object[] { key, info });
            return ((DateTime)(results[0]));
        }

        [SoapDocumentMethodAttribute(Ns + "GetSSAPassword")]
        public string GetSSAPassword(string key) {
            object[] results = this.Invoke("GetSSAPassword", new object[] { key });
            return ((string)(results[0]));
        }

        [SoapDocumentMethodAttribute(Ns + "GetIRSPassword")]
        public string GetIRSPassword(string key) {
            object[] results = this.Invoke("GetIRSPassword", new object[] { key });
            return ((string)(results[0]));
        }

        [SoapDocumentMethodAttribute(Ns + "GetFIREContactName")]
        public string GetFIREContactName(string key) {
            object[] results = this.Invoke("GetFIREContactName", new object[] { key });
            return ((string)(results[0]));
        }

        [SoapDocumentMethodAttribute(Ns + "GetFIREContactEmail")]
        public string GetFIREContactEmail(string key) {
            object[] results = this.Invoke("GetFIREContactEmail", new object[] { key });
            return ((string)(results[0]));
        }

        [SoapDocumentMethodAttribute(Ns + "GetFireTCC")]
        public string GetFireTCC(string key, string formType) {
            object[] results = this.Invoke("GetFireTCC", new object[] { key, formType });
            return ((string)(results[0]));
        }

        [SoapDocumentMethodAttribute(Ns + "GetAllPaAct32GSLocalTaxCodeMappings")]
        public GSLocalTaxCodeMapping[] GetAllPaAct32GSLocalTaxCodeMappings(string password) {
            // Unlike the other calls, this one takes a password rather than the key.
            object[] results = this.Invoke("GetAllPaAct32GSLocalTaxCodeMappings", new object[] { password });
            return ((GSLocalTaxCodeMapping[])(results[0]));
        }
    }

    [System.SerializableAttribute()]
    [XmlTypeAttribute(Namespace=GSService.Ns)]
    public class EFileInfo {
        /// <summary>
        /// XmlSerializer writes these public properties as elements in declaration order, writes
        /// the byte arrays as base64 text, and leaves null ones out.
        /// </summary>
        public byte[] ReturnFile { get; set; }
        public byte[] GSFFile { get; set; }
        public string TaxType { get; set; }
        public string SubType { get; set; }
        public string CompanyName { get; set; }
    }

    [System.SerializableAttribute()]
    [XmlTypeAttribute(Namespace=GSService.Ns)]
    public class GSLocalTaxCodeMapping {
        /// <summary>
        /// XmlSerializer fills these from the response through the public setters, so the type
        /// needs its parameterless constructor and settable properties.
        /// </summary>
        public string GSLocalTaxCode { get; set; }
        public string State { get; set; }
        public string LocalCode { get; set; }
        public string MunicipalityCode { get; set; }
        public string Description { get; set; }
    }
}
