using System;
using Syvetix.InternetFilers;
using Syvetix.Submitter.CommonPages;

namespace Syvetix.Submitter.FireSubmitter
{
    /// <summary>
    /// Uploads the 1099 e-file, with the TCC that Ten99SubmissionOptions wrote into it, to IRS FIRE
    /// (FIREInternetFiler.UploadFile), as an original or as a test file. The FIRE file name is the filing's EFileID,
    /// which its history keeps.
    /// </summary>
    public class Submit : InternetSubmit
    {
        public Submit() : base("Your 1099 file is uploaded to the IRS FIRE system.", "FIRE file name")
        {
        }

        protected override InternetFiler CreateFiler(DateTime reportingDate)
        {
            return new FIREInternetFiler(reportingDate, FIREInternetFiler.Type._1099);
        }
    }

    /// <summary>
    /// The IRS FIRE status of the filing's upload (its FIRE file name, the EFileID), from FIREInternetFiler.GetStatus:
    /// GOOD, BAD or Not yet processed.
    /// </summary>
    public class Status : InternetStatus
    {
        public Status() : base("The status of your 1099 file at IRS FIRE.", "FIRE file name")
        {
        }

        protected override InternetFiler CreateFiler(DateTime reportingDate)
        {
            return new FIREInternetFiler(reportingDate, FIREInternetFiler.Type._1099);
        }
    }
}
