using System;


namespace Syvetix.EFP.DeadlineCalculator.FilingWorkers
{
    /// <summary>
    /// Works out the next city withholding filing for Trenton. It returns null when there is no
    /// filing information or the frequency is not handled.
    /// </summary>
    internal class OHTrentonWithholdingFilingWorker : FilingWorker
    {
        /// <summary>
        /// Indicates TJ
        /// </summary>
        public override bool SupportsTJ(TypeJur tj)
        {
            //WPIN 10001177 
            //TJ - Withholding, US-OH-TrentonCity
            //Trenton no filing or payment generated. Not in AFI, not in ACAI.
            return tj == new TypeJur("Withholding", "US-OH-TrentonCity");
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
                // A missing previous period end arrives as DateTime.MinValue. It is replaced with
                // January 1 of the current year on the local clock, so the wage check below starts
                // on January 2.
                DateTime now = DateTime.Now;
                periodEndDateOfMostRecentFiling = new DateTime(now.Year, 1, 1);
            }

            //Is there any filing 
            EFiling atlasFilingInfo = Main.GetSpecificAtlasFilingInformationFor(tj, frequencyOfPaymentAssociatedWithThisFiling);

            //WPIN 10001905
            //If there is no filing information in AFI then this TJ does not require filing.
            if (atlasFilingInfo == null)
            {
                // A null result means this city needs no filing, so callers must handle null.
                return null;
            }


            FilingWorkerCalculations filingWorkerResult = new FilingWorkerCalculations();
            // Copies the type and jurisdiction into a new TypeJur rather than reusing the caller's
            // instance.
            filingWorkerResult.TJ = new TypeJur(tj.Type, tj.Jurisdiction);




            // Frequencies are matched as exact, case-sensitive strings. Any other value falls to
            // the default case and produces no filing.
            switch (frequencyOfPaymentAssociatedWithThisFiling)
            {
                // The first candidate is the quarter that holds the last period end. If no wages
                // were paid from the day after that end through the candidate quarter's last day,
                // the start moves one quarter on. The move happens at most once.
                case "Quarterly":
                    {
                        //WPIN 10001179 
                        filingWorkerResult.ReportingPeriodStart = DTGetFirstDayOfQuarter(periodEndDateOfMostRecentFiling);
                        //Check date from the end of most recent filing period through last day of the first quarter reporting period, to determine if any wage is paid. 
                        if (payrollViewer.GetPaymentLiability(new TypeJur("Withholding", tj.Jurisdiction), periodEndDateOfMostRecentFiling.AddDays(1), DTGetLastDayOfQuarter(filingWorkerResult.ReportingPeriodStart)) <= 0)
                            filingWorkerResult.ReportingPeriodStart = DTGetFirstDayOfNextQuarter(filingWorkerResult.ReportingPeriodStart);

                        // The end and name are taken from the possibly advanced start, so they
                        // follow the skip. For example, a quarter ending March 31 is due on the
                        // last day of the next month, April 30.
                        filingWorkerResult.ReportingPeriodEnd = DTGetLastDayOfQuarter(filingWorkerResult.ReportingPeriodStart);
                        filingWorkerResult.FilingDueDateUTC = DTGetLastDayOfNextMonth(filingWorkerResult.ReportingPeriodEnd);
                        filingWorkerResult.FilingFrequency = "Quarterly";
                        filingWorkerResult.ReportingPeriodName = DTGetQuarterNameWithSuffixAndYear(filingWorkerResult.ReportingPeriodEnd);
                        break;
                    }


                // Same rule as quarterly, applied to calendar months. An empty month moves the
                // start to the next month, and only once.
                case "Monthly":
                    {
                        //WPIN 10001178
                        filingWorkerResult.ReportingPeriodStart = DTGetFirstDayOfMonth(periodEndDateOfMostRecentFiling);
                        //Check date from the end of most recent filing period through last day of the first calendar month reporting period, to determine if any wage is paid. 
                        if (payrollViewer.GetPaymentLiability(new TypeJur("Withholding", tj.Jurisdiction), periodEndDateOfMostRecentFiling.AddDays(1), DTGetLastDayOfMonth(filingWorkerResult.ReportingPeriodStart)) <= 0)
                            filingWorkerResult.ReportingPeriodStart = DTGetFirstDayOfNextMonth(filingWorkerResult.ReportingPeriodStart);

                        filingWorkerResult.ReportingPeriodEnd = DTGetLastDayOfMonth(filingWorkerResult.ReportingPeriodStart);
                        // For example, a January period ending January 31 is due on the last day
                        // of February.
                        filingWorkerResult.FilingDueDateUTC = DTGetLastDayOfNextMonth(filingWorkerResult.ReportingPeriodEnd);
                        filingWorkerResult.FilingFrequency = "Monthly";
                        filingWorkerResult.ReportingPeriodName = "Monthly";
                        break;
                    }

                default:
                    return null;

            }

            return filingWorkerResult;
        }
    }
}
