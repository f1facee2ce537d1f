using System;


namespace Syvetix.EFP.DeadlineCalculator.FilingWorkers
{
    /// <summary>
    /// Works out the next city withholding filing for Louisville, or returns null when no filing
    /// applies.
    /// </summary>
    internal class OHLouisvilleWithholdingFilingWorker : FilingWorker
    {
        public override bool SupportsTJ(TypeJur tj)
        {
            //TJ - Withholding, US-OH-LouisvilleCity

            //WPIN 10001930 
            return tj == new TypeJur("Withholding", "US-OH-LouisvilleCity");
        }

        /// <summary>
        /// Provides filing specific calculations for a filing worker.
        /// </summary>
        /// <param name="frequencyOfPaymentAssociatedWithThisFiling">Frequency of Payment that is associated with this filing.</param>
        /// <param name="periodEndDateOfMostRecentFiling">Period end date of the most recent filing.</param>
        /// <param name="lastCheckDate">Date of last check for filing.</param>
        protected override FilingWorkerCalculations GetFilingWorkerCalculations(TypeJur tj, string frequencyOfPaymentAssociatedWithThisFiling, DateTime periodEndDateOfMostRecentFiling, DateTime lastCheckDate)
        {
            //Implementation specific items.

            //Get Filing data that will assist in calculating the next filing.
            if (periodEndDateOfMostRecentFiling == DateTime.MinValue)
            {
                // With a MinValue input, January 1 of the current local year becomes the last
                // period end. Liability is then checked from January 2.
                DateTime now = DateTime.Now;
                periodEndDateOfMostRecentFiling = new DateTime(now.Year, 1, 1);
            }

            //Is there any filing 
            EFiling atlasFilingInfo = Main.GetSpecificAtlasFilingInformationFor(tj, frequencyOfPaymentAssociatedWithThisFiling);

            //WPIN 10001930
            //If there is no filing information in AFI then this TJ does not require filing.
            if (atlasFilingInfo == null)
            {
                // No filing information means no filing, and the caller gets null.
                return null;
            }


            FilingWorkerCalculations filingWorkerResult = new FilingWorkerCalculations();
            filingWorkerResult.TJ = new TypeJur(tj.Type, tj.Jurisdiction);




            // The frequency must be exactly "Quarterly" or "Monthly". Otherwise the result is
            // null.
            switch (frequencyOfPaymentAssociatedWithThisFiling)
            {
                // The quarter holding the last period end is used unless it shows no liability
                // from the next day to its end. In that case the next quarter is used. The skip
                // happens only once.
                case "Quarterly":
                    {
                        //WPIN 10001931 
                        filingWorkerResult.ReportingPeriodStart = DTGetFirstDayOfQuarter(periodEndDateOfMostRecentFiling);
                        //Check date from the end of most recent filing period through last day of the first quarter reporting period, to determine if any wage is paid. 
                        if (payrollViewer.GetPaymentLiability(new TypeJur("Withholding", tj.Jurisdiction), periodEndDateOfMostRecentFiling.AddDays(1), DTGetLastDayOfQuarter(filingWorkerResult.ReportingPeriodStart)) <= 0)
                            filingWorkerResult.ReportingPeriodStart = DTGetFirstDayOfNextQuarter(filingWorkerResult.ReportingPeriodStart);

                        // Quarterly filings are due on the last day of the next month, for example
                        // December 31 to January 31.
                        filingWorkerResult.ReportingPeriodEnd = DTGetLastDayOfQuarter(filingWorkerResult.ReportingPeriodStart);
                        filingWorkerResult.FilingDueDateUTC = DTGetLastDayOfNextMonth(filingWorkerResult.ReportingPeriodEnd);
                        filingWorkerResult.FilingFrequency = "Quarterly";
                        filingWorkerResult.ReportingPeriodName = DTGetQuarterNameWithSuffixAndYear(filingWorkerResult.ReportingPeriodEnd);
                        break;
                    }


                // The month holding the last period end is used, advanced one month when no
                // liability is found. The advance happens at most once.
                case "Monthly":
                    {
                        //WPIN 10001932
                        filingWorkerResult.ReportingPeriodStart = DTGetFirstDayOfMonth(periodEndDateOfMostRecentFiling);
                        //Check date from the end of most recent filing period through last day of the first calendar month reporting period, to determine if any wage is paid. 
                        if (payrollViewer.GetPaymentLiability(new TypeJur("Withholding", tj.Jurisdiction), periodEndDateOfMostRecentFiling.AddDays(1), DTGetLastDayOfMonth(filingWorkerResult.ReportingPeriodStart)) <= 0)
                            filingWorkerResult.ReportingPeriodStart = DTGetFirstDayOfNextMonth(filingWorkerResult.ReportingPeriodStart);

                        // Due on the 15th of the following month, for example January 31 to
                        // February 15.
                        filingWorkerResult.ReportingPeriodEnd = DTGetLastDayOfMonth(filingWorkerResult.ReportingPeriodStart);
                        //WPIN 10002586
                        filingWorkerResult.FilingDueDateUTC = DTGetDayOfNextMonth(filingWorkerResult.ReportingPeriodEnd, 15);
                        filingWorkerResult.FilingFrequency = "Monthly";
                        filingWorkerResult.ReportingPeriodName = "Monthly";
                        break;
                    }

                default:
                    //WPIN 10001930
                    return null;

            }

            return filingWorkerResult;
        }
    }
}
