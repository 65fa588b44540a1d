/*
 * Lists the applications that have a pending update as rows with a slider, lets the user pick some
 * or all of them, then registers the picked downloads with DownloadManager and shows their
 * progress until it stops processing. ShowUpdatePrompt reaches the popup through the static
 * instance set in Awake, and the lists it fills are created in InternalInit, so both must have run
 * first. _candidatesForUpdates ties each slider to its download URL and product key, and
 * _productReferencesDisplay maps that same key to the display name that the progress and
 * completion callbacks look up. When downloading stops, the popup hides and reports true through
 * the callback given to ShowUpdatePrompt.
 */
using ZALRAZO.Core;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Utils.Network;
using ZALRAZO.Launcher.Download;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


namespace ZALRAZO.Launcher.UI
{
    public class LauncherUpdatePrompt : PopupBase
    {
        [SerializeField, ZALRAZO.Core.Unity.Validator.Required]
        GameObject _applicationSliderPrefab;
        [SerializeField, ZALRAZO.Core.Unity.Validator.Required]
        Transform _content;
        [SerializeField, ZALRAZO.Core.Unity.Validator.Required]
        GameObject _loadingObject;
        [SerializeField, ZALRAZO.Core.Unity.Validator.Required]
        GameObject _updateSelectionObject;
        [SerializeField, ZALRAZO.Core.Unity.Validator.Required]
        Button _doUpdateButton;
        [SerializeField, ZALRAZO.Core.Unity.Validator.Required]
        ZALRAZO.Unity.UI.UISliderButton _updateAll;
        [SerializeField, ZALRAZO.Core.Unity.Validator.Required]
        TextMeshProUGUI _labelApp;
        [SerializeField, ZALRAZO.Core.Unity.Validator.Required]
        TextMeshProUGUI _progressText;

        /// <summary>
        /// Progress bar container and its first child; DownloadProgress resizes the child to show
        /// progress and rebuilds the container.
        /// </summary>
        ZALRAZO.Unity.XR.UI.IUIManualLayout _progressBarLayout;
        ZALRAZO.Unity.XR.UI.IUIManualLayoutElement _progressBarLayoutElement;
        /// <summary>
        /// Callback given to ShowUpdatePrompt, invoked with true once downloads stop processing; it
        /// is not invoked when the user closes the prompt without any selection.
        /// </summary>
        BoolEvent _onUpdateDone;
        /// <summary>
        /// One entry per row that has an update release with a download URL; rows are kept in the
        /// order manifestsToUpdate is enumerated.
        /// </summary>
        private List<UpdateData> _candidatesForUpdates;

        #region ProductReference, fullProductNameDisplay

        //le dict de la liste de produits et de leur nom d'affichage pour l'utilisateur. 
        //pour l'instant c'est le nom du produit,
        Dictionary<string, string> _productReferencesDisplay;

        #endregion

        static public LauncherUpdatePrompt instance { get; private set;}

        public override string asyncInitFamily => LauncherAsyncInitFamiliesData.LAUNCHER_UI_APPS;

        /// <summary>
        /// The static instance is set before base initialization, so the last awakened prompt is
        /// the one ShowUpdatePrompt uses.
        /// </summary>
        public override void Awake()
        {
            instance = this;
            base.Awake();
        }

        /// <summary>
        /// Waits a frame, removes the click-to-hide trigger that PopupBase added, caches the
        /// progress bar layout found next to the progress text, and creates the empty candidate
        /// list and name dictionary the prompt needs before it is first shown.
        /// </summary>
        protected override IEnumerator InternalInit()
        {
            yield return null;

            EventTrigger eventTrigger = GetComponentInChildren<EventTrigger>();
            if (eventTrigger != null)
            {
                Destroy(eventTrigger);
            }

            _progressBarLayout = _progressText.transform.parent.GetComponent<ZALRAZO.Unity.XR.UI.IUIManualLayout>();
            _progressBarLayoutElement = _progressBarLayout.transform.GetChild(0).GetComponent<ZALRAZO.Unity.XR.UI.IUIManualLayoutElement>();
            _progressBarLayout.Rebuild();
            _updateAll.OnValueChanged += UpdateAllValueChanged;
            _productReferencesDisplay = new Dictionary<string, string>();
            _doUpdateButton.interactable = false;
            _candidatesForUpdates = new List<UpdateData>();
        }

        #region UpadtePrompt

        /// <summary>
        /// The callback is stored before the rows are built so a later OnClickUpdate reports to the
        /// caller of this latest call.
        /// </summary>
        internal static void ShowUpdatePrompt(Dictionary<Target, List<string>> manifestsToUpdate, SystemButton[] systemButtons, BoolEvent OnUpdateDone)
        {
            instance._onUpdateDone = OnUpdateDone;
            instance.ShowUpdatePrompt_Internal(manifestsToUpdate, systemButtons);
        }

