using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Syvetix.WizardControl
{
	/// <summary>
	/// The values a wizard's pages share. A state with Persist set is saved when its wizard quits
	/// and LoadState gives it back on the next run.
	/// </summary>
	[Serializable]
	public class WizardState
	{
		public bool Persist { get; set; }

		public static WizardState LoadState(Type t)
		{
			string file = FileName(t);
			if (File.Exists(file))
				try
				{
					using (Stream s = File.OpenRead(file))
						return (WizardState)new BinaryFormatter().Deserialize(s);
				}
				catch (Exception)
				{
					// A state saved by an older build starts afresh.
				}
			return (WizardState)Activator.CreateInstance(t);
		}

		internal void Save()
		{
			if (!Persist)
				return;
			string file = FileName(GetType());
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			using (Stream s = File.Create(file))
				new BinaryFormatter().Serialize(s, this);
		}

		private static string FileName(Type t)
		{
			return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Syvetix"), t.FullName + ".state");
		}
	}
}
