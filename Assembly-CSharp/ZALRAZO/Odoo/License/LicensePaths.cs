using ZALRAZO.Core;
using ZALRAZO.Core.Utils.IO;

using System.IO;

namespace ZALRAZO.Odoo.License
{
    /// <summary>
    /// Resolves where license files live by asking a subscriber for the folder, and builds
    /// per-application license file paths inside it.
    /// </summary>
    public static class LicensePaths
    {
        public const string LICENSES_FOLDER_NAME = "Licenses";

        public static event EmptyStringEvent OnGetLicenseFolder;

        public static string licenseFolder
        {
            get
            {
                // Returns null when no handler is attached. With several handlers, the last one's
                // result wins. The folder is created on demand only when a non-empty path is
                // returned.
                string licenseFolder = OnGetLicenseFolder?.Invoke();
                if (!string.IsNullOrEmpty(licenseFolder) && !Directory.Exists(licenseFolder))
                {
                    Directory.CreateDirectory(licenseFolder);
                }
                return licenseFolder;
            }
        }

        /// <summary>
        /// For example, application 42 maps to "42.lic" inside licenseFolder.
        /// </summary>
        public static string GetLicenseFilePath(ushort applicationID)
        {
            return PathEx.CombineAndNormalize(licenseFolder, string.Format("{0}.lic", applicationID.ToString()));
        }
    }
}
