using System;

namespace IGOConnector
{
    /// <summary>
    /// A payroll company in the customer's payroll system, by the ID that system gives it.
    /// </summary>
    [Serializable]
    public class TheirCompany
    {
        public TheirCompany(string theirCompanyID, string theirCompanyName, string theirMainPhoneNumber)
        {
            TheirCompanyID = theirCompanyID;
            TheirCompanyName = theirCompanyName;
            TheirMainPhoneNumber = theirMainPhoneNumber;
        }

        public virtual string TheirCompanyID { get; set; }

        public string TheirCompanyName { get; set; }

        public string TheirMainPhoneNumber { get; set; }
    }
}
