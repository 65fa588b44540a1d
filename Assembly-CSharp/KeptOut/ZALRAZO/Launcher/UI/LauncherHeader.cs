/*
 * Drives the launcher's top bar: switching the target system, toggling between all applications
 * and favorites, tag search suggestions, settings and help buttons, and a network status indicator
 * with an auto-retry progress bar. Awake registers the component with the async initializer, and
 * AsyncInit then builds five reusable search result slots, wires the system buttons for cave or
 * non-cave use, reads the version from the manifest, adapts the layout to the header width and
 * finally sets asyncInitDone. DoUpdate is not a Unity message, so other code must invoke it, and
 * it does nothing until that flag is set and focus is held. Click handlers report through
 * OnChangeTarget, OnChangeApplicationsState and OnClickRefresh, and most of them are ignored while
 * locked is true.
 */
using ZALRAZO.Unity;
using ZALRAZO.Unity.UI.WebBrowser;
using ZALRAZO.Unity.Validator;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.UI;
using ZALRAZO.Utils.Network;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using Debug = UnityEngine.Debug;
using TMPro;

namespace ZALRAZO.Launcher.UI
{
  public class LauncherHeader : MonoBehaviour, IAsyncInitable
  {
    public EmptyEvent OnClickRefresh;
    /// <summary>  Event call upon change environment  </summary>
    public ChangeTargetEvent OnChangeTarget;
    /// <summary>
    /// Raised with the chosen ApplicationState after the header has restyled the two filter labels.
    /// </summary>
    public ChangeApplicationsStateEvent OnChangeApplicationsState;

    [SerializeField]
    private SystemButton[] _systemButtons;
    /// <summary>
    /// Read-only view of the serialized array, used by AsyncInit to wire each button and by the
    /// target lookups to find the text and sprite to show.
    /// </summary>
    internal SystemButton[] systemButtons => _systemButtons;

    #region Browsing
    [SerializeField, Required]
    private TextMeshProUGUI _systemText;
    [SerializeField, Required]
    private Button _systemButton;
    [SerializeField, Required]
    private Button _allApplicationsButton;
    [SerializeField, Required]
    private Button _myApplicationsButton;
    [SerializeField, Required]
    private Button _settingsButton;
    [SerializeField, Required]
    private Image _systemImage;
    [SerializeField, Required]
    private UIContextMenu _systemContextMenu;

    [SerializeField, Required]
    private UIContextMenu _settingsContextMenu;
    [SerializeField, Required]
    private Settings.LauncherCaveSettingsScreen _launcherCaveSettingsScreen;

    [SerializeField, Required]
    private TextMeshProUGUI _launcherVersion;
    [SerializeField, Required]
    private TextMeshProUGUI _launcherVersionSettingsMenu;

    [SerializeField, Required]
    private Button _internetButton;
    [SerializeField, Required]
    private Button _slowInternetButton;
    [SerializeField, Required]
    private RectTransform _internetInformationAnchor;
    [SerializeField, Required]
    private Canvas _internetInformation;
    /// <summary>
    /// Label inside the internet button, found as the second child's text wrapper in AsyncInit and
    /// rewritten by CheckInternetConnection.
    /// </summary>
    private ITextMeshProUGUI_Wrapper _internetLabel;
    /// <summary>
    /// Time of the next automatic connection check; AsyncInit sets it 20 seconds ahead, and the -1
    /// default leaves no gap before a check if DoUpdate ran before that.
    /// </summary>
    private float _nextEvent = -1;
    /// <summary>
    /// Time of the last check, the start point from which DoUpdate fills the retry progress bar.
    /// </summary>
    private float _previousEvent = -1;

    [SerializeField, Required]
    private TextMeshProInputField_Wrapper _searchInput;
    [SerializeField, Required]
    private GameObject _searchResultPreafab;
    [SerializeField, Required]
    private Transform _searchResultsParent;
    [SerializeField, Required]
    private Transform _searchResultsParentAnchor;
    /// <summary>
    /// Fixed pool of five suggestion slots created in AsyncInit; slots are shown or hidden and
    /// never added or removed.
    /// </summary>
    private List<SearchResult> _searchResults;

