/*
 * Keeps the controls of a settings panel in step with a CaveUser's rendering, tracking-offset,
 * navigation and ground-origin settings. Start and OnMessage use NotifyManager's active user to
 * choose: a CaveUser makes the panel initialise, and any other assigned user makes it leave
 * instances and deactivate. Init runs once and attaches listeners that push each control change
 * into the user, its multiFacer, its Tracking offsets or its WandNavigation. OnLoadSettings binds
 * the user and copies its current values into the controls while loading is set, and most
 * listeners skip their writes during that time. OnClickReset restores defaults, partly through the
 * controls and partly by writing the user directly.
 */
using System.Collections.Generic;
using System.Linq;
using ZALRAZO.Unity.Validator;
using ZALRAZO.Unity.XR.Stereo;
using ZALRAZO.Unity.XR.Tracking;
using ZALRAZO.Unity.XR.User;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable CS0649

namespace ZALRAZO.Unity.XR.UI
{
    public class UICave : UISettings
    {
        [Header("Rendering")]
        public Toggle stereoCheckbox;
        public Slider eyeSeparationSlider;
        public UIValue height;

        [Header("Tracking")]
        public Slider eyeToNeckHorizontalSlider;
        public Slider eyeToNeckVerticalSlider;
        public Slider rightWandXSlider;
        public Slider rightWandYSlider;
        public Slider rightWandZSlider;
        public Slider leftWandXSlider;
        public Slider leftWandYSlider;
        public Slider leftWandZSlider;

        [Header("Navigation")]
        [SerializeField] [Required] private Transform _navigationTypeTransform;
        /// <summary>
        /// Mapping dropdown: index 0 selects Mapping.Wand and index 1 selects Mapping.DualShock,
        /// both in the listener and in OnLoadSettings.
        /// </summary>
        private ITextMeshProDropdown_Wrapper _navigationType;
        public Toggle classicNavigationToggle;
        public Toggle teleportationNavigationToggle;
        public Toggle flyingNavigationToggle;

        [Header("Forward")]
        [SerializeField] [Required] private Transform _forwardTypeTransform;
        private ITextMeshProDropdown_Wrapper _forwardType;

        [Header("Rotation")]
        public Toggle systemCenterToggle;
        public Toggle trackedHeadToggle;
        
        /// <summary>
        /// Null unless a user is bound and its active navigation is a WandNavigation, so a check
        /// against this property also covers a null user.
        /// </summary>
        private WandNavigation navigation
        {
            get
            {
                if (user != null && user.activeNavigation is WandNavigation)
                {
                    return user.activeNavigation as WandNavigation;
                }
                return null;
            }
        }

