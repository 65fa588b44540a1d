/*
 * Binds the settings panel's sliders and toggles to GlobalXRSettings, and loads or saves those
 * values as a versioned "generalSettings" JSON object through the active user's settings events.
 * Awake subscribes to NotifyManager messages and registers with AsyncInitializerManager. AsyncInit
 * then seeds every control, attaches listeners that push UI changes into GlobalXRSettings, and
 * applies any settings load that arrived before it finished. Because writing a control's value
 * fires its listener, loading and resetting reach GlobalXRSettings through the same listeners the
 * user drives. License lock events show or hide the lock screens, and external click/grab messages
 * update the toggles without notifying them.
 */
using System.Collections;
using ZALRAZO.License;
using ZALRAZO.Unity;
using ZALRAZO.Unity.Validator;
using ZALRAZO.Utils.JSON;
using ZALRAZO.Unity.XR;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using ZALRAZO.Unity.Events;

namespace ZALRAZO.Unity.XR.UI
{
    /// <summary>The script that manages all panel's general functionality.</summary>
    public class UIGeneral : MonoBehaviour, IAsyncInitable
    {
        #region CONSTANTS
        /// <summary>
        /// Highest settings format this class reads and the version it always writes; a stored
        /// version of 0, a negative one or one above this is ignored on load.
        /// </summary>
        public const int JSON_VERSION = 6;
        #endregion

        #region VARIABLES
        [SerializeField, Required]
        private Slider _sensitivityDrag = default;
        [SerializeField, Required]
        private Slider _snappingRotationSpeed = default;
        [SerializeField, Required]
        private Slider _blinkFrequency = default;
        [SerializeField, Required]
        private Slider _blinkMaxTime = default;
        [SerializeField, Required]
        private Toggle _activateGrab = default;
        [SerializeField, Required]
        private Slider _grabRadius = default;
        [SerializeField, Required]
        private Toggle _activateClick = default;
        [SerializeField, Required]
        private Slider _defaultRayLength = default;
        [SerializeField, Required]
        private GameObject _passLockScreen = default;

        [Header("Audio"), SerializeField, Required]
        private Slider _masterVolume = default;
        [SerializeField, Required]
        private Slider _ambientVolume = default;
        [SerializeField, Required]
        private Slider _sfxVolume = default;
        [SerializeField, Required]
        private Slider _voicesVolume = default;
        [SerializeField, Required]
        private Slider _musicVolume = default;

        [Header("AudioSynthesis"), SerializeField, Required]
        private Toggle _activateTTS = default;
        [SerializeField, Required]
        private GameObject _TTSPassLockScreen = default;

        private IPassLockable _passLockable;

        /// <summary>
        /// Holds an app node passed to OnLoadSettings before asyncInitDone became true, so
        /// AsyncInit can apply it once the listeners exist; it stays null if no early load
        /// happened.
        /// </summary>
        private JSONNode _appNodeToReadWhenReady;
        #endregion

        #region PROPERTIES
        public string asyncInitFamily => "003_XR_UI";
        public bool asyncInitDone { get; private set; }
        #endregion

        #region INIT AND UPDATE FUNCTIONS
        public void Awake()
        {
            // Subscribed here rather than in AsyncInit so that user_change messages sent before
            // async init still attach the load and save handlers.
            NotifyManager.instance.OnMessage += OnMessage;
            AsyncInitializerManager.Register(this);
        }

