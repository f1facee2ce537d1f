/*
 * Runs during installation, as marked by RunInstaller, and shows the wizard form modally through
 * Application.Run. A Failed result or any exception aborts the install with an InstallException,
 * so base.Install is reached only when the wizard succeeded.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using Syvetix.WizardControl;
using System.Windows.Forms;

namespace Syvetix.SyvetixCenter.JALRARA
{
	/// <summary>
	/// Summary description for JALRARACustomInstaller.
	/// </summary>
	[RunInstaller(true)]
	public class JALRARACustomInstaller : System.Configuration.Install.Installer 
	{
		public JALRARACustomInstaller()
		{
		}

		public override void Install(IDictionary stateSaver)
		{
			try
			{
				CenterJALRARAInstaller cti = new CenterJALRARAInstaller();
				Application.Run(cti);
				if (cti.Failed)
					throw new InstallException("The installation of Syvetix Center for JALRARA has failed.");
			}
			catch (Exception e)
			{
				// InstallException passes through, and anything else is reported as a
				// cancellation.
				if (e is InstallException)
					throw e;
				throw new InstallException("The installation of Syvetix Center for JALRARA was cancelled.");

			}
			base.Install (stateSaver);
		}

		public override void Uninstall(IDictionary savedState)
		{
			base.Uninstall (savedState);
			
		}

	}
}