        /// <summary>
        /// Assigned only by OnLoadSettings, so listeners that fire before the first load see null
        /// and do nothing.
        /// </summary>
        private CaveUser user;
        [SerializeField] [Required] private GameObject _translationContent;
        private UIContextMenu _contextMenu;
        /// <summary>
        /// Init can be reached from Start, OnMessage and OnLoadSettings, and this flag stops the
        /// listeners from being attached more than once.
        /// </summary>
        private bool _initDone;
        private void Init()
        {
            _initDone = true;
            _contextMenu = GetComponentInParent<UIContextMenu>();
            _navigationType = _navigationTypeTransform.GetComponent<ITextMeshProDropdown_Wrapper>();
            // Reacts only when the chosen mapping differs from the current one, so choosing the
            // same entry again does nothing.
            _navigationType.onValueChanged.AddListener(delegate (int value)
            {
                if (user != null)
                {
                    switch (value)
                    {
                        case 0:
                            if (user.input.mapping != Mapping.Wand)
                            {
                                user.input.mapping = Mapping.Wand;
                                // The left and right joystick IDs are exchanged only when the user
                                // changes the mapping. During loading the mapping still follows
                                // the dropdown but the IDs stay put. Example: left 0, right 1
                                // becomes left 1, right 0.
                                if (!loading)
                                {
                                    (user.input.right.joystickID, user.input.left.joystickID) = (user.input.left.joystickID, user.input.right.joystickID);
                                }
                            }
                            break;
                        case 1:
                            if (user.input.mapping != Mapping.DualShock)
                            {
                                user.input.mapping = Mapping.DualShock;
                                if (!loading)
                                {
                                    // Each side whose pad reports a state other than Disconnected
                                    // is switched on: DS0 activates the left input and DS1
                                    // activates the right. Pads that are missing or disconnected
                                    // leave that side's active flag unchanged.
                                    var state0 = user.input.psmove_Wrapper.GetDetail(PSMove.DsPadId.DS0);
                                    if (state0 != null && state0.state != PSMove.DsState.Disconnected)
                                    {
                                        user.input.left.active = true;
                                    }
                                    var state1 = user.input.psmove_Wrapper.GetDetail(PSMove.DsPadId.DS1);
                                    if (state1 != null && state1.state != PSMove.DsState.Disconnected)
                                    {
                                        user.input.right.active = true;
                                    }
                                    (user.input.right.joystickID, user.input.left.joystickID) = (user.input.left.joystickID, user.input.right.joystickID);
                                }
                            }
                            break;
                    }
                }

            });
            // Options are sorted by key, so option index i is the i-th smallest key. The forward
            // listener casts the chosen index straight to Navigation.ForwardDirection, and
            // OnLoadSettings writes the enum back as an int.
            if (_forwardType == null)
            {
                _forwardType = _forwardTypeTransform.GetComponentInChildren<ITextMeshProDropdown_Wrapper>();
                _forwardType.ClearOptions();
                _forwardType.AddOptions(NavigationBase.navigationTypeLabels.OrderBy(x => x.Key).Select(x => x.Value).ToList());
            }

            // Each invert toggle finds its stereo view through a MultiFaceID component on the
            // toggle. Toggles without one, or with a name that GetView does not resolve, do
            // nothing.
            foreach (Toggle invert in invertCheckbox)
            {
                invert.onValueChanged.AddListener(delegate (bool value)
                {
                    // id.name is the name of the toggle's GameObject, and it is used as the key
                    // for the multiFacer view.
                    var id = invert.GetComponent<MultiFaceID>();
                    if (id)
                    {
                        var stereo = user.multiFacer.GetView(id.name);
                        if (stereo)
                        {
                            stereo.invert = value;
                        }
                    }
                });
            }
            eyeSeparationSlider.onValueChanged.AddListener(delegate (float value)
            {
                if (!loading && user != null)
                {
                    user.multiFacer.eyeSeparation = value;
                }
            });

            // Unlike the other guarded listeners, this one logs when it is blocked, which includes
            // every toggle set made during OnLoadSettings.
            stereoCheckbox.onValueChanged.AddListener(delegate (bool value)
            {
                if (!loading && user != null)
                {
                    user.multiFacer.stereo = value;
                }
                else
                {
                    Debug.Log("Unable to change stereo mode");
                }
            });

            // OnLoadSettings fills this slider from the head offset's local z and the vertical
            // slider from local y, so horizontal and vertical map to z and y here in the same way.
            eyeToNeckHorizontalSlider.onValueChanged.AddListener(delegate (float value)
            {
                if (!loading && user != null)
                {
                    var head = user.head.GetComponent<Tracking.Tracking>();
                    if (head)
                    {
                        head.offset.transform.localPosition = head.offset.transform.localPosition.Z(value);
                    }
                }
            });

            eyeToNeckVerticalSlider.onValueChanged.AddListener(delegate (float value)
            {
                if (!loading && user != null)
                {
                    var head = user.head.GetComponent<Tracking.Tracking>();
                    if (head)
                    {
                        head.offset.transform.localPosition = head.offset.transform.localPosition.Y(value);
                    }
                }
            });

            // GetComponentInParent also checks the hand itself before its ancestors. Each wand
            // slider edits one axis of that Tracking's offset, the same axis OnLoadSettings reads
            // into it.
            rightWandXSlider.onValueChanged.AddListener(delegate (float value)
            {
                if (!loading && user != null)
                {
                    var wand = user.rightHand.GetComponentInParent<Tracking.Tracking>();
                    if (wand)
                    {
                        wand.offset.transform.localPosition = wand.offset.transform.localPosition.X(value);
                    }
                }
            });

            rightWandYSlider.onValueChanged.AddListener(delegate (float value)
            {
                if (!loading && user != null)
                {
                    var wand = user.rightHand.GetComponentInParent<Tracking.Tracking>();
                    if (wand)
                    {
                        wand.offset.transform.localPosition = wand.offset.transform.localPosition.Y(value);
                    }
                }
            });

            rightWandZSlider.onValueChanged.AddListener(delegate (float value)
            {
                if (!loading && user != null)
                {
                    var wand = user.rightHand.GetComponentInParent<Tracking.Tracking>();
                    if (wand)
                    {
                        wand.offset.transform.localPosition = wand.offset.transform.localPosition.Z(value);
                    }
                }
            });

            leftWandXSlider.onValueChanged.AddListener(delegate (float value)
            {
                if (!loading && user != null)
                {
                    var wand = user.leftHand.GetComponentInParent<Tracking.Tracking>();
                    if (wand)
                    {
                        wand.offset.transform.localPosition = wand.offset.transform.localPosition.X(value);
                    }
                }
            });

            leftWandYSlider.onValueChanged.AddListener(delegate (float value)
            {
                if (!loading && user != null)
                {
                    var wand = user.leftHand.GetComponentInParent<Tracking.Tracking>();
                    if (wand)
                    {
                        wand.offset.transform.localPosition = wand.offset.transform.localPosition.Y(value);
                    }
                }
            });

            leftWandZSlider.onValueChanged.AddListener(delegate (float value)
            {
                if (!loading && user != null)
                {
                    var wand = user.leftHand.GetComponentInParent<Tracking.Tracking>();
                    if (wand)
                    {
                        wand.offset.transform.localPosition = wand.offset.transform.localPosition.Z(value);
                    }
                }
            });

            // Acts only when a toggle turns on, so the toggles switched off beside it write
            // nothing. Classic and flying show the translation content, teleport hides it, and the
            // context menu then rebuilds its layout for the new size.
            classicNavigationToggle.onValueChanged.AddListener(delegate (bool value)
            {
                if (!loading && user != null && navigation != null && value)
                {
                    navigation.navigationType = Navigation.Type.Classic;
                    _translationContent.SetActive(true);
                    _contextMenu.RebuildLayoutDelayed();
                }
            });
            teleportationNavigationToggle.onValueChanged.AddListener(delegate (bool value)
            {
                if (!loading && user != null && navigation != null && value)
                {
                    navigation.navigationType = Navigation.Type.Teleport;
                    _translationContent.SetActive(false);
                    _contextMenu.RebuildLayoutDelayed();
                }
            });
            // There is no separate user check here, but navigation is null whenever user is null,
            // so the guard behaves like the other toggles.
            flyingNavigationToggle.onValueChanged.AddListener(delegate (bool value)
            {
                if (!loading && navigation != null && value)
                {
                    navigation.navigationType = Navigation.Type.Flying;
                    _translationContent.SetActive(true);
                    _contextMenu.RebuildLayoutDelayed();
                }
            });

            _forwardType.onValueChanged.AddListener(delegate (int value)
            {
                if (!loading && user != null && navigation != null)
                {
                    Navigation.ForwardDirection forwardDirection = (Navigation.ForwardDirection)value;
                    navigation.forwardDirection = forwardDirection;
                }
            });

            // As with navigation, only the toggle being switched on writes the ground origin.
            systemCenterToggle.onValueChanged.AddListener(delegate (bool value)
            {
                if (!loading && user != null && value)
                {
                    user.trackingSettings.groundOrigin = GroundOrigin.SystemCenter;
                }
            });

            trackedHeadToggle.onValueChanged.AddListener(delegate (bool value)
            {
                if (!loading && user != null && value)
                {
                    user.trackingSettings.groundOrigin = GroundOrigin.TrackedHead;
                }
            });
        }

