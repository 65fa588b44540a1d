/*
 * The launcher's header bar. AsyncInit builds a pool of search suggestions, wires the system,
 * headset, settings, internet, refresh and help controls, reads the version from the manifest and
 * sets asyncInitDone at the end. DoUpdate does nothing until that flag is set. After it is set,
 * DoUpdate polls the global internet flags, runs a 20 second recheck timer with a progress bar,
 * closes suggestions on outside clicks and applies button states that were queued with the delayed
 * option. Other code reacts to the user through the OnChangeTarget, OnChangeApplicationsState and
 * OnClickRefresh events, and the locked flag makes most click handlers return early.
 */
using ZALRAZO.Core;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Core.Unity.Extensions;
using ZALRAZO.Core.Unity.UI;
using ZALRAZO.Core.Unity.Utils;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Core.Utils;
using ZALRAZO.Odoo;
using ZALRAZO.Unity;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.XR;
using static ZALRAZO.Unity.XR.Manifest;
using ZALRAZO.Unity.XR.UI;
using static ZALRAZO.Unity.XR.UserBase;
using ZALRAZO.Launcher.UI.Settings;
using FuzzySharp;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
namespace ZALRAZO.Launcher.UI
{
    /// <summary>
    /// Lives in the LAUNCHER_UI_APPS async init family, so its AsyncInit runs with the other
    /// members of that family.
    /// </summary>
    public class LauncherHeader : SimpleAsyncInitable
    {
        [Header("System buttons data")]
        [SerializeField]
        [Required]
        TextMeshProUGUI _systemText;

        [SerializeField]
        [Required]
        UIAdvancedButton _systemButton;

        [SerializeField]
        [Required]
        SystemContextMenu _systemContextMenu;

        [Header("Headset data")]
        [SerializeField]
        [Required]
        TextMeshProUGUI _headsetText;

        [SerializeField]
        [Required]
        Image _headsetImage;

        [SerializeField]
        [Required]
        UIAdvancedButton _headsetButton;

        [SerializeField]
        [Required]
        HeadsetContextMenu _headsetContextMenu;

        [Header("User session")]
        [SerializeField]
        [Required]
        [Interface(typeof(ITextMeshProUGUI_Wrapper))]
        UnityEngine.Object _odooLoginText;

        [SerializeField]
        [Required]
        UIAdvancedButton _odooLoginButton;

        [Header("Other data")]
        [SerializeField]
        [Required]
        Button _allApplicationsButton;
        [SerializeField]
        [Required]
        Button _myFavoritesButton;
        [SerializeField]
        [Required]
        UIAdvancedButton _settingsButton;
        [SerializeField]
        [Required]
        SettingsContextMenu _settingsContextMenu;
        [SerializeField]
        [Required]
        Image _systemImage;
        [SerializeField]
        [Required]
        LauncherCaveSettingsScreen _launcherCaveSettingsScreen;
        [SerializeField]
        [Required]
        TextMeshProUGUI _launcherVersion;
        [SerializeField]
        [Required]
        TextMeshProUGUI _launcherVersionSettingsMenu;
        [SerializeField]
        [Required]
        UIAdvancedButton _internetButton;
        [SerializeField]
        [Required]
        Button _slowInternetButton;
        [SerializeField]
        [Required]
        RectTransform _internetInformationAnchor;
        [SerializeField]
        [Required]
        CanvasGroup _internetInformation;
        /// <summary>
        /// Not serialized: AsyncInit finds it under the second child of the internet button.
        /// </summary>
        ITextMeshProUGUI_Wrapper _internetLabel;

        [SerializeField]
        [Required]
        TextMeshProInputField_Wrapper _searchInput;
        [SerializeField]
        [Required]
        GameObject _searchResultPreafab;
        [SerializeField]
        [Required]
        Transform _searchResultsParent;
        [SerializeField]
        [Required]
        Transform _searchResultsParentAnchor;
        /// <summary>
        /// Fixed pool of five suggestion entries, created once in AsyncInit and reused for every
        /// search text.
        /// </summary>
        List<SearchResult> _searchResults;

