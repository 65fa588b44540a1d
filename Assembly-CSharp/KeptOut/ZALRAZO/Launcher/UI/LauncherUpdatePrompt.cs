/*
 * Shows a list of available application updates as toggle rows, lets the user pick which ones to
 * install, then downloads the picked ones and reports back. The static ShowUpdatePrompt stores the
 * caller's callback and rebuilds the rows from a map of targets to entry keys. Each row gets one
 * UpdateData in _candidatesForUpdates and a display name in _productReferencesDisplay. Slider
 * handlers keep the update button enabled only while at least one row is on, and the update-all
 * slider sets every row. OnClickUpdate hands the selected rows to DownloadManager, whose progress
 * and completion callbacks drive the label and bar; once it stops processing, the popup hides and
 * the callback receives true.
 */
using ZALRAZO.Launcher.Download;
using ZALRAZO.Unity;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.UIManager;
using ZALRAZO.Unity.Validator;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Manifest.Data;
using ZALRAZO.Unity.XR.UI;
using ZALRAZO.Utils;
using ZALRAZO.Utils.Network;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Launcher.UI
{
    public class LauncherUpdatePrompt : PopupBase
    {
        /// <summary>
        /// Set in Awake. The static ShowUpdatePrompt goes through it, so it works only after this
        /// component has woken and InternalInit has created the lists.
        /// </summary>
        public static LauncherUpdatePrompt instance { get; private set; }

        [SerializeField, Required]
        private GameObject _applicationSliderPrefab;

        [SerializeField, Required]
        private Transform _content;

        [SerializeField, Required]
        private GameObject _loadingObject;

        [SerializeField, Required]
        private GameObject _updateSelectionObject;

        [SerializeField, Required]
        private Button _doUpdateButton;

        [SerializeField, Required]
        private UISliderButton _updateAll;

        /// <summary>
        /// The caller's completion callback, replaced on each ShowUpdatePrompt and invoked with
        /// true once the downloads finish.
        /// </summary>
        private BoolEvent _onUpdateDone;
        /// <summary>
        /// Holds one entry per displayed row that has a downloadable release; the slider handlers,
        /// OnClickUpdate and UpdateApplications all walk this list in order.
        /// </summary>
        private List<UpdateData> _candidatesForUpdates;
        [SerializeField, Required]
        private TextMeshProUGUI _labelApp;

        [SerializeField, Required]
        private TextMeshProUGUI _progressText;
        private IUIManualLayout _progressBarLayout;
        private IUIManualLayoutElement _progressBarLayoutElement;
        /// <summary>
        /// Keyed by full product name; cleared with the candidates, so a product is skipped only
        /// when listed earlier in the same call to ShowUpdatePrompt.
        /// </summary>
        private Dictionary<string, string> _productReferencesDisplay;


        /// <summary>
        /// Same family string as LauncherVideoPlayer and PinCodePopup.
        /// </summary>
        public override string asyncInitFamily => "501_LOADING_UI_APPS";

        public override void Awake()
        {
            instance = this;
            base.Awake();
        }

        protected override IEnumerator InternalInit()
        {
            yield return null;
            // Assumes the progress text sits inside the manual layout, and that the layout's first
            // child is the bar element whose width is set during downloads.
            _progressBarLayout = _progressText.transform.parent.GetComponent<IUIManualLayout>();
            _progressBarLayoutElement = _progressBarLayout.transform.GetChild(0).GetComponent<IUIManualLayoutElement>();
            _progressBarLayout.Rebuild();
            // Subscribed once here. The handler reads _candidatesForUpdates when called, so it
            // acts on whatever rows the latest prompt built.
            _updateAll.OnValueChanged += UpdateAllValueChanged;

            _productReferencesDisplay = new Dictionary<string, string>();
            _doUpdateButton.interactable = false;
            _candidatesForUpdates = new List<UpdateData>();
        }

        internal static void ShowUpdatePrompt(Dictionary<Target, List<string>> manifestsToUpdate, SystemButton[] systemButtons, BoolEvent OnUpdateDone)
        {
            // The callback is stored before the rows are built, so a later update run reports to
            // this caller.
            instance._onUpdateDone = OnUpdateDone;
            instance.ShowUpdatePrompt_Internal(manifestsToUpdate, systemButtons);
        }

        private void ShowUpdatePrompt_Internal(Dictionary<Target, List<string>> manifestsToUpdate, SystemButton[] systemButtons)
        {
            // Hides the loading view and drops the rows and bookkeeping from any previous prompt,
            // so each call starts from an empty list.
            _loadingObject.SetActive(false);
            foreach (Transform child in _content)
            {
                Destroy(child.gameObject);
            }
            _candidatesForUpdates.Clear();
            _productReferencesDisplay.Clear();
            int count = 0;
            foreach (var kvp in manifestsToUpdate)
            {
                for (int i = 0; i < kvp.Value.Count; i++)
                {
                    // Keys with no custom entry produce no row.
                    ApplicationCustomData.Entry applicationCustomEntry = LauncherStatic.GetApplicationCustomEntry(kvp.Value[i]);
                    if (applicationCustomEntry != null)
                    {
                        // Example: reference "APP" for key "EYE_MASTER" gives
                        // "ZALRAZO.Unity.APP.EYE_MASTER"; this name identifies the product to the
                        // download manager and to the progress callbacks.
                        string productFullName = $"{"ZALRAZO.Unity"}.{applicationCustomEntry.reference}.{kvp.Key.ToString().ToUpper()}";
                        // If a second key maps to the same full name within this call, it is
                        // ignored and the first one wins.
                        if (!_productReferencesDisplay.ContainsKey(productFullName))
                        {
                            GameObject sliderPrefab = Instantiate(_applicationSliderPrefab, _content);
                            sliderPrefab.transform.localPosition = Vector3.zero;
                            sliderPrefab.transform.localScale = Vector3.one;
                            var slider = sliderPrefab.GetComponentInChildren<UISliderButton>();
                            // The lambda captures this row's slider so the handler can tell which
                            // row fired.
                            slider.OnValueChanged += (bool o) => OnSliderValueChanged(o, slider);
                            // Plugins keep this default. Other entry types need the target key to
                            // parse as an XRUser; otherwise the entry is skipped and no candidate
                            // is added.
                            XRUser xrUser = XRUser.EYE_MASTER;
                            if (applicationCustomEntry.type != ZALRAZO.Unity.XR.Manifest.Data.Type.plugins)
                            {
                                if (!Enum.TryParse(kvp.Key.ToString(), out xrUser))
                                {
                                    continue;
                                }
                            }

                            // A row becomes a candidate only when the entry lists a latest release
                            // for this target with a non-empty download URL; count tracks how many
                            // did.
                            if (applicationCustomEntry.latestVersions != null && applicationCustomEntry.latestVersions.Count > 0)
                            {
                                Release release = applicationCustomEntry.latestVersions[kvp.Key];
                                if (release != null && !string.IsNullOrEmpty(release.downloadURL))
                                {
                                    _candidatesForUpdates.Add(new UpdateData()
                                    {
                                        reference = applicationCustomEntry.reference,
                                        uiSliderButton = slider,
                                        downloadURL = release.downloadURL,
                                        fullProductName = productFullName
                                    });
                                    // Maps the full name to the entry's readable name.
                                    // DownloadProgress and DownloadComplete look names up here by
                                    // the full name the download manager passes back.
                                    _productReferencesDisplay.Add(_candidatesForUpdates[_candidatesForUpdates.Count - 1].fullProductName, applicationCustomEntry.name);
                                    var systemButton = systemButtons.FirstOrDefault(s => s.target == kvp.Key);
                                    if (systemButton != null)
                                    {
                                        // Without a matching system button, the row keeps the
                                        // prefab's sprite.
                                        sliderPrefab.transform.GetChild(0).GetComponentInChildren<Image>().sprite = systemButton.sprite;
                                    }

                                    sliderPrefab.transform.GetChild(0).GetComponent<UIAdvancedHighlightInformation>().text = ZALRAZO.Utils.String.FormatName(kvp.Key.ToString());
                                    // Row text shows the target, the name and the version change,
                                    // e.g. "[KEY] : Name (v.1.0 -> v.1.2)", with the version part
                                    // shrunk and in italics.
                                    sliderPrefab.transform.GetChild(2).GetComponent<ITextMeshProUGUI_Wrapper>().text = $"[{kvp.Key.ToString()}] : {applicationCustomEntry.name} <size=75%><i>(v.{applicationCustomEntry.installedVersions[kvp.Key]} -> v.{applicationCustomEntry.latestVersions[kvp.Key].version})</i></size>";
                                    sliderPrefab.transform.GetChild(2).GetComponent<UIAdvancedHighlightInformation>().text = applicationCustomEntry.reference;
                                    count++;
                                }
                            }
                        }
                    }
                }
            }
            // The coroutine shows the window now and stretches it a frame later, after the new
            // rows exist.
            StartCoroutine(FinalizeShowCoroutine());
        }

        /// <summary>
        /// Enables the update button if any candidate is on. For the row that fired, it uses the
        /// incoming value instead of reading the slider, so the result reflects the new state. E.g.
        /// with row A on and row B off, turning A off gives off/off and disables the button, while
        /// turning B on enables it. Always returns true.
        /// </summary>
        private bool OnSliderValueChanged(bool value, UISliderButton sliderButton)
        {
            _doUpdateButton.interactable = false;
            for (int i = 0; i < _candidatesForUpdates.Count; i++)
            {
                bool toCompare = _candidatesForUpdates[i].uiSliderButton.value;
                if (_candidatesForUpdates[i].uiSliderButton == sliderButton)
                {
                    toCompare = value;
                }

                if (toCompare)
                {
                    _doUpdateButton.interactable = true;
                    break;
                }
            }

            return true;
        }

        /// <summary>
        /// Pushes the update-all state to every candidate row; always returns true.
        /// </summary>
        private bool UpdateAllValueChanged(bool newValue)
        {
            for (int i = 0; i < _candidatesForUpdates.Count; i++)
            {
                _candidatesForUpdates[i].uiSliderButton.SetValue(newValue);
            }

            return true;
        }

        /// <summary>
        /// Only rows whose parent is active in the hierarchy and switched on count. With none, the
        /// popup closes with false instead of downloading.
        /// </summary>
        public void OnClickUpdate()
        {
            bool needUpdate = false;
            for (int i = 0; i < _candidatesForUpdates.Count; i++)
            {
                if (_candidatesForUpdates[i].uiSliderButton.transform.parent.gameObject.activeInHierarchy && _candidatesForUpdates[i].uiSliderButton.value)
                {
                    needUpdate = true;
                    break;
                }
            }

            if (needUpdate)
            {
                StartCoroutine(UpdateApplications());
            }
            else
            {
                Hide(false);

            }
        }

        /// <summary>
        /// Runs only when OnClickUpdate found a selected row, so _candidatesForUpdates is non-empty
        /// and index 0 is valid for the first label. DownloadProgress soon replaces that label with
        /// the readable name.
        /// </summary>
        private IEnumerator UpdateApplications()
        {
            _loadingObject.SetActive(true);
            _labelApp.text = $"Téléchargement de \"{_candidatesForUpdates[0].fullProductName}\"";
            for (int i = 0; i < _candidatesForUpdates.Count; i++)
            {
                // Uses the same filter as OnClickUpdate. Each selected product registers its URL,
                // its full name and the three callbacks below.
                if (_candidatesForUpdates[i].uiSliderButton.transform.parent.gameObject.activeInHierarchy && _candidatesForUpdates[i].uiSliderButton.value)
                {
                    DownloadManager.RegisterForDownload(_candidatesForUpdates[i].downloadURL, _candidatesForUpdates[i].fullProductName, null, DownloadProgress, DownloadComplete, InstallComplete);
                }
            }
            _updateSelectionObject.SetActive(false);

            UIStretchToParent.PropagateToChildren(transform);
            // Waits until DownloadManager reports it is no longer processing, which covers all the
            // downloads registered above.
            yield return new WaitUntil(() => !DownloadManager.isProcessing);
            _loadingObject.SetActive(false);
            Hide(true);
            try
            {
                // A throwing callback is logged rather than escaping the coroutine.
                _onUpdateDone?.Invoke(true);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Time.time of the last progress redraw.
        /// </summary>
        float _lastTime;
        private void DownloadProgress(string fullProductName, float value, long BytesReceived, long TotalBytesToReceive)
        {
            // Time.time stays fixed within a frame, so several progress reports in one frame
            // redraw only once.
            if (Time.time != _lastTime)
            {
                _lastTime = Time.time;
                _labelApp.text = $"Téléchargement de \"{_productReferencesDisplay[fullProductName]}\" ({Network.GetFileSize(BytesReceived)} / {Network.GetFileSize(TotalBytesToReceive)})";

                _progressBarLayout.gameObject.SetActive(true);
                // E.g. a value of 0.5 shows "50 %".
                _progressText.text = $"{(value * 100.0f):0.##} %";
                // Bar width is the layout width times the fraction, keeping the current height,
                // e.g. 400 × 0.25 = 100.
                _progressBarLayoutElement.fixedSize = new Vector2(_progressBarLayout.rectTransform.sizeDelta.x * value, _progressBarLayoutElement.fixedSize.y);
                _progressBarLayout.Rebuild();
            }
        }

        /// <summary>
        /// Switches the label to the installing message; the result flag is not consulted.
        /// </summary>
        private void DownloadComplete(string fullProductName, bool result)
        {
            _labelApp.text = $"Installation de \"{_productReferencesDisplay[fullProductName]}\"";
            _progressBarLayout.gameObject.SetActive(true);
            _progressText.text = $"Installation en cours";
        }

        private void InstallComplete(string fullProductName)
        {

        }
    }
}