        private void ShowUpdatePrompt_Internal(Dictionary<Target, List<string>> manifestsToUpdate, SystemButton[] systemButtons)
        {
            _loadingObject.SetActive(false);
            // Each slider sits somewhere inside a row instantiated directly under _content, so the
            // loop climbs parents until it reaches that row and destroys the whole row.
            for (int i = 0; i < _candidatesForUpdates.Count; i++)
            {
                Transform row = _candidatesForUpdates[i].uiSliderButton.transform;
                while (row.parent != _content)
                {
                    row = row.parent;
                }
                Destroy(row.gameObject);
            }
            _candidatesForUpdates.Clear();
            _productReferencesDisplay.Clear();
            int count = 0;

            foreach (var item in manifestsToUpdate)
            {
                for (int i = 0; i < item.Value.Count; i++)
                {
                    var downloadEntry = LauncherStatic.GetApplicationCustomEntry(item.Value[i]);

                    if (downloadEntry != null)
                    {
                        // Key of the form "ZALRAZO.Unity.<reference>.<TARGET>", for example
                        // reference "Foo" on target OpenXR gives "ZALRAZO.Unity.Foo.OPENXR"; it
                        // also keys the progress callbacks.
                        string fullProductName = $"ZALRAZO.Unity.{downloadEntry.reference}.{item.Key.ToString().ToUpper()}";
                        // The dictionary is cleared with the candidates, so a product already
                        // listed earlier in this call is skipped and gets no new slider.
                        if (_productReferencesDisplay.ContainsKey(fullProductName))
                        {
                            continue;
                        }

                        //on instantie le bouton de la liste en fonction de la target
                        GameObject appCheckbox = Instantiate(_applicationSliderPrefab, _content);
                        appCheckbox.transform.localPosition = Vector3.zero;
                        appCheckbox.transform.localScale = Vector3.one;
                        var slider = appCheckbox.GetComponentInChildren<ZALRAZO.Unity.UI.UISliderButton>();
                        // The lambda captures this row's slider so OnSliderValueChanged can tell
                        // which row changed.
                        slider.OnValueChanged += (value) => { return OnSliderValueChanged(value, slider); };

                        Release release;
                        // Only InShow or Software entries with a latest version for the listed
                        // target and a download URL become candidates and get an icon, target name
                        // and version label.
                        if ((downloadEntry.type == ZALRAZO.Unity.XR.Manifest.Data.Type.InShow ||downloadEntry.type == ZALRAZO.Unity.XR.Manifest.Data.Type.Software) && downloadEntry.latestVersions != null && downloadEntry.latestVersions.Count > 0)
                        {
                            release = downloadEntry.latestVersions[item.Key];
                            if (release != null && !string.IsNullOrEmpty(release.downloadURL))
                            {
                                _candidatesForUpdates.Add(new UpdateData { reference = downloadEntry.reference, uiSliderButton = slider, downloadURL = release.downloadURL, fullProductName = fullProductName });
                                _productReferencesDisplay.Add(_candidatesForUpdates[_candidatesForUpdates.Count - 1].fullProductName, downloadEntry.name);

                                // The icon comes from the system button of the same target; with
                                // no matching button the prefab's own sprite stays.
                                SystemButton systemButton = systemButtons.FirstOrDefault(s => s.target == item.Key);

                                if (systemButton != null)
                                {
                                    appCheckbox.transform.GetChild(0).GetComponentInChildren<Image>().sprite = systemButton.sprite;
                                }

                                // Child 0 holds the target icon and its hover text with the
                                // formatted target name; child 2 holds the row label and its hover
                                // text with the product reference.
                                appCheckbox.transform.GetChild(0).GetComponent<ZALRAZO.Unity.UI.UIAdvancedHighlightInformation>().text = LauncherUtils.FormatName(item.Key.ToString());

                                string installedVersion = null;

                                // An OpenXR update with no OpenXR install takes the installed
                                // version from Rift, or else from Classic; it throws if neither is
                                // installed.
                                if (item.Key == Target.OpenXR && !downloadEntry.installedVersions.ContainsKey(item.Key))
                                {
                                    if (downloadEntry.installedVersions.ContainsKey(Target.Rift))
                                    {
                                        installedVersion = downloadEntry.installedVersions[Target.Rift];
                                    }
                                    else
                                    {
                                        installedVersion = downloadEntry.installedVersions[Target.Classic];
                                    }
                                }
                                else
                                {
                                    installedVersion = downloadEntry.installedVersions[item.Key];
                                }

                                // For example target Rift, name "App", installed 1.2 and latest
                                // 1.3 give "[Rift] : App" followed by "(v.1.2 -> v.1.3)" in
                                // smaller italic text.
                                appCheckbox.transform.GetChild(2).GetComponent<ZALRAZO.Unity.ITextMeshProUGUI_Wrapper>().text = $"[{item.Key.ToString()}] : {downloadEntry.name} <size=75%><i>(v.{installedVersion} -> v.{downloadEntry.latestVersions[item.Key].version})</i></size>";
                                appCheckbox.transform.GetChild(2).GetComponent<ZALRAZO.Unity.UI.UIAdvancedHighlightInformation>().text = downloadEntry.reference;
                                count++;
                            }
                        }
                    }
                }
            }

            Show();
        }
        /// <summary>
        /// Enables the update button when at least one candidate is checked, using the incoming
        /// value for the slider that fired rather than its stored value.
        /// </summary>
        private bool OnSliderValueChanged(bool value, ZALRAZO.Unity.UI.UISliderButton sliderButton)
        {
            _doUpdateButton.interactable = false;

            for (int i = 0; i < _candidatesForUpdates.Count; i++)
            {
                bool isSliderChecked = _candidatesForUpdates[i].uiSliderButton.value;
                if (_candidatesForUpdates[i].uiSliderButton == sliderButton)
                {
                    isSliderChecked = value;
                }

                if (isSliderChecked)
                {
                    _doUpdateButton.interactable = true;
                    break;
                }
            }

            return true;
        }

