namespace Syvetix.Forms.com.syvetix.www1 {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.syvetix.com/webservices/gsservice/")]
    public class ServiceFormRegistrationInfo {
        
        private string formtaxtypeField;
        
        private int maxempsField;
        
        private int parentcompidField;
        
        private string theiridField;
        
        private string bDSCodeField;
        
        private int formregistrationidField;
        
        public string formtaxtype {
            get {
                return this.formtaxtypeField;
            }
            set {
                this.formtaxtypeField = value;
            }
        }
        
        public int maxemps {
            get {
                return this.maxempsField;
            }
            set {
                this.maxempsField = value;
            }
        }
        
        public int parentcompid {
            get {
                return this.parentcompidField;
            }
            set {
                this.parentcompidField = value;
            }
        }
        
        public string theirid {
            get {
                return this.theiridField;
            }
            set {
                this.theiridField = value;
            }
        }
        
        public string BDSCode {
            get {
                return this.bDSCodeField;
            }
            set {
                this.bDSCodeField = value;
            }
        }
        
        public int formregistrationid {
            get {
                return this.formregistrationidField;
            }
            set {
                this.formregistrationidField = value;
            }
        }
    }
}
