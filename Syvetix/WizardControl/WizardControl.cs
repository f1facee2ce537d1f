/*
 * Declares the wizard's enums and quit delegate, and the control that hosts the pages. A
 * WizardFactory supplies the first page, the next page after a given one and the shared state. The
 * control keeps the pages already left on a stack, so Back returns to them without asking the
 * factory. Each page shown gets the state loaded, then WizSetupPage and then WizPerformPageAction.
 * Leaving forwards calls WizLeavingPage, and a false result keeps the page. Quitting saves the
 * factory's state before OnWizardQuit is raised.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Syvetix.WizardControl.WizardFactories;

namespace Syvetix.WizardControl
{
	public enum NavigationDirection { Forwards, BackWards }
	public enum WizardButton { Finish, Back, Next, Cancel }
	public enum WizardPageLayout { Interior, Standard }
	public enum Orientation { BottomRight, Left }
	public delegate void WizardFinishDelegate(object sender, WizardButton lastbutton);

	/// <summary>
	/// Hosts the pages a factory hands out: a header with the page's title and description, the page,
	/// and the buttons. Next and Finish leave the page forwards and ask the factory for the next page;
	/// where there is none, or on Finish or Cancel, OnWizardQuit is raised with the button.
	/// </summary>
	public class WizardControl : UserControl
	{
		public event WizardFinishDelegate OnWizardQuit;

		private Panel header = new Panel(), content = new Panel();
		private Label title = new Label(), description = new Label();
		private FlowLayoutPanel navigation = new FlowLayoutPanel();
		/// <summary>
		/// Indexed by WizardButton, so the enum's order Finish, Back, Next, Cancel must match the
		/// order of the texts in the constructor.
		/// </summary>
		private Button[] buttons = new Button[4];
		private WizardButton[] displayButtons;
		private Stack<WizardPage> history = new Stack<WizardPage>();
		private WizardFactory factory;
		private WizardPage page;

		public WizardControl()
		{
			string[] texts = { "Finish", "< Back", "Next >", "Cancel" };
			for (int i = 0; i < buttons.Length; i++)
			{
				// Declared inside the loop, so each click handler keeps its own button rather than
				// the last one.
				WizardButton b = (WizardButton)i;
				buttons[i] = new Button();
				buttons[i].Text = texts[i];
				buttons[i].Click += delegate { Press(b); };
			}
			title.Dock = DockStyle.Top;
			title.Height = 24;
			description.Dock = DockStyle.Fill;
			// Docking lays out the last added control first, so title takes the top and
			// description fills what is left.
			header.Controls.AddRange(new Control[] { description, title });
			header.Dock = DockStyle.Top;
			header.Height = 56;
			header.Padding = new Padding(8);
			navigation.Dock = DockStyle.Bottom;
			navigation.Height = 36;
			navigation.FlowDirection = FlowDirection.RightToLeft;
			content.Dock = DockStyle.Fill;
			// Content comes first in Controls, so it is docked last and fills the space that
			// header and navigation leave.
			Controls.AddRange(new Control[] { content, header, navigation });
			DefaultDisplayButtons = new WizardButton[] { WizardButton.Back, WizardButton.Next, WizardButton.Cancel };
		}

		#region Designer properties
		public bool AllowQuit { get { return buttons[(int)WizardButton.Cancel].Enabled; } set { buttons[(int)WizardButton.Cancel].Enabled = value; } }
		public bool TopBarVisible { get { return header.Visible; } set { header.Visible = value; } }
		public bool FlatButtons { get { return buttons[0].FlatStyle == FlatStyle.Flat; } set { foreach (Button b in buttons) b.FlatStyle = value ? FlatStyle.Flat : FlatStyle.Standard; } }
		public Color DefaultButtonBackColor { get { return buttons[0].BackColor; } set { foreach (Button b in buttons) b.BackColor = value; } }
		public Color DefaultButtonTextColor { get { return buttons[0].ForeColor; } set { foreach (Button b in buttons) b.ForeColor = value; } }
		public Color DefaultContentColor { get { return content.BackColor; } set { content.BackColor = value; } }
		public Color DefaultHeadingColor { get { return header.BackColor; } set { header.BackColor = value; } }
		public Color DefaultNavigationColor { get { return navigation.BackColor; } set { navigation.BackColor = value; } }
		public Color DefaultTitleFontColor { get { return title.ForeColor; } set { title.ForeColor = value; } }
		public Color DefaultDescriptionFontColor { get { return description.ForeColor; } set { description.ForeColor = value; } }
		public Font DefaultTitleFont { get { return title.Font; } set { title.Font = value; } }
		public Font DefaultDescriptionFont { get { return description.Font; } set { description.Font = value; } }
		public Image DefaultTopImage { get { return header.BackgroundImage; } set { header.BackgroundImage = value; } }
		public string WizTitle { get { return title.Text; } set { title.Text = value; } }
		public string WizDescription { get { return description.Text; } set { description.Text = value; } }
		public bool HelpAvailable { get; set; }
		public string HelpPath { get; set; }
		public bool UseOldHelp { get; set; }
		public bool IndentSections { get; set; }
		public bool DefaultSplitBottomVisible { get; set; }
		public Color DefaultNavigationFadeColor { get; set; }
		public Color DefaultSecondaryColor { get; set; }
		public Color DefaultSplitBottomColor { get; set; }
		public Color DefaultSplitFadeColor { get; set; }
		public Color DefaultSplitTopColor { get; set; }
		public Image DefaultSecondaryImage { get; set; }
		public Image DefaultThumbnail { get; set; }
		public Image DefaultTitleImage { get; set; }
		public Orientation DefaultThumbnailOrientation { get; set; }
		public WizardPageLayout DefaultPageLayout { get; set; }
		public double DefaultPercentSplit { get; set; }

		/// <summary>
		/// The buttons shown, left to right.
		/// </summary>
		public WizardButton[] DefaultDisplayButtons
		{
			get { return displayButtons; }
			set
			{
				displayButtons = value;
				navigation.Controls.Clear();
				// The bar flows right to left, so adding from the end of the array shows the
				// buttons in array order: {Back, Next, Cancel} puts Cancel at the right edge, then
				// Next, then Back.
				for (int i = value.Length - 1; i >= 0; i--)
				{
					navigation.Controls.Add(buttons[(int)value[i]]);
					// Tab goes through them left to right, as shown.
					buttons[(int)value[i]].TabIndex = i;
				}
			}
		}
		#endregion

		/// <summary>
		/// White header and content over a plain button bar.
		/// </summary>
		public void LookLikeLongHornAbout()
		{
			DefaultHeadingColor = DefaultContentColor = Color.White;
			DefaultNavigationColor = SystemColors.Control;
		}

		/// <summary>
		/// Takes the factory's pages; the first one is shown when the control loads.
		/// </summary>
		public void Init(WizardFactory factory)
		{
			this.factory = factory;
			history.Clear();
			page = null;
			// Before the control is created, OnLoad shows the first page instead.
			if (Created)
				ShowPage(factory.GetFirst(), NavigationDirection.Forwards);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			if (page == null && factory != null)
				ShowPage(factory.GetFirst(), NavigationDirection.Forwards);
		}

		/// <summary>
		/// What a click on the button does; nothing when the button is hidden or disabled.
		/// </summary>
		public void Press(WizardButton button)
		{
			Button b = buttons[(int)button];
			// A button left out of DefaultDisplayButtons has no parent, since the setter's Clear
			// removed it.
			if (b.Parent == null || !b.Enabled)
				return;
			// As with a click, the control left behind validates first.
			b.Focus();
			if (button == WizardButton.Back)
			{
				// A page without NotifyOnBackwards is left with no WizLeavingPage call. The page
				// popped is the one shown before it, and Back is enabled only when the history
				// holds one.
				if (!page.NotifyOnBackwards || page.WizLeavingPage(NavigationDirection.BackWards))
					ShowPage(history.Pop(), NavigationDirection.BackWards);
				return;
			}
			// Cancel skips WizLeavingPage, so the page cannot refuse it and its entries are not
			// applied.
			if (button != WizardButton.Cancel && !page.WizLeavingPage(NavigationDirection.Forwards))
				return;
			// Finish still asks the factory for a next page, but quits whatever it gets.
			WizardPage next = button == WizardButton.Cancel ? null : factory.GetNext(page);
			if (next == null || button == WizardButton.Finish)
			{
				// Every quit saves the state, Cancel included.
				factory.GetState().Save();
				if (OnWizardQuit != null)
					OnWizardQuit(this, button);
				return;
			}
			// Pushed only when a next page is shown, so the history holds just the path back.
			history.Push(page);
			ShowPage(next, NavigationDirection.Forwards);
		}

		internal void EnableNext(bool enable)
		{
			buttons[(int)WizardButton.Next].Enabled = enable;
		}

		private void ShowPage(WizardPage next, NavigationDirection nd)
		{
			// Clear removes the old page without disposing it, so a page popped from the history
			// comes back as it was left.
			content.Controls.Clear();
			page = next;
			page.Wizard = this;
			page.Dock = DockStyle.Fill;
			content.Controls.Add(page);
			// Next is re-enabled for every page, and a page turns it off through EnableNext.
			EnableNext(true);
			buttons[(int)WizardButton.Back].Enabled = history.Count > 0;
			// The state is loaded before WizSetupPage, where the pages above read State.
			page.WizLoadState(factory.GetState());
			page.WizSetupPage(nd);
			page.WizPerformPageAction(nd);
			// Copied after setup, so a title and description that the page sets there are the ones
			// shown.
			WizTitle = page.WizTitle;
			WizDescription = page.WizDescription;
		}
	}
}
