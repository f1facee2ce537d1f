using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Syvetix.EFP.EFPCommon;

namespace Syvetix.EFP.DeadlineCalculator
{
    /// <summary>
    /// The deadline calculator: for a Great Plains company, the payment frequency and due date of each
    /// liability in a period, and the next return of each TJ a filing worker supports.
    /// </summary>
    public class Main
    {
        public static int Run(string[] args, TextWriter output)
        {
            if (args.Length != 6 && args.Length != 8)
            {
                output.WriteLine("Usage: DeadlineCalculator.exe <server> <database> <user> <password> <begin> <end> [<TJ> <last filed period end>]");
                return 1;
            }
            IPayrollViewer viewer = new GreatPlainsPayrollViewer(args[0], args[1], args[2], args[3]);
            Calculate(viewer, DateTime.Parse(args[4]), DateTime.Parse(args[5]), args.Length == 8 ? args[6] : null, args.Length == 8 ? DateTime.Parse(args[7]) : DateTime.MinValue, output);
            return 0;
        }

        /// <summary>
        /// filedTJ (a jurisdiction, or a TJ as printed) last filed a return for the period ending
        /// lastFiledPeriodEnd; the other TJs have filed none.
        /// </summary>
        public static void Calculate(IPayrollViewer viewer, DateTime begin, DateTime end, string filedTJ, DateTime lastFiledPeriodEnd, TextWriter output)
        {
            List<PaymentWorker> paymentWorkers = CreateWorkers<PaymentWorker>(viewer);
            List<FilingWorker> filingWorkers = CreateWorkers<FilingWorker>(viewer);
            foreach (TypeJur tj in viewer.GetAllEFPTypeJurs())
            {
                PaymentWorker paymentWorker = paymentWorkers.Find(worker => worker.SupportsTJ(tj));
                FilingWorker filingWorker = filingWorkers.Find(worker => worker.SupportsTJ(tj));
                if (paymentWorker == null && filingWorker == null)
                    output.WriteLine(tj + ": not handled");
                if (paymentWorker != null)
                    foreach (BasicLiability liability in viewer.GetPaymentLiabilitiesGroupedByDate(tj, begin, end) ?? new List<BasicLiability>())
                    {
                        TaxWithheldTransaction transaction = new TaxWithheldTransaction { TJ = tj, TransactionDate = liability.CheckDate };
                        bool due = paymentWorker.CalculateDueDate(transaction);
                        output.WriteLine(tj + ", check date " + transaction.TransactionDate.ToString("yyyy-MM-dd") + ": " + transaction.Frequency
                            + (due ? ", due " + transaction.DueDate.ToString("yyyy-MM-dd") : ", no due date for this frequency"));
                        output.WriteLine("    " + transaction.ExplanationFrequency);
                        output.WriteLine("    " + transaction.ExplanationDueDate);
                    }
                if (filingWorker == null)
                    continue;
                bool files = false;
                foreach (string frequency in new[] { "Quarterly", "Monthly", "Semi-Monthly" })
                {
                    FilingWorkerCalculations next = filingWorker.CalculateNextFiling(viewer, tj, frequency, filedTJ == tj.Jurisdiction || filedTJ == tj.ToString() ? lastFiledPeriodEnd : DateTime.MinValue,
                        viewer.GetLatestDateCompanyAccruedLiability(tj));
                    if (next == null)
                        continue;
                    files = true;
                    output.WriteLine(tj + ", next " + next.FilingFrequency + " return (" + next.ReportingPeriodName + "): " + next.ReportingPeriodStart.ToString("yyyy-MM-dd")
                        + " to " + next.ReportingPeriodEnd.ToString("yyyy-MM-dd") + ", due " + next.FilingDueDateUTC.ToString("yyyy-MM-dd"));
                }
                if (!files)
                    output.WriteLine(tj + ": no return in the filing catalogue");
            }
        }

        /// <summary>
        /// Null when the Atlas Filing Information (the EFP web service's filing catalogue, appSetting
        /// EFPWebServiceUrl) has no filing of that frequency for the TJ.
        /// </summary>
        public static EFiling GetSpecificAtlasFilingInformationFor(TypeJur tj, string frequency)
        {
            return EFPWebService.Client.GetAllFilingInfos().Any(filing => filing.Type == tj.Type && filing.Jurisdiction == tj.Jurisdiction
                && filing.DefaultFrequency == frequency) ? new EFiling() : null;
        }

        /// <summary>
        /// One of each worker class of this assembly. Payment workers take the viewer through their own
        /// PayrollViewer setters; filing workers take it with each call.
        /// </summary>
        private static List<T> CreateWorkers<T>(IPayrollViewer viewer)
        {
            List<T> workers = new List<T>();
            foreach (Type type in typeof(Main).Assembly.GetTypes())
            {
                if (!typeof(T).IsAssignableFrom(type) || type.IsAbstract)
                    continue;
                T worker = (T)Activator.CreateInstance(type);
                PropertyInfo viewerSetter = type.GetProperty("PayrollViewer");
                if (viewerSetter != null)
                    viewerSetter.SetValue(worker, viewer, null);
                workers.Add(worker);
            }
            return workers;
        }
    }

    static class Program
    {
        static int Main(string[] args)
        {
            return DeadlineCalculator.Main.Run(args, Console.Out);
        }
    }
}
