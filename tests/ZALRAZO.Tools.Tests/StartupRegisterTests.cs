using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace ZALRAZO.Tools.Tests
{
    public class StartupRegisterTests
    {
        // Starts the real startup register as UISettingsPanelLauncherView.StartProcess does ("<bool> \"<exe>\"").
        static string Run(string folder, bool value, string exe)
        {
            // The bool prints as "True" or "False". The path is quoted because the file name holds
            // a space.
            var start = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "windowsStartupRegister.exe"), string.Format("{0} \"{1}\"", value, exe))
            {
                WorkingDirectory = folder, UseShellExecute = false, RedirectStandardOutput = true
            };
            using (var process = Process.Start(start))
            {
                // The output is read to the end before WaitForExit, so a full pipe cannot block
                // both processes.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        static string NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "zalrazo-startup-" + Guid.NewGuid().ToString("N"))).FullName;
        }

        [Fact]
        public void AddsAShortcutToTheLauncher()
        {
            string folder = NewFolder();
            // A name with a space checks that the quoting in the arguments holds.
            string exe = Path.Combine(folder, "e-space ZALRAZO.exe");
            File.WriteAllText(exe, "");
            Run(folder, true, exe);
            // The Startup folder is "" here, so the program's "<Startup>\<name>.lnk" lands in its working folder.
            var shortcut = (IWshRuntimeLibrary.IWshShortcut)new IWshRuntimeLibrary.WshShell().CreateShortcut(Path.Combine(folder, "\\e-space ZALRAZO.lnk"));
            Assert.Equal(exe, shortcut.TargetPath);
            Assert.Equal(folder, shortcut.WorkingDirectory);
        }

        [Fact]
        public void RefusesAPathThatDoesNotExist()
        {
            string folder = NewFolder();
            string output = Run(folder, true, Path.Combine(folder, "missing.exe"));
            Assert.Contains("does not exist", output);
            // On refusal, the program writes no shortcut into the folder.
            Assert.Empty(Directory.GetFiles(folder));
        }
    }
}
