/*
 * Builds and drives the launcher's settings panel, binding its controls to
 * LauncherOptionsSettings, to the folder paths in XREnvironment.loadedSettings and to the tool
 * list owned by VRToolsPopup. Init wires every slider, input and button to a handler that writes
 * one stored value, and subscribes to LauncherOptionsSettings.OnSettingsChanged; OnDestroy removes
 * that subscription. Each settings change triggers Refresh, which pushes every stored value back
 * into the controls without notifying their listeners, so a refresh does not write the values
 * again. Each Init, and each toggle of launch at startup, runs an external helper process with the
 * flag. VR tool rows are pooled in _cachedToolElements and rebound by position whenever the tool
 * list is rebuilt.
 */
using ZALRAZO.Core;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Culture;
using ZALRAZO.Core.Unity.UI;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Core.Utils.IO;
using ZALRAZO.Launcher;
using ZALRAZO.Launcher.UI;
using ZALRAZO.Unity.UI;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace ZALRAZO.Unity.XR
{
	public class UISettingsPanelLauncherView : UISettingsPanelContentViewBase
	{
        /// <summary>
        /// One folder-path editor made of a text input, an error marker and an apply button. It
        /// only checks that the typed folder exists; which setting receives the text is left to the
        /// callback passed to Init.
        /// </summary>
        [Serializable]
        private class CustomPathComponent
        {
            [SerializeField, Required, ZALRAZO.Core.Unity.Interface(typeof(ITextMeshProInputField_Wrapper))]
            private UnityEngine.Object _input;
            public ITextMeshProInputField_Wrapper input => _input as ITextMeshProInputField_Wrapper;

            [SerializeField, Required]
            private GameObject _error;
            public GameObject error => _error;

            [SerializeField, Required]
            private Button _applyButton;
            public Button applyButton => _applyButton;

            /// <summary>
            /// Shows the starting path with the error hidden and routes the apply button to
            /// applyEvent. Each call adds another click listener, and the view calls it once per
            /// editor.
            /// </summary>
            public void Init(string defaultValue, EmptyEvent applyEvent)
            {
                input.text = defaultValue;
                error.SetActive(false);
                applyButton.onClick.AddListener(() =>
                {
                    applyEvent?.Invoke();
                });
            }

            public void SetText(string text)
            {
                input.text = text;
            }

            /// <summary>
            /// Returns true only when the input names an existing directory, which also hides the
            /// error; otherwise the error is shown. Empty text counts as missing, since
            /// Directory.Exists returns false for it.
            /// </summary>
            public bool OnClickValidate()
            {
                bool isValid = false;

                if (Directory.Exists(input.text))
                {
                    isValid = true;
                    error.SetActive(false);
                }
                else
                {
                    error.SetActive(true);
                }

                return isValid;
            }
        }

        /// <summary>
        /// Kept as UnityEngine.Object for serialization and cast to the dropdown wrapper interface
        /// where used; _partnerSelection and _httpTimeoutInput follow the same pattern.
        /// </summary>
        [SerializeField, Required, ZALRAZO.Core.Unity.Interface(typeof(ITextMeshProDropdown_Wrapper))]
		private UnityEngine.Object _language = null;

		[SerializeField, Required]
		private UISliderButton _launchOnStart = null;

        [SerializeField, Required]
        private UISliderButton _autoStartVRTools = null;

        [SerializeField, Required]
        private UISliderButton _checkForUpdates = null;

        [SerializeField, Required]
        private UISliderButton _useVulcanSliderButton = null;

        [SerializeField, Required]
        private UISliderButton _checkAutonomousHeadsetSliderButton = null;

        [SerializeField, Required]
        private UISliderButton _autoCloseLauncherSliderButton = null;

        [SerializeField, Required]
        private UISliderButton _useLastLicenseCheckSliderButton = null;

        [SerializeField, Required, ZALRAZO.Core.Unity.Interface(typeof(ITextMeshProDropdown_Wrapper))]
        private UnityEngine.Object _partnerSelection = null;

        [SerializeField, Required, ZALRAZO.Core.Unity.Interface(typeof(ITextMeshProInputField_Wrapper))]
        private UnityEngine.Object _httpTimeoutInput = null;

        [SerializeField]
        private CustomPathComponent _xrRootPath;

        [SerializeField]
        private CustomPathComponent _xrApplicationRootFolderPath;

        [SerializeField]
        private CustomPathComponent _xrUsersRootFolderPath;

        [SerializeField]
        private CustomPathComponent _xrApplicationDataFolderPath;

        [SerializeField, Required]
        private GameObject _vrToolElementPrefab = null;

        [SerializeField, Required]
        private Transform _vrToolElementsParent = null;

        [SerializeField, Required]
        private UIAdvancedButton _vrToolsAddButton = null;

        /// <summary>
        /// Row pool for VR tools. It only grows: SetupVRTools adds rows when there are more tools
        /// than rows, and hides surplus rows instead of destroying them.
        /// </summary>
        private List<VRToolElement> _cachedToolElements = new List<VRToolElement>();

        public override string uiName => "e-space ZALRAZO";

        public override void Init(UIWindow linkedWindow, UIAdvancedButton linkedButton)
        {
            // Paired with the removal in OnDestroy; without that removal a destroyed view would
            // still be called on every settings change.
            LauncherOptionsSettings.OnSettingsChanged += OnLauncherOptionsSettingsChanged;

            //Setup language options
            var dropdown = _language as ITextMeshProDropdown_Wrapper;
            dropdown.ClearOptions();

            List<string> languages = new List<string>();
            // In the editor every Language value is listed; in a build only French is offered, and
            // the dropdown is then locked below.
            if (Application.isEditor)
            {
                foreach (Language language in Enum.GetValues(typeof(Language)))
                {
                    languages.Add(CultureManager.GetFormattedLanguage(language));
                }
            }
            else
                languages.Add(CultureManager.GetFormattedLanguage(Language.FR));

            dropdown.AddOptions(languages);
            // The dropdown index is treated as the Language value here and cast back in
            // LanguageValueChanged, so the option order must follow the enum values.
            dropdown.SetValueWithoutNotify((int)CultureManager.currentLanguage);
            dropdown.onValueChanged.AddListener(LanguageValueChanged);

            if (!Application.isEditor)
                dropdown.interactable = false;

            // Runs the startup helper with the stored flag each time the panel is initialised,
            // before any slider is set up.
            StartProcess(LauncherOptionsSettings.launchOnStart);

            // Each handler passed here writes one LauncherOptionsSettings field and returns true.
            SetupUISliderButton(_launchOnStart, LauncherOptionsSettings.launchOnStart, OnWindowsStartupSliderValueChanged);
            SetupUISliderButton(_autoStartVRTools, LauncherOptionsSettings.autoStartVRTools, OnAutoStartVRToolsSliderValueChanged);
            SetupUISliderButton(_checkForUpdates, LauncherOptionsSettings.checkForUpdates, OnCheckForUpdatesSliderValueChanged);
            SetupUISliderButton(_useVulcanSliderButton, LauncherOptionsSettings.useVulcan, OnVulcanSliderValueChanged);
            SetupUISliderButton(_checkAutonomousHeadsetSliderButton, LauncherOptionsSettings.checkAutonomousHeadset, OnAutonomousSliderValueChanged);
            SetupUISliderButton(_autoCloseLauncherSliderButton, LauncherOptionsSettings.autoCloseLauncher, OnAutoCloseLauncherSliderValueChanged);
            SetupUISliderButton(_useLastLicenseCheckSliderButton, LauncherOptionsSettings.useLastLicenseCheck, OnUseLastLicenseCheckSliderValueChanged);

            (_httpTimeoutInput as ITextMeshProInputField_Wrapper).text = LauncherOptionsSettings.httpTimeout.ToString();
            (_httpTimeoutInput as ITextMeshProInputField_Wrapper).onValueChanged.AddListener((v) =>
            {
                // For example, "-30" stores 30 and rewrites the text to "30". "0" leaves the
                // stored timeout unchanged but keeps "0" shown. Text that is not a whole number in
                // int range fails TryParse, so nothing is stored and the text stays as typed.
                if (int.TryParse(v, out var intVal))
                {
                    if (intVal < 0)
                        intVal = Mathf.Abs(intVal);

                    if (intVal > 0)
                        LauncherOptionsSettings.httpTimeout = intVal;

                    ((_httpTimeoutInput as ITextMeshProInputField_Wrapper)).SetTextWithoutNotify(intVal.ToString());
                }
            });

            // In a cave setup the logo overlay is refreshed here and again after each partner
            // change.
            if (XREnvironment.isCave)
            {
                OverlayCaveScreen.UpdateZALRAZOLogo();
            }

            // The options are built in Refresh, once the partners are loaded; it restores the saved
            // partner without notifying, so this listener only hears a user's choice.
            (_partnerSelection as ITextMeshProDropdown_Wrapper).onValueChanged.AddListener(OnPartnerDropdownChanged);

            // Each path editor starts from the loaded settings. On apply, it calls the handler
            // that validates its text and saves that one folder.
            _xrRootPath.Init(XREnvironment.loadedSettings.zalrazoRootFolder, OnClickValidateZALRAZORootPath);
            _xrApplicationRootFolderPath.Init(XREnvironment.loadedSettings.applicationsRootInstallFolder, OnClickValidateApplicationRootFolderPath);
            _xrUsersRootFolderPath.Init(XREnvironment.loadedSettings.usersRootFolder, OnClickValidateUsersRootFolderPath);
            _xrApplicationDataFolderPath.Init(XREnvironment.loadedSettings.applicationDataFolder, OnClickValidateApplicationDataFolderPath);

            _vrToolsAddButton.OnClick += OnClickAddNewVRTool;

            SetupVRTools();

            base.Init(linkedWindow, linkedButton);
        }

        /// <summary>
        /// Does nothing while the tools popup is destroyed or has no tool array. Otherwise rows are
        /// matched to tools by position: with 4 cached rows and 3 tools, rows 0 to 2 are shown and
        /// rebound and row 3 is hidden; with 2 rows and 3 tools, one new row is created first.
        /// </summary>
        private void SetupVRTools()
        {
            var toolsPopup = LauncherRoot.GetPopupFromType<VRToolsPopup>();
            if (!toolsPopup.IsDestroyed() && toolsPopup.availableTools != null)
            {
                // Holds the Target names in enum order, without Unknown. Only newly created rows
                // receive this list, and each keeps it to map dropdown positions to targets.
                List<string> targetOptions = new List<string>(10);
                foreach (Launcher.Target target in Enum.GetValues(typeof(Launcher.Target)))
                {
                    if(target != Launcher.Target.Unknown)
                        targetOptions.Add(target.ToString());
                }

                for (int i = _cachedToolElements.Count; i < toolsPopup.availableTools.Length; i++)
                {
                    var newElt = new VRToolElement(GameObject.Instantiate(_vrToolElementPrefab, _vrToolElementsParent), targetOptions);
                    _cachedToolElements.Add(newElt);
                }

                for (int i = 0; i < toolsPopup.availableTools.Length; i++)
                {
                    _cachedToolElements[i].SetActive(true);
                    _cachedToolElements[i].UpdateValues(toolsPopup.availableTools[i]);
                }

                for (int i = toolsPopup.availableTools.Length; i < _cachedToolElements.Count; i++)
                {
                    _cachedToolElements[i].SetActive(false);
                }
            }
        }

        /// <summary>
        /// Asks the popup to add a tool entry, then rebuilds the rows so the new entry gets a row.
        /// </summary>
        private void OnClickAddNewVRTool(UnityEngine.Object sender, PointerEventData pointerEventData)
        {
            var popup = LauncherRoot.GetPopupFromType<VRToolsPopup>();
            popup.AddVRToolData();

            SetupVRTools();
        }

        private void OnDestroy()
        {
            LauncherOptionsSettings.OnSettingsChanged -= OnLauncherOptionsSettingsChanged;
        }

        /// <summary>
        /// The changed key and value are ignored; any change refreshes the whole panel.
        /// </summary>
        private void OnLauncherOptionsSettingsChanged(string key, object value)
        {
            Refresh();
        }

        /// <summary>
        /// Besides the sliders, this rebuilds the partner options, resets the four path inputs to
        /// their stored values and rebuilds the tool rows.
        /// </summary>
        public override void Refresh()
        {
            _launchOnStart.SetValue(LauncherOptionsSettings.launchOnStart, false, false, false);
            _autoStartVRTools.SetValue(LauncherOptionsSettings.autoStartVRTools, false, false, false);
            _checkForUpdates.SetValue(LauncherOptionsSettings.checkForUpdates, false, false, false);
            _useVulcanSliderButton.SetValue(LauncherOptionsSettings.useVulcan, false, false, false);
            _checkAutonomousHeadsetSliderButton.SetValue(LauncherOptionsSettings.checkAutonomousHeadset, false, false, false);
            _autoCloseLauncherSliderButton.SetValue(LauncherOptionsSettings.autoCloseLauncher, false, false, false);
            _useLastLicenseCheckSliderButton.SetValue(LauncherOptionsSettings.useLastLicenseCheck, false, false, false);

            var partnerDropdown = _partnerSelection as ITextMeshProDropdown_Wrapper;
            partnerDropdown.ClearOptions();
            // Index 0 is the default entry, and each index i from 1 on stands for partners[i - 1],
            // the same mapping OnPartnerDropdownChanged uses.
            var options = new List<string>() { "ZALRAZO" };
            options.AddRange(PartnershipManager.GetAllPartners());
            partnerDropdown.AddOptions(options);

            // When the stored partner is empty or no longer listed, no option matches and the
            // dropdown stays on the default entry.
            for (int i = 0; i < partnerDropdown.options.Count; i++)
            {
                if (partnerDropdown.options[i].text == LauncherOptionsSettings.partner)
                {
                    partnerDropdown.SetValueWithoutNotify(i);
                    break;
                }
            }

            // Unapplied edits in the path inputs are replaced by the stored folders, and every
            // error marker is hidden.
            _xrRootPath.SetText(XREnvironment.loadedSettings.zalrazoRootFolder);
            _xrRootPath.error.SetActive(false);
            _xrApplicationDataFolderPath.SetText(XREnvironment.loadedSettings.applicationDataFolder);
            _xrApplicationDataFolderPath.error.SetActive(false);
            _xrApplicationRootFolderPath.SetText(XREnvironment.loadedSettings.applicationsRootInstallFolder);
            _xrApplicationRootFolderPath.error.SetActive(false);
            _xrUsersRootFolderPath.SetText(XREnvironment.loadedSettings.usersRootFolder);
            _xrUsersRootFolderPath.error.SetActive(false);

            SetupVRTools();
        }

        /// <summary>
        /// Besides storing the flag, this runs the startup helper with the new value.
        /// </summary>
        private bool OnWindowsStartupSliderValueChanged(bool newValue)
        {
            LauncherOptionsSettings.launchOnStart = newValue;

            StartProcess(newValue);

            return true;
        }

        private bool OnAutoStartVRToolsSliderValueChanged(bool newValue)
        {
            LauncherOptionsSettings.autoStartVRTools = newValue;
            return true;
        }

        private bool OnCheckForUpdatesSliderValueChanged(bool newValue)
        {
            LauncherOptionsSettings.checkForUpdates = newValue;
            return true;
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

        /// <summary>
        /// Index 0, or any index beyond the current partner list, clears the partner so the default
        /// branding is used. The list is read again here and may differ from the options built in
        /// Refresh.
        /// </summary>
        private void OnPartnerDropdownChanged(int newVal)
        {
            var partners = PartnershipManager.GetAllPartners();

            //0 -> ZALRAZO and various (default)
            if (newVal == 0 || newVal - 1 >= partners.Count)
            {
                LauncherOptionsSettings.partner = string.Empty;
            }
            else
            {
                LauncherOptionsSettings.partner = partners[newVal - 1];
            }

            if (XREnvironment.isCave)
            {
                OverlayCaveScreen.UpdateZALRAZOLogo();
            }
        }

        /// <summary>
        /// Only an existing directory is stored, followed by a save of the loaded settings. An
        /// invalid path shows the error and leaves the setting as it was. The other three path
        /// handlers follow the same steps for their own folder.
        /// </summary>
        private void OnClickValidateZALRAZORootPath()
        {
            if (_xrRootPath.OnClickValidate())
            {
                XREnvironment.loadedSettings.zalrazoRootFolder = _xrRootPath.input.text;
                XREnvironment.loadedSettings.Save();
            }
        }

        private void OnClickValidateApplicationDataFolderPath()
        {
            if (_xrApplicationDataFolderPath.OnClickValidate())
            {
                XREnvironment.loadedSettings.applicationDataFolder = _xrApplicationDataFolderPath.input.text;
                XREnvironment.loadedSettings.Save();
            }
        }

        private void OnClickValidateApplicationRootFolderPath()
        {
            if (_xrApplicationRootFolderPath.OnClickValidate())
            {
                XREnvironment.loadedSettings.applicationsRootInstallFolder = _xrApplicationRootFolderPath.input.text;
                XREnvironment.loadedSettings.Save();
            }
        }

        private void OnClickValidateUsersRootFolderPath()
        {
            if (_xrUsersRootFolderPath.OnClickValidate())
            {
                XREnvironment.loadedSettings.usersRootFolder = _xrUsersRootFolderPath.input.text;
                XREnvironment.loadedSettings.Save();
            }
        }

        /// <summary>
        /// Runs the helper found at appExePath combined with windowsStartupRegisterPath, passing
        /// the flag and the quoted launcher path. With value true and appExePath "X", the arguments
        /// are: True "X\e-space ZALRAZO.exe".
        /// </summary>
        private void StartProcess(bool value)
        {
            var helperExePath = PathEx.CombineAndNormalize(XREnvironment.appExePath, LauncherStatic.windowsStartupRegisterPath);
            var launcherExePath = XREnvironment.appExePath;
            launcherExePath = string.Format("{0}\\e-space ZALRAZO.exe", launcherExePath);

            // Redirecting the output streams requires UseShellExecute to be false; the window
            // settings keep the helper from showing a console.
            var start = new ProcessStartInfo
            {
                FileName = helperExePath,
                Arguments = string.Format("{0} \"{1}\"", value, launcherExePath),
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                UseShellExecute = false,
                ErrorDialog = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };

            // The helper ships beside the launcher on Windows. Where it cannot start, the error is
            // logged and the view still opens.
            Process process;
            try
            {
                process = Process.Start(start);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return;
            }

            // Both streams are read to the end and the process is awaited, so the caller is
            // blocked until the helper exits. Any output is logged, with stderr logged as an
            // error.
            using (process)
            {
                string result = process.StandardOutput.ReadToEnd();
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();

                if (!string.IsNullOrEmpty(result))
                    Debug.Log(result);
                if (!string.IsNullOrEmpty(error))
                    Debug.LogError(error);
            }
        }

        /// <summary>
        /// Casts the dropdown index straight to Language, matching the index set in Init.
        /// </summary>
        private void LanguageValueChanged(int newValue)
        {
            CultureManager.currentLanguage = (Language)newValue;
        }

        /// <summary>
        /// Binds one instantiated tool row to a LauncherVRToolsData entry. The constructor finds
        /// the controls by position in the row, with the first child holding the name input and the
        /// second the path input, and wires listeners once. UpdateValues can then rebind the same
        /// row to another tool.
        /// </summary>
        private class VRToolElement
        {
            public GameObject gameObject { get; private set; }
            private ITextMeshProInputField_Wrapper _name;
            private ITextMeshProInputField_Wrapper _path;
            private ITextMeshProDropdown_Wrapper _targets;
            private LauncherVRToolsData _linkedTool;
            private List<string> _options;

            public VRToolElement(GameObject newInstance, List<string> options)
            {
                var widget = newInstance.transform;
                _options = options;

                gameObject = widget.gameObject;
                _name = widget.GetChild(0).GetComponentInChildren<ITextMeshProInputField_Wrapper>();
                // Both submit and end-edit are handled, so one edit may apply the settings twice.
                _name.onSubmit.AddListener(OnNameValueChanged);
                _name.onEndEdit.AddListener(OnNameValueChanged);

                _path = widget.GetChild(1).GetComponentInChildren<ITextMeshProInputField_Wrapper>();
                _path.onSubmit.AddListener(OnPathValueChanged);
                _path.onEndEdit.AddListener(OnPathValueChanged);

                _targets = widget.GetComponentInChildren<ITextMeshProDropdown_Wrapper>();
                _targets.onValueChanged.AddListener(OnDropdownValueChanged);
                _targets.ClearOptions();
                _targets.AddOptions(options);

                widget.GetComponentInChildren<Button>().onClick.AddListener(OnClickDelete);
            }

            /// <summary>
            /// Values are set without notifying, so rebinding does not write back to the tool.
            /// IndexOf gives -1 when the tool's target name is not among the options.
            /// </summary>
            public void UpdateValues(LauncherVRToolsData tool)
            {
                _linkedTool = tool;

                _name.SetTextWithoutNotify(tool.name);
                _path.SetTextWithoutNotify(tool.path);
                // The dropdown lists the Target names (Unknown left out), so a position maps to a name.
                _targets.SetValueWithoutNotify(_options.IndexOf(tool.linkedTargets.ToString()));
            }

            public void SetActive(bool value)
            {
                gameObject.SetActive(value);
            }

            /// <summary>
            /// Acts only on a bound row. On a successful removal the row is unbound and hidden but
            /// stays in the pool; other rows keep their tools until the next SetupVRTools call
            /// rebinds them by position.
            /// </summary>
            private void OnClickDelete()
            {
                if (_linkedTool != null)
                {
                    var popup = LauncherRoot.GetPopupFromType<VRToolsPopup>();
                    if (popup.RemoveVRToolData(_linkedTool))
                    {
                        _linkedTool = null;

                        SetActive(false);

                        UI.UIStretchToParent.PropagateToChildren(gameObject.transform.parent, null);
                        popup.ApplySettings();
                    }
                }
            }

            private void OnNameValueChanged(string value)
            {
                if(_linkedTool != null)
                {
                    _linkedTool.name = value;
                    LauncherRoot.GetPopupFromType<VRToolsPopup>().ApplySettings();
                }
            }

            /// <summary>
            /// A path is taken only if it names an existing file; otherwise the typed text stays in
            /// the input while the tool keeps its old path.
            /// </summary>
            private void OnPathValueChanged(string value)
            {
                if (_linkedTool != null && File.Exists(value))
                {
                    _linkedTool.path = value;
                    LauncherRoot.GetPopupFromType<VRToolsPopup>().ApplySettings();
                }
            }

            /// <summary>
            /// Maps the dropdown position back through the same options list to a Target name and
            /// parses it.
            /// </summary>
            private void OnDropdownValueChanged(int value)
            {
                if (_linkedTool != null)
                {
                    _linkedTool.linkedTargets = (Launcher.Target)Enum.Parse(typeof(Launcher.Target), _options[value]);
                    LauncherRoot.GetPopupFromType<VRToolsPopup>().ApplySettings();
                }
            }
        }
    }
}