        private void Start()
        {
            // Nothing happens if NotifyManager has no instance. With no active user yet, the panel
            // waits for the active_user_change message. A CaveUser makes it initialise now, and
            // any other user makes it remove itself and hide.
            if (NotifyManager.isInstantiated)
            {
                if (!NotifyManager.isActiveUserAssigned)
                {
                    NotifyManager.instance.OnMessage += OnMessage;
                }
                else if (NotifyManager.instance.activeUser is CaveUser)
                {
                    if (!_initDone)
                    {
                        Init();
                    }
                }
                else if (NotifyManager.isActiveUserAssigned)
                {
                    // Leaving instances and deactivating keeps the panel out of use for non-Cave
                    // users. The null-conditional handles an unset instances list.
                    instances?.Remove(this);
                    gameObject.SetActive(false);
                }
            }
        }

        private void OnMessage(MonoBehaviour sender, string message, params object[] parameters)
        {
            // Only the active_user_change message sent by NotifyManager itself is handled, and its
            // branches match those in Start.
            if (message == "active_user_change" && sender is NotifyManager)
            {
                if (NotifyManager.instance.activeUser is CaveUser)
                {
                    if (!_initDone)
                    {
                        Init();
                    }
                }
                else if (NotifyManager.isActiveUserAssigned)
                {
                    instances?.Remove(this);
                    gameObject.SetActive(false);
                }
            }
        }

