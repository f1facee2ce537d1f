/*
 * Drives page navigation for a wizard whose state is a CANewHireAutoState. GetNext maps the id of
 * the current page to the next page, reading FilingInfo and AutoSubmission from that state.
 */
using System;
using Syvetix.WizardControl;
using Syvetix.Submitter.CommonPages;
using Syvetix.StandAloneFiler;
using Syvetix.Registration;

namespace Syvetix.Submitter.CaNewhireAuto
{
    public class CANewHireAutoSubmitter : ISubmitter
    {
        CANewHireAutoState state = new CANewHireAutoState();

        public CANewHireAutoSubmitter()
        {
        }

        /// <summary>
        /// This submitter reports no e-file option as supported.
        /// </summary>
        public bool IsSupported(EFileOption efo)
        {
            return false;
        }

        public WizardPage GetNext(string id)
        {
            switch (id)
            {
                case "ViewFilingInfo":
                    // FilingInfo must already be attached here. Filings reopened from history that
                    // already have an EFileID go straight to the status page.
                    if ((state.FilingInfo.FromHistory) && (state.FilingInfo.EFileID != null))
                        return new Status();
                    return new VerifyContactInfo();
                case "VerifyContactInfo":
                    return new Submit();
                case "ManOrAuto":
                    if(state.AutoSubmission)
                        return new VerifyContactInfo();
                    // Falls back to the selected option. The loop keeps the last option whose
                    // description contains "manual" in any case, so "Auto upload" and "Manual
                    // Upload" yield "Manual Upload".
                    EFileOption defaultOption = state.FilingInfo.SelectedEFileOption;
                    foreach (EFileOption efo in state.FilingInfo.EFileOptions)
                    {
                        if (efo.Description.ToLower().IndexOf("manual") != -1)
                        {
                            defaultOption = efo;
                        }
                    }
                    return new Instructions(defaultOption, state.FilingInfo);
            }
            // Unknown page ids return null.
            return null;
        }

        public WizardState GetState()
        {
            return state;
        }
    }

    public class CANewHireAutoState : CommonSubmitterWizardState
    {
        public bool AutoSubmission = true;

        public CANewHireAutoState()
        {
        }
	}
}
