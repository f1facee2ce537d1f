using System.Collections.Generic;

namespace Syvetix.EFP
{
	/// <summary>
	/// Information used to help different entities on different workspaces (who use different
	/// liabilityTotalNames/paymentTotalNames) check for liabilities missing payments (CompanyHandler) or 
	/// prior-year unpaid liabilities (LiabilityTotaler)
	/// </summary>
	public class LiabilityCheckInfo
	{
	    public string CompanyName { get; set; }
        public List<string> LiabilityTotalNames { get; set; }
        public List<string> PaymentTotalNames { get; set; }

        public LiabilityCheckInfo(string companyName, string liabilityTotalName, string paymentTotalName)
		{
			// Each single name is wrapped in a one-item list, so the rest of the class always
			// works with lists. A null name becomes a list holding null rather than an empty list.
			Init(companyName, new List<string> { liabilityTotalName }, new List<string> { paymentTotalName });
		}

		public LiabilityCheckInfo(string companyName, List<string> liabilityTotalNames, List<string> paymentTotalNames)
		{
			Init(companyName, liabilityTotalNames, paymentTotalNames);
		}

		private void Init(string companyName, List<string> liabilityTotalNames, List<string> paymentTotalNames)
		{
			CompanyName = companyName;
			// The caller's lists are kept as they are rather than copied, so later changes to them
			// show up here.
			LiabilityTotalNames = liabilityTotalNames;
			PaymentTotalNames = paymentTotalNames;			
		}
	}
}
