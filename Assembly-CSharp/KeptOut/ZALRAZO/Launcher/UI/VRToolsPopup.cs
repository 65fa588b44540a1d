/*
 * Offers a switch for each VR tool that a chosen target system needs but that is not running yet,
 * and launches the switched-on tools when Start is pressed. Show stores the targets, their system
 * buttons and the tool references, then runs ShowInternal as a coroutine. That coroutine picks at
 * most one tool per target entry and builds its slider through CreateNewSlider. Each slider is
 * kept in _cachedSliders with its tool reference; OnSliderValueChanged keeps Start enabled only
 * while some slider is on, and OnClickStart reads the same dictionary to launch tools.
 * InternalInit must run before Show, because it creates that dictionary and wires the Start
 * button.
 */
using ZALRAZO.Unity;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.XR.UI;
using ZALRAZO.Utils;
using System;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using ZALRAZO.Unity.Validator;

namespace ZALRAZO.Launcher.UI
{
    public class VRToolsPopup : PopupBase
    {
        /// <summary>
        /// Set in Awake and cleared in OnDestroy; FAQPrompt reads this instance's visible flag and
        /// waits while the popup is open.
        /// </summary>
        public static VRToolsPopup instance { get; private set; }
        /// <summary>
        /// Set as soon as ShowInternal starts, even if no slider ends up being created.
        /// </summary>
        public bool shownOnce { get; private set; }

        public override string asyncInitFamily => "501_LOADING_UI_APPS";

        [SerializeField][Required] Transform _slidersContainer;
        [SerializeField][Required] GameObject _sliderPrefab;
        [SerializeField][Required] Button _startButton;

        /// <summary>
        /// Maps each created slider to the tool reference it launches; CreateNewSlider fills it,
        /// and it is read whenever a slider changes and when Start is clicked.
        /// </summary>
        Dictionary<UISliderButton, string> _cachedSliders;

        Target[] _targets;
        SystemButton[] _systemButtons;
        string[] _toolReferences;

        public override void Awake()
        {
            // Assigned before base.Awake so the static reference is already set while the base
            // class runs.
            instance = this;

            base.Awake();
        }

        protected override IEnumerator InternalInit()
        {
            yield return null;

            _cachedSliders = new Dictionary<UISliderButton, string>();

            _startButton.onClick.AddListener(OnClickStart);
        }

        internal void Show(Target[] targets, SystemButton[] systemButtons, string[] toolReferences)
        {
            _targets = targets;
            _systemButtons = systemButtons;
            _toolReferences = toolReferences;

            // The arrays are stored in fields because ShowInternal reads them across several
            // frames.
            StartCoroutine(ShowInternal());
        }

        private IEnumerator ShowInternal()
        {
            shownOnce = true;
            _startButton.interactable = false; // Expected to disable the button to start with
            // Tool references already handled in this pass, so a target listed twice does not add
            // the same tool again; a reference is recorded only when its process was not running.
            List<string> cachedSliders = new List<string>();

            yield return null;

            // For each target, only the first tool reference that matches one of its known names
            // is used, and the break ends the scan whether or not a slider was made.
            for (int i = 0; i < _targets.Length; i++)
            {
                switch (_targets[i])
                {
                    case Target.Cave:
                        for (int j = 0; j < _toolReferences.Length; j++)
                        {
                            // References are compared in lower case, so "Motive" or "MOTIVE" in
                            // the list also matches.
                            if (!cachedSliders.Contains(_toolReferences[j]) && _toolReferences[j].ToLower() == "motive")
                            {
                                // A tool whose process is already running gets no slider.
                                if (!LauncherStatic.IsProcessOpen("motive"))
                                {
                                    yield return CreateNewSlider(_systemButtons, _targets[i], _toolReferences[j]);
                                    cachedSliders.Add(_toolReferences[j]);
                                }

                                yield return null;
                                break;
                            }
                        }
                        break;

                    case Target.Rift:
                        for (int j = 0; j < _toolReferences.Length; j++)
                        {
                            if (!cachedSliders.Contains(_toolReferences[j]) && _toolReferences[j].ToLower() == "oculusclient")
                            {
                                if (!LauncherStatic.IsProcessOpen("OculusClient"))
                                {
                                    yield return CreateNewSlider(_systemButtons, _targets[i], _toolReferences[j]);
                                    cachedSliders.Add(_toolReferences[j]);
                                }

                                yield return null;
                                break;
                            }
                        }
                        break;

                    case Target.Vive:
                        // Vive accepts any one of five tool names; whichever of them appears first
                        // in the references is the one used.
                        for (int j = 0; j < _toolReferences.Length; j++)
                        {
                            if (!cachedSliders.Contains(_toolReferences[j]))
                            {
                                if (_toolReferences[j].ToLower() == "vrmonitor")
                                {
                                    if (!LauncherStatic.IsProcessOpen("vrmonitor"))
                                    {
                                        yield return CreateNewSlider(_systemButtons, _targets[i], _toolReferences[j]);
                                        cachedSliders.Add(_toolReferences[j]);
                                    }

                                    yield return null;
                                    break;
                                }
                                else if (_toolReferences[j].ToLower() == "vivewireless")
                                {
                                    if (!LauncherStatic.IsProcessOpen("vivewireless"))
                                    {
                                        yield return CreateNewSlider(_systemButtons, _targets[i], _toolReferences[j]);
                                        cachedSliders.Add(_toolReferences[j]);
                                    }

                                    yield return null;
                                    break;
                                }
                                else if (_toolReferences[j].ToLower() == "htcconnectionutility")
                                {
                                    if (!LauncherStatic.IsProcessOpen("htcconnectionutility"))
                                    {
                                        yield return CreateNewSlider(_systemButtons, _targets[i], _toolReferences[j]);
                                        cachedSliders.Add(_toolReferences[j]);
                                    }

                                    yield return null;
                                    break;
                                }
                                else if (_toolReferences[j].ToLower() == "rrconsole")
                                {
                                    if (!LauncherStatic.IsProcessOpen("RRConsole"))
                                    {
                                        yield return CreateNewSlider(_systemButtons, _targets[i], _toolReferences[j]);
                                        cachedSliders.Add(_toolReferences[j]);
                                    }

                                    yield return null;
                                    break;
                                }
                                else if (_toolReferences[j].ToLower() == "pico link")
                                {
                                    if (!LauncherStatic.IsProcessOpen("Pico Link"))
                                    {
                                        yield return CreateNewSlider(_systemButtons, _targets[i], _toolReferences[j]);
                                        cachedSliders.Add(_toolReferences[j]);
                                    }

                                    yield return null;
                                    break;
                                }
                            }
                        }
                        break;
                }
            }

            // The popup is finalized only if something was recorded; a recorded tool may still
            // have no slider if CreateNewSlider found no custom entry for it.
            if (cachedSliders.Count > 0)
                yield return FinalizeShowCoroutine();
        }