        [SerializeField]
        [Required]
        ScriptableObject _glowFont;
        [SerializeField]
        [Required]
        ScriptableObject _normalFont;
        /// <summary>
        /// Grey at roughly 59% alpha, used for the label of whichever tab between all applications
        /// and favorites is not selected.
        /// </summary>
        Color32 _notHighlightedColor = new Color32(150, 150, 150, 150);
        ITextMeshProUGUI_Wrapper _allApplicationsText;
        ITextMeshProUGUI_Wrapper _myApplicationsText;

        [SerializeField]
        [Required]
        UIAdvancedButton _refreshButton;
        [SerializeField]
        [Required]
        UIAdvancedButton _espaceZALRAZOHelpButton;
        /// <summary>
        /// The refresh button is rebuilt each frame while offline so the width change of the
        /// progress bar is redrawn.
        /// </summary>
        IUIManualLayout _refreshButtonLayout;
        [SerializeField]
        [Required]
        Image _refreshAutoProgress;
        /// <summary>
        /// Its fixedSize.x is the countdown to the next automatic internet check, zero right after
        /// a check.
        /// </summary>
        IUIManualLayoutElement _refreshProgressLayout;

        public event EmptyEvent OnClickRefresh;

        /// <summary>
        /// Pending button state queued by SetButtonsState(state, true): 0 means none, 1 means
        /// enable and -1 means disable. DoUpdate applies it, and the non-delayed call resets it to
        /// 0, so it is applied once.
        /// </summary>
        int _setButtonState_Delayed;

        /// <summary>
        /// When true, Refresh, OnClickSystemButtonSystem, OnClickHeadsetButton and
        /// OnClickApplicationStateButton return without doing anything.
        /// </summary>
        public bool locked
        {
            get;
            set;
        }

        public UIAdvancedButton systemButton
        {
            get
            {
                return _systemButton;
            }
        }

        internal SystemContextMenu systemContextMenu
        {
            get
            {
                return _systemContextMenu;
            }
        }

        public UIAdvancedButton headsetButton
        {
            get
            {
                return _headsetButton;
            }
        }

        public UIAdvancedButton settingsButton
        {
            get
            {
                return _settingsButton;
            }
        }

        public override string asyncInitFamily
        {
            get
            {
                return LauncherAsyncInitFamiliesData.LAUNCHER_UI_APPS;
            }
        }

