using Syvetix.WizardControl;

namespace Syvetix.StandAloneFiler
{
    /// <summary>
    /// Files the returns of the e-file options it supports. From the filer's first page, "ViewFilingInfo", GetNext gives
    /// the page after the page of that id (its class name), or null where the filing ends; its pages share GetState, a
    /// SubmitterWizardState that the filer gives the FilingInfo.
    /// </summary>
    public interface ISubmitter
    {
        bool IsSupported(EFileOption efo);
        WizardPage GetNext(string id);
        WizardState GetState();
    }

    /// <summary>Raised once a submission has been sent, or has failed.</summary>
    public delegate void SubmissionCompleteDelegate(bool success);
}
