using System;


namespace Syvetix.EFP.DeadlineCalculator.FilingWorkers
{
    /// <summary>
    /// Works out the next city withholding filing for Dublin, the only city here with a
    /// semi-monthly schedule. It returns null when no filing applies.
    /// </summary>
    internal class OHBDublinWithholdingFilingWorker : FilingWorker
    {
        /// <summary>
        /// Indicates TJ
        /// </summary>
        public override bool SupportsTJ(TypeJur tj)
        {
            //TJ - Withholding, US-OH-DublinCity
            return tj == new TypeJur("Withholding", "US-OH-DublinCity");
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
                // A MinValue input is replaced with January 1 of the current local year. This also
                // places it in the first half-month branch below.
                DateTime now = DateTime.Now;
                periodEndDateOfMostRecentFiling = new DateTime(now.Year, 1, 1);
            }

            //Is there any filing 
            EFiling atlasFilingInfo = Main.GetSpecificAtlasFilingInformationFor(tj, frequencyOfPaymentAssociatedWithThisFiling);

            //WPIN 10001882
            //If there is no filing information in AFI then this TJ does not require filing.
            if (atlasFilingInfo == null)
            {
                // Without filing information for this city and frequency, no filing is produced.
                return null;
            }


            FilingWorkerCalculations filingWorkerResult = new FilingWorkerCalculations();
            filingWorkerResult.TJ = new TypeJur(tj.Type, tj.Jurisdiction);




