using System;

namespace Syvetix.Registration
{
	/// <summary>
	/// What the Filing Center knows of the registered customer; handed to plug-ins through
	/// SetRegistration.
	/// </summary>
	[Serializable]
	public class RegistrationInfo
	{
		public string CompanyName;
	}
}
