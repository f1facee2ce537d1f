using System;
using System.Collections;
using System.Windows.Forms;

namespace Syvetix
{
	/// <summary>
	/// A payroll import plug-in of the Filing Center: the host finds it by name, passes it its
	/// arguments in Init, and Extract reads the payroll data into a MagDataSet.
	/// </summary>
	public interface IIntegration
	{
		string name { get; }
		string PackNum { get; }
		/// <summary>
		/// One ArgDescription per argument Init expects, or null.
		/// </summary>
		ArrayList GetArgDescriptions();
		void Init(string[] args);
		/// <summary>
		/// The bars and the label show the progress; each may be null.
		/// </summary>
		MagDataSet Extract(ProgressBar curbar, ProgressBar totbar, Label curlab);
	}

	/// <summary>
	/// An add-on wizard DLL of an integration: after the extract, it gets the integration's Init
	/// arguments and may change the extracted data.
	/// </summary>
	public interface IIntegrationWizard
	{
		void Init(string[] args);
		MagDataSet ShowWizard(MagDataSet mds);
	}

	/// <summary>
	/// Describes one argument of IIntegration.Init.
	/// </summary>
	public class ArgDescription
	{
		public readonly string Name;
		public readonly Type Type;
		public readonly string Description;

		public ArgDescription(string name, Type type, string description)
		{
			Name = name;
			Type = type;
			Description = description;
		}
	}
}
