using System.Runtime.Serialization;
using System.ServiceModel;

namespace Syvetix.EFP.EFPCommon.EFPWebServiceSpace
{
    #region Common

    [System.CodeDom.Compiler.GeneratedCode("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Name = "AccountType", Namespace = "http://schemas.datacontract.org/2004/07/Syvetix.EFP.WebService")]
    public enum AccountType
    {
        [EnumMember]
        CreditCard,
        [EnumMember]
        BankAccount
    }

    #endregion

}
