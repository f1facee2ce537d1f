/*
 * Lists the companies from the shared wizard state in a drop-down and stores the user's pick as
 * the submitter; WizSetupPage fills and preselects it, WizLeavingPage writes it back.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Syvetix.WizardControl;
using Syvetix.SyvetixCenter.JALRARA;

namespace Syvetix.SyvetixCenter.JALRARA.WizardPages
{
    public partial class MultipleCompanies : WizardPage
    {
        public MultipleCompanies()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set in WizSetupPage; WizLeavingPage reads it, so setup must run first.
        /// </summary>
        TKOEFileWizardState state;

        public override void WizSetupPage(NavigationDirection nd)
        {
            state = (TKOEFileWizardState)State;

            // Clearing first stops repeat visits from adding duplicate entries.
            cmbCompanies.Items.Clear();

            foreach (JALRARACompanyInfo l in state.di.Companies)
            {
                cmbCompanies.Items.Add(l);
            }

            if (state.Submitter != null && cmbCompanies.Items.Contains(state.Submitter))
            {
                cmbCompanies.SelectedItem = state.Submitter;
            }
            else
            {
                // Needs at least one company, since an empty list makes this index throw.
                cmbCompanies.SelectedItem = cmbCompanies.Items[0];
            }

            base.WizSetupPage(nd);
        }

        public override bool WizLeavingPage(NavigationDirection nd)
        {
            // Saved on every exit forwards; Back does not notify this page.
            state.Submitter = (JALRARACompanyInfo)cmbCompanies.SelectedItem;

            return base.WizLeavingPage(nd);
        }
    }
}
