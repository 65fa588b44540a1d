// Stand-in for the COM library IWshRuntimeLibrary (WshShell, IWshShortcut): a shortcut is a text file at its path (target, working folder, description).
using System.IO;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string Description { get; set; }
        string WorkingDirectory { get; set; }
        string TargetPath { get; set; }
        void Save();
    }

    public class WshShell
    {
        public object CreateShortcut(string PathLink) { return new WshShortcut(PathLink); }
    }

    class WshShortcut : IWshShortcut
    {
        readonly string path;
        public string Description { get; set; } = "";
        public string WorkingDirectory { get; set; } = "";
        public string TargetPath { get; set; } = "";

        internal WshShortcut(string path)
        {
            this.path = path;
            if (File.Exists(path))
            {
                string[] lines = File.ReadAllLines(path);
                TargetPath = lines[0];
                WorkingDirectory = lines[1];
                Description = lines[2];
            }
        }

        public void Save() { File.WriteAllLines(path, new[] { TargetPath, WorkingDirectory, Description }); }
    }
}
