using System.Diagnostics;
using System.IO;

namespace ZALRAZO.Core.Utils
{
    public static class Version
    {
        /// <summary>
        /// True when the local program is missing or its file version is older than the remote version.
        /// </summary>
        public static bool CheckForUpdate(string localExePath, string remoteVersion)
        {
            if (string.IsNullOrEmpty(localExePath) || !File.Exists(localExePath))
            {
                return true;
            }

            System.Version.TryParse(FileVersionInfo.GetVersionInfo(localExePath).FileVersion ?? string.Empty, out var local);
            return System.Version.TryParse(remoteVersion ?? string.Empty, out var remote) && (local == null || local < remote);
        }
    }
}
