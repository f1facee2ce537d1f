using System.Collections.Generic;

namespace Syvetix.EFP
{
    public static class ValidationHelper
    {
        /// <summary>
        /// Adds a warning for the company to errors when its payments differ from its liabilities; never throws.
        /// </summary>
        public static void ValidatePaymentsEqualLiabilities(decimal liabilities, decimal payments, List<EFPError> errors, string companyName)
        {
            if (liabilities != payments)
                errors.Add(new EFPError(string.Format("The payments ({0:N2}) do not equal the liabilities ({1:N2}).", payments, liabilities),
                    EFPErrorType.Validation, EFPErrorSeverity.Warning, null, null, companyName));
        }
    }
}
