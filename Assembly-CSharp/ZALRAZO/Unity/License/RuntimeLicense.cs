using UnityEngine;


using ZALRAZO.Unity;
using ZALRAZO.License;
using ZALRAZO.Odoo;
using ZALRAZO.Core.Unity.Validator;

namespace ZALRAZO.Unity.License
{
    public class RuntimeLicense : MonoBehaviour
    {
        [Required]
        public LicenseBase license;

        private void Start()
        {
            if(license != null)
            {
                license.Init(true);
                (license as ApplicationLicense).OnLicenseCheck += OnLicenseCheck;
            }
        }

        private LicenseCheck OnLicenseCheck(LicenseBase licenseBase)
        {
            return LicenseCheck.Accepted;
        }

        private void OnDestroy()
        {
            if (license != null)
            {
                (license as ApplicationLicense).OnLicenseCheck -= OnLicenseCheck;
            }
        }
    }
}
