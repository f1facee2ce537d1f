/*
 * Runs UpdatePro.exe under mono on a temporary folder and checks the files it leaves behind. As
 * used here, its arguments are the folder, an app to start, that app's arguments and a seconds
 * value. A numeric seconds value lets it replace each file from its .upd copy, log to update.log
 * and start the app; a non-numeric one leaves everything unchanged. The app is a shell script that
 * appends each argument it receives to a file, so the test can see how the arguments were passed
 * on.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace Syvetix.Tests
{
    public class UpdateProTests
    {
        static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "updpro-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Waits up to one minute for UpdatePro itself; the exit code is not checked, only the
        /// files left in the folder.
        /// </summary>
        static void RunUpdatePro(params string[] args)
        {
            string exe = Path.Combine(Path.GetDirectoryName(typeof(UpdateProTests).Assembly.Location), "UpdatePro.exe");
            var psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", Array.ConvertAll(args, a => "\"" + a + "\"")))
            {
                UseShellExecute = false
            };
            using (var p = Process.Start(psi))
            {
                Assert.True(p.WaitForExit(60000));
            }
        }

        [Fact]
        public void UpdatesFilesAndStartsTheApp()
        {
            string dir = NewFolder();
            File.WriteAllText(Path.Combine(dir, "a.dll"), "old");
            File.WriteAllText(Path.Combine(dir, "a.dll.upd"), "new");
            File.WriteAllText(Path.Combine(dir, "b.txt.upd"), "b");
            File.WriteAllText(Path.Combine(dir, "UpdatePro.exe.upd"), "self");
            string outFile = Path.Combine(dir, "args.out");
            string app = Path.Combine(dir, "app.sh");
            // The script writes one line per argument it receives, appending to args.out.
            File.WriteAllText(app, "#!/bin/sh\nfor a in \"$@\"; do echo \"$a\" >> '" + outFile + "'; done\n");
            // The script must be executable for UpdatePro to start it directly.
            Process.Start("chmod", "+x \"" + app + "\"").WaitForExit();

            // The tilde in the third argument is expected to split it into two app arguments,
            // while the space inside "two words" stays within one.
            RunUpdatePro(dir, app, "one~two words", "0");

            Assert.Equal("new", File.ReadAllText(Path.Combine(dir, "a.dll")));
            Assert.False(File.Exists(Path.Combine(dir, "a.dll.upd")));
            Assert.Equal("b", File.ReadAllText(Path.Combine(dir, "b.txt")));
            // UpdatePro.exe.upd stays and no UpdatePro.exe appears, so the updater does not apply
            // its own .upd file the way it applies the others.
            Assert.True(File.Exists(Path.Combine(dir, "UpdatePro.exe.upd")));
            Assert.False(File.Exists(Path.Combine(dir, "UpdatePro.exe")));
            string log = File.ReadAllText(Path.Combine(dir, "update.log"));
            Assert.Contains("Updated", log);
            Assert.Contains("Starting " + app, log);
            Assert.Contains("Done.", log);

            // The app may still be running when UpdatePro returns, so the test polls up to ten
            // seconds for args.out, then waits briefly in case the last line is not yet written.
            for (int i = 0; i < 100 && !File.Exists(outFile); i++) Thread.Sleep(100);
            Thread.Sleep(200);
            Assert.Equal(new[] { "one", "two words" }, File.ReadAllLines(outFile));
        }

        [Fact]
        public void NonNumericSecondsSkipsTheWholeUpdate()
        {
            string dir = NewFolder();
            File.WriteAllText(Path.Combine(dir, "a.dll"), "old");
            File.WriteAllText(Path.Combine(dir, "a.dll.upd"), "new");

            // "soon" is not a number, so nothing should change and no log should be written.
            RunUpdatePro(dir, "none", "none", "soon");

            Assert.Equal("old", File.ReadAllText(Path.Combine(dir, "a.dll")));
            Assert.True(File.Exists(Path.Combine(dir, "a.dll.upd")));
            Assert.False(File.Exists(Path.Combine(dir, "update.log")));
        }
    }
}