        public IEnumerator AsyncInit()
        {
            // Work starts one frame after the coroutine begins, and settings are read one more
            // frame later at the second yield.
            yield return null;

            // Defaults are restored before the controls are seeded, so each slider below starts
            // from the reset GlobalXRSettings values.
            GlobalXRSettings.Reset();

            _passLockable = GetComponent<IPassLockable>();

            // The lock callbacks are linked only when IsDestroyed reports false for the component
            // found on this GameObject.
            if (!_passLockable.IsDestroyed())
            {
                _passLockable.Link(new EmptyEvent(OnLockLicense), new EmptyEvent(OnUnlockLicense));
            }

            _sensitivityDrag.value = GlobalXRSettings.sensitivityDrag;
            // Listeners are cleared before adding, so running AsyncInit again leaves one runtime
            // listener per control instead of stacking them.
            _sensitivityDrag.onValueChanged.RemoveAllListeners();
            _sensitivityDrag.onValueChanged.AddListener((float value) =>
                {
                    GlobalXRSettings.sensitivityDrag = value;
                });

            _snappingRotationSpeed.value = GlobalXRSettings.snappingRotationSpeed;
            _snappingRotationSpeed.onValueChanged.RemoveAllListeners();
            _snappingRotationSpeed.onValueChanged.AddListener((float value) =>
                {
                    GlobalXRSettings.snappingRotationSpeed = value;
                });

            _blinkFrequency.value = GlobalXRSettings.blinkFrequency;
            _blinkFrequency.onValueChanged.RemoveAllListeners();
            _blinkFrequency.onValueChanged.AddListener((float value) =>
                {
                    GlobalXRSettings.blinkFrequency = value;
                });

            _blinkMaxTime.value = GlobalXRSettings.blinkMaxTime;
            _blinkMaxTime.onValueChanged.RemoveAllListeners();
            _blinkMaxTime.onValueChanged.AddListener((float value) =>
                {
                    GlobalXRSettings.blinkMaxTime = value;
                });

            // The ray length and grab radius sliders are seeded from the active user's right
            // controller, while their listeners write into GlobalXRSettings.
            IUserDevice cd = NotifyManager.instance.activeUser.GetDevice(Side.CONTROLER_RIGHT);
            _defaultRayLength.value = cd.click.distance;
            _defaultRayLength.onValueChanged.RemoveAllListeners();
            _defaultRayLength.onValueChanged.AddListener((float value) =>
                {
                    GlobalXRSettings.defaultRayLength = value;
                });

            // Users of type ClassicUser get no grab listener and the grab toggle's parent row is
            // hidden; other users get both grab controls wired.
            if (NotifyManager.instance.activeUser is ClassicUser == false)
            {
                _grabRadius.value = cd.grab.radius;
                _grabRadius.onValueChanged.RemoveAllListeners();
                _grabRadius.onValueChanged.AddListener((float value) =>
                    {
                        GlobalXRSettings.grabRadius = value;
                    });

                _activateGrab.onValueChanged.RemoveAllListeners();
                _activateGrab.onValueChanged.AddListener((bool value) =>
                    {
                        // Grab may be turned off only while click is on, so at least one of the
                        // two stays enabled; for example, with click off, unticking grab puts it
                        // back on without notifying and leaves GlobalXRSettings unchanged.
                        if (value == true || _activateClick.isOn == true)
                        {
                            UpdateClickGrabValues(_activateClick.isOn, value);
                            GlobalXRSettings.activateGrab = value;
                        }
                        else
                        {
                            _activateGrab.SetIsOnWithoutNotify(true);
                        }
                    });
            }
            else
            {
                _activateGrab.transform.parent.gameObject.SetActive(false);
            }

            _activateClick.onValueChanged.RemoveAllListeners();
            // Mirrors the grab rule: click can be turned off only while grab is on, otherwise it
            // is put back on silently.
            _activateClick.onValueChanged.AddListener((bool value) =>
                {
                    if (value == true || _activateGrab.isOn == true)
                    {
                        UpdateClickGrabValues(value, _activateGrab.isOn);
                        GlobalXRSettings.activateClick = value;
                    }
                    else
                    {
                        _activateClick.SetIsOnWithoutNotify(true);
                    }
                });

            // The five volume sliders are wired only when the audio manager has a master mixer;
            // each starts at 1.0 before its listener is attached, so that assignment does not
            // write the volume setting through this listener.
            if (AudioManager.GetOrCreateInstance().masterAudioMixer != null)
            {
                _masterVolume.value = 1.0f;
                _masterVolume.onValueChanged.RemoveAllListeners();
                _masterVolume.onValueChanged.AddListener((float value) =>
                    {
                        GlobalXRSettings.masterVolume = value;
                    });

                _sfxVolume.value = 1.0f;
                _sfxVolume.onValueChanged.RemoveAllListeners();
                _sfxVolume.onValueChanged.AddListener((float value) =>
                    {
                        GlobalXRSettings.sfxVolume = value;
                    });

                _ambientVolume.value = 1.0f;
                _ambientVolume.onValueChanged.RemoveAllListeners();
                _ambientVolume.onValueChanged.AddListener((float value) =>
                    {
                        GlobalXRSettings.ambientVolume = value;
                    });

                _voicesVolume.value = 1.0f;
                _voicesVolume.onValueChanged.RemoveAllListeners();
                _voicesVolume.onValueChanged.AddListener((float value) =>
                    {
                        GlobalXRSettings.voicesVolume = value;
                    });

                _musicVolume.value = 1.0f;
                _musicVolume.onValueChanged.RemoveAllListeners();
                _musicVolume.onValueChanged.AddListener((float value) =>
                    {
                        GlobalXRSettings.musicVolume = value;
                    });
            }

            // Unlike the other controls, this listener is added without clearing existing ones
            // first.
            _activateTTS.onValueChanged.AddListener((bool value) =>
                {
                    GlobalXRSettings.TTSLocked = value;
                });

            yield return null;

            // If no load arrived early, the node is null and ReadGeneralSettings_Internal falls
            // back to OnClickReset.
            ReadGeneralSettings_Internal(_appNodeToReadWhenReady);
            asyncInitDone = true;
        }
        #endregion