        private IEnumerator CreateNewSlider(SystemButton[] systemButtons, Target target, string toolReference)
        {
            yield return null;

            // A tool reference without a custom entry gets no slider and no error.
            ApplicationCustomData.Entry customEntry = LauncherStatic.GetApplicationCustomEntry(toolReference);
            if (customEntry != null)
            {
                GameObject newSlider = Instantiate(_sliderPrefab, _slidersContainer);
                // Child 0 holds the system icon and its hover text, and child 2 holds the label;
                // First throws if no system button matches the target.
                newSlider.transform.GetChild(0).GetComponentInChildren<Image>().sprite = systemButtons.First(s => s.target == target).sprite;
                newSlider.transform.GetChild(0).GetComponent<UIAdvancedHighlightInformation>().text = ZALRAZO.Utils.String.FormatName(target.ToString());
                // For target Vive and an entry named "Console", the label reads "[Vive] :
                // Console".
                newSlider.transform.GetChild(2).GetComponent<ITextMeshProUGUI_Wrapper>().text = string.Format("[{0}] : {1}", target.ToString(), customEntry.name);
                newSlider.transform.GetChild(2).GetComponent<UIAdvancedHighlightInformation>().text = toolReference;
                UISliderButton slider = newSlider.GetComponentInChildren<UISliderButton>();
                UISliderButton slider2 = newSlider.GetComponentInChildren<UISliderButton>();
                // Delegate.Combine appends the handler to any listeners OnValueChanged already
                // held, and the lambda captures the slider so the handler knows which one changed.
                slider2.OnValueChanged = (SimpleBoolEvent)System.Delegate.Combine(slider2.OnValueChanged, (SimpleBoolEvent)((o) =>
                {
                    return OnSliderValueChanged(o, slider);
                }));

                // Each slider is a new instance, so its key never collides with an earlier one.
                _cachedSliders.Add(slider, toolReference);
            }
        }

        /// <summary>
        /// Start stays enabled while at least one slider is on; the handler returns true in every
        /// case.
        /// </summary>
        private bool OnSliderValueChanged(bool value, UISliderButton sliderButton)
        {
            _startButton.interactable = false;

            foreach (KeyValuePair<UISliderButton, string> sliderData in _cachedSliders)
            {
                bool sliderValue = sliderData.Key.value;
                if (sliderData.Key == sliderButton)
                {
                    // The changed slider is judged by the incoming value rather than its stored
                    // one, so the result does not depend on whether the slider has already stored
                    // its new state.
                    sliderValue = value;
                }

                if (sliderValue)
                {
                    _startButton.interactable = true;
                    break;
                }
            }

            return true;
        }

        private void OnClickStart()
        {
            foreach (KeyValuePair<UISliderButton, string> sliderData in _cachedSliders)
            {
                if (sliderData.Key.value)
                {
                    Process newProcess;
                    // Only a reference spelled exactly "motive" takes this path.
                    if (sliderData.Value == "motive")
                    {
                        ApplicationCustomData.Entry entry = LauncherStatic.GetApplicationCustomEntry(sliderData.Value);
                        if (entry != null
                            && File.Exists(entry.applicationPath)
                            && FileVersionInfo.GetVersionInfo(entry.applicationPath).FileMajorPart > 1)
                        {
                            // For Motive executables whose file major version is above 1,
                            // applicationParams is set to an empty string through reflection,
                            // which also reaches a non-public setter.
                            PropertyInfo propertyInfo = typeof(ApplicationCustomData.Entry).GetProperty(
                                "applicationParams",
                                BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                            if (propertyInfo != null)
                            {
                                propertyInfo.SetMethod?.Invoke(entry, new object[] { string.Empty });
                            }
                        }
                    }

                    // A return of 0 counts as success; the process is then started here, and only
                    // a started process is recorded in UIAppButton._launchedTools under its tool
                    // reference.
                    if (LauncherStatic.StartApplication(sliderData.Value, Target.Resources, out newProcess, false) == 0)
                    {
                        if (newProcess.Start())
                        {
                            UIAppButton._launchedTools.Add(sliderData.Value, newProcess);
                        }
                    }
                }
            }

            // The popup hides after every switched-on tool has been tried, whether or not any of
            // them launched.
            Hide(true);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            // Cleared after the base teardown so the static reference no longer points at the
            // destroyed popup.
            instance = null;
        }
    }
}