        public List<Toggle> invertCheckbox = new List<Toggle>();
        /// <summary>
        /// Returns true only when sender is a CaveUser. Init runs first, so the controls already
        /// have listeners when their values are set below. Any other sender leaves the panel and
        /// user unchanged.
        /// </summary>
        public override bool OnLoadSettings(object sender)
        {
            if (!_initDone)
            {
                Init();
            }
            var found = false;
            if (sender is CaveUser)
            {
                found = true;
                // Raised before any control is set so the listeners skip pushing the loaded values
                // back into the user, and cleared at the end of this branch.
                loading = true;
                user = sender as CaveUser;

                gameObject.SetActive(true);

                // Because loading is set, the mapping listener updates the mapping if needed but
                // does not exchange the joystick IDs.
                _navigationType.value = user.input.mapping == Mapping.DualShock ? 1 : 0;
                // Keeps the height label current when the player's height changes later. The
                // direct call further down fills it immediately.
                user.playerSettings.OnHeightChange += delegate ()
                {
                    height.ValueToText(user.playerSettings.height);
                };
                stereoCheckbox.isOn = user.multiFacer.stereo;
                eyeSeparationSlider.SetValue(user.multiFacer.eyeSeparation);

                foreach (Toggle invert in invertCheckbox)
                {
                    var id = invert.GetComponent<MultiFaceID>();
                    if (id)
                    {
                        var stereo = user.multiFacer.GetView(id.name);
                        if (stereo)
                        {
                            invert.isOn = stereo.invert;
                        }
                    }
                }

                // With no Tracking on the head, the eye-to-neck sliders are hidden instead of
                // filled.
                var head = user.head.GetComponent<Tracking.Tracking>();
                if (head)
                {
                    eyeToNeckHorizontalSlider.SetValue(head.offset.transform.localPosition.z);
                    eyeToNeckVerticalSlider.SetValue(head.offset.transform.localPosition.y);
                }
                else
                {
                    eyeToNeckHorizontalSlider.gameObject.SetActive(false);
                    eyeToNeckVerticalSlider.gameObject.SetActive(false);
                }


                height.ValueToText(user.playerSettings.height);

                // Same pattern for each wand: show its offset's local x, y and z, or hide all
                // three sliders when no Tracking is found on the hand or its parents.
                var rightWand = user.rightHand.GetComponentInParent<Tracking.Tracking>();
                if (rightWand)
                {
                    rightWandXSlider.SetValue(rightWand.offset.transform.localPosition.x);
                    rightWandYSlider.SetValue(rightWand.offset.transform.localPosition.y);
                    rightWandZSlider.SetValue(rightWand.offset.transform.localPosition.z);
                }
                else
                {
                    rightWandXSlider.gameObject.SetActive(false);
                    rightWandYSlider.gameObject.SetActive(false);
                    rightWandZSlider.gameObject.SetActive(false);
                }
                var leftWand = user.leftHand.GetComponentInParent<Tracking.Tracking>();
                if (leftWand)
                {
                    leftWandXSlider.SetValue(leftWand.offset.transform.localPosition.x);
                    leftWandYSlider.SetValue(leftWand.offset.transform.localPosition.y);
                    leftWandZSlider.SetValue(leftWand.offset.transform.localPosition.z);
                }
                else
                {
                    leftWandXSlider.gameObject.SetActive(false);
                    leftWandYSlider.gameObject.SetActive(false);
                    leftWandZSlider.gameObject.SetActive(false);
                }
                // Navigation controls are filled only for a WandNavigation, so with any other
                // navigation they keep their previous state.
                if (navigation)
                {
                    // Same lazy lookup and option filling as in Init.
                    if (_forwardType == null)
                    {
                        _forwardType = _forwardTypeTransform.GetComponentInChildren<ITextMeshProDropdown_Wrapper>();
                        _forwardType.ClearOptions();
                        _forwardType.AddOptions(NavigationBase.navigationTypeLabels.OrderBy(x => x.Key).Select(x => x.Value).ToList());
                    }
                    _forwardType.value = (int)navigation.forwardDirection;
                    // Exactly one navigation toggle is left on for each of the three types.
                    // Because the toggle listeners check loading, this does not write
                    // navigationType back.
                    switch (navigation.navigationType)
                    {
                        case Navigation.Type.Classic: classicNavigationToggle.isOn = true; teleportationNavigationToggle.isOn = false; flyingNavigationToggle.isOn = false; break;
                        case Navigation.Type.Teleport: teleportationNavigationToggle.isOn = true; classicNavigationToggle.isOn = false; flyingNavigationToggle.isOn = false; break;
                        case Navigation.Type.Flying: flyingNavigationToggle.isOn = true; classicNavigationToggle.isOn = false; teleportationNavigationToggle.isOn = false; break;
                    }
                    // Translation content is visible for classic and flying and hidden for
                    // teleport, the same as in the toggle listeners.
                    _translationContent.SetActive(classicNavigationToggle.isOn || flyingNavigationToggle.isOn);
                }
                // Only one of the two ground-origin toggles is left on. Other GroundOrigin values
                // leave both unchanged.
                switch (user.trackingSettings.groundOrigin)
                {
                    case GroundOrigin.SystemCenter: systemCenterToggle.isOn = true; trackedHeadToggle.isOn = false; break;
                    case GroundOrigin.TrackedHead: systemCenterToggle.isOn = false; trackedHeadToggle.isOn = true; break;
                }
                loading = false;
            }
            return found;
        }
        /// <summary>
        /// Forwards to the bound user and does nothing before any CaveUser has been loaded.
        /// </summary>
        public void CalibratingHeight()
        {
            if (user != null)
            {
                user.CalibratingHeight();
            }
        }

        /// <summary>
        /// Setting isOn or a slider value raises the control's listener when the value changes.
        /// Unless loading is set, the stereo and eye-separation defaults therefore reach the user
        /// through the listeners.
        /// </summary>
        public override void OnClickReset()
        {
            stereoCheckbox.isOn = true;
            eyeSeparationSlider.value = 0.064f;
            if (navigation != null)
            {
                // Navigation type and ground origin are also written directly, so they reset even
                // if the toggles were already in the default state and raised no listener.
                navigation.navigationType = Navigation.Type.Teleport;
            }
            teleportationNavigationToggle.isOn = true;
            classicNavigationToggle.isOn = false;
            flyingNavigationToggle.isOn = false;
            // Classic and flying were just turned off, so this hides the translation content,
            // matching the teleport default.
            _translationContent.SetActive(classicNavigationToggle.isOn || flyingNavigationToggle.isOn);
            if (user != null)
            {
                user.trackingSettings.groundOrigin = GroundOrigin.SystemCenter;
            }
            systemCenterToggle.isOn = true;
            trackedHeadToggle.isOn = false;
            // Index 0 is the option with the smallest key in navigationTypeLabels.
            _forwardType.value = 0;
            flyingNavigationToggle.isOn = false;
        }
    }
}