        public override IEnumerator AsyncInit()
        {
            // Waits one frame before any setup.
            yield return null;

            _searchResults = new List<SearchResult>(5);

            // idx is a fresh copy for each pass, so each listener keeps its own index. Capturing i
            // directly would leave every listener reading the final value, 5, which is out of
            // range.
            for(int i = 0; i < 5; i++)
            {
                GameObject go = Instantiate(_searchResultPreafab);
                go.name = "SearchItem";
                go.transform.SetParentResetLocals(_searchResultsParent);
                int idx = i;
                _searchResults.Add(new SearchResult(go));
                _searchResults[i].button.onClick.AddListener(()=> { OnClickTagSuggestion(idx); });
                go.SetActive(false);

            }

            // The context menus call back into these header methods when one of their entries is
            // clicked.
            _systemContextMenu.SetupEvents(OnClickSystemButtonSystem);
            _headsetContextMenu.SetupEvents(OnClickHeadsetButton);

            // The headset menu buttons are expected to follow the order of the ControllerType enum
            // values, so position buttonIndex finds the button for the saved headset type. With no match or
            // too few buttons, the text and image are left unchanged.
            Array values = Enum.GetValues(typeof(ControllerType));
            int buttonIndex = 0;

            foreach(object v in values)
            {
                if(((int)v) == XREnvironment.loadedSettings.headsetType)
                {
                    if (buttonIndex < _headsetContextMenu.headsetButtons.Length)
                    {
                        _headsetText.text = _headsetContextMenu.headsetButtons[buttonIndex].text;
                        _headsetImage.sprite = _headsetContextMenu.headsetButtons[buttonIndex].sprite;
                    }
                    break;
                }
                buttonIndex++;
            }
            // Hidden until an OpenXR system is chosen in OnClickSystemButtonSystem.
            _headsetButton.gameObject.SetActive(false);

            _allApplicationsText = _allApplicationsButton.GetComponentInChildren<ITextMeshProUGUI_Wrapper>();
            _myApplicationsText = _myFavoritesButton.GetComponentInChildren<ITextMeshProUGUI_Wrapper>();
            // Starts in the "all applications" look, matching the ApplicationState.All branch of
            // OnClickApplicationStateButton.
            _allApplicationsText.color = Color.white;
            _allApplicationsText.font = _glowFont;
            _myApplicationsText.color = _notHighlightedColor;
            _myApplicationsText.font = _normalFont;

            _refreshButtonLayout = _refreshButton.GetComponent<IUIManualLayout>();
            _refreshProgressLayout = _refreshAutoProgress.GetComponent<IUIManualLayoutElement>();
            // The countdown bar starts empty.
            _refreshProgressLayout.fixedSize = Vector2.zero;

            // This requires the internet button to have at least two children.
            _internetLabel = _internetButton.transform.GetChild(1).GetComponentInChildren<ITextMeshProUGUI_Wrapper>();
            // A click does two things: it toggles the small information panel and opens the
            // detailed state window.
            _internetButton.OnClick += (s, ped) => OnClickInternet();
            _internetButton.OnClick += (s, ped) =>
            {
                LauncherRoot.GetPopupFromType<InternetStateDetailsWindow>().Show(true);
            };
            // This runs before asyncInitDone is set, so it only sets the label and visibility and
            // does not toggle the information panel. The panel is hidden explicitly just after.
            CheckInternetConnection();

            UIUtils.HideElement(_internetInformation);

            // Each edit of the search field refreshes the suggestion list.
            _searchInput.onValueChanged.AddListener((s) => { OnChangeSearchText(s); });

            // For an applicationVersion of "1.2", the header shows "v1.2" and the settings menu
            // shows "Version 1.2".
            Manifest.Data d = new Manifest.Data();
            d.Load(XREnvironment.manifestFile);
            _launcherVersion.text = "v" + d.applicationVersion;
            _launcherVersionSettingsMenu.text = "Version " + d.applicationVersion;

            Vector2 size = ((RectTransform)transform).sizeDelta;
            // In a CAVE the labels stop auto sizing, and the system button becomes icon only: its
            // text is hidden and its width is fixed at 60 while it still stretches on the other
            // axis.
            if (XREnvironment.isCave)
            {
                _allApplicationsText.autoSize = false;
                _myApplicationsText.autoSize = false;
                _systemText.enableAutoSizing = false;

                if (XREnvironment.isCave)
                {
                    _systemText.gameObject.SetActive(false);
                    IUIManualLayoutElement l = systemButton.GetComponent<IUIManualLayoutElement>();
                    l.flexibleSize = new Vector2(0, 1);
                    l.fixedSize = new Vector2(60, 0);
                }
            }

            _espaceZALRAZOHelpButton.OnClick += (s, ped) => LauncherRoot.GetPopupFromType<LauncherHelpScreen>().Show("e-space ZALRAZO", "Découvrez nos tutoriels !");

            // In a CAVE the header takes the CAVE settings popup that LauncherRoot made and moves its
            // entry into the settings menu; the entry shows while a left modifier key is held as the
            // menu opens, and hides with the menu.
            if (XREnvironment.isCave)
            {
                _launcherCaveSettingsScreen = LauncherRoot.GetPopupFromType<LauncherCaveSettingsScreen>();
                _launcherCaveSettingsScreen.settingsButton.transform.SetParent(_settingsContextMenu.transform, false);
                _settingsContextMenu.OnShow += () => { _launcherCaveSettingsScreen.settingsButton.gameObject.SetActive(Keyboard.current.leftShiftKey.isPressed || Keyboard.current.leftAltKey.isPressed || Keyboard.current.leftCtrlKey.isPressed); _settingsContextMenu.RebuildLayoutDelayed(); };
                _settingsContextMenu.OnHide += () => _launcherCaveSettingsScreen.settingsButton.gameObject.SetActive(false);
            }

            // UserOdooLogin takes over the login button and its label from here on.
            UserOdooLogin.instance.LinkHeaderComponents(_odooLoginButton, _odooLoginText as ITextMeshProUGUI_Wrapper);

            yield return null;

            // Hidden at start. DoUpdate shows it whenever InternetSlowWindow.isSlow becomes true.
            _slowInternetButton.gameObject.SetActive(false);
            _slowInternetButton.onClick.AddListener(() => LauncherRoot.GetPopupFromType<InternetSlowWindow>().Show());

            // One layout pass after all the visibility changes above.
            GetComponent<IUIManualLayout>().Rebuild();

            // The first automatic connection check happens 20 seconds after init. _previousEvent
            // is the start of the countdown that the progress bar draws.
            _nextEvent = Time.time + 20f;
            _previousEvent = Time.time;

            asyncInitDone = true;
        }

