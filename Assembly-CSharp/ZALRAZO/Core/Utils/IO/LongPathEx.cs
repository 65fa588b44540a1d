using System.IO;

namespace ZALRAZO.Core.Utils.IO
{
    /// <summary>
    /// File operations that also work past Windows' 260-character path limit (the path gets the \\?\ prefix there).
    /// </summary>
    public static class LongPathEx
    {
        private static string Long(string path) =>
            Path.DirectorySeparatorChar == '\\' && path.Length >= 260 && !path.StartsWith(@"\\?\") ? @"\\?\" + Path.GetFullPath(path) : path;

        public static string Combine(params string[] paths) => Path.Combine(paths);

        public static bool DirectoryExists(string path) => Directory.Exists(Long(path));

        public static void CreateDirectory(string path) => Directory.CreateDirectory(Long(path));

        public static void MoveFile(string source, string destination) => File.Move(Long(source), Long(destination));

        public static void CopyFile(string source, string destination, bool overwrite) => File.Copy(Long(source), Long(destination), overwrite);
    }
}
