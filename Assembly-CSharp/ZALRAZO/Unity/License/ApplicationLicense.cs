using System;
using ZALRAZO.License;

namespace ZALRAZO.Unity.License
{
    /// <summary>
    /// The licence of the running application: its product name and the check of the running mode come from the program.
    /// </summary>
    public class ApplicationLicense : LicenseBase
    {
        public event Func<LicenseBase, LicenseCheck> OnLicenseCheck;
        public event Func<string> OnGetProductName;

        protected override string GetProductName() => OnGetProductName?.Invoke() ?? string.Empty;

        protected override LicenseCheck CheckProgram() => OnLicenseCheck?.Invoke(this) ?? LicenseCheck.Rejected;
    }
}
