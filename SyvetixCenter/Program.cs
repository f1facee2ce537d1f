using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Syvetix.Registration;

namespace Syvetix.SyvetixCenter
{
	/// <summary>
	/// The Filing Center's start. It finds the plug-ins in Syvetix.dll by the interfaces they
	/// implement and runs the one asked for:
	///   SyvetixCenter.exe extract &lt;integration name&gt; &lt;output.xml&gt; &lt;args...&gt;
	///   SyvetixCenter.exe upload &lt;package ID&gt; &lt;year&gt; &lt;folder&gt;
	///   SyvetixCenter.exe wizard &lt;package ID&gt; &lt;atlasID&gt; &lt;submission type&gt; &lt;jurisdiction&gt; &lt;type&gt; &lt;begin&gt; &lt;end&gt;
	/// </summary>
	public static class Program
	{
		[STAThread]
		public static int Main(string[] args)
		{
			try
			{
				if (args.Length >= 3 && args[0] == "extract")
					Extract(args[1], Path.GetFullPath(args[2]), args.Skip(3).ToArray());
				else if (args.Length == 4 && args[0] == "upload")
					Upload(args[1], args[2], args[3]);
				else if (args.Length == 8 && args[0] == "wizard")
					Wizard(args[1], int.Parse(args[2]), args[3], args[4], args[5], DateTime.Parse(args[6]), DateTime.Parse(args[7]));
				else
				{
					Console.Error.WriteLine("usage: SyvetixCenter.exe extract <integration name> <output.xml> <args...>");
					Console.Error.WriteLine("       SyvetixCenter.exe upload <package ID> <year> <folder>");
					Console.Error.WriteLine("       SyvetixCenter.exe wizard <package ID> <atlasID> <submission type> <jurisdiction> <type> <begin> <end>");
					return 2;
				}
				return 0;
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine(ex.Message);
				return 1;
			}
		}

		/// <summary>
		/// Runs the IIntegration of that name and writes its MagDataSet as XML.
		/// </summary>
		static void Extract(string name, string output, string[] args)
		{
			IIntegration integration = PlugIns<IIntegration>().FirstOrDefault(i => i.name == name);
			if (integration == null)
				throw new ArgumentException("No integration is named \"" + name + "\".");
			integration.Init(args);
			integration.Extract(new ProgressBar(), new ProgressBar(), new Label()).WriteXml(output);
		}

		/// <summary>
		/// Writes each file the package's core plug-in would upload, compressed, under its upload name.
		/// </summary>
		static void Upload(string package, string year, string folder)
		{
			ICenterCore2 core = ForPackage<ICenterCore2>(package);
			core.Init(new string[0]);
			ArrayList files, names;
			core.GetUploadFiles(year, out files, out names, new ProgressBar());
			Directory.CreateDirectory(folder);
			for (int i = 0; i < files.Count; i++)
				File.WriteAllBytes(Path.Combine(folder, (string)names[i]), (byte[])files[i]);
		}

		/// <summary>
		/// Shows the package's filing wizard for a new return, registered to the company the package's
		/// core plug-in names, and saves its final XML beside the program as &lt;package ID&gt;.xml.
		/// </summary>
		static void Wizard(string package, int atlasID, string submissionType, string jurisdiction, string type, DateTime begin, DateTime end)
		{
			IFilingWizard6 wizard = ForPackage<IFilingWizard6>(package);
			wizard.Init(new string[0]);
			wizard.SetRegistration(new RegistrationInfo { CompanyName = ForPackage<ICenterCore2>(package).CompanyName });
			wizard.GetWizardState();
			wizard.InitNewReturn(atlasID, submissionType, jurisdiction, type, "", "", DateTime.MinValue, begin, end, new object[0]);
			wizard.ShowWizard();
			using (Stream xml = wizard.GetFinalXML())
			{
				if (xml == null)
					throw new Exception("The wizard ended without a final XML.");
				using (Stream output = File.Create(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, package + ".xml")))
					xml.CopyTo(output);
			}
		}

		/// <summary>
		/// The plug-in of kind T that supports the package.
		/// </summary>
		static T ForPackage<T>(string package) where T : ICenterCore
		{
			T plugIn = PlugIns<T>().FirstOrDefault(c => c.SupportsPackage(package));
			if (plugIn == null)
				throw new ArgumentException("No " + typeof(T).Name + " plug-in supports package \"" + package + "\".");
			return plugIn;
		}

		/// <summary>
		/// A new instance of each class in Syvetix.dll that implements T, made as it is asked for.
		/// </summary>
		static IEnumerable<T> PlugIns<T>()
		{
			return typeof(IIntegration).Assembly.GetTypes()
				.Where(t => t.IsClass && !t.IsAbstract && typeof(T).IsAssignableFrom(t))
				.Select(t => (T)Activator.CreateInstance(t));
		}
	}
}