        #region HELPER FUNCTIONS
        /// <summary>
        /// Handler for the user's load event: before async init it only stores the node, since the
        /// last call wins, and afterwards it applies it at once.
        /// </summary>
        private void OnLoadSettings(JSONNode settingsNode, JSONNode appNode)
        {
            if (asyncInitDone == false)
            {
                _appNodeToReadWhenReady = appNode;
                return;
            }

            ReadGeneralSettings_Internal(appNode);
        }

        /// <summary>
        /// Pushes stored values into the controls, which forwards them to GlobalXRSettings through
        /// the listeners; a null node or a missing generalSettings object resets instead, and an
        /// out-of-range version changes nothing except row visibility.
        /// </summary>
        private void ReadGeneralSettings_Internal(JSONNode appNode)
        {
            if (appNode != null)
            {
                var kvs = appNode["generalSettings"].AsObject;
                if (kvs != null)
                {
                    int version = kvs["version"].GetInt();
                    if (version > 0 && version <= JSON_VERSION)
                    {
                        // Versions 1 and 2 ignore any stored drag sensitivity and use 65.
                        if (version <= 2)
                        {
                            _sensitivityDrag.value = 65;
                        }
                        else
                        {
                            int val = kvs["dragSensitivity"].GetInt(65);
                            // Versions 3 and 4 raise low values to 65: a stored 40 becomes 65,
                            // while from version 5 on a stored 40 is kept as 40.
                            if (version <= 4)
                            {
                                if (val < 65)
                                    _sensitivityDrag.value = 65;
                                else
                                    _sensitivityDrag.value = val;
                            }
                            else
                                _sensitivityDrag.value = val;
                        }

                        // Versions up to 3 keep the click, grab, ray length and radius values from
                        // GlobalXRSettings instead of reading them from the node.
                        if (version <= 3)
                        {
                            _activateGrab.isOn = GlobalXRSettings.activateGrab;
                            _activateClick.isOn = GlobalXRSettings.activateClick;
                            _defaultRayLength.value = GlobalXRSettings.defaultRayLength;
                            _grabRadius.value = GlobalXRSettings.grabRadius;
                        }
                        else
                        {
                            bool grab = kvs["activateGrab"].GetBool();
                            // Click is applied first when grab is off, so the grab listener sees
                            // the stored click state.
                            if (grab == false)
                                _activateClick.isOn = kvs["activateClick"].GetBool();
                            _activateGrab.isOn = grab;
                            // Click is assigned again so that, when grab is on, click can still be
                            // turned off, because the click listener accepts false only while grab
                            // is on.
                            _activateClick.isOn = kvs["activateClick"].GetBool();
                            _defaultRayLength.value = kvs["defaultRayLength"].GetFloat(GlobalXRSettings.defaultRayLength);
                            _grabRadius.value = kvs["grabRadius"].GetFloat(GlobalXRSettings.grabRadius);
                        }

                        // Volumes are stored only from version 6 on; older data keeps the current
                        // GlobalXRSettings volumes.
                        if (version <= 5)
                        {
                            _masterVolume.value = GlobalXRSettings.masterVolume;
                            _ambientVolume.value = GlobalXRSettings.ambientVolume;
                            _sfxVolume.value = GlobalXRSettings.sfxVolume;
                            _voicesVolume.value = GlobalXRSettings.voicesVolume;
                            _musicVolume.value = GlobalXRSettings.musicVolume;
                        }
                        else
                        {
                            _masterVolume.value = kvs["masterVolume"].GetFloat(GlobalXRSettings.masterVolume);
                            _ambientVolume.value = kvs["ambientVolume"].GetFloat(GlobalXRSettings.ambientVolume);
                            _sfxVolume.value = kvs["sfxVolume"].GetFloat(GlobalXRSettings.sfxVolume);
                            _voicesVolume.value = kvs["voicesVolume"].GetFloat(GlobalXRSettings.voicesVolume);
                            _musicVolume.value = kvs["musicVolume"].GetFloat(GlobalXRSettings.musicVolume);
                        }

                        // Missing keys fall back to the current GlobalXRSettings values passed as
                        // defaults.
                        _blinkFrequency.value = kvs["blinkFrequency"].GetFloat(GlobalXRSettings.blinkFrequency);
                        _blinkMaxTime.value = kvs["maxBlinkTime"].GetFloat(GlobalXRSettings.blinkMaxTime);

                        // Snapping speed defaults to 20 when absent; for versions 4 and below, a
                        // stored value under 20, such as 10, is raised to 20.
                        float val2 = kvs["snappingRotationSpeed"].GetFloat(20);
                        if (version <= 4)
                        {
                            if (val2 < 20)
                                _snappingRotationSpeed.value = 20;
                            else
                                _snappingRotationSpeed.value = val2;
                        }
                        else
                            _snappingRotationSpeed.value = val2;
                    }
                }
                else
                {
                    OnClickReset();
                }
            }
            else
            {
                OnClickReset();
            }

            // Runs after every path, including reset, so the radius and ray length rows are shown
            // only while their toggle is on.
            _grabRadius.transform.parent.gameObject.SetActive(_activateGrab.isOn);
            _defaultRayLength.transform.parent.gameObject.SetActive(_activateClick.isOn);
            UIStretchToParent.PropagateToChildren(transform.parent);
        }