        /// <summary>
        /// Must be called repeatedly by the owner. It skips all work before init completes and
        /// while the launcher has lost focus.
        /// </summary>
        internal void DoUpdate()
        {
            if (asyncInitDone && !LauncherStatic.isFocusLost)
            {
                // A non-zero value is applied here, and the call resets the field to 0.
                if (_setButtonState_Delayed != 0)
                {
                    SetButtonsState(_setButtonState_Delayed != -1, false);
                }
                // In offline mode both the refresh and internet buttons are shown in their offline
                // state every frame.
                if (LauncherStatic.skipInternetCheckWhenLoading)
                {
                    LauncherStatic.SetOnlineButtonState(!LauncherStatic.skipInternetCheckWhenLoading, _refreshButton);
                    LauncherStatic.SetOnlineButtonState(!LauncherStatic.skipInternetCheckWhenLoading, _internetButton);
                }
                // The countdown bar's container is only ever hidden here, never shown: this
                // happens when offline mode is on.
                if(_refreshAutoProgress.transform.parent.gameObject.activeInHierarchy)
                    _refreshAutoProgress.transform.parent.gameObject.SetActive(!LauncherStatic.skipInternetCheckWhenLoading);

                LauncherStatic.SetOnlineButtonState(LauncherStatic.globalInternetState, _espaceZALRAZOHelpButton);

                // While there is search text, any mouse click outside the search widgets clears
                // the text and hides the suggestions.
                if (!string.IsNullOrEmpty(_searchInput.text))
                {
                    if (Mouse.current.leftButton.wasPressedThisFrame || Mouse.current.rightButton.wasPressedThisFrame || Mouse.current.middleButton.wasPressedThisFrame)
                    {
                        void CloseTagSuggestions()
                        {
                            for (int i = 0; i < _searchResults.Count; i++)
                            {
                                _searchResults[i].gameObject.SetActive(false);
                            }
                            _searchInput.SetTextWithoutNotify(string.Empty);
                            UIStretchToParent.PropagateToChildren(_searchResultsParent, null);
                        }

                        if (EventSystem.current.currentSelectedGameObject == null)
                            CloseTagSuggestions();
                        else
                        {
                            // Suggestions stay open when the selected object is the results
                            // container, the input, or an entry named "SearchItem" (the name given
                            // in AsyncInit).
                            if (EventSystem.current.currentSelectedGameObject != _searchResultsParent.gameObject && EventSystem.current.currentSelectedGameObject != _searchInput.gameObject
                                && EventSystem.current.currentSelectedGameObject != _searchInput.transform.GetChild(0)
                                && EventSystem.current.currentSelectedGameObject.name != "SearchItem")
                            {
                                CloseTagSuggestions();
                            }
                        }
                    }
                }

                // The slow connection button follows InternetSlowWindow.isSlow. The layout is
                // rebuilt only when its visibility actually changes.
                if (_slowInternetButton.gameObject.activeInHierarchy != InternetSlowWindow.isSlow)
                {
                    _slowInternetButton.gameObject.SetActive(InternetSlowWindow.isSlow);
                    GetComponent<IUIManualLayout>().Rebuild();
                }

                float t = Time.time;
                // Every 20 seconds the connection state is re-read. Between checks, while offline,
                // the bar fills by elapsed / 20 of its parent's width: 5 seconds after a check
                // with a parent 200 wide, v = 0.25 and the width is 50. The value is clamped at 1
                // so it never overflows.
                if (!LauncherStatic.skipInternetCheckWhenLoading)
                {
                    if (t >= _nextEvent)
                    {
                        _nextEvent = t + 20f;
                        _previousEvent = t;
                        if (!LauncherStatic.globalInternetState)
                        {
                            _refreshProgressLayout.fixedSize = Vector2.zero;
                        }
                        CheckInternetConnection();
                    }
                    else if (!LauncherStatic.globalInternetState)
                    {
                        float v = (t - _previousEvent) / 20f;
                        if (v > 1f)
                            v = 1f;
                        _refreshProgressLayout.fixedSize = new Vector2(((RectTransform)_refreshAutoProgress.transform.parent).sizeDelta.x * v,0);
                        _refreshButtonLayout.Rebuild();//To refresh Graphic
                    }
                }

                // The results container was reparented in OnChangeSearchText, so its position is
                // copied from the anchor every frame to keep it under the search field.
                _searchResultsParent.transform.position = _searchResultsParentAnchor.transform.position;
            }

        }

