/*
 * Adds or removes a shortcut in the current user's Startup folder for a program named on the
 * command line. Main makes sure the work runs on a single-threaded apartment thread. If the
 * current thread is not one, it starts a new thread and joins it. Process reads a true/false flag
 * and a file path. True writes a .lnk through the Windows Script Host shell object, while anything
 * else removes Startup shortcuts whose target has the same file name. Invalid arguments only print
 * an error.
 */
using System;
using System.IO;
using System.Linq;

namespace windowsStartupRegister
{
    partial class Program
    {
        static void Main(string[] args)
        {
            // Это нужно залепить в main(), не будет работать в приложении WindowsForms
            if (System.Threading.Thread.CurrentThread.GetApartmentState() == System.Threading.ApartmentState.STA)
            {
                Process(args);
            }
            else
            {
                var t = new System.Threading.Thread(Process);
                t.SetApartmentState(System.Threading.ApartmentState.STA);
                t.Start(args);
                // Join keeps Main from returning until the work on the new thread is done.
                t.Join();
            }
        }

        [STAThread]
        private static void Process(object argsObj)
        {
            // Process takes an object so it can serve as a ParameterizedThreadStart; when called
            // directly it receives the same string array.
            string[] args = argsObj as string[];
            string startupPath = Environment.GetFolderPath(Environment.SpecialFolder.Startup); // %AppData%\Microsoft\Windows\Start Menu\Programs\Startup

            // Expected arguments are the flag in args[0] and an existing file path in args[1], for
            // example true C:\Apps\tool.exe.
            if (args != null && args.Length > 1 && System.IO.File.Exists(args[1]))
            {
                bool needToCreateShortcut;
                // The TryParse result is ignored, so text such as yes or an empty string leaves
                // the flag false and takes the delete branch.
                bool.TryParse(args[0], out needToCreateShortcut);

                Console.WriteLine($"Registering application {args[1]} with value={needToCreateShortcut}");

                if (needToCreateShortcut)
                {
                    var shell = new IWshRuntimeLibrary.WshShell();
                    // The shortcut is named after the file without its extension, so
                    // C:\Apps\tool.exe becomes tool.lnk in the Startup folder.
                    string shortcutPath = $"{startupPath}\\{System.IO.Path.GetFileNameWithoutExtension(args[1])}.lnk";
                    var shortcutObj = shell.CreateShortcut(shortcutPath);
                    if (shortcutObj is IWshRuntimeLibrary.IWshShortcut)
                    {
                        IWshRuntimeLibrary.IWshShortcut shortcut = ((IWshRuntimeLibrary.IWshShortcut)(shell.CreateShortcut(shortcutPath)));
                        shortcut.Description = "e-space ZALRAZO";
                        // The working directory is the target's own folder, so relative paths used
                        // by the started program resolve there.
                        shortcut.WorkingDirectory = System.IO.Path.GetDirectoryName(args[1]);
                        shortcut.TargetPath = args[1];
                        shortcut.Save();
                    }
                    else
                    {
                        Console.WriteLine($"Cannot cast shortcutObj ({shortcutObj.GetType()}) to IWshShortcut");
                    }


                }
                else
                {
                    // Deletion matches by file name with extension, for example tool.exe, not by
                    // the full path.
                    DeleteStartupFolderShortcuts(System.IO.Path.GetFileName(args[1]));
                }

            }
            else
            {
                // These checks repeat the guard above only to report which condition failed.
                if (args == null)
                {
                    Console.WriteLine("ERROR : Arguments are null");
                }
                else
                {
                    if (args.Length < 2)
                    {
                        Console.WriteLine($"ERROR : Not enough arguments");
                    }
                    else
                    {
                        if (!System.IO.File.Exists(args[1]))
                        {
                            Console.WriteLine($"ERROR : File {args[1]} does not exist");
                        }
                    }
                }
            }
        }

        private static void DeleteStartupFolderShortcuts(object targetExeName)
        {
            try
            {
                string startupPath = Environment.GetFolderPath(Environment.SpecialFolder.Startup); // %AppData%\Microsoft\Windows\Start Menu\Programs\Startup
                DirectoryInfo diStartup = new DirectoryInfo(startupPath);
                // Only .lnk files directly in the Startup folder are examined.
                FileInfo[] fis = diStartup.GetFiles("*.lnk");
                foreach (var fileInfo in fis)
                {
                    // This is a case-insensitive match on the target's file name, so a shortcut to
                    // any file with the same name in any folder is deleted too.
                    if (string.Equals(System.IO.Path.GetFileName(GetShortcutTargetFile(fileInfo.FullName)), targetExeName.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        System.IO.File.Delete(fileInfo.FullName);
                    }
                }

            }
            catch (Exception ex)
            {
                // Any failure while reading or deleting a shortcut is printed and ends the loop,
                // leaving later shortcuts in place.
                Console.Write(ex);
            }
        }

    }
}