        private void OnSaveSettings(JSONNode settingsNode, JSONNode appNode)
        {
            WriteGeneralSettings_Internal(appNode);
        }

        private void WriteGeneralSettings_Internal(JSONNode appNode)
        {
            // Nothing is written when generalSettings does not resolve to an object.
            var kvs = appNode["generalSettings"].AsObject;
            if (kvs != null)
            {
                // The version is always stamped as JSON_VERSION, so saved data is read back
                // through the newest branches of ReadGeneralSettings_Internal.
                kvs["version"].AsInt = JSON_VERSION;
                // Drag sensitivity is saved as an int, so a slider value of 65.7 is stored as 65.
                kvs["dragSensitivity"].AsInt = (int)_sensitivityDrag.value;
                kvs["blinkFrequency"].AsFloat = _blinkFrequency.value;
                kvs["maxBlinkTime"].AsFloat = _blinkMaxTime.value;
                kvs["snappingRotationSpeed"].AsFloat = _snappingRotationSpeed.value;
                kvs["defaultRayLength"].AsFloat = _defaultRayLength.value;
                kvs["grabRadius"].AsFloat = _grabRadius.value;
                kvs["activateGrab"].AsBool = _activateGrab.isOn;
                kvs["activateClick"].AsBool = _activateClick.isOn;
                kvs["masterVolume"].AsFloat = _masterVolume.value;
                kvs["ambientVolume"].AsFloat = _ambientVolume.value;
                kvs["sfxVolume"].AsFloat = _sfxVolume.value;
                kvs["voicesVolume"].AsFloat = _voicesVolume.value;
                kvs["musicVolume"].AsFloat = _musicVolume.value;
            }
        }
        #endregion

        #region Events