        /// <summary>
        /// Hides the suggestions and clears the input, then waits for the tag manager to show the
        /// chosen tag. It then re-stretches the results and, one frame later, broadcasts
        /// "TAG_EVENT".
        /// </summary>
        IEnumerator ShowSecondaryTag(int tagIndex)
        {
            for (int i = 0; i < _searchResults.Count; i++)
            {
                _searchResults[i].gameObject.SetActive(false);
            }
            _searchInput.SetTextWithoutNotify(string.Empty);

            // The entry's text is read before anything else replaces it, and the index comes from
            // the listener set up in AsyncInit.
            yield return LauncherTagsManager.instance.ShowSecondaryTag(_searchResults[tagIndex].text);
            UIStretchToParent.PropagateToChildren(_searchResultsParent, null);
            yield return null;
            NotifyManager.SendMessage(null, "TAG_EVENT");
        }

        /// <summary>
        /// These stay -1 until AsyncInit sets them, and DoUpdate only reads them after init.
        /// </summary>
        float _nextEvent = -1;
        float _previousEvent = -1;
        /// <summary>
        /// Does no network test itself. It mirrors LauncherStatic.globalInternetState: when online
        /// the internet button is hidden. When offline the button is shown, reading a yellow "Mode
        /// hors-ligne" label in offline mode or a red "Problèmes réseau" label otherwise.
        /// </summary>
        void CheckInternetConnection()
        {
            if (LauncherStatic.globalInternetState)
            {
                _internetButton.gameObject.SetActive(false);
                _internetLabel.text = "connecté";
                _internetLabel.color = Color.green;
            }
            else
            {
                _internetButton.gameObject.SetActive(true);
                _internetLabel.text = LauncherStatic.skipInternetCheckWhenLoading ? "Mode hors-ligne" : "Problèmes réseau";
                _internetLabel.color = LauncherStatic.skipInternetCheckWhenLoading ? Color.yellow : Color.red;
            }
            // The countdown bar exists only while offline.
            _refreshAutoProgress.transform.parent.gameObject.SetActive(!LauncherStatic.globalInternetState);
            // After init, OnClickInternet shows the information panel if it is hidden and the
            // state is offline; in any other case it hides the panel.
            if (asyncInitDone)
            {
                OnClickInternet();
            }
            GetComponent<IUIManualLayout>().Rebuild();
        }

