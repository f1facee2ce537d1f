using System.Collections.Generic;

namespace Syvetix.WizardControl.WizardFactories
{
	/// <summary>
	/// Hands a WizardControl its pages and their shared state. GetNext returns the page that
	/// follows the one just left, or null when the wizard ends there.
	/// </summary>
	public abstract class WizardFactory
	{
		private WizardState state;

		protected WizardFactory(WizardState state)
		{
			this.state = state;
		}

		public virtual WizardState GetState()
		{
			return state;
		}

		public abstract WizardPage GetFirst();

		public abstract WizardPage GetNext(WizardPage current);
	}

	/// <summary>
	/// A fixed list of pages, shown in the order added.
	/// </summary>
	public class DefaultWizardFactory : WizardFactory
	{
		private List<WizardPage> pages = new List<WizardPage>();

		public DefaultWizardFactory(WizardState state) : base(state)
		{
		}

		public void AddRange(WizardPage[] pages)
		{
			this.pages.AddRange(pages);
		}

		public override WizardPage GetFirst()
		{
			return pages[0];
		}

		public override WizardPage GetNext(WizardPage current)
		{
			int i = pages.IndexOf(current) + 1;
			return i < pages.Count ? pages[i] : null;
		}
	}
}