    [SerializeField, Required]
    private ScriptableObject _glowFont;
    [SerializeField, Required]
    private ScriptableObject _normalFont;
    /// <summary>
    /// Grey, half-transparent colour for whichever filter label is not selected.
    /// </summary>
    private Color32 _notHighlightedColor = new Color32(150, 150, 150, 150);
    private ITextMeshProUGUI_Wrapper _allApplicationsText;
    private ITextMeshProUGUI_Wrapper _myApplicationsText;
    #endregion

    #region Refresh
    [SerializeField, Required]
    private Button _refreshButton;

    [SerializeField, Required]
    private Button _documentationsButton;
    [SerializeField, Required]
    private Button _espaceZALRAZOHelpButton;
    [SerializeField, Required]
    private Button _remoteControlButton;
    [SerializeField, Required]
    private Button _licensesPortalButton;
    #endregion

    #region Progress Bar
    /// <summary>
    /// Layout on the refresh button, rebuilt each time the progress bar width changes so the new
    /// width takes effect.
    /// </summary>
    private IUIManualLayout _refreshButtonLayout;
    [SerializeField, Required]
    private Image _refreshAutoProgress;
    /// <summary>
    /// Layout element whose fixed width is the visible fill of the retry progress bar; zero means
    /// empty.
    /// </summary>
    private IUIManualLayoutElement _refreshProgressLayout;
    #endregion
    #region Locked System
    /// <summary>
    /// When true, Refresh, both OnClickChangeSystem overloads and OnClickApplicationStateButton
    /// return without acting.
    /// </summary>
    public bool locked { get; set; }
    #endregion

    #region IAsyncInitable
    public string asyncInitFamily => "501_LOADING_UI_APPS";
    public bool asyncInitDone { get; private set; }
    #endregion

    /// <summary>
    /// Pending button state written by SetButtonsState with delayed set: 0 means none, 1 means
    /// enable, -1 means disable.
    /// </summary>
    private int _setButtonState_Delayed = 0;

    #region Init
    public void Awake()
    {
      // Registers with priority 1 and a French label shown during loading; the manager later runs
      // AsyncInit.
      AsyncInitializerManager.Register(this, 1, "Chargement de l'interface");
    }

    public void OnDestroy()
    {
      AsyncInitializerManager.Unregister(this);
    }

