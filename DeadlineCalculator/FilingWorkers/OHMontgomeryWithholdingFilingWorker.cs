using System;


namespace Syvetix.EFP.DeadlineCalculator.FilingWorkers
{
    /// <summary>
    /// Works out the next city withholding filing for Montgomery, or returns null when no filing
    /// applies.
    /// </summary>
    internal class OHMontgomeryWithholdingFilingWorker : FilingWorker
    {
        /// <summary>
        /// Indicates TJ
        /// </summary>
        public override bool SupportsTJ(TypeJur tj)
        {
            //WPIN 10001113
            //TJ - Withholding, US-OH-MontgomeryCity
            //Montgomery no filing or payment generated. Not in AFI, not in ACAI.
            return tj == new TypeJur("Withholding", "US-OH-MontgomeryCity");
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
                // With no previous filing (MinValue), January 1 of the current local year is used.
                // The liability window then opens on January 2.
                DateTime now = DateTime.Now;
                periodEndDateOfMostRecentFiling = new DateTime(now.Year, 1, 1);
            }

            //Is there any filing 
            EFiling atlasFilingInfo = Main.GetSpecificAtlasFilingInformationFor(tj, frequencyOfPaymentAssociatedWithThisFiling);

            //WPIN 10000849
            //If there is no filing information in AFI then this TJ does not require filing.
            if (atlasFilingInfo == null)
            {
                // When the filing lookup gives nothing, this city needs no filing, and the caller
                // receives null.
                return null;
            }


            FilingWorkerCalculations filingWorkerResult = new FilingWorkerCalculations();
            filingWorkerResult.TJ = new TypeJur(tj.Type, tj.Jurisdiction);




            // Frequency strings must match exactly. Unknown values end in the default null.
            switch (frequencyOfPaymentAssociatedWithThisFiling)
            {
                // The quarter holding the last period end is the candidate. Zero or negative
                // liability from the next day to its end moves the start one quarter on. The move
                // is a single step, not a loop.
                case "Quarterly":
                    {
                        //WPIN 10001114
                        filingWorkerResult.ReportingPeriodStart = DTGetFirstDayOfQuarter(periodEndDateOfMostRecentFiling);
                        //Check date from the end of most recent filing period through last day of the first quarter reporting period, to determine if any wage is paid. 
                        if (payrollViewer.GetPaymentLiability(new TypeJur("Withholding", tj.Jurisdiction), periodEndDateOfMostRecentFiling.AddDays(1), DTGetLastDayOfQuarter(filingWorkerResult.ReportingPeriodStart)) <= 0)
                            filingWorkerResult.ReportingPeriodStart = DTGetFirstDayOfNextQuarter(filingWorkerResult.ReportingPeriodStart);

                        // End and name come from the final start, so a skipped quarter is
                        // reflected. For example, a quarter ending June 30 is due July 31.
                        filingWorkerResult.ReportingPeriodEnd = DTGetLastDayOfQuarter(filingWorkerResult.ReportingPeriodStart);
                        //WPIN 10002351
                        filingWorkerResult.FilingDueDateUTC = DTGetLastDayOfNextMonth(filingWorkerResult.ReportingPeriodEnd);
                        filingWorkerResult.FilingFrequency = "Quarterly";
                        filingWorkerResult.ReportingPeriodName = DTGetQuarterNameWithSuffixAndYear(filingWorkerResult.ReportingPeriodEnd);
                        break;
                    }


                // The month holding the last period end is used, or the next month when that month
                // shows no liability. The move happens only once.
                case "Monthly":
                    {
                        //WPIN 10001115
                        filingWorkerResult.ReportingPeriodStart = DTGetFirstDayOfMonth(periodEndDateOfMostRecentFiling);
                        //Check date from the end of most recent filing period through last day of the first calendar month reporting period, to determine if any wage is paid. 
                        if (payrollViewer.GetPaymentLiability(new TypeJur("Withholding", tj.Jurisdiction), periodEndDateOfMostRecentFiling.AddDays(1), DTGetLastDayOfMonth(filingWorkerResult.ReportingPeriodStart)) <= 0)
                            filingWorkerResult.ReportingPeriodStart = DTGetFirstDayOfNextMonth(filingWorkerResult.ReportingPeriodStart);

                        // Due on the 15th of the following month, for example April 30 to May 15.
                        filingWorkerResult.ReportingPeriodEnd = DTGetLastDayOfMonth(filingWorkerResult.ReportingPeriodStart);
                        //WPIN 10002351
                        filingWorkerResult.FilingDueDateUTC = DTGetDayOfNextMonth(filingWorkerResult.ReportingPeriodEnd, 15);
                        filingWorkerResult.FilingFrequency = "Monthly";
                        filingWorkerResult.ReportingPeriodName = "Monthly";
                        break;
                    }

                default:
                    //WPIN 10000849 
                        return null;

            }

            return filingWorkerResult;
        }
    }
}
