using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;
using ZALRAZO.License;
using ZALRAZO.Odoo;
using ZALRAZO.Odoo.License;
using ZALRAZO.Unity.License.UI;

namespace ZALRAZO.Unity.License
{
    /// <summary>
    /// A program's licence on this machine: granted only when the licence cache holds an activated serial for the
    /// target and the licence file decrypts with the program's RSA key; revalidated by the licence server when due.
    /// </summary>
    public abstract class LicenseBase : MonoBehaviour
    {
        /// <summary>
        /// Must be set per program in the inspector. It keys the cache lookup and the licence file
        /// path.
        /// </summary>
        [SerializeField] private ushort _applicationID = ushort.MaxValue;
        [SerializeField] private string _rsaPrivateKey = string.Empty;
        [SerializeField] private GameObject _licenseUIPrefab = null;
        [SerializeField] private string _legalText = string.Empty;

        public event Action<string> OnUpdateTextFeedback;
        public event Func<string> OnGetLicenseTarget;
        public event Action<int> OnLicenseStateChanged;
        public event Action<object> UILicenceCreationEvent;

        private LicenseState _licenseState = LicenseState.Init;
        /// <summary>
        /// The setter raises OnLicenseStateChanged only on a real change, passing the state as an
        /// int.
        /// </summary>
        public LicenseState licenseState
        {
            get => _licenseState;
            private set
            {
                if (_licenseState != value)
                {
                    _licenseState = value;
                    OnLicenseStateChanged?.Invoke((int)value);
                }
            }
        }
        public bool firstInitDone { get; private set; }
        public IUILicense licenseInput { get; private set; }

        private HttpClient _client;
        /// <summary>
        /// Created on first use and reused by every later request.
        /// </summary>
        protected HttpClient client => _client ??= OdooRequests.GetHttpClient(OdooRequests.TIMEOUT, OdooRequests.DEFAULT_DATABASE);

        private SerialData currentSerial
        {
            get
            {
                // A null licenseStates means the cache has not been loaded yet, so there is no
                // serial.
                LicenseData data = LicensesActivation.licenseStates == null ? null : LicensesActivation.GetApplicationLicenseData(_applicationID);
                // Prefers an activated serial, otherwise takes the first serial in any state. The
                // result is null when there is none.
                return data?.serials.FirstOrDefault(s => s.licenseState == ApplicationLicenseState.activated) ?? data?.serials.FirstOrDefault();
            }
        }

        /// <summary>
        /// A system counts only when the current serial is activated.
        /// </summary>
        public bool classicSupported => HasSystem("CLASSIC");
        public bool caveSupported => HasSystem("CAVE");
        public bool openXRSupported => HasSystem("OPENXR");
        public string pack => currentSerial?.packID ?? string.Empty;
        public string[] features => currentSerial?.systems?.ToArray() ?? new string[0];

        public string GetSerial() => currentSerial?.serial ?? string.Empty;
        public string GetOdooApplicationID() => _applicationID.ToString();

        protected abstract string GetProductName();
        protected abstract LicenseCheck CheckProgram();

        /// <summary>
        /// Reads the licence from the cache, revalidates it online when the cache says so, then checks it; shows the
        /// licence screen when it is not granted and showUI is set.
        /// </summary>
        public async Task Init(bool showUI)
        {
            licenseState = LicenseState.Loading;
            LicensesActivation.Reset();
            // The product is registered after the reset and before the cache is read.
            LicensesActivation.AddProduct(GetProductName(), _applicationID);
            await LicensesActivation.ValidateLicencesFromCache(UpdateTextFeedback);
            if (LicensesActivation.NeedRevalidation(_applicationID))
            {
                // Network failures are swallowed. The check below then runs on the cached state,
                // so an offline machine still gets a result.
                try { await LicensesActivation.RunNetworkActivationForExpiredLicenses(client, UpdateTextFeedback); }
                catch (Exception) { }
            }
            await CheckLicense();
            // Set even when the licence ends up Invalid.
            firstInitDone = true;
            if (showUI && licenseState != LicenseState.Ok)
            {
                // The licence screen is instantiated once; later Init calls reuse it. The event
                // still fires, with null, when there is no prefab.
                if (_licenseUIPrefab != null && licenseInput == null)
                {
                    licenseInput = Instantiate(_licenseUIPrefab).GetComponent<IUILicense>();
                    licenseInput?.Init(this, _legalText, client);
                }
                UILicenceCreationEvent?.Invoke(licenseInput);
            }
        }

        /// <summary>
        /// After an Odoo sign-in: activates the user's licences and passes on this machine, then checks the licence again.
        /// </summary>
        public async Task<bool> RunNetworkPassOrLicenseActivation()
        {
            try { await LicensesActivation.RunNetworkActivationForAllLicenses(client, UpdateTextFeedback); }
            catch (Exception) { }
            await CheckLicense();
            return licenseState == LicenseState.Ok;
        }

        private async Task CheckLicense()
        {
            bool granted = false;
            // With no OnGetLicenseTarget handler, the target is the empty string.
            if (LicensesActivation.CheckLicenseActivated(_applicationID, OnGetLicenseTarget?.Invoke() ?? string.Empty))
            {
                Data licenseFile = new Data();
                if (await licenseFile.LoadFromFile(LicensePaths.GetLicenseFilePath(_applicationID)))
                {
                    // Any decryption exception counts as not granted. The licence is granted only
                    // when the decrypted JSON is non-empty.
                    try { granted = !string.IsNullOrEmpty(licenseFile.DecryptLicenseString(_rsaPrivateKey).license_json); }
                    catch (Exception) { }
                }
            }
            // CheckProgram runs only once the file is granted. The state always ends as Ok or
            // Invalid, never Loading.
            licenseState = granted && CheckProgram() == LicenseCheck.Accepted ? LicenseState.Ok : LicenseState.Invalid;
        }

        private bool HasSystem(string system)
        {
            SerialData serial = currentSerial;
            return serial != null && serial.licenseState == ApplicationLicenseState.activated && serial.ContainsSystem(system);
        }

        private void UpdateTextFeedback(string text)
        {
            OnUpdateTextFeedback?.Invoke(text);
        }
    }
}