        /// <summary>
        /// Routes NotifyManager messages: user_change attaches or detaches the settings handlers,
        /// and click/grab state messages update the toggles.
        /// </summary>
        private void OnMessage(MonoBehaviour sender, string message, params object[] parameters)
        {
            // Only IUser senders that are not CollaborativeUser have their settings events bound
            // to this panel.
            if (message == "user_change" &&
                sender is IUser &&
                (sender is CollaborativeUser) == false)
            {
                // A true first parameter subscribes the load and save handlers; false unsubscribes
                // them.
                if ((bool)parameters[0])
                {
                    (sender as IUser).OnSaveSettings += OnSaveSettings;
                    (sender as IUser).OnLoadSettings += OnLoadSettings;
                }
                else
                {
                    (sender as IUser).OnSaveSettings -= OnSaveSettings;
                    (sender as IUser).OnLoadSettings -= OnLoadSettings;
                }
            }

            // Click and grab messages sent by any UIGeneral are ignored.
            if (sender is UIGeneral == false)
            {
                if (message == "grab_state_changed")
                {
                    // The toggles are changed without notification, so an outside state change
                    // updates the panel without going through the listeners or writing
                    // GlobalXRSettings.
                    UpdateClickGrabValues(_activateClick.isOn, (bool)parameters[0]);
                }
                else if (message == "click_state_changed")
                {
                    UpdateClickGrabValues((bool)parameters[0], _activateGrab.isOn);
                }
                else if (message == "click_grab_state_changed")
                {
                    // This message carries click first and grab second.
                    UpdateClickGrabValues((bool)parameters[0], (bool)parameters[1]);
                }
            }
        }

        protected virtual void OnUnlockLicense()
        {
            _passLockScreen.SetActive(false);
            _TTSPassLockScreen.SetActive(false);
            // On unlock, the TTS lock follows the toggle again; on lock it is forced to true
            // whatever the toggle shows.
            GlobalXRSettings.TTSLocked = _activateTTS.isOn;
        }

        protected virtual void OnLockLicense()
        {
            _passLockScreen.SetActive(true);
            _TTSPassLockScreen.SetActive(true);
            GlobalXRSettings.TTSLocked = true;
            UIStretchToParent.PropagateToChildren(transform.parent);
        }

        #endregion

        #region AUXILIARY
        public void OnDestroy()
        {
            // The unsubscribe is skipped when isInstantiated is false, so teardown does not go
            // through NotifyManager.instance in that case.
            if (NotifyManager.isInstantiated)
            {
                NotifyManager.instance.OnMessage -= OnMessage;
            }
            AsyncInitializerManager.Unregister(this);
        }

        /// <summary>
        /// Sets both toggles silently and shows or hides each dependent row to match; unlike the
        /// listeners, it does not enforce that one of the two stays on.
        /// </summary>
        public void UpdateClickGrabValues(bool click, bool grab)
        {
            _activateClick.SetIsOnWithoutNotify(click);
            _defaultRayLength.transform.parent.gameObject.SetActive(click);
            _activateGrab.SetIsOnWithoutNotify(grab);
            _grabRadius.transform.parent.gameObject.SetActive(grab);

            // Called after rows are shown or hidden, as OnLockLicense and
            // ReadGeneralSettings_Internal also do.
            UIStretchToParent.PropagateToChildren(transform.parent);
        }

        /// <summary>
        /// Restores defaults and then assigns each control, so every control whose value changes
        /// pushes its default back into GlobalXRSettings through its listener.
        /// </summary>
        public void OnClickReset()
        {
            GlobalXRSettings.Reset();
            // Grab is assigned before click, so the grab listener checks the click state left over
            // from before the reset.
            _activateGrab.isOn = GlobalXRSettings.activateGrab;
            _activateClick.isOn = GlobalXRSettings.activateClick;
            _sensitivityDrag.value = GlobalXRSettings.sensitivityDrag;
            _defaultRayLength.value = GlobalXRSettings.defaultRayLength;
            _grabRadius.value = GlobalXRSettings.grabRadius;
            _snappingRotationSpeed.value = GlobalXRSettings.snappingRotationSpeed;
            _blinkFrequency.value = GlobalXRSettings.blinkFrequency;
            _blinkMaxTime.value = GlobalXRSettings.blinkMaxTime;

            _masterVolume.value = GlobalXRSettings.masterVolume;
            _ambientVolume.value = GlobalXRSettings.ambientVolume;
            _sfxVolume.value = GlobalXRSettings.sfxVolume;
            _voicesVolume.value = GlobalXRSettings.voicesVolume;
            _musicVolume.value = GlobalXRSettings.musicVolume;
        }
        #endregion
    }
}