        /// <summary>
        /// Sets every candidate slider to the "update all" value, checking or clearing all rows at
        /// once.
        /// </summary>
        private bool UpdateAllValueChanged(bool newValue)
        {
            for (int i = 0; i < _candidatesForUpdates.Count; i++)
            {
                _candidatesForUpdates[i].uiSliderButton.SetValue(newValue, true, true, false);
            }
            return true;
        }

        /// <summary>
        /// A row counts only if its slider's parent is active in the hierarchy and the slider is
        /// on; with none selected the prompt just hides.
        /// </summary>
        public void OnClickUpdate()
        {
            bool doUpdate = false;

            for (int i = 0; i < _candidatesForUpdates.Count; i++)
            {
                if (_candidatesForUpdates[i].uiSliderButton.transform.parent.gameObject.activeInHierarchy && _candidatesForUpdates[i].uiSliderButton.value)
                {
                    doUpdate = true;
                    break;
                }
            }
            if (doUpdate)
            {
                StartCoroutine(UpdateApplications());
            }
            else
            {
                Hide(false);
            }
        }
        /// <summary>
        /// Swaps the selection view for the loading view, registers each selected row with
        /// DownloadManager under its product key, then waits for processing to end before hiding
        /// and reporting.
        /// </summary>
        private IEnumerator UpdateApplications()
        {
            _loadingObject.SetActive(true);
            _labelApp.text = $"Téléchargement de \"{_candidatesForUpdates[0].fullProductName}\"";
            for (int i = 0; i < _candidatesForUpdates.Count; i++)
            {
                if (_candidatesForUpdates[i].uiSliderButton.transform.parent.gameObject.activeInHierarchy && _candidatesForUpdates[i].uiSliderButton.value)
                {                   
                    DownloadManager.RegisterForDownload(_candidatesForUpdates[i].downloadURL, _candidatesForUpdates[i].fullProductName, progressEvent: DownloadProgress, complete: DownloadComplete, installCompleted: InstallComplete);
                }
            }

            _updateSelectionObject.SetActive(false);
            ZALRAZO.Unity.XR.UI.UIStretchToParent.PropagateToChildren(transform);

            // Polled each frame; the prompt stays on the loading view until DownloadManager
            // reports it is no longer processing.
            yield return new WaitUntil(() => { return ZALRAZO.Launcher.Download.DownloadManager.isProcessing == false; });

            _loadingObject.SetActive(false);
            Hide(false);

            try
            {
                // Reports true whatever the individual download results were; an exception from
                // the callback is logged so the coroutine ends normally.
                _onUpdateDone?.Invoke(true);
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        float _lastTime = 0;
        /// <summary>
        /// Time.time is the same for the whole frame, so the label and bar are updated at most once
        /// per frame however many progress events arrive.
        /// </summary>
        private void DownloadProgress(string fullProductName, float value, long BytesReceived, long TotalBytesToReceive)
        {
            if(_lastTime != Time.time)
            {

                _lastTime = Time.time;
                _labelApp.text = $"Téléchargement de \"{_productReferencesDisplay[fullProductName]}\" ({Network.GetFileSize(BytesReceived)} / {Network.GetFileSize(TotalBytesToReceive)})";
                _progressBarLayout.gameObject.SetActive(true);
                // The "0.##" format keeps up to two decimals, so a value of 0.12345 shows "12.35
                // %".
                _progressText.text = $"{value * 100:0.##} %";
                // The bar child gets the layout's width times progress, for example 400 wide at
                // 0.25 gives 100, keeping its height.
                _progressBarLayoutElement.fixedSize = new Vector2(_progressBarLayout.rectTransform.sizeDelta.x * value, _progressBarLayoutElement.fixedSize.y);
                _progressBarLayout.Rebuild();
            }

        }

        /// <summary>
        /// Switches the label to the installation message for that product; the download result
        /// flag is not used here.
        /// </summary>
        void DownloadComplete(string fullProductName, bool result)
        {
            _labelApp.text = $"Installation de \"{_productReferencesDisplay[fullProductName]}\"";
            _progressBarLayout.gameObject.SetActive(true);
            _progressText.text = $"Installation en cours";
        }

        void InstallComplete(string fullProductName)
        {

        }

        #endregion
    }
}
