/*
 * Backs the launcher's options popup. InternalInit loads the current values from
 * LauncherOptionsSettings into the sliders, partner dropdown, HTTP timeout field and install path,
 * wires each control to write back, and runs the startup helper once with the stored
 * launch-on-start value. Clicking a row's top button flips its slider, and the slider's
 * OnValueChanged handler stores the new value in LauncherOptionsSettings. Show refreshes part of
 * the controls before the base popup finalizes, Hide sends a save_data notification on every
 * close, and proxy settings are edited in a separate popup opened through ShowProxySettings.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;

using UnityEngine;
using UnityEngine.UI;

using ZALRAZO;
using ZALRAZO.Utils.IO;
using ZALRAZO.Utils.Network;
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.UI;
using ZALRAZO.Unity.Validator;

namespace ZALRAZO.Launcher.UI
{
    public class LauncherOptions : PopupBase
    {
        [SerializeField, Required] private LauncherRoot _launcherRoot;
        [SerializeField, Required] private LauncherApplications _launcherApplications;
        [SerializeField, Required] private Button _closeButton;

        [SerializeField, Required] private TextMeshProDropdown_Wrapper _partnerSelection;

        /// <summary>
        /// Free text; the listener added in InternalInit parses each edit and writes the field back
        /// in normal form.
        /// </summary>
        [SerializeField, Required] private TextMeshProInputField_Wrapper _httpTimeoutInput;

        /// <summary>
        /// Each setting row pairs a UISliderButton with a Button laid over it; the button only
        /// flips the slider, and the setting itself is written by the slider's handler.
        /// </summary>
        [SerializeField, Required] private UISliderButton _launchOnStart;
        [SerializeField, Required] private Button _launchOnStartTopButton;

        [SerializeField, Required] private UISliderButton _checkForUpdates;
        [SerializeField, Required] private Button _checkForUpdatesTopButton;

        [SerializeField, Required] private UISliderButton _useVulcanSliderButton;
        [SerializeField, Required] private Button _useVulcanSliderButtonTopButton;
        
        [SerializeField, Required] private UISliderButton _checkAutonomousHeadsetSliderButton;
        [SerializeField, Required] private Button _checkAutonomousHeadsetSliderButtonTopButton;

        [SerializeField, Required] private TextMeshProInputField_Wrapper _installLocation;
        [SerializeField, Required] private TextMeshProUGUI_Wrapper _installLocationError;

        [SerializeField, Required] private UISliderButton _autoCloseLauncherSliderButton;
        [SerializeField, Required] private Button _autoCloseLauncherSliderButtonTopButton;

        [SerializeField, Required] private UISliderButton _useLastLicenseCheckSliderButton;
        [SerializeField, Required] private Button _useLastLicenseCheckSliderButtonTopButton;

        [SerializeField, Required] private GameObject _lockedScreen;
        /// <summary>
        /// Found among the locked screen's children during InternalInit, so it is null before init
        /// has run.
        /// </summary>
        private ITextMeshProUGUI_Wrapper _lockedText;

        [SerializeField, Required] private LauncherProxyOptions _proxyOptions;
        //
        public override string asyncInitFamily { get { return "502_LOADING_OPTIONS"; } }

        protected override IEnumerator InternalInit()
        {
            // Waits one frame before reading layout and child components.
            yield return null;

            if(XREnvironment.isCave)
            {
                // On a cave setup, the layout holding the locked screen has its spacing halved.
                _lockedScreen.GetComponentInParent<IUIManualLayout>().spacing /= 2f;
            }

            _lockedText = _lockedScreen.GetComponentInChildren<ITextMeshProUGUI_Wrapper>();
            _lockedScreen.SetActive(false);

            _useVulcanSliderButtonTopButton.onClick.AddListener(OnClickButtonVulcan);
            // The stored value is loaded before the handler is subscribed, so loading it cannot
            // call the handler and write back to the settings.
            _useVulcanSliderButton.SetValue(LauncherOptionsSettings.useVulcan, false);
            _useVulcanSliderButton.OnValueChanged += OnVulcanSliderValueChanged;

            _checkAutonomousHeadsetSliderButtonTopButton.onClick.AddListener(OnClickButtonAutonomous);
            _checkAutonomousHeadsetSliderButton.SetValue(LauncherOptionsSettings.checkAutonomousHeadset, false);
            _checkAutonomousHeadsetSliderButton.OnValueChanged += OnAutonomousSliderValueChanged;

            _autoCloseLauncherSliderButtonTopButton.onClick.AddListener(OnClickButtonAutoCloseLauncher);
            _autoCloseLauncherSliderButton.SetValue(LauncherOptionsSettings.autoCloseLauncher, false);
            _autoCloseLauncherSliderButton.OnValueChanged += OnAutoCloseLauncherSliderValueChanged;

            _useLastLicenseCheckSliderButtonTopButton.onClick.AddListener(OnClickButtonUseLastLicenseCheck);
            _useLastLicenseCheckSliderButton.SetValue(LauncherOptionsSettings.useLastLicenseCheck, false);
            _useLastLicenseCheckSliderButton.OnValueChanged += OnUseLastLicenseCheckSliderValueChanged;

            // Windows startup
            StartProcess(LauncherOptionsSettings.launchOnStart);
            // StartProcess on the line above blocks until the helper exits, re-applying the stored
            // launch-on-start value each time init runs.
            _launchOnStartTopButton.onClick.AddListener(OnClickButtonWindowsStartup);
            _launchOnStart.SetValue(LauncherOptionsSettings.launchOnStart, false);
            _launchOnStart.OnValueChanged += OnWindowsStartupSliderValueChanged;

            // Check for updates
            _checkForUpdatesTopButton.onClick.AddListener(OnClickButtonCheckForUpdates);
            _checkForUpdates.SetValue(LauncherOptionsSettings.checkForUpdates, false);
            _checkForUpdates.OnValueChanged += OnCheckForUpdatesSliderValueChanged;

            // Installation path
            _installLocation.text = LauncherOptionsSettings.installLocation;
            // Any earlier validation error is hidden until the next failed validation.
            _installLocationError.gameObject.SetActive(false);

            // Partners DropDown
            _partnerSelection.ClearOptions();
            // OnPartnerDropdownChanged fetches this list again, so both calls need the same order
            // for the index offset to line up.
            List<string> partners = PartnershipManager.GetAllPartners();
            // Index 0 is always the ZALRAZO entry, and partners from PartnershipManager follow it
            // from index 1. OnPartnerDropdownChanged depends on this offset.
            List<string> partnerList = new List<string>(){"ZALRAZO"};
            partnerList.AddRange(partners);
            _partnerSelection.AddOptions(partnerList);
            
            // Selects the entry equal to the stored partner; if none matches, the dropdown keeps
            // whatever value AddOptions left.
            for(int i = 0; i < partnerList.Count; i++)
            {
                if(partnerList[i] == LauncherOptionsSettings.partner)
                {
                    _partnerSelection.value = i;
                    break;
                }
            }

            if(XREnvironment.isCave)
            {
                // Refreshes the cave overlay logo for the partner just loaded.
                OverlayCaveScreen.UpdateZALRAZOLogo();
            }

            // Subscribed after the initial selection so that loading does not call
            // OnPartnerDropdownChanged.
            _partnerSelection.onValueChanged.AddListener(OnPartnerDropdownChanged);

            //HTTP request timeout
            _httpTimeoutInput.text = LauncherOptionsSettings.httpTimeout.ToString();

            // Parses each edit: a negative number is made positive and stored, zero leaves the
            // setting unchanged, and non-numeric text is left as typed with no update. Example:
            // typing -30 stores 30 and rewrites the field to 30; typing 0 keeps the old setting
            // while the field shows 0.
            _httpTimeoutInput.onValueChanged.AddListener((string v) =>
            {
                int timeout;
                if(Int32.TryParse(v, out timeout)) //Bonne valeur
                {
                    if(timeout < 0) //Inversion de signe
                    {
                        timeout = Mathf.Abs(timeout);
                    }

                    if(timeout > 0) //Mise a jour du setting, les valeurs nulles sont ignorées
                    {
                        LauncherOptionsSettings.httpTimeout = timeout;
                    }

                    //Mise a jour du champ
                    _httpTimeoutInput.SetTextWithoutNotify(timeout.ToString());
                }
            });
        }

        /// <summary>
        /// Reloads the path error, the Vulcan, autonomous headset and startup sliders, and the
        /// dropdown from LauncherOptionsSettings, then lets the base popup finish showing.
        /// </summary>
        public void Show()
        {
            // Installation path
            _installLocationError.gameObject.SetActive(false);

            // Vulcan
            _useVulcanSliderButton.SetValue(LauncherOptionsSettings.useVulcan, false);
            // Autonomous headset
            _checkAutonomousHeadsetSliderButton.SetValue(LauncherOptionsSettings.checkAutonomousHeadset, false);
            // Windows startup
            _launchOnStart.SetValue(LauncherOptionsSettings.launchOnStart, false);
            // Partner selector
            for(int i = 0; i < _partnerSelection.options.Count; i++)
            {
                // Matching is on option text, so an empty stored partner selects nothing and the
                // previous selection stays.
                if(_partnerSelection.options[i].text == LauncherOptionsSettings.partner)
                {
                    // SetValueWithoutNotify keeps this refresh from calling
                    // OnPartnerDropdownChanged.
                    _partnerSelection.SetValueWithoutNotify(i);
                    break;
                }
            }

            FinalizeShow();
        }
        
        public override void Hide(bool result)
        {
            base.Hide(result);
            
            // Save to disk every time options are closed
            NotifyManager.SendMessage(this, "save_data");
        }
        
        /// <summary>
        /// This and the other top-button handlers only flip the slider; the settings change happens
        /// in the matching OnValueChanged handler.
        /// </summary>
        private void OnClickButtonVulcan()
        {
            _useVulcanSliderButton.SetValue(!_useVulcanSliderButton.value, true, true);
        }

        private void OnClickButtonAutonomous()
        {
            _checkAutonomousHeadsetSliderButton.SetValue(!_checkAutonomousHeadsetSliderButton.value, true, true);
        }

        private void OnClickButtonAutoCloseLauncher()
        {
            _autoCloseLauncherSliderButton.SetValue(!_autoCloseLauncherSliderButton.value, true, true);
        }

        private void OnClickButtonUseLastLicenseCheck()
        {
            _useLastLicenseCheckSliderButton.SetValue(!_useLastLicenseCheckSliderButton.value, true, true);
        }

        private bool OnVulcanSliderValueChanged(bool value)
        {
            LauncherOptionsSettings.useVulcan = value;
            return true;
        }

        private bool OnAutonomousSliderValueChanged(bool value)
        {
            LauncherOptionsSettings.checkAutonomousHeadset = value;
            return true;
        }

        private bool OnAutoCloseLauncherSliderValueChanged(bool value)
        {
            LauncherOptionsSettings.autoCloseLauncher = value;
            return true;
        }

        private bool OnUseLastLicenseCheckSliderValueChanged(bool value)
        {
            LauncherOptionsSettings.useLastLicenseCheck = value;
            return true;
        }

        private void OnClickButtonWindowsStartup()
        {
            _launchOnStart.SetValue(!_launchOnStart.value, true, true);
        }

        private bool OnWindowsStartupSliderValueChanged(bool newValue)
        {
            // The setting is stored before the helper is started, so if starting it throws, the
            // stored value has already changed.
            LauncherOptionsSettings.launchOnStart = newValue;
            StartProcess(!_launchOnStart.value);
            return true;
        }
        
        private void OnClickButtonCheckForUpdates()
        {
            _checkForUpdates.SetValue(!_checkForUpdates.value, true, true);
        }

        private bool OnCheckForUpdatesSliderValueChanged(bool newValue)
        {
            LauncherOptionsSettings.checkForUpdates = newValue;
            return true;
        }

        public void ShowProxySettings()
        {
            _proxyOptions.Show();
        }

        /// <summary>
        /// Runs the helper exe found at appExePath combined with windowsStartupRegisterPath,
        /// passing the flag and the quoted exe path, for example: True "&lt;appExePath&gt;\e-space
        /// ZALRAZO.exe". The helper's stdout is logged as info and its stderr as an error.
        /// </summary>
        private void StartProcess(bool value)
        {
            //Chemin d'execution du launcherStartup
            string startupAppPath = PathEx.Normalize(Path.Combine(XREnvironment.appExePath, LauncherStatic.windowsStartupRegisterPath));

            //Chemin de l'exe a lancer au démarrage
            string appPath = XREnvironment.appExePath;

            // In the editor, the target is looked up under the user's Documents folder: first
            // e-space ZALRAZO.exe, then APPLAUNCHV1.exe under four spellings of the folder name.
            // If none exists, appPath ends as the last spelling tried.
            if(PlayMode.isEditor)
            {
                //Dossier Documents de l'utilisateur
                string appData = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                appPath = Path.Combine(appData, "ZALRAZO\\Applications\\Classic\\e-space ZALRAZO\\e-space ZALRAZO.exe");
                if(!File.Exists(appPath)) //Correction d'erreur majuscule/minuscule !
                {
                    foreach(string l in new string[]{"Lanceur d'applications", "Lanceur d'application", "Lanceur d'Applications", "Lanceur d'Application" })
                    {
                        appPath = Path.Combine(appData, String.Format("ZALRAZO\\Applications\\Classic\\{0}\\APPLAUNCHV1.exe", l));
                        if(File.Exists(appPath))
                        {
                            break;
                        }
                    }
                }
            }
            else
            {
                // Outside the editor, appExePath is treated as a folder and the exe name is
                // appended to it.
                appPath = $"{appPath}\\e-space ZALRAZO.exe";
            }

            //Process Argument
            System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo()
            {
                FileName = startupAppPath,
                Arguments = $"{value} \"{appPath}\"",
                CreateNoWindow = true,
                WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden,
                UseShellExecute = false,
                ErrorDialog = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };

            // Both streams are read to the end before WaitForExit, and the calling thread waits
            // until the helper exits.
            using(System.Diagnostics.Process process = System.Diagnostics.Process.Start(startInfo))
            {
                var output = process.StandardOutput.ReadToEnd();
                var error = process.StandardError.ReadToEnd();
                process.WaitForExit();

                if(!string.IsNullOrEmpty(output))
                    Debug.Log(output);

                if(!string.IsNullOrEmpty(error))
                    Debug.LogError(error);
            }
        }

        /// <summary>
        /// Maps the dropdown index back to a partner name through the offset of the leading ZALRAZO
        /// entry. Index 0, or an index past the current partner list, stores an empty partner.
        /// Example: with partners [A, B], index 2 stores B and index 3 stores empty.
        /// </summary>
        private void OnPartnerDropdownChanged(int newVal)
        {
            List<string> partners = PartnershipManager.GetAllPartners();
            if(newVal == 0 || (newVal - 1 >= partners.Count))
            {
                LauncherOptionsSettings.partner = string.Empty;
            }
            else
            {
                LauncherOptionsSettings.partner = partners[newVal - 1];
            }

            if(XREnvironment.isCave)
            {
                OverlayCaveScreen.UpdateZALRAZOLogo();
            }
        }

        public void OnClickShowNetworkLogs()
        {
            Network.OpenLogFile();
        }

        /// <summary>
        /// The typed path is stored only if the directory exists; otherwise the old setting stays
        /// and the error label is shown.
        /// </summary>
        public void OnClickValidateInstallationPath()
        {
            if(Directory.Exists(_installLocation.text))
            {
                LauncherOptionsSettings.installLocation = _installLocation.text;
                _installLocationError.gameObject.SetActive(false);
            }
            else
            {
                _installLocationError.gameObject.SetActive(true);
            }
        }
    }
}
