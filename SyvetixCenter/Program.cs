using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Syvetix.SyvetixCenter
{
	/// <summary>
	/// The Filing Center's start. It finds the plug-ins in Syvetix.dll by the interfaces they
	/// implement and runs the one asked for:
	///   SyvetixCenter.exe extract &lt;integration name&gt; &lt;output.xml&gt; &lt;args...&gt;
	///   SyvetixCenter.exe upload &lt;package ID&gt; &lt;year&gt; &lt;folder&gt;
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
				else
				{
					Console.Error.WriteLine("usage: SyvetixCenter.exe extract <integration name> <output.xml> <args...>");
					Console.Error.WriteLine("       SyvetixCenter.exe upload <package ID> <year> <folder>");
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
			ICenterCore2 core = PlugIns<ICenterCore2>().FirstOrDefault(c => c.SupportsPackage(package));
			if (core == null)
				throw new ArgumentException("No core plug-in supports package \"" + package + "\".");
			core.Init(new string[0]);
			ArrayList files, names;
			core.GetUploadFiles(year, out files, out names, new ProgressBar());
			Directory.CreateDirectory(folder);
			for (int i = 0; i < files.Count; i++)
				File.WriteAllBytes(Path.Combine(folder, (string)names[i]), (byte[])files[i]);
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
