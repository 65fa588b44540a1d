namespace windowsStartupRegister
{
    partial class Program
    {
        /// <summary>
        /// Reads the target path stored in the shortcut file.
        /// </summary>
        private static string GetShortcutTargetFile(string shortcutFilename)
        {
            var shell = new IWshRuntimeLibrary.WshShell();
            return ((IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(shortcutFilename)).TargetPath;
        }
    }
}
