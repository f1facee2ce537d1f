/*
 * Drives a filing wizard. GetNext maps the id of the page just finished to the next page. It reads
 * one state object, which GetState hands out, so the pages and this class share the same filing
 * info and AutoSubmission choice. IsSupported accepts only options whose SpecID is 1 or 356.
 */
using System;
using Syvetix.WizardControl;

namespace Syvetix.Submitter.FedW2Auto
{
    public class FedW2AutoSubmitter : Syvetix.StandAloneFiler.ISubmitter
    {
        private FedW2AutoState state = new FedW2AutoState();

        public FedW2AutoSubmitter()
        {
            return;
        }

        public bool IsSupported(Syvetix.StandAloneFiler.EFileOption efo)
        {
            if (efo.SpecID == 1 || efo.SpecID == 356)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public Syvetix.WizardControl.WizardPage GetNext(string id)
        {
            switch (id)
            {
                case "ViewFilingInfo":
                    {
                        // A filing reopened from history that already has an e-file id goes
                        // straight to the status page instead of being filed again.
                        if (state.FilingInfo.FromHistory == true && state.FilingInfo.EFileID != null)
                        {
                            return new Status();
                        }
                        return new ManOrAuto();
                    }
                case "VerifyContactInfo":
                    {
                        return new Submit();
                    }
                case "ManOrAuto":
                    {
                        if (state.AutoSubmission == true)
                        {
                            return new Syvetix.Submitter.CommonPages.VerifyContactInfo();
                        }
                        else
                        {
                            // Starts from the selected option and replaces it with each option
                            // whose lowercased description contains "manual", so the last such
                            // match wins.
                            Syvetix.StandAloneFiler.EFileOption efileOption = state.FilingInfo.SelectedEFileOption;
                            foreach (Syvetix.StandAloneFiler.EFileOption efo in state.FilingInfo.EFileOptions)
                            {
                                if (efo.Description.ToLower().IndexOf("manual") != -1)
                                {
                                    efileOption = efo;
                                }
                            }
                            return new Syvetix.Submitter.CommonPages.Instructions(efileOption, state.FilingInfo);

                        }
                    }
            }
            // Any id not matched above returns null.
            return null;
        }

        public Syvetix.WizardControl.WizardState GetState()
        {
            return state;
        }
    }
}
