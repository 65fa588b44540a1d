/*
 * Binds the cave settings panel to a CaveUser: stereo and eye separation on its multiFacer,
 * per-view inversion, tracking offsets of the head and both hands, navigation type display and
 * ground origin. AsyncInit waits one frame, then registers listeners that write each control's
 * value into the user. OnLoadSettings later takes a CaveUser, stores it in _user and copies the
 * user's current values into the controls. The shared loading flag is raised during that copy, so
 * listeners that fire while the controls are being set do not write the values straight back.
 * Start and OnMessage hide the panel and drop it from UISettings.instances when the active user is
 * not a CaveUser.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZALRAZO.Core;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Extensions;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.UI;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Unity.XR.Cave.UI {
  public class UICave : UISettings {
    [Header ( "Rendering" )] public Toggle stereoCheckbox;
    public Slider eyeSeparationSlider;
    public UIValue height;
    /// <summary>
    /// Each toggle is matched to a multiFacer view through the id of an IStringID component on it;
    /// a toggle without one, or whose id finds no view, does nothing.
    /// </summary>
    public List<Toggle> invertCheckbox = new List<Toggle> ();

    [Header ( "Tracking" )] public Slider eyeToNeckHorizontalSlider;
    public Slider eyeToNeckVerticalSlider;
    public Slider rightWandXSlider;
    public Slider rightWandYSlider;
    public Slider rightWandZSlider;
    public Slider leftWandXSlider;
    public Slider leftWandYSlider;
    public Slider leftWandZSlider;

    [Header ( "Navigation" )]
    [SerializeField, Required]
    private Transform _navigationTypeTransform;
    private ITextMeshProDropdown_Wrapper _navigationType;
    public Toggle classicNavigationToggle;
    public Toggle teleportationNavigationToggle;
    public Toggle flyingNavigationToggle;

    [Header ( "Forward" )]
    [SerializeField, Required]
    private Transform _forwardTypeTransform;
    private ITextMeshProDropdown_Wrapper _forwardType;

    [Header ( "Rotation" )] public Toggle systemCenterToggle;
    public Toggle trackedHeadToggle;

    /// <summary>
    /// Set only by OnLoadSettings; until then it is null, and every listener that checks it does
    /// nothing.
    /// </summary>
    private CaveUser _user;

    [SerializeField, Required]
    private GameObject _translationContent;

    private UIContextMenu _contextMenu;

    /// <summary>
    /// Returns the user's active navigation only when it is a WandNavigation; with no user, no
    /// active navigation or another navigation kind it is null, and OnLoadSettings then skips the
    /// whole navigation section.
    /// </summary>
    public WandNavigation navigation {
      get {
        if (_user != null && _user.activeNavigation != null &&
            _user.activeNavigation is WandNavigation)
          return _user.activeNavigation as WandNavigation;
        else
          return null;
      }
    }

    public override System.Collections.IEnumerator AsyncInit () {
      // Yields one frame before looking up components and registering listeners.
      yield return null;

      _contextMenu = GetComponentInParent<UIContextMenu> ();

      _navigationType = _navigationTypeTransform.GetComponent<
          ITextMeshProDropdown_Wrapper> ();
      _navigationType.onValueChanged.AddListener (value => {
      });

      // The null check lets whichever of this method and OnLoadSettings runs first fill the
      // forward dropdown, so its options are added only once.
      if (_forwardType == null) {
        _forwardType = _forwardTypeTransform.GetComponentInChildren<
            ITextMeshProDropdown_Wrapper> ();
        _forwardType.ClearOptions ();
        _forwardType.AddOptions (NavigationBase.navigationTypeLabels.Values
                                     .ToList ());
      }

      foreach (var invert in invertCheckbox) {
        // Each foreach iteration has its own invert variable, so each listener reads the id of its
        // own toggle; it writes the inversion straight into the view without checking loading.
        invert.onValueChanged.AddListener (value => {
          if (invert.TryGetComponent<IStringID> (out var id)) {
            var view = _user.multiFacer.GetView (id.id);
            if (view != null) view.invert = value;
          }
        });
      }

      eyeSeparationSlider.onValueChanged.AddListener (value => {
        if (!loading && _user != null) _user.multiFacer.eyeSeparation = value;
      });

      stereoCheckbox.onValueChanged.AddListener (value => {
        if (!loading && _user != null)
          _user.multiFacer.stereo = value;
        else
          Debug.Log ("Unable to change stereo mode");
      });

      // Horizontal eye-to-neck distance is the Z of the head tracking offset's local position, the
      // same axis OnLoadSettings reads into this slider; the vertical slider uses Y. If the head
      // has no ITracking component, the change is dropped.
      eyeToNeckHorizontalSlider.onValueChanged.AddListener (value => {
        if (!loading && _user != null) {
          if (_user.head.TryGetComponent<ITracking> (out var tracking))
            tracking.offset.transform.localPosition =
                tracking.offset.transform.localPosition.Z (value);
        }
      });

      eyeToNeckVerticalSlider.onValueChanged.AddListener (value => {
        if (!loading && _user != null) {
          if (_user.head.TryGetComponent<ITracking> (out var tracking))
            tracking.offset.transform.localPosition =
                tracking.offset.transform.localPosition.Y (value);
        }
      });

      // The wand sliders map X, Y and Z one to one onto the right or left hand tracking offset,
      // each guarded by loading, a loaded user and an ITracking component on that hand.
      rightWandXSlider.onValueChanged.AddListener (value => {
        if (!loading && _user != null)
          if (_user.rightHand.TryGetComponent<ITracking> (out var tracking))
            tracking.offset.transform.localPosition =
                tracking.offset.transform.localPosition.X (value);
      });

      rightWandYSlider.onValueChanged.AddListener (value => {
        if (!loading && _user != null)
          if (_user.rightHand.TryGetComponent<ITracking> (out var tracking))
            tracking.offset.transform.localPosition =
                tracking.offset.transform.localPosition.Y (value);
      });

      rightWandZSlider.onValueChanged.AddListener (value => {
        if (!loading && _user != null)
          if (_user.rightHand.TryGetComponent<ITracking> (out var tracking))
            tracking.offset.transform.localPosition =
                tracking.offset.transform.localPosition.Z (value);
      });

      leftWandXSlider.onValueChanged.AddListener (value => {
        if (!loading && _user != null)
          if (_user.leftHand.TryGetComponent<ITracking> (out var tracking))
            tracking.offset.transform.localPosition =
                tracking.offset.transform.localPosition.X (value);
      });

      leftWandYSlider.onValueChanged.AddListener (value => {
        if (!loading && _user != null)
          if (_user.leftHand.TryGetComponent<ITracking> (out var tracking))
            tracking.offset.transform.localPosition =
                tracking.offset.transform.localPosition.Y (value);
      });

      leftWandZSlider.onValueChanged.AddListener (value => {
        if (!loading && _user != null)
          if (_user.leftHand.TryGetComponent<ITracking> (out var tracking))
            tracking.offset.transform.localPosition =
                tracking.offset.transform.localPosition.Z (value);
      });

      // Both ground-origin listeners act only when their toggle turns on, so a toggle turning off
      // writes nothing; for example turning trackedHeadToggle on sets TRACKED_HEAD, and
      // systemCenterToggle going off leaves that value alone.
      systemCenterToggle.onValueChanged.AddListener (value => {
        if (!loading && _user != null && value) {
          _user.trackingSettings.groundOrigin = GroundOrigin.SYSTEM_CENTER;
        }
      });
      trackedHeadToggle.onValueChanged.AddListener (value => {
        if (!loading && _user != null && value) {
          _user.trackingSettings.groundOrigin = GroundOrigin.TRACKED_HEAD;
        }
      });

      // Set only after every listener above is registered.
      asyncInitDone = true;
    }

    /// <summary>
    /// With a NotifyManager but no active user yet, the panel subscribes to OnMessage and waits;
    /// with an active user that is not a CaveUser it is removed from UISettings.instances and
    /// deactivated. Without a NotifyManager nothing happens.
    /// </summary>
    private void Start () {
      if (NotifyManager.isInstantiated) {
        if (!NotifyManager.isActiveUserAssigned) {
          NotifyManager.instance.OnMessage += OnMessage;
          return;
        }

        if (!(NotifyManager.instance.activeUser is CaveUser) &&
            NotifyManager.isActiveUserAssigned) {
          UISettings.instances?.Remove (this);
          gameObject.SetActive (false);
        }
      }
    }

    /// <summary>
    /// Reacts only to ACTIVE_USER_CHANGE sent by the NotifyManager, hiding the panel the same way
    /// Start does when the new user is not a CaveUser; a CaveUser leaves the panel as it is.
    /// </summary>
    private void OnMessage (
        MonoBehaviour sender, string message,
        params object[] parameters
    ) {
      if (message == Message.ACTIVE_USER_CHANGE) {
        if (sender is NotifyManager) {
          if (!(NotifyManager.instance.activeUser is CaveUser)
              && NotifyManager.isActiveUserAssigned) {
            UISettings.instances?.Remove (this);
            gameObject.SetActive (false);
          }
        }
      }
    }

    /// <summary>
    /// Returns false and changes nothing unless sender is a CaveUser. Otherwise it keeps the user,
    /// activates the panel and copies every setting into the controls while loading is true, so the
    /// listeners registered in AsyncInit skip writing back.
    /// </summary>
    public bool OnLoadSettings (object sender) {
      bool loadAble = false;
      if (sender is CaveUser) {
        loadAble = true;
        loading = true;
        _user = sender as CaveUser;

        gameObject.SetActive (true);

        // The height text follows later height changes of the user, beside the one-off refresh
        // further down.
        _user.playerSettings.OnHeightChange += () => {
          height.ValueToText (_user.playerSettings.height);
        };

        // Setting isOn raises onValueChanged when the value differs; with loading true the stereo
        // listener takes its else branch and only logs.
        stereoCheckbox.isOn = _user.multiFacer.stereo;

        eyeSeparationSlider.SetValue (_user.multiFacer.eyeSeparation, true);

        foreach (var invert in invertCheckbox) {
          if (invert.TryGetComponent<IStringID> (out var id)) {
            var view = _user.multiFacer.GetView (id.id);
            if (view != null) invert.isOn = view.invert;
          }
        }

        // Sliders for a part with no ITracking component are hidden instead of filled.
        if (_user.head.TryGetComponent<ITracking> (out var headTracking)) {
          eyeToNeckHorizontalSlider.SetValue (
              headTracking.offset.transform.localPosition.z, true);

          eyeToNeckVerticalSlider.SetValue (
              headTracking.offset.transform.localPosition.y, true);
        } else {
          eyeToNeckHorizontalSlider.gameObject.SetActive (false);
          eyeToNeckVerticalSlider.gameObject.SetActive (false);
        }

        height.ValueToText (_user.playerSettings.height);

        if (_user.rightHand.TryGetComponent<ITracking> (out var rightTracking)) {
          rightWandXSlider.SetValue (
              rightTracking.offset.transform.localPosition.x, true);

          rightWandYSlider.SetValue (
              rightTracking.offset.transform.localPosition.y, true);

          rightWandZSlider.SetValue (
              rightTracking.offset.transform.localPosition.z, true);
        } else {
          rightWandXSlider.gameObject.SetActive (false);
          rightWandYSlider.gameObject.SetActive (false);
          rightWandZSlider.gameObject.SetActive (false);
        }

        if (_user.leftHand.TryGetComponent<ITracking> (out var leftTracking)) {
          leftWandXSlider.SetValue (
              leftTracking.offset.transform.localPosition.x, true);

          leftWandYSlider.SetValue (
              leftTracking.offset.transform.localPosition.y, true);

          leftWandZSlider.SetValue (
              leftTracking.offset.transform.localPosition.z, true);
        } else {
          leftWandXSlider.gameObject.SetActive (false);
          leftWandYSlider.gameObject.SetActive (false);
          leftWandZSlider.gameObject.SetActive (false);
        }

        // Runs only for a WandNavigation: the three toggles are set so that only the one matching
        // the navigation type is on, and an unknown type leaves them untouched.
        if (navigation) {
          if (_forwardType == null) {
            _forwardType = _forwardTypeTransform
                               .GetComponentInChildren<ITextMeshProDropdown_Wrapper> ();
            _forwardType.ClearOptions ();
            _forwardType.AddOptions (NavigationBase.navigationTypeLabels.Values
                                         .ToList ());
          }

          switch (navigation.navigationType) {
            case Navigation.Type.CLASSIC:
              classicNavigationToggle.isOn = true;
              teleportationNavigationToggle.isOn = false;
              flyingNavigationToggle.isOn = false;
              break;
            case Navigation.Type.TELEPORTATION:
              teleportationNavigationToggle.isOn = true;
              classicNavigationToggle.isOn = false;
              flyingNavigationToggle.isOn = false;
              break;
            case Navigation.Type.FLYING:
              flyingNavigationToggle.isOn = true;
              classicNavigationToggle.isOn = false;
              teleportationNavigationToggle.isOn = false;
              break;
            default:
              break;
          }

          // Translation settings show only for classic or flying navigation; for TELEPORTATION
          // both toggles are off and the content is hidden.
          _translationContent.SetActive (
              classicNavigationToggle.isOn || flyingNavigationToggle.isOn);
        }

        // The ground-origin toggles are set as a pair while loading is still true, so their
        // listeners do not reassign groundOrigin.
        switch (_user.trackingSettings.groundOrigin) {
          case GroundOrigin.SYSTEM_CENTER:
            systemCenterToggle.isOn = true;
            trackedHeadToggle.isOn = false;
            break;
          case GroundOrigin.TRACKED_HEAD:
            systemCenterToggle.isOn = false;
            trackedHeadToggle.isOn = true;
            break;
          default:
            break;
        }

        loading = false;
      }

      return loadAble;
    }

    /// <summary>
    /// Calls into the user only when IsDestroyed reports it is not destroyed.
    /// </summary>
    public void CalibratingHeight () {
      if (!_user.IsDestroyed ()) _user.CalibratingHeight ();
    }

    /// <summary>
    /// Loading is false here, so changing stereo, eye separation and the ground-origin toggles
    /// fires their AsyncInit listeners and, with a loaded user, writes the defaults into its
    /// multiFacer and tracking settings. The navigation toggles have no listeners in this class, so
    /// resetting them changes only the UI and the translation content.
    /// </summary>
    public override void OnClickReset () {
      stereoCheckbox.isOn = true;
      eyeSeparationSlider.value = IMultiFacer.DEFAULT_EYE_SEP;

      teleportationNavigationToggle.isOn = true;
      classicNavigationToggle.isOn = false;
      flyingNavigationToggle.isOn = false;

      _translationContent.SetActive (
          classicNavigationToggle.isOn || flyingNavigationToggle.isOn);

      if (_user != null)
        _user.trackingSettings.groundOrigin = GroundOrigin.SYSTEM_CENTER;
      systemCenterToggle.isOn = true;
      trackedHeadToggle.isOn = false;

      // Assumes _forwardType was filled by AsyncInit or OnLoadSettings; 0 selects its first
      // option.
      _forwardType.value = 0;

      flyingNavigationToggle.isOn = false;
    }
  }
}
