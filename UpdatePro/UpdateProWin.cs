/*
 * Replaces files in a target directory with waiting ".upd" copies, then can start a program. Main
 * builds the hidden form from the command-line arguments and calls its load handler directly. The
 * handler reads up to four arguments: target directory, program path, '~'-separated program
 * arguments and delay seconds. It then opens a log, waits, renames each ".upd" file over its base
 * name, waits again, starts the program and closes the form. A failure on one file is logged and
 * skipped, while any other failure ends the run silently.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using System.Diagnostics;

namespace UpdatePro
{
	public class UpdateProWin : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Raw command-line arguments, read by UpdateProWin_Load; positions 0 to 3 are optional,
		/// and the value "none" skips positions 1 and 2.
		/// </summary>
		private string[] args;

		public UpdateProWin(string[] args)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			this.args = args;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] args) 
		{
			UpdateProWin w = new UpdateProWin(args);

			// Called directly rather than through a message loop, so the whole update runs
			// synchronously on this thread before Main returns.
			w.UpdateProWin_Load(null, null);
			
		}


		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(24, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(296, 23);
			this.label1.TabIndex = 0;
			this.label1.Text = "Syvetix Update Pro";
			// 
			// UpdateProWin
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(336, 48);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.label1});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "UpdateProWin";
			this.ShowInTaskbar = false;
			this.Text = "Syvetix Update Pro";
			this.Load += new System.EventHandler(this.UpdateProWin_Load);
			this.ResumeLayout(false);

		}
		#endregion

		public void UpdateProWin_Load(object sender, System.EventArgs e)
		{
			lock(this) 
			{
				String defPath;

				// The default target is the parent of the executable's folder, e.g. C:\App\Updater
				// gives C:\App.
				defPath = System.IO.Path.GetDirectoryName(Application.StartupPath);
				
				this.Visible = false;

				try 
				{
					String appPath, appCmd;

					appPath = null;
					appCmd = null;
				
					if (args.Length > 0) 
					{
						try 
						{
							if (Directory.Exists(args[0])) 
							{
								defPath = args[0];
							}
						}
						catch 
						{
						}
					}
				
					if (args.Length > 1 && args[1] != "none") 
					{
						appPath = args[1];
					}
					
					if (args.Length > 2 && args[2] != "none") 
					{
						// Each piece is wrapped in quotes, so "a~b c" becomes "a" "b c" with a
						// trailing space, keeping spaces inside one argument.
						foreach (string aStr in args[2].Split('~')) 
						{
							appCmd += "\"" + aStr + "\" ";
						}
					}

					int secToSleep = 0;
					if (args.Length > 3) 
					{
						// A non-numeric value throws here, and the outer catch ends the run before
						// any log is written.
						secToSleep = Int32.Parse(args[3]);
					}
				
					// The trailing backslash is trimmed because the paths below are joined with
					// "\\".
					if (defPath.EndsWith("\\")) 
					{
						defPath = defPath.Substring(0, defPath.Length - 1);
					}

					StreamWriter log = null;

					while (true) 
					{
						try 
						{
							log = new StreamWriter(defPath + "\\update.log");
							log.AutoFlush = true;

							break;
						} 
						catch (Exception) 
						{
							try 
							{
								// The fallback log goes in the current working directory; if that
								// also fails, the method returns with nothing updated.
								log = new StreamWriter("updatelog.log");
								break;
							} 
							catch (Exception) 
							{
								return;
							}
						}
					}

					log.WriteLine("Udating on " + DateTime.Now.ToShortDateString() + " at " + DateTime.Now.ToShortTimeString());
					log.WriteLine("Target dir: " + defPath);

					log.WriteLine("Sleeping for " + secToSleep + " seconds.");
					Thread.Sleep(1000 * secToSleep);
				
				
					string[] fns = Directory.GetFiles(defPath);

					foreach (string fn in fns) 
					{
						// Paths containing "UpdatePro.exe" are skipped; e.g. C:\App\foo.dll.upd
						// replaces C:\App\foo.dll.
						if (fn.IndexOf("UpdatePro.exe") == -1 && fn.EndsWith(".upd")) 
						{
							try 
							{
								string novFn = defPath + "\\" + Path.GetFileNameWithoutExtension(fn);
								// The old file is deleted first because File.Move fails when the
								// destination already exists.
								File.Delete(novFn);
								log.WriteLine("Deleted " + novFn);
								File.Move(fn, novFn);
								log.WriteLine("Updated " + fn + " to " + novFn);
							}
							catch (Exception exc) 
							{
								log.WriteLine("Error while updating " + fn + ": " + exc.Message);
							}					
						}
					}

					Thread.Sleep(500 * secToSleep);

					if (appPath != null) 
					{
						try 
						{
							log.WriteLine("Starting " + appPath);
							Process.Start(appPath, appCmd);
						}
						catch 
						{
						}
					}
					else 
					{
						log.WriteLine("Nothing to execute");
					}

				
					log.WriteLine("Done.");

					log.Close();
				}
				catch 
				{
				}	

				this.Close();
			}
		}
	}
}
