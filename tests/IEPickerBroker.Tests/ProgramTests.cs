/*
 * Runs the broker executable from the test output folder as a child process with one command-line
 * verb, then checks its effects on the registry, the file system or its standard output. Each test
 * prepares registry keys or files, runs the verb, asserts, and removes what it created, so the
 * tests need write access to the current-user and classes-root hives and the common application
 * data folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace IEPickerBroker.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// Reads all standard output before waiting, because waiting first could stall if the child
        /// fills the redirected pipe; the exit code is not checked.
        /// </summary>
        private static string Run(string args)
        {
            var info = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "IEPickerBroker.exe"), args) { UseShellExecute = false, RedirectStandardOutput = true };
            using (var process = Process.Start(info))
            {
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void AddContextMenuRegistersThePickerPage()
        {
            const string key = @"SOFTWARE\Microsoft\Internet Explorer\MenuExt\&Garvetro Picker...";
            // Passing false ignores a missing key, so the run starts clean without failing.
            Registry.CurrentUser.DeleteSubKeyTree(key, false);
            Run("AddContextMenu");
            // An empty value name reads the key's default value, which must hold the page path.
            var page = (string)Registry.CurrentUser.OpenSubKey(key).GetValue("");
            Registry.CurrentUser.DeleteSubKeyTree(key);
            Assert.EndsWith(@"Internet Explorer\Garvetro Picker\ShowContextMenu.html", page);
        }

        [Fact]
        public void GetHuntersCopiesOnlyTheScripts()
        {
            var hunters = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Swiss Academic Software\Garvetro Picker\Hunters\");
            // A GUID in the name keeps each run's destination separate from leftovers.
            var dest = Path.Combine(Path.GetTempPath(), "hunters " + Guid.NewGuid());
            Directory.CreateDirectory(hunters);
            // Each file's content is its own name, so the asserts prove content was copied, not
            // just created.
            foreach (var name in new[] { "a.js", "b.js", "c.txt" })
                File.WriteAllText(Path.Combine(hunters, name), name);
            try
            {
                Run("GetHunters \"" + dest + "\"");
                Assert.Equal("a.js", File.ReadAllText(Path.Combine(dest, "a.js")));
                Assert.Equal("b.js", File.ReadAllText(Path.Combine(dest, "b.js")));
                Assert.False(File.Exists(Path.Combine(dest, "c.txt")));
            }
            finally
            {
                // Deletes the whole hunters folder, including anything else already in it.
                Directory.Delete(hunters, true);
                if (Directory.Exists(dest))
                    Directory.Delete(dest, true);
            }
        }

        [Fact]
        public void RunGarvetroStartsTheRegisteredProgram()
        {
            // Climbs five levels from the output folder to reach the stub program.
            var garvetro = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/Garvetro"));
            const string user = @"Software\Swiss Academic Software\Garvetro 4";
            try
            {
                // With nothing registered, the broker must print nothing.
                Assert.Equal("", Run("RunGarvetro"));
                using (var key = Registry.CurrentUser.CreateSubKey(user))
                    key.SetValue("Path", garvetro);
                Assert.StartsWith("Garvetro started", Run("RunGarvetro"));
                // Removing the user key means the next run can only find the program through the
                // file association.
                Registry.CurrentUser.DeleteSubKeyTree(user);
                Registry.ClassesRoot.CreateSubKey(".ctv4");
                using (var key = Registry.ClassesRoot.CreateSubKey(@"Garvetro.ctv4\shell\open\command"))
                    key.SetValue("", "\"" + garvetro + "\" \"%1\"");
                Assert.StartsWith("Garvetro started", Run("RunGarvetro"));
            }
            finally
            {
                // False tolerates keys never created when an earlier assert failed.
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Swiss Academic Software", false);
                Registry.ClassesRoot.DeleteSubKeyTree(".ctv4", false);
                Registry.ClassesRoot.DeleteSubKeyTree("Garvetro.ctv4", false);
            }
        }
    }
}