        /// <summary>
        /// If the state is offline, the displayed connection state is re-read first, and then
        /// subscribers are told. An exception from a subscriber is logged and not thrown further,
        /// though it stops the subscribers after it.
        /// </summary>
        public void Refresh()
        {
            if (locked) return;
            if (!LauncherStatic.globalInternetState)
            {
                CheckInternetConnection();
            }
            try
            {
                OnClickRefresh?.Invoke();
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// With delayed set to false, the state applies at once and any queued state is dropped.
        /// With delayed set to true, only the queue field is set, and DoUpdate applies it on its
        /// next pass after init.
        /// </summary>
        public void SetButtonsState(bool state, bool delayed = false)
        {
            if (!delayed)
            {
                _setButtonState_Delayed = 0;
                _allApplicationsButton.interactable = state;
                _myFavoritesButton.interactable = state;
                _systemContextMenu.active = state;
                settingsButton.interactable = state;
                systemButton.interactable = state;
                _refreshButton.interactable = state;
                if (UserOdooLogin.instance.odooUserLicensesPortalButton != null) UserOdooLogin.instance.odooUserLicensesPortalButton.interactable = state;
                // The refresh icon is tinted by hand to white or to the selectable's disabled
                // color, because the icon does not take the tint through the selectable.
                _refreshButton.selectable.image.color = state ? Color.white : _refreshButton.selectable.colors.disabledColor;
            }
            else
            {
                _setButtonState_Delayed = state ? 1 : -1;
            }
        }

        /// <summary>
        /// Works as a toggle: the panel opens next to its anchor only when it is hidden and the
        /// state is offline. Otherwise the panel is hidden, including while it is online.
        /// </summary>
        void OnClickInternet()
        {
            if (!UIUtils.IsCanvasGroupVisible(_internetInformation, false) && !LauncherStatic.globalInternetState)
            {
                UIUtils.ShowElement(_internetInformation);
                _internetInformation.transform.position = _internetInformationAnchor.position;
            }
            else
            {
                UIUtils.HideElement(_internetInformation);
            }
        }

        /// <summary>
        /// An empty text hides every entry. Otherwise the fuzzy matches against all tag names come
        /// sorted by score, best first, and the best five fill the pool in order while any unused
        /// entries are hidden.
        /// </summary>
        void OnChangeSearchText(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                for (int i = 0; i < _searchResults.Count; i++)
                {
                    _searchResults[i].gameObject.SetActive(false);
                }
            }
            else
            {
                IEnumerable<FuzzySharp.Extractor.ExtractedResult<string>> result = Process.ExtractSorted(input, LauncherTagsManager.instance.tags.Select(x => x.tag).ToList());
                if (result.Count() > 0)
                {
                    int c = 0;
                    foreach (FuzzySharp.Extractor.ExtractedResult<string> tag in result)
                    {
                        if (c < _searchResults.Count)
                        {
                            _searchResults[c].gameObject.SetActive(true);
                            _searchResults[c].text = tag.Value;
                            c++;
                        }
                    }
                    if (c < _searchResults.Count)
                    {
                        for (int i = c; i < _searchResults.Count; i++)
                        {
                            _searchResults[i].gameObject.SetActive(false);
                        }
                    }
                }
            }

            // Moving the results under the input's grandparent and making them the last sibling
            // draws them above the other header elements. DoUpdate then keeps them at the anchor
            // position.
            _searchResultsParent.SetParent(_searchInput.transform.parent.parent);
            _searchResultsParent.SetAsLastSibling();
            UIStretchToParent.PropagateToChildren(_searchResultsParent, null);
        }

        void OnClickTagSuggestion(int tagIndex)
        {
            StartCoroutine(ShowSecondaryTag(tagIndex));
        }

        /// <summary>
        /// Selects the first system menu button whose target matches, as if the user had clicked
        /// it.
        /// </summary>
        public void OnClickChangeSystem(Target target)
        {
            OnClickSystemButtonSystem(_systemContextMenu.systemButtons.FirstOrDefault((SystemButton i) => i.target == target));
        }

        /// <summary>
        /// Updates only the displayed text and icon, taking the first button with this target whose
        /// sprite differs from the current one. OnChangeTarget is not raised.
        /// </summary>
        public void SwitchToPico(Target target)
        {
            SystemButton[] buttons = _systemContextMenu.systemButtons.Where((SystemButton i) => i.target == target).ToArray();
            if (buttons != null)
            {
                for (int i = 0; i < buttons.Length; i++)
                {
                    if (_systemImage.sprite != buttons[i].sprite)
                    {
                        _systemText.text = buttons[i].text;
                        _systemImage.sprite = buttons[i].sprite;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Handlers return true to accept the new target. With several subscribers, the value from
        /// the last one decides.
        /// </summary>
        public event ChangeTargetEvent OnChangeTarget;

        public event ChangeApplicationsStateEvent OnChangeApplicationsState;

        /// <summary>
        /// Does nothing when there are no subscribers. The label and icon change only if the target
        /// was accepted, but the headset button follows the chosen target either way and is shown
        /// only for OpenXR.
        /// </summary>
        internal void OnClickSystemButtonSystem(SystemButton systemButton)
        {
            if (locked) return;
            if (OnChangeTarget != null)
            {
                try
                {
                    if (OnChangeTarget(systemButton.target))
                    {
                        _systemText.text = systemButton.text;
                        _systemImage.sprite = systemButton.sprite;
                    }
                    _headsetButton.gameObject.SetActive(systemButton.target == Target.OpenXR);
                    _systemContextMenu.Hide();
                    UIContextMenu.focusedMenu = null;
                    GetComponent<IUIManualLayout>().Rebuild();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        /// <summary>
        /// Saves the headset choice as its int enum value in the loaded settings, then updates the
        /// header's text and image. Any failure is logged, and the menu stays open when that
        /// happens.
        /// </summary>
        internal void OnClickHeadsetButton(HeadsetButton headsetButton)
        {
            if (locked) return;

            try
            {
                XREnvironment.loadedSettings.headsetType = (int)headsetButton.headset;
                XREnvironment.loadedSettings.Save();
                _headsetText.text = headsetButton.text;
                _headsetImage.sprite = headsetButton.sprite;
                _headsetContextMenu.Hide();
                UIContextMenu.focusedMenu = null;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// The URL defaults to the Odoo base URL. It is replaced by the partnership "mainWebsite"
        /// text when that entry exists.
        /// </summary>
        public void OnClickWebsite()
        {
            string url = OdooLinks.GetUrlBase();
            if (PartnershipManager.ContainsElements("mainWebsite"))
                url = PartnershipManager.GetTextData("mainWebsite");

            UnityEngine.Application.OpenURL(url);
        }

        /// <summary>
        /// The id is cast to ApplicationState. A value other than All or MyFavorites leaves the
        /// styling unchanged but is still passed to OnChangeApplicationsState.
        /// </summary>
        public void OnClickApplicationStateButton(int id)
        {
            if (locked) return;

            ApplicationState state = (ApplicationState)id;

            switch (state)
            {
                case ApplicationState.All:
                    _allApplicationsText.color = Color.white;
                    _allApplicationsText.font = _glowFont;
                    _myApplicationsText.color = _notHighlightedColor;
                    _myApplicationsText.font = _normalFont;
                    break;
                case ApplicationState.MyFavorites:
                    _allApplicationsText.color = _notHighlightedColor;
                    _allApplicationsText.font = _normalFont;
                    _myApplicationsText.color = Color.white;
                    _myApplicationsText.font = _glowFont;
                    break;
            }

            try
            {
                OnChangeApplicationsState?.Invoke(state);
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
