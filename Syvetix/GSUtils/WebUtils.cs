using System;
using System.Windows.Forms;

namespace Syvetix.GSUtils
{
	public class WebUtils
	{
		/// <summary>
		/// Shows the page at path in a small window with a browser, modally when modal is set.
		/// The window can be resized when resizable is set; owner may be null.
		/// </summary>
		public static void ShowWebPopup(string path, string title, bool resizable, bool modal, IWin32Window owner, bool topMost)
		{
			Form popup = new Form();
			popup.Text = title;
			popup.Width = 500;
			popup.Height = 400;
			popup.TopMost = topMost;
			popup.FormBorderStyle = resizable ? FormBorderStyle.Sizable : FormBorderStyle.FixedDialog;
			WebBrowser browser = new WebBrowser();
			browser.Dock = DockStyle.Fill;
			popup.Controls.Add(browser);
			browser.Navigate(new Uri(path));
			if (modal)
				popup.ShowDialog(owner);
			else
				popup.Show(owner);
		}
	}
}
