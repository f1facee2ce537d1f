using System;


namespace Syvetix.EFP.DeadlineCalculator.FilingWorkers
{
    /// <summary>
    /// Works out the next city withholding filing for Fairfield, or returns null when no filing
    /// applies.
    /// </summary>
    internal class OHFairfieldWithholdingFilingWorker : FilingWorker
    {
        /// <summary>
        /// Indicates TJ
        /// </summary>
        public override bool SupportsTJ(TypeJur tj)
        {
            //WPIN 10001149 
            //TJ - US-OH-FairfieldCity, Withholding
            //Fairfield no filing or payment generated. Not in AFI, not in ACAI.
            return tj == new TypeJur("Withholding", "US-OH-FairfieldCity");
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
                // When there is no previous filing date, January 1 of the current local year
                // stands in. The wage check therefore begins January 2.
                DateTime now = DateTime.Now;
                periodEndDateOfMostRecentFiling = new DateTime(now.Year, 1, 1);
            }

            //Is there any filing 
            EFiling atlasFilingInfo = Main.GetSpecificAtlasFilingInformationFor(tj, frequencyOfPaymentAssociatedWithThisFiling);

            //WPIN 10001914
            //If there is no filing information in AFI then this TJ does not require filing.
            if (atlasFilingInfo == null)
            {
                // Missing filing information means no filing is required, and null is returned.
                return null;
            }


            FilingWorkerCalculations filingWorkerResult = new FilingWorkerCalculations();
            filingWorkerResult.TJ = new TypeJur(tj.Type, tj.Jurisdiction);




            // Only exact "Quarterly" and "Monthly" strings produce a result.
            switch (frequencyOfPaymentAssociatedWithThisFiling)
            {
                // Starts from the quarter holding the last period end. If no liability exists from
                // the next day to that quarter's end, the start advances one quarter, once.
                case "Quarterly":
                    {
                        //WPIN 10001152 
                        filingWorkerResult.ReportingPeriodStart = DTGetFirstDayOfQuarter(periodEndDateOfMostRecentFiling);
                        //Check date from the end of most recent filing period through last day of the first quarter reporting period, to determine if any wage is paid. 
                        if (payrollViewer.GetPaymentLiability(new TypeJur("Withholding", tj.Jurisdiction), periodEndDateOfMostRecentFiling.AddDays(1), DTGetLastDayOfQuarter(filingWorkerResult.ReportingPeriodStart)) <= 0)
                            filingWorkerResult.ReportingPeriodStart = DTGetFirstDayOfNextQuarter(filingWorkerResult.ReportingPeriodStart);

                        // For example, a quarter ending September 30 is due October 31, the last
                        // day of the next month.
                        filingWorkerResult.ReportingPeriodEnd = DTGetLastDayOfQuarter(filingWorkerResult.ReportingPeriodStart);
                        //WPIN 10002593 
                        filingWorkerResult.FilingDueDateUTC = DTGetLastDayOfNextMonth(filingWorkerResult.ReportingPeriodEnd);
                        filingWorkerResult.FilingFrequency = "Quarterly";
                        filingWorkerResult.ReportingPeriodName = DTGetQuarterNameWithSuffixAndYear(filingWorkerResult.ReportingPeriodEnd);
                        break;
                    }


                // The month holding the last period end is used, or the next month when it shows
                // no liability. There is one step at most.
                case "Monthly":
                    {
                        //WPIN 10001150
                        filingWorkerResult.ReportingPeriodStart = DTGetFirstDayOfMonth(periodEndDateOfMostRecentFiling);
                        //Check date from the end of most recent filing period through last day of the first calendar month reporting period, to determine if any wage is paid. 
                        if (payrollViewer.GetPaymentLiability(new TypeJur("Withholding", tj.Jurisdiction), periodEndDateOfMostRecentFiling.AddDays(1), DTGetLastDayOfMonth(filingWorkerResult.ReportingPeriodStart)) <= 0)
                            filingWorkerResult.ReportingPeriodStart = DTGetFirstDayOfNextMonth(filingWorkerResult.ReportingPeriodStart);

                        // Due on the 15th of the following month, for example May 31 to June 15.
                        filingWorkerResult.ReportingPeriodEnd = DTGetLastDayOfMonth(filingWorkerResult.ReportingPeriodStart);
                        //WPIN 10002351
                        filingWorkerResult.FilingDueDateUTC = DTGetDayOfNextMonth(filingWorkerResult.ReportingPeriodEnd, 15);
                        filingWorkerResult.FilingFrequency = "Monthly";
                        filingWorkerResult.ReportingPeriodName = "Monthly";
                        break;
                    }

                default:
                        //WPIN 10001914
                        return null;

            }

            return filingWorkerResult;
        }
    }
}
