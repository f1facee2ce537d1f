/*
 * Routes the wizard pages for filings whose tax type begins with "94", using its own
 * Submitter94xWizardState.
 */
using System;
using Syvetix.WizardControl;
using Syvetix.Submitter;
using Syvetix.Submitter.CommonPages;
using Syvetix.StandAloneFiler;
using System.IO;
using Syvetix.Submitter.S94x.Pages;
using Syvetix.Registration;

namespace Syvetix.Submitter.S94x
{
    public class Submitter94x : ISubmitter
    {
        Submitter94xWizardState state = new Submitter94xWizardState();

        public Submitter94x()
        {
        }

        public bool IsSupported(EFileOption efo)
        {
            // For example, "941" is supported, while "W2" and a null tax type are not.
            if((efo.TaxType != null)&&(efo.TaxType.StartsWith("94")))
                return true;
            return false;
        }

        public WizardPage GetNext(string id)
        {
            switch (id)
            {
                case "ViewFilingInfo":
                    if ((state.FilingInfo.FromHistory) && (state.FilingInfo.EFileID != null))
                        return new Status();
                    return new NCC();
                case "NCC":
                    return new VerifyContactInfo();
                case "VerifyContactInfo":
                    // If the output file already exists on disk, GenericSubmit is used; otherwise
                    // it is the Submit page.
                    if (File.Exists(state.FilingInfo.OutputFileName))
                        return new GenericSubmit();
                    else
                        return new Submit();
            }
            // Unknown page ids return null.
            return null;
        }

        public WizardState GetState()
        {
            return state;
        }
    }
}
