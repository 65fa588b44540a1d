/*
 * Admin panel for the cave layout of the active CaveUser's multiFacer. Each create button saves
 * one MultiFacerType through SaveMultiFacerType and then shows or hides the cap angle and height
 * controls according to GetCapActive. A pointer click on either cap slider saves the cap values,
 * either into stored Custom settings or by rebuilding a cap layout. The panel keeps no user of its
 * own and reads the active user from NotifyManager on each call; Start and OnMessage hide it when
 * that user is not a CaveUser.
 */
using System.Collections;
using ZALRAZO.Core;
using ZALRAZO.Core.Unity.Extensions;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ZALRAZO.Unity.XR.Cave.UI {
  public class UICaveAdmin : UISettings {
    /// <summary>
    /// Cap angle and height feed the cap layouts; their values are saved on a pointer click through
    /// SaveCapChanges, not on every value change.
    /// </summary>
    [Header ( "Tracking" )] public Slider capAngle;
    public Slider capHeight;
    public Button createBasic;
    public Button createCollaborative;
    public Button createCollaborativeType0;
    public Button createCapCollaborative;
    public Button createCapCollaborativeType0;
    public Button createCustom;

    /// <summary>
    /// Containers of the cap sliders, shown only while the active layout has a cap.
    /// </summary>
    [SerializeField, Required]
    private GameObject _capInclinaison, _capLength;

    public override System.Collections.IEnumerator AsyncInit () {
      yield return null;

      // Visibility is set once here and again after every create button, because each button can
      // switch between cap and non-cap layouts.
      UpdateCapSliderVisibility ();

      createBasic.onClick.AddListener (() => {
        CreateBasic ();
        UpdateCapSliderVisibility ();
      });

      createCollaborative.onClick.AddListener (() => {
        CreateCollaborative ();
        UpdateCapSliderVisibility ();
      });

      createCollaborativeType0.onClick.AddListener (() => {
        CreateCollaborativeType0 ();
        UpdateCapSliderVisibility ();
      });

      createCapCollaborative.onClick.AddListener (() => {
        CreateCapCollaborative ();
        UpdateCapSliderVisibility ();
      });

      createCapCollaborativeType0.onClick.AddListener (() => {
        CreateCapCollaborativeType0 ();
        UpdateCapSliderVisibility ();
      });

      createCustom.onClick.AddListener (() => {
        CreateCustom ();
        UpdateCapSliderVisibility ();
      });

      // One PointerClick entry is shared by both sliders' EventTriggers, so a click on either
      // slider runs SaveCapChanges with the current values of both.
      var entry = new EventTrigger.Entry {
        eventID = EventTriggerType.PointerClick
      };

      entry.callback.AddListener ((eventData) => {
        SaveCapChanges ();
      });

      // GetComponentOrAdd supplies an EventTrigger when the slider has none; the check skips the
      // slider if nothing is returned.
      var capAngleEvent =
          capAngle.gameObject.GetComponentOrAdd<EventTrigger> ();
      if (capAngleEvent) {
        capAngleEvent.triggers.Add (entry);
      }

      var capHeightEvent =
          capHeight.gameObject.GetComponentOrAdd<EventTrigger> ();
      if (capHeightEvent) {
        capHeightEvent.triggers.Add (entry);
      }

      asyncInitDone = true;
    }

    /// <summary>
    /// Same start-up handling as UICave: subscribe while no user is assigned, hide when the
    /// assigned user is not a CaveUser.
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
    /// Unlike Start, this does not check isActiveUserAssigned, so any ACTIVE_USER_CHANGE that
    /// leaves no CaveUser active hides the panel.
    /// </summary>
    private void OnMessage (
        MonoBehaviour sender,
        string message,
        params object[] parameters
    ) {
      if (message == Message.ACTIVE_USER_CHANGE) {
        if (sender is NotifyManager &&
            !(NotifyManager.instance.activeUser is CaveUser)) {
          UISettings.instances.Remove (this);
          gameObject.SetActive (false);
        }
      }
    }

    /// <summary>
    /// A collaborativePosition of 0 maps to the plain cap layout. Any other value maps to the
    /// even-first cap variant. A custom layout keeps its type and saves its loaded settings with
    /// the slider values.
    /// </summary>
    void SaveCapChanges () {
      if ((NotifyManager.instance.activeUser as CaveUser) is {} user) {
        // When LoadType returns false or the stored type is not Custom, the cap layout is rebuilt
        // from the current sliders instead of editing saved settings.
        if (MultiFacer.LoadType (out var type, out var settings) && type == MultiFacerType.Custom) {
          settings.capAngle = capAngle.value;
          settings.capHeight = capHeight.value;
          MultiFacer.SaveType (MultiFacerType.Custom, settings);
        } else if (user.multiFacer.activeSettings.collaborativePosition == 0) {
          CreateCapCollaborative ();
        } else {
          CreateCapCollaborativeType0 ();
        }
      }
    }

    /// <summary>
    /// With no CaveUser active, capActive stays false and both cap containers are hidden.
    /// </summary>
    void UpdateCapSliderVisibility () {
      bool capActive = false;

      if ((NotifyManager.instance.activeUser as CaveUser) is {} user) {
        capActive = user.multiFacer.GetCapActive ();
      }

      _capInclinaison.SetActive (capActive);
      _capLength.SetActive (capActive);
    }

    /// <summary>
    /// Checks only that sender is a CaveUser; the slider values come from NotifyManager's active
    /// user, with loading raised around them.
    /// </summary>
    public bool OnLoadSettings (object sender) {
      bool loadAble = false;
      if (sender is CaveUser) {
        loadAble = true;
        loading = true;
        gameObject.SetActive (true);

        if ((NotifyManager.instance.activeUser as CaveUser) is {} user) {
          capAngle.SetValue (user.multiFacer.activeSettings.capAngle, true);
          capHeight.SetValue (user.multiFacer.activeSettings.capHeight, true);
        }

        loading = false;
      }

      return loadAble;
    }

    /// <summary>
    /// Each Create method does nothing unless the active user is a CaveUser; only the two cap
    /// variants pass the current slider values.
    /// </summary>
    public void CreateBasic () {
      if ((NotifyManager.instance.activeUser as CaveUser) is {} user) {
        user.multiFacer.SaveMultiFacerType (MultiFacerType.Basic);
      }
    }

    public void CreateCollaborative () {
      if ((NotifyManager.instance.activeUser as CaveUser) is {} user) {
        user.multiFacer.SaveMultiFacerType (MultiFacerType.DynamicByHalfHorizontally);
      }
    }

    public void CreateCollaborativeType0 () {
      if ((NotifyManager.instance.activeUser as CaveUser) is {} user) {
        user.multiFacer.SaveMultiFacerType (MultiFacerType.DynamicByHalfHorizontallyEvenFirst);
      }
    }

    public void CreateCapCollaborative () {
      if ((NotifyManager.instance.activeUser as CaveUser) is {} user) {
        user.multiFacer.SaveMultiFacerType (MultiFacerType.DynamicByHalfHorizontallyCap, capAngle: capAngle.value, capHeight: capHeight.value);
      }
    }

    public void CreateCapCollaborativeType0 () {
      if ((NotifyManager.instance.activeUser as CaveUser) is {} user) {
        user.multiFacer.SaveMultiFacerType (MultiFacerType.DynamicByHalfHorizontallyCapEvenFirst, capAngle: capAngle.value, capHeight: capHeight.value);
      }
    }

    public void CreateCustom () {
      if ((NotifyManager.instance.activeUser as CaveUser) is {} user) {
        user.multiFacer.SaveMultiFacerType (MultiFacerType.Custom);
      }
    }

    /// <summary>
    /// Left empty, so reset changes no admin settings.
    /// </summary>
    public override void OnClickReset () {
    }
  }
}
