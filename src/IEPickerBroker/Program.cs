/*
 * Acts as a command-line helper that does one of three jobs, chosen by its first argument. It can
 * register an Internet Explorer context-menu entry for the current user, copy script files from a
 * shared data folder into a target folder, or start the Garvetro executable. Main returns after
 * the chosen action, and any exception is swallowed, so a failure gives no message.
 * GetGarvetroPath supplies the path for the launch by checking for a running process, then a
 * per-user registry setting, then the file-association open command.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using Microsoft.Win32;
using System.IO;

namespace IEPickerBroker
{
    static class Program
    {
        /// <summary>
        /// Der Haupteinstiegspunkt für die Anwendung.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            try
            {
                if (args == null || args.Length == 0)
                    return;

                if (args[0] == "AddContextMenu")
                {
                    var rootDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), @"Internet Explorer\Garvetro Picker\");

                    #region IE add context menu
                    Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Microsoft\Internet Explorer\MenuExt");
                    var ieContextMenu = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Microsoft\Internet Explorer\MenuExt\&Garvetro Picker...");
                    // The entry's default value is a file URL to the HTML page in the install
                    // folder. rootDir ends with a backslash, so the page name is appended
                    // directly.
                    ieContextMenu.SetValue("", "file://" + rootDir + "ShowContextMenu.html");

                    #endregion

                    return;
                }

                if (args[0] == "GetHunters")
                {
                    // args[1] is the destination folder with its surrounding quotes removed. If
                    // the second argument is missing, the exception is silently caught in Main.
                    var dest = args[1].Trim('\"');

                    if (!Directory.Exists(dest))
                        Directory.CreateDirectory(dest);

                    var rootDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Swiss Academic Software\Garvetro Picker\Hunters\");
                    foreach (var file in Directory.GetFiles(rootDir, "*.js"))
                    {
                        // Copying with overwrite set replaces files of the same name already in
                        // the destination.
                        File.Copy(file, Path.Combine(dest, Path.GetFileName(file)), true);
                    }

                    return;
                }

                if (args[0] == "RunGarvetro")
                {
                    var garvetro = GetGarvetroPath();
                    if (!string.IsNullOrEmpty(garvetro))
                    {
                        Process.Start(garvetro);
                    }

                    return;
                }
            }
            catch
            { 
            }
        }

        private static string GetGarvetroPath()
        {
            string garvetroPath = string.Empty;
            try
            {
                var processes = Process.GetProcessesByName("Garvetro");
                // A running process is used only when exactly one instance exists. With none or
                // several, the registry lookups follow.
                if (processes != null && processes.Length == 1)
                    return processes[0].MainModule.FileName;

                // Angemeldeter Benutzer
                if (Registry.CurrentUser.OpenSubKey(@"Software\Swiss Academic Software\Garvetro 4") != null)
                {
                    garvetroPath = Registry.CurrentUser.OpenSubKey(@"Software\Swiss Academic Software\Garvetro 4").GetValue("Path").ToString();
                    if (File.Exists(garvetroPath))
                        return garvetroPath;
                }

                // Für alle Benutzer
                if (Registry.ClassesRoot.OpenSubKey(".ctv4") != null)
                {
                    // e.g. "C:\Program Files (x86)\Citavi 4\Garvetro.exe" "%1"
                    garvetroPath = Registry.ClassesRoot.OpenSubKey(@"Garvetro.ctv4\shell\open\command").GetValue(string.Empty).ToString();
                    // Removing the quotes and the "%1" placeholder turns the open command into the
                    // bare executable path.
                    garvetroPath = garvetroPath.Replace("\"", string.Empty);
                    garvetroPath = garvetroPath.Replace("%1", string.Empty).Trim();

                    if (File.Exists(garvetroPath))
                        return garvetroPath;
                }
            }
            catch
            {
            }

            // If no candidate exists on disk, the last path read is still returned, or an empty
            // string. Main starts it only when it is non-empty.
            return garvetroPath;
        }
    }
}
