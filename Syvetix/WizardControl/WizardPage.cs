using System.Windows.Forms;

namespace Syvetix.WizardControl
{
	/// <summary>
	/// A page of a WizardControl. Each time it is shown the control calls WizLoadState, WizSetupPage
	/// and WizPerformPageAction; WizLeavingPage may keep it shown by returning false. Going back calls
	/// WizLeavingPage only when NotifyOnBackwards is set.
	/// </summary>
	public class WizardPage : UserControl
	{
		internal WizardControl Wizard;

		public WizardState State { get; private set; }
		public string WizTitle { get; set; }
		public string WizDescription { get; set; }
		public string MacroStep { get; set; }
		public bool NotifyOnBackwards { get; set; }

		public virtual void WizLoadState(WizardState state)
		{
			State = state;
		}

		public virtual void WizSetupPage(NavigationDirection nd)
		{
		}

		public virtual void WizPerformPageAction(NavigationDirection nd)
		{
		}

		public virtual bool WizLeavingPage(NavigationDirection nd)
		{
			return true;
		}

		public virtual string WizGetHelp()
		{
			return null;
		}

		protected void WizButtonsEnableNext()
		{
			if (Wizard != null)
				Wizard.EnableNext(true);
		}

		protected void WizButtonsDisableNext()
		{
			if (Wizard != null)
				Wizard.EnableNext(false);
		}
	}
}
