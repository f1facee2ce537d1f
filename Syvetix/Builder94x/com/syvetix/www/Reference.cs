namespace Builder94x.com.syvetix.www {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://services.example/MagNET")]
    public enum EFileReturnType {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("_941")]
        Form941,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("_1099")]
        Form1099,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("W2")]
        FormW2,
    }
    
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://services.example/MagNET")]
    public enum EFileType {
        
        /// <remarks/>
        FTP,
        
        /// <remarks/>
        Email,
        
        /// <remarks/>
        BBS,
        
        /// <remarks/>
        EFT,
        
        /// <remarks/>
        Website,
    }
}
