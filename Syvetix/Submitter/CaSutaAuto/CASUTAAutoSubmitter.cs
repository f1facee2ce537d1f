/*
 * Picks the next wizard page from the id of the page just finished, using a state object that the
 * wizard gets through GetState and that this class reads. Filings loaded from history that have an
 * e-file id go to a status page; other filings go through contact verification to submission. The
 * manual path shows instructions for a chosen e-file option.
 */
using System;
using Syvetix.WizardControl;
using Syvetix.StandAloneFiler;
using Syvetix.Submitter.CommonPages;
using Syvetix.Utils;
using System.Xml.XPath;
using Syvetix;
using Syvetix.Forms;
using Syvetix.Submitter.CaSutaAuto;

namespace Syvetix.Submitter.CaSutaAuto {
    public class CASUTAAutoSubmitter : ISubmitter {
        CASUTAAutoState state = new CASUTAAutoState();

        #region ISubmitter Members

        public bool IsSupported(EFileOption efo) {
            return false;
        }

        public WizardPage GetNext(string id) {
            switch(id) {
                case "ViewFilingInfo":
                    if(state.FilingInfo.FromHistory && state.FilingInfo.EFileID != null) {
                        return new Status();
                    }
                    return new VerifyContactInfo();
                case "VerifyContactInfo":
                    return new Submit();
                case "ManOrAuto":
                    if (state.AutoSubmission)
                        return new VerifyContactInfo();
                    else
                    {
                        // find the LATEST supported Manual Acknowledgement
                        EFileOption foundEFO = state.FilingInfo.SelectedEFileOption;
                        // Later matches overwrite earlier ones, so the last option in list order
                        // whose description contains "manual" (ignoring case) wins; with no match
                        // the selected option is kept.
                        foreach (EFileOption efo in state.FilingInfo.EFileOptions)
                            if (efo.Description.ToLower().IndexOf("manual") != -1)
                                foundEFO = efo;

                        return new Instructions(foundEFO, state.FilingInfo);
                    }
            }
            // Ids with no case here, including unknown ones, give null.
            return null;
        }

        public WizardState GetState() {
            return state;
        }

        #endregion
    }
    public class CASUTAAutoState : CommonSubmitterWizardState {
        /// <summary>
        /// Defaults to true, so ManOrAuto leads to VerifyContactInfo unless this is set false
        /// first.
        /// </summary>
        public bool AutoSubmission = true;

    }
}