    internal void DoUpdate()
    {
      // Skips all work until AsyncInit has finished, because the fields used below are only
      // assigned there, and while the launcher window has lost focus.
      if (asyncInitDone && LauncherStatic.isFocusLost == false)
      {
        // Applies a deferred state, e.g. 1 becomes SetButtonsState(true); that call resets the
        // field to 0, so it runs only once.
        if (_setButtonState_Delayed != 0)
        {
          SetButtonsState(_setButtonState_Delayed == 1 ? true : false);
        }

        // In offline mode the refresh and internet buttons are always put in their offline state,
        // whatever the real connection is.
        if (LauncherStatic.skipInternetCheckWhenLoading)
        {
          LauncherStatic.SetOnlineButtonState(!LauncherStatic.skipInternetCheckWhenLoading, _refreshButton);
          LauncherStatic.SetOnlineButtonState(!LauncherStatic.skipInternetCheckWhenLoading, _internetButton);
        }
        // Hides the retry progress bar in offline mode; it is only touched while shown, so this
        // never re-enables it.
        if (_refreshAutoProgress.transform.parent.gameObject.activeInHierarchy)
        {
          _refreshAutoProgress.transform.parent.gameObject.SetActive(!LauncherStatic.skipInternetCheckWhenLoading);
        }
        // Online-only links follow the shared connection state on every update.
        LauncherStatic.SetOnlineButtonState(LauncherStatic.globalInternetState, _documentationsButton);
        LauncherStatic.SetOnlineButtonState(LauncherStatic.globalInternetState, _espaceZALRAZOHelpButton);
        LauncherStatic.SetOnlineButtonState(LauncherStatic.globalInternetState, _remoteControlButton);
        LauncherStatic.SetOnlineButtonState(LauncherStatic.globalInternetState, _licensesPortalButton);

        // Open search results are closed by any mouse click that lands outside the search area,
        // since deselect events are unreliable here.
        if (string.IsNullOrEmpty(_searchInput.text) == false)
        {
          // OnDeselect do not work player could navigate fast between result end input action 
          // replace with click on last UILayer
          if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || Input.GetMouseButtonDown(2))
          {
            // Clicks are treated as inside when the selection is the results parent, the input,
            // its first child, or a pooled slot, which AsyncInit names "SearchItem".
            if (EventSystem.current.currentSelectedGameObject == null
                || (EventSystem.current.currentSelectedGameObject != _searchResultsParent.gameObject
                    && EventSystem.current.currentSelectedGameObject != _searchInput.gameObject
                    && EventSystem.current.currentSelectedGameObject != _searchInput.transform.GetChild(0)
                    && EventSystem.current.currentSelectedGameObject.name != "SearchItem"))
            {
              for (int i = 0; i < _searchResults.Count; i++)
              {
                _searchResults[i].gameObject.SetActive(false);
              }
              // Clears the text without raising onValueChanged, so OnChangeSearchText does not run
              // again for this reset.
              _searchInput.SetTextWithoutNotify(string.Empty);
              UIStretchToParent.PropagateToChildren(_searchResultsParent);
            }
          }
        }

        // Keeps the slow-internet button in step with InternetSlowWindow.isSlow and rebuilds the
        // header layout only when visibility actually changes.
        if (_slowInternetButton.gameObject.activeInHierarchy != InternetSlowWindow.isSlow)
        {
          _slowInternetButton.gameObject.SetActive(InternetSlowWindow.isSlow);
          this.GetComponent<IUIManualLayout>().Rebuild();
        }

        // Automatic checks run every 20 seconds and are suspended entirely in offline mode.
        float currentTime = Time.time;
        if (LauncherStatic.skipInternetCheckWhenLoading == false)
        {
          // On each check the window restarts; the progress bar is emptied first when offline so
          // it refills from zero.
          if (currentTime >= _nextEvent)
          {
            _nextEvent = currentTime + 20f;
            _previousEvent = currentTime;
            if (LauncherStatic.globalInternetState == false)
            {
              _refreshProgressLayout.fixedSize = Vector2.zero;
            }
            CheckInternetConnection();
          }
          else
          {
            if (LauncherStatic.globalInternetState == false)
            {
              // Fraction of the 20-second window elapsed, capped at 1; for example 5 seconds after
              // the last check gives 0.25.
              float percente = (currentTime - _previousEvent) / 20;
              if (percente > 1f)
              {
                percente = 1f;
              }
              // The fill width is that fraction of the parent's width: with a parent 200 wide and
              // 0.25, the bar becomes 50 wide.
              _refreshProgressLayout.fixedSize = new Vector2((_refreshAutoProgress.transform.parent as RectTransform).sizeDelta.x * percente, 0);
              _refreshButtonLayout.Rebuild();
            }
          }
        }

        // Set search bar anchor right position
        this._searchResultsParent.transform.position = this._searchResultsParentAnchor.transform.position;
      }
    }