            // Handles exactly "Quarterly", "Monthly" and "Semi-Monthly". Any other string returns
            // null.
            switch (frequencyOfPaymentAssociatedWithThisFiling)
            {
                // The quarter holding the last period end is used, moved one quarter on when no
                // liability is found from the next day to its end. The move happens only once.
                case "Quarterly":
                    {
                        //WPIN 10001883
                        filingWorkerResult.ReportingPeriodStart = DTGetFirstDayOfQuarter(periodEndDateOfMostRecentFiling);
                        //Check date from the end of most recent filing period through last day of the first quarter reporting period, to determine if any wage is paid. 
                        if (payrollViewer.GetPaymentLiability(new TypeJur("Withholding", tj.Jurisdiction), periodEndDateOfMostRecentFiling.AddDays(1), DTGetLastDayOfQuarter(filingWorkerResult.ReportingPeriodStart)) <= 0)
                            filingWorkerResult.ReportingPeriodStart = DTGetFirstDayOfNextQuarter(filingWorkerResult.ReportingPeriodStart);

                        // For example, a quarter ending June 30 is due July 31, the last day of
                        // the next month.
                        filingWorkerResult.ReportingPeriodEnd = DTGetLastDayOfQuarter(filingWorkerResult.ReportingPeriodStart);
                        filingWorkerResult.FilingDueDateUTC = DTGetLastDayOfNextMonth(filingWorkerResult.ReportingPeriodEnd);
                        filingWorkerResult.FilingFrequency = "Quarterly";
                        filingWorkerResult.ReportingPeriodName = DTGetQuarterNameWithSuffixAndYear(filingWorkerResult.ReportingPeriodEnd);
                        break;
                    }


                // The month holding the last period end is used, or the next month when it shows
                // no liability. One step at most.
                case "Monthly":
                    {
                        //WPIN 10001884 
                        filingWorkerResult.ReportingPeriodStart = DTGetFirstDayOfMonth(periodEndDateOfMostRecentFiling);
                        //Check date from the end of most recent filing period through last day of the first calendar month reporting period, to determine if any wage is paid. 
                        if (payrollViewer.GetPaymentLiability(new TypeJur("Withholding", tj.Jurisdiction), periodEndDateOfMostRecentFiling.AddDays(1), DTGetLastDayOfMonth(filingWorkerResult.ReportingPeriodStart)) <= 0)
                            filingWorkerResult.ReportingPeriodStart = DTGetFirstDayOfNextMonth(filingWorkerResult.ReportingPeriodStart);

                        // Due on the 15th of the next month, for example February 28 to March 15.
                        filingWorkerResult.ReportingPeriodEnd = DTGetLastDayOfMonth(filingWorkerResult.ReportingPeriodStart);
                        //WPIN 10002585
                        filingWorkerResult.FilingDueDateUTC = DTGetDayOfNextMonth(filingWorkerResult.ReportingPeriodEnd, 15);
                        filingWorkerResult.FilingFrequency = "Monthly";
                        filingWorkerResult.ReportingPeriodName = "Monthly";
                        break;
                    }

                // A month is split into two halves: the 1st to the 15th, and the 16th to month
                // end. The half holding the last period end is used, or the next half when it
                // shows no liability after that end. One step at most.
                case "Semi-Monthly":
                    {
                        //WPIN 10001885 
                        //On or Before 15
                        if (periodEndDateOfMostRecentFiling < DTGetDayOfMonth(periodEndDateOfMostRecentFiling, 16))
                        {
                            // First half: the liability window runs from the day after the last
                            // period end through the 15th of the same month.
                            filingWorkerResult.ReportingPeriodStart = DTGetFirstDayOfMonth(periodEndDateOfMostRecentFiling);
                            //Check date from the end of most recent filing period through last day of the first calendar month reporting period, to determine if any wage is paid. 
                            if (payrollViewer.GetPaymentLiability(new TypeJur("Withholding", tj.Jurisdiction), periodEndDateOfMostRecentFiling.AddDays(1), DTGetDayOfMonth(filingWorkerResult.ReportingPeriodStart, 15)) <= 0)
                                filingWorkerResult.ReportingPeriodStart = DTGetDayOfMonth(filingWorkerResult.ReportingPeriodStart, 16);
                        }
                        else
                        {
                            //WPIN 10001889
                            //After the 15TH
                            filingWorkerResult.ReportingPeriodStart = DTGetDayOfMonth(periodEndDateOfMostRecentFiling, 16);
                            //Check date from the end of most recent filing period through last day of the first calendar month reporting period, to determine if any wage is paid. 
                            if (payrollViewer.GetPaymentLiability(new TypeJur("Withholding", tj.Jurisdiction), periodEndDateOfMostRecentFiling.AddDays(1), DTGetLastDayOfMonth(filingWorkerResult.ReportingPeriodStart)) <= 0)
                                filingWorkerResult.ReportingPeriodStart = DTGetFirstDayOfNextMonth(filingWorkerResult.ReportingPeriodStart);
                        }
                        if (filingWorkerResult.ReportingPeriodStart.Day == 1)
                        {
                            // The period ends on the 15th. For example, a last end of March 10
                            // gives March 1 to March 15.
                            filingWorkerResult.ReportingPeriodEnd = DTGetDayOfMonth(filingWorkerResult.ReportingPeriodStart, 15);
                            filingWorkerResult.FilingDueDateUTC = DTGetDayOfMonth(filingWorkerResult.ReportingPeriodEnd, 15);
                        }
                        else
                        {
                            // Second half: the period runs from the 16th through the last day of
                            // the month. For example, a last end of March 20 gives March 16 to
                            // March 31.
                            filingWorkerResult.ReportingPeriodEnd = DTGetLastDayOfMonth(filingWorkerResult.ReportingPeriodStart);
                            filingWorkerResult.FilingDueDateUTC = DTGetLastDayOfMonth(filingWorkerResult.ReportingPeriodEnd);
                        }
                        //WPIN 10002138
                        filingWorkerResult.FilingFrequency = "Semi-Monthly";
                        // The name is the fixed text "Semi-Monthly", with no date, so the period
                        // dates alone tell the two halves apart.
                        filingWorkerResult.ReportingPeriodName = "Semi-Monthly";
                        break;
                    }

                default:
                    //WPIN 10001882
                    return null;

            }

            return filingWorkerResult;
        }
    }
}
