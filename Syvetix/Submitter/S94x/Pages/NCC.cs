using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Syvetix.WizardControl;

namespace Syvetix.Submitter.S94x.Pages
{
    /// <summary>
    /// The business name control of a 94x return (Submitter94xWizardState.BNC), as the IRS keeps it from the business name;
    /// the registered company's name gives the first guess.
    /// </summary>
    public class NCC : WizardPage
    {
        private TextBox bnc = new TextBox { Name = "bnc", Location = new Point(200, 19), Width = 60, CharacterCasing = CharacterCasing.Upper };

        public NCC()
        {
            WizTitle = "Name Control";
            WizDescription = "Please enter your business name control, as the IRS has it.";
            Controls.AddRange(new Control[] { new Label { Text = "Business name control:", Location = new Point(28, 22), AutoSize = true }, bnc });
        }

        public override void WizSetupPage(NavigationDirection nd)
        {
            var ws = (Submitter94xWizardState)State;
            bnc.Text = ws.BNC ?? new string((ws.RegistrationInfo.CompanyName ?? "").ToUpper().Where(c => char.IsLetterOrDigit(c) || c == '&' || c == '-').Take(4).ToArray());
        }

        public override bool WizLeavingPage(NavigationDirection nd)
        {
            ((Submitter94xWizardState)State).BNC = bnc.Text;
            return base.WizLeavingPage(nd);
        }
    }
}
