namespace Syvetix.EFP
{

    [System.Serializable]
    public class EFPError
    {
        public EFPError()
        {
        }

        /// <summary>
        /// Any argument left null keeps the property null, except FriendlyWho. That one always gets
        /// a display value.
        /// </summary>
        public EFPError(string error, EFPErrorType errortype = EFPErrorType.Other, EFPErrorSeverity severity = EFPErrorSeverity.Error, string companyID = null, string employeeID = null, string friendlyEmployeeOrCompanyName = null, string dataColumn = null, string agencyErrorID = null, int errorID = 0, object errorObject = null)
        {
            this.Message = error;
            this.ErrorType = errortype;
            this.CompanyID = companyID;
            this.EmployeeID = employeeID;
            this.DataColumn = dataColumn;
            this.Severity = severity;
            this.FriendlyWho = friendlyEmployeeOrCompanyName;
            // An explicit name wins. Without one, an employee ID gives "Employee ID# <id>". If
            // there is no employee ID, the fallback is "Company", even when companyID is also
            // null.
            if (this.FriendlyWho == null)
            {
                if (employeeID == null)
                {
                    this.FriendlyWho = "Company";
                }
                else
                {
                    this.FriendlyWho = "Employee ID# " + employeeID;
                }
            }

            this.ErrorID = errorID;
            this.AgencyErrorID = agencyErrorID;
            this.ErrorObject = errorObject;
        }

        public string CompanyID
        {
            get;set;
        }

        public string EmployeeID
        {
            get;
            set;
        }

        public string DataColumn
        {
            get;
            set;
        }

        public EFPErrorSeverity Severity
        {
            get;
            set;
        }

        public EFPErrorType ErrorType
        {
            get;
            set;
        }

        public string Message
        {
            get;set;
        }

        /// <summary>
        /// The constructor never sets this, so it stays null unless a caller assigns it.
        /// </summary>
        public string ErrorCode
        {
            get;
            set;
        }

        /// <summary>
        /// Defaults to 0 when the constructor is given no errorID.
        /// </summary>
        public int ErrorID
        {
            get;
            set;
        }

        /// <summary>
        /// Exported files often need to track different IDs for refund codes, etc.  This can be used to record
        /// such IDs in a way that will be available to stylesheet logic.
        /// </summary>
        public string AgencyErrorID
        {
            get;
            set;
        }

        public string FriendlyWho
        {
            get;
            set;
        }

        /// <summary>
        /// Placeholder in case calling codes find it more useful to put a complex object (e.g. a hex pay row) in the error object.
        /// </summary>
        public object ErrorObject
        {
            get;
            set;
        }

        /// <summary>
        /// Prints message, severity and type. Company and employee tags are appended only when they
        /// are non-null and non-empty, e.g. "Bad SSN (Error) (Data) E:42".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} ({1}) ({2}){3}{4}", this.Message, this.Severity.ToString(), this.ErrorType.ToString(),
                (CompanyID == null || CompanyID.Length == 0) ? "" : " C:" + CompanyID,
                (EmployeeID == null || EmployeeID.Length == 0) ? "" : " E:" + EmployeeID);
        }
    }

}