    /// <summary>
    /// Spreads setup over frames; each yield gives other initializers and the UI a frame before
    /// continuing.
    /// </summary>
    public IEnumerator AsyncInit()
    {
      yield return null;
      #region Connection Info
      // Five slots matches the most suggestions OnChangeSearchText can show.
      _searchResults = new List<SearchResult>(5);
      for (int i = 0; i < 5; i++)
      {
        GameObject obj = Instantiate(_searchResultPreafab);
        obj.name = "SearchItem";
        obj.transform.SetParentResetLocals(_searchResultsParent);
        // Copies the loop index so each listener keeps its own slot number instead of sharing the
        // loop variable.
        int local = i;
        _searchResults.Add(new SearchResult(obj));
        _searchResults[i].button.onClick.AddListener(() => OnClickTagSuggestion(local));
        obj.SetActive(false);
      }
      for (int i = 0; i < systemButtons.Length; i++)
      {
        SystemButton systemButton = systemButtons[i];
        systemButtons[i].Init();

        TextMeshProUGUI text = systemButtons[i].button.GetComponentInChildren<TextMeshProUGUI>();
        // In a cave, system button labels are drawn at half their font size.
        if (XREnvironment.isCave)
        {
          text.fontSize /= 2;
        }

        // Outside a cave every target but Cave is selectable; in a cave only Cave and Resources
        // are. Other buttons get a French suffix added to the label and are made non-interactive,
        // and get no click listener.
        if ((!XREnvironment.isCave && systemButtons[i].target != Target.Cave) || (XREnvironment.isCave && (systemButtons[i].target == Target.Cave || systemButtons[i].target == Target.Resources)))
        {
          systemButtons[i].button.onClick.AddListener(() => OnClickChangeSystem(systemButton));
        }
        else
        {
          text.text = string.Format("{0} (équipez-vous !)", text.text);
          systemButtons[i].button.interactable = false;
        }
      }
      // The all-applications filter starts selected (white, glow font), matching the
      // ApplicationState.All branch of OnClickApplicationStateButton.
      _allApplicationsText = _allApplicationsButton.GetComponentInChildren<ITextMeshProUGUI_Wrapper>();
      _myApplicationsText = _myApplicationsButton.GetComponentInChildren<ITextMeshProUGUI_Wrapper>();
      _allApplicationsText.color = Color.white;
      _allApplicationsText.font = _glowFont;
      _myApplicationsText.color = _notHighlightedColor;
      _myApplicationsText.font = _normalFont;
      #endregion


      _refreshButtonLayout = _refreshButton.GetComponent<IUIManualLayout>();

      _refreshProgressLayout = _refreshAutoProgress.GetComponent<IUIManualLayoutElement>();
      _refreshProgressLayout.fixedSize = Vector2.zero;
      // Called before asyncInitDone is set, so it does not toggle the information panel; the panel
      // is then hidden explicitly.
      _internetLabel = _internetButton.transform.GetChild(1).GetComponentInChildren<ITextMeshProUGUI_Wrapper>();
      _internetButton.onClick.AddListener(new UnityAction(OnClickInternet));
      // A click first toggles the inline panel via OnClickInternet, then opens the details window.
      _internetButton.onClick.AddListener(InternetStateDetailsWindow.Show);
      CheckInternetConnection();
      _internetInformation.HideElement();

      _searchInput.onValueChanged.AddListener((s) => OnChangeSearchText(s));

      // The launcher version is read from the manifest and shown twice: with a "v" prefix in the
      // header and in a longer French form in the settings menu.
      Manifest.Data manifestFile = new Manifest.Data();
      manifestFile.Load(XREnvironment.manifestFile);
      this._launcherVersion.text = string.Format("v{0}", manifestFile.applicationVersion);
      this._launcherVersionSettingsMenu.text = string.Format("Version {0}", manifestFile.applicationVersion);

			// Below 1920 wide, or in a cave, label auto-sizing is turned off; below 1500, e.g. a
			// width of 1400, the system text is also hidden and the system button shrinks to a
			// fixed 60 width.
			float width = (this.transform as RectTransform).sizeDelta.x;
			if (width < 1920 || XREnvironment.isCave)
			{
        _allApplicationsText.autoSize = false;
        _myApplicationsText.autoSize = false;
        _systemText.enableAutoSizing = false;
				if (width < 1500 || XREnvironment.isCave)
				{
					_systemText.gameObject.SetActive(false);
          IUIManualLayoutElement layout = this._systemButton.GetComponent<IUIManualLayoutElement>();
          layout.flexibleSize = new Vector2(0, 1);
          layout.fixedSize = new Vector2(60, 0);
        }
      }

      yield return null;
      // Extra cave settings are shown only when the menu opens with left Shift, Alt or Control
      // held, and the menu relayout accounts for the added entry.
      this._settingsContextMenu.OnShow.AddListener(() => 
      {
        if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.LeftControl))
        {
          if (XREnvironment.isCave)
          {
            _launcherCaveSettingsScreen.settingsButton.gameObject.SetActive(true);
          }
          _settingsContextMenu.RebuildLayoutDelayed();
        }
      });
      // Hiding the menu hides the cave settings entry again, so the next plain open does not show
      // it.
      this._settingsContextMenu.OnHide.AddListener(() => 
      {
        if (XREnvironment.isCave)
        {
          _launcherCaveSettingsScreen.settingsButton.gameObject.SetActive(false);
        }
      });
      _slowInternetButton.gameObject.SetActive(false);
      this.GetComponent<IUIManualLayout>().Rebuild();
      // Starts the first 20-second retry window from the end of initialization.
      _nextEvent = Time.time + 20f;
      _previousEvent = Time.time;
      asyncInitDone = true;
    }

    #endregion

    #region Tag
    /// <summary>
    /// Hides all suggestions and clears the input, then waits for the tag manager to show the
    /// chosen tag before relaying out and notifying listeners one frame later.
    /// </summary>
    private IEnumerator ShowSecondaryTag(int tagIndex)
    {
      for (int i = 0; i < _searchResults.Count; i++)
      {
        _searchResults[i].gameObject.SetActive(false);
      }
      _searchInput.SetTextWithoutNotify(string.Empty);
      // Reads the slot's text after the input was cleared; the slot still holds the suggestion,
      // since clearing without notification does not touch the slots.
      yield return LauncherTagsManager.instance.ShowSecondaryTag(_searchResults[tagIndex].text);
      UIStretchToParent.PropagateToChildren(_searchResultsParent);
      yield return null;
      // Broadcast with no sender so that other components can react to the tag change.
      NotifyManager.SendMessage(null, "TAG_EVENT");
    }
    #endregion

    /// <summary>
    /// Opens the website in the built-in browser only after its address is confirmed reachable; a
    /// partnership-supplied "mainWebsite" replaces the default address, and when it is not
    /// reachable the default is checked once more.
    /// </summary>
    private IEnumerator OnClickWebsiteInternal()
    {
      string website = "https://www.vendor.example";
      if(PartnershipManager.ContainsElements("mainWebsite"))
      {
        website = PartnershipManager.GetTextData("mainWebsite");
      }
      Network.URLData data = new Network.URLData(website);
      // The check runs in the background; WaitForValidation yields until its result is available
      // in isReachable.
      Network.CheckForInternetConnectionTaskAsync(data);
      yield return data.WaitForValidation();
      if(data.isReachable)
      {
        UIWebBrowserInstance.instance.Open("Example Company", website);
      }
      else
      {
        website = "https://www.vendor.example";
        data = new Network.URLData(website);
        Network.CheckForInternetConnectionTaskAsync(data);
        yield return data.WaitForValidation();
        if (data.isReachable)
        {
          UIWebBrowserInstance.instance.Open("Example Company", website);
        }
      }
    }

    /// <summary>
    /// Shows the internet button with an "offline mode" label in yellow or a "network problems"
    /// label in red when disconnected, and hides it when connected.
    /// </summary>
    private void CheckInternetConnection()
    {
      if (LauncherStatic.globalInternetState == true)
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
      // The retry progress bar and the documentation button are mirror images: the bar shows only
      // offline, the documentation button only online.
      _refreshAutoProgress.transform.parent.gameObject.SetActive(LauncherStatic.globalInternetState == false);
      _documentationsButton.gameObject.SetActive(LauncherStatic.globalInternetState);
      // After initialization every check also toggles the inline information panel through
      // OnClickInternet.
      if (asyncInitDone)
      {
        OnClickInternet();
      }
      this.GetComponent<IUIManualLayout>().Rebuild();
    }

    #region OnClick Events
    /// <summary>  Refresh elements  </summary>
    public void Refresh()
    {
      // A refresh first re-checks the connection when offline, then notifies listeners; an
      // exception from a listener is logged, not thrown.
      if (locked == false)
      {
        if (LauncherStatic.globalInternetState == false)
        {
          CheckInternetConnection();
        }
        try
        {
          OnClickRefresh?.Invoke();
        }
        catch (Exception e)
        {
          Debug.LogException(e);
        }
      }
    }
    /// <summary>
    /// With delayed set the change is only recorded and DoUpdate applies it later; otherwise every
    /// header control, including the shared login button, is enabled or disabled at once and the
    /// refresh icon is tinted white or disabled.
    /// </summary>
    public void SetButtonsState(bool state, bool delayed = false)
    {
      if(!delayed)
      {
        _setButtonState_Delayed = 0;
        _allApplicationsButton.interactable = state;
        _myApplicationsButton.interactable = state;
        _systemContextMenu.active = state;
        _settingsButton.interactable = state;
        _systemButton.interactable = state;
        _refreshButton.interactable = state;
        UserOdooLogin.instance.odooLoginUserButton.interactable = state;
        _refreshButton.image.color = state ? Color.white : _refreshButton.colors.disabledColor;
      }
      else
      {
        _setButtonState_Delayed = state ? 1 : -1;
      }
    }
    /// <summary>
    /// Toggles the information panel: it opens at its anchor only when it is closed and the
    /// connection is down, and any other call hides it.
    /// </summary>
    private void OnClickInternet()
    {
      if (_internetInformation.enabled == false && LauncherStatic.globalInternetState == false)
      {
        _internetInformation.ShowElement();
        _internetInformation.transform.position = _internetInformationAnchor.position;
      }
      else
      {
        _internetInformation.HideElement();
      }
    }

    /// <summary>
    /// Empty input hides every slot; otherwise tags are ranked by fuzzy match against the input and
    /// the best ones fill the slots in order.
    /// </summary>
    private void OnChangeSearchText(string input)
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
        // ExtractSorted from FuzzySharp returns matches ordered best first, so the first five
        // results are the strongest.
        var results = FuzzySharp.Process.ExtractSorted(input, LauncherTagsManager.instance.tags.Select(x => x.tag).ToList());
        if (results.Count() > 0)
        {
          int countResult = 0;
          foreach (var result in results)
          {
            // Slots fill in order until the pool runs out; with eight matches only the first five
            // are shown.
            if (countResult < _searchResults.Count)
            {
              _searchResults[countResult].gameObject.SetActive(true);
              _searchResults[countResult].text = result.Value;
              countResult++;
            }
          }
          // With fewer matches than slots, e.g. three, slots 3 and 4 are hidden so stale
          // suggestions do not remain.
          if (countResult < _searchResults.Count)
          {
            for (int j = countResult; j < _searchResults.Count; j++)
            {
              _searchResults[j].gameObject.SetActive(false);
            }
          }
        }
      }
      // Moves the results under the input's grandparent and makes them the last sibling so they
      // draw above the rest of the header.
      _searchResultsParent.SetParent(this._searchInput.transform.parent.parent);
      _searchResultsParent.SetAsLastSibling();
      UIStretchToParent.PropagateToChildren(_searchResultsParent);
    }

    /// <summary>
    /// The slot index is bound when the slot is created in AsyncInit.
    /// </summary>
    private void OnClickTagSuggestion(int tagIndex)
    {
      StartCoroutine(ShowSecondaryTag(tagIndex));
    }

    /// <summary>  Use to change system settings  </summary>
    public void OnClickChangeSystem(Target target)
    {
      if (locked == false)
      {
        try
        {
          // Header text and image change only when a listener accepts the target by returning
          // true; the menu is closed and loses focus either way.
          if (OnChangeTarget.Invoke(target) == true)
          {
            // Uses the first configured button with that target; if none is found the header keeps
            // its current text and image.
            SystemButton button = (from i in _systemButtons where i.target == target select i).FirstOrDefault();
            if (button != null)
            {
              _systemText.text = button.text;
              _systemImage.sprite = button.sprite;
            }
          }
          _systemContextMenu.Hide();
          UIContextMenu.focusedMenu = null;
        }
        catch (Exception e)
        {
          Debug.LogException(e);
        }
      }
    }
    /// <summary>
    /// Shows the first button for the target whose sprite differs from the current one and stops
    /// there; if all match, nothing changes.
    /// </summary>
    public void SwitchToPico(Target target)
    {
      var searchButtons = from i in _systemButtons where i.target == target select i;
      SystemButton[] buttons = searchButtons.ToArray();
      if (buttons != null)
      {
        for (int i = 0; i < buttons.Length; i++)
        {
          if (_systemImage.sprite != buttons[i].sprite)
          {
            _systemText.text = buttons[i].text;
            _systemImage.sprite = buttons[i].sprite;
            return;
          }
        }
      }
    }
    /// <summary>
    /// Same flow as the Target overload, but takes the text and sprite from the clicked button
    /// directly instead of searching.
    /// </summary>
    internal void OnClickChangeSystem(SystemButton systemButton)
    {
      if (locked == false)
      {
        try
        {
          if (OnChangeTarget.Invoke(systemButton.target) == true)
          {
            _systemText.text = systemButton.text;
            _systemImage.sprite = systemButton.sprite;
          }
          _systemContextMenu.Hide();
          UIContextMenu.focusedMenu = null;
        }
        catch (Exception e)
        {
          Debug.LogException(e);
        }
      }
    }


    /// <summary>  Tenter de sortir du launcher  </summary>
    public void OnClickExit()
    {
      // Quitting happens only through the popup's confirm callback.
      ExitPopup.Show(
        new EmptyEvent(() => 
        {
          Debug.Log("Starting to quit");
          NotifyManager.instance.Quit();
        })
      );
    }

    /// <summary>  Ouvrir la documentation  </summary>
    public void OnClickDocumentation()
    {
      UIContextMenu.focusedMenu = null;
      UIWebBrowserInstance.instance.Open("Documentations en ligne", "https://docs.vendor.example");
    }

    /// <summary>  Ouvrir la FAQ  </summary>
    public void OnClickFAQ()
    {
      UIContextMenu.focusedMenu = null;
      FAQPrompt.instance.OpenFAQ();
    }

    /// <summary>  Ouvrir le site web  </summary>
    public void OnClickWebsite()
    {
      // Does nothing while offline; otherwise the reachability check runs as a coroutine.
      if (LauncherStatic.globalInternetState == true)
      {
        StartCoroutine(OnClickWebsiteInternal());
      }
    }

    /// <summary>  Use to change what the launcher show /all /favorites  </summary>
    public void OnClickApplicationStateButton(int id)
    {
      if (locked == false)
      {
        // The integer comes from the button setup and is cast directly; values other than All and
        // MyFavorites leave the labels as they are but are still passed to listeners.
        ApplicationState applicationState = (ApplicationState)id;
        switch (applicationState)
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
          default:
            break;
        }
        try
        {
          OnChangeApplicationsState?.Invoke(applicationState);
        }
        catch (Exception e)
        {
          Debug.LogException(e);
        }
      }
    }

    /// <summary>
    /// Starts the first executable in the ZALRAZO folder under the application path whose file path
    /// contains "rustdesk"; if none matches, nothing is started.
    /// </summary>
    public void OnClickRemoteAccess()
    {
      string rustDeskPath = string.Empty;
      // Directory.GetFiles throws if the folder does not exist, and that exception is not caught
      // here.
      foreach (string i in Directory.GetFiles(Path.Combine(XREnvironment.appExePath, "ZALRAZO/"), "*.exe"))
      {
        if (i.Contains("rustdesk"))
        {
          rustDeskPath = i;
          break;
        }
      }
      if (string.IsNullOrEmpty(rustDeskPath) == false)
      {
        System.Diagnostics.Process.Start(rustDeskPath);
      }
    }
    #endregion

  }
}
