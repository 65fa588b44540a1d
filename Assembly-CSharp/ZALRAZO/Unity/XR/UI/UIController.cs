/*
 * Drives a settings panel that shows controller battery widgets and lets the user assign each
 * controller's address to the left or right hand of the user's wand navigation. Update searches
 * for the two battery children by name every frame until each is found, then wires its toggle and
 * connection callbacks once. OnLoadSettings takes only a CAVE user, stores it as the source of
 * navigation, and activates the panel. Toggle callbacks ignore changes while the inherited loading
 * flag is set, so toggles switched by code do not rewrite addresses.
 */
using ZALRAZO.Core;
using ZALRAZO.Core.Unity.Utils;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Unity.UI;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ZALRAZO.Unity.XR.UI
{
  public class UIController : UISettings
  {
    /// <summary>
    /// Child path passed to transform.Find; it must match the battery's GameObject for it to be
    /// found.
    /// </summary>
    [SerializeField]
    private string _battery1Name = "Bat1";
    [SerializeField]
    private string _battery2Name = "Bat2";
    private UIBattery _battery1;
    private UIBattery _battery2;
    [SerializeField]
    private Button _swapControllers;
    private bool _polling;
    private InteractiveCanvas _interactiveCanvas;
    private IUser _user;
    private float _lastSwapTime;

    /// <summary>
    /// Null when there is no user, no active navigation, or the active navigation is not a
    /// WandNavigation.
    /// </summary>
    public WandNavigation navigation => this._user == null || this._user.activeNavigation == null || !(this._user.activeNavigation is WandNavigation) ? null : this._user.activeNavigation as WandNavigation;

    public override IEnumerator AsyncInit()
    {
      yield return null;
      this._swapControllers.onClick.AddListener((UnityAction) (() => this.SwapControllers()));
      // Its transform is restretched after a battery's none toggle changes.
      this._interactiveCanvas = this.GetComponentInParent<InteractiveCanvas>();
      this.asyncInitDone = true;
    }

    private UIBattery FindBattery(string name)
    {
      UIBattery uiBattery = null;
      // A missing child, or one without UIBattery, yields null, and Update keeps retrying.
      Transform transform = this.transform.Find(name);
      if ((bool) (UnityEngine.Object) transform)
        uiBattery = transform.GetComponent<UIBattery>();
      return uiBattery;
    }

    private void AssignBatteryCallbacks(UIBattery uiBattery)
    {
      // Choosing none clears whichever hand currently holds this battery's address.
      uiBattery.assignNone.onValueChanged.AddListener((UnityAction<bool>) (value =>
      {
        if (value && !this.loading && this.navigation != null && uiBattery.controllerAddress != null)
        {
          if (this.navigation.controllerRightAddress == uiBattery.controllerAddress.text)
            this.navigation.controllerRightAddress = WandNavigation.UNASSIGNED_ADDRESS;
          if (this.navigation.controllerLeftAddress == uiBattery.controllerAddress.text)
            this.navigation.controllerLeftAddress = WandNavigation.UNASSIGNED_ADDRESS;
        }
        // The restretch runs on every change of the none toggle, whether it turns on or off.
        UIStretchToParent.PropagateToChildren(this._interactiveCanvas.transform);
      }));
      // Choosing left swaps hands when needed. If left is "A" and right is "B", choosing left on
      // battery "B" makes right "A" and left "B".
      uiBattery.assignLeft.onValueChanged.AddListener((UnityAction<bool>) (value =>
      {
        if (value && !this.loading && this.navigation != null)
        {
          if (this.navigation.controllerRightAddress == uiBattery.controllerAddress.text)
            this.navigation.controllerRightAddress = this.navigation.controllerLeftAddress;
          // Unlike the none toggle, left and right do not check the address label for null.
          this.navigation.controllerLeftAddress = uiBattery.controllerAddress.text;
        }
      }));
      // Mirror of the left toggle: a hand that already held this address receives the other hand's
      // old address.
      uiBattery.assignRight.onValueChanged.AddListener((UnityAction<bool>) (value =>
      {
        if (value && !this.loading && this.navigation != null)
        {
          if (this.navigation.controllerLeftAddress == uiBattery.controllerAddress.text)
            this.navigation.controllerLeftAddress = this.navigation.controllerRightAddress;
          this.navigation.controllerRightAddress = uiBattery.controllerAddress.text;
        }
      }));
      // Any connection change refreshes that battery's assignment view.
      uiBattery.OnConnected += (BoolEvent) (connected => this.OnShowBatteryMenu(uiBattery));
      // The widget is shown only once its callbacks are wired.
      uiBattery.gameObject.SetActive(true);
    }

    private void Update()
    {
      // A battery field stays set once found, so its callbacks are added only once.
      if (this._battery1 == null)
      {
        this._battery1 = this.FindBattery(this._battery1Name);
        if (this._battery1 != null)
          this.AssignBatteryCallbacks(this._battery1);
      }
      if (this._battery2 == null)
      {
        this._battery2 = this.FindBattery(this._battery2Name);
        if (this._battery2 != null)
          this.AssignBatteryCallbacks(this._battery2);
      }
    }

    private void UpdateBatteryState(Cave.DsDetail pad, UIBattery battery)
    {
      // A missing pad leaves the widget unchanged.
      if (pad == null)
        return;
      battery.connected = pad.state == Cave.DsState.Connected;
      switch (pad.charge)
      {
        case Cave.DsBattery.None:
          battery.charging = false;
          battery.state = UIBattery.State.NoBattery;
          break;
        case Cave.DsBattery.Dying:
          battery.charging = false;
          battery.state = UIBattery.State.EmptyBattery;
          // Dying sets the dying flag, and no other case here clears it.
          battery.dying = true;
          break;
        case Cave.DsBattery.Low:
          battery.charging = false;
          battery.state = UIBattery.State.LowBattery;
          break;
        case Cave.DsBattery.Medium:
          battery.charging = false;
          battery.state = UIBattery.State.HalfBattery;
          break;
        case Cave.DsBattery.High:
          battery.charging = false;
          battery.state = UIBattery.State.ChargedBattery;
          break;
        case Cave.DsBattery.Full:
          battery.charging = false;
          battery.state = UIBattery.State.FullBattery;
          break;
        case Cave.DsBattery.FullyCharged:
          battery.charging = false;
          battery.state = UIBattery.State.FullBattery;
          break;
        // While fully charging only the charging flag changes, and the last charge state stays
        // displayed.
        case Cave.DsBattery.FullyCharging:
          battery.charging = true;
          break;
      }
    }

    public void SwapControllers()
    {
      if (NotifyManager.instance.activeUser.userType != UserType.CAVE)
        return;
      IUser activeUser = NotifyManager.instance.activeUser;
    }

    public void OnShowBatteryMenu(UIBattery uiBattery)
    {
      Debug.LogFormat("OnShowBatteryMenu {0}", uiBattery);
      Cave.DsPadId padId = Cave.DsPadId.None;
      // Only the two tracked batteries map to a pad; any other widget is ignored.
      if (uiBattery == this._battery1)
        padId = Cave.DsPadId.Id1;
      else if (uiBattery == this._battery2)
        padId = Cave.DsPadId.Id2;
      if (padId == Cave.DsPadId.None)
        return;
      IUser activeUser = NotifyManager.instance.activeUser;
      Cave.DsDetail dsDetail = null;
      if (dsDetail == null || !(bool) (UnityEngine.Object) uiBattery.controllerAddress)
        return;
      this.loading = true;
      uiBattery.assignGroup.SetAllTogglesOff();
      uiBattery.controllerAddress.text = dsDetail.local;
      bool isConnected = dsDetail.state == Cave.DsState.Connected;
      uiBattery.assignNone.interactable = isConnected;
      uiBattery.assignLeft.interactable = isConnected;
      uiBattery.assignRight.interactable = isConnected;
      if (isConnected && this._user != null)
      {
        if (dsDetail.local == this.navigation.controllerRightAddress)
          uiBattery.assignRight.isOn = true;
        else if (dsDetail.local == this.navigation.controllerLeftAddress)
          uiBattery.assignLeft.isOn = true;
        else
          uiBattery.assignNone.isOn = true;
      }
      this.loading = false;
    }

    public bool OnLoadSettings(object sender)
    {
      bool loaded = false;
      // Other senders, or users of another type, leave the panel untouched and return false.
      if (sender is IUser user && user.userType == UserType.CAVE)
      {
        loaded = true;
        // Loading is raised around activation so toggle callbacks fired meanwhile skip address
        // changes.
        this.loading = true;
        this._user = user;
        this.gameObject.SetActive(true);
        this.loading = false;
      }
      return loaded;
    }

    public override void OnClickReset()
    {
    }
  }
}
