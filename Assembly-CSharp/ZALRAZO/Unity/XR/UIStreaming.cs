/*
 * Drives a panel that configures and starts camera streaming for the collaborative user. AsyncInit
 * resolves the input wrappers, fills the codec dropdown by GPU vendor, sets default values and
 * subscribes to NotifyManager messages. USER_CHANGE messages either hook settings save and load
 * handlers, for non-collaborative users, or rebuild the resolution choices from the collaborative
 * camera's size. Starting is two-phase: StartStreaming sets a flag and pings the address, and only
 * PingSuccess with that flag set calls FinalizeStartStreaming, which turns dropdown text into
 * encoder arguments through VideoSettings. Status messages are hidden by Update five seconds after
 * they are set. UIVersionChecker waits until both users are known before running its check once.
 */
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Core.Unity.Extensions;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Core.Utils.JSON;
using ZALRAZO.Core.Utils.Network;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using ZALRAZO.Unity.XR.UI;
using UnityEngine.UI;
using UnityEngine;
using System;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// UI streaming component which is in charge of initiating
    /// the streaming request, settings for such.
    /// </summary>
    public class UIStreaming : SimpleAsyncInitable
    {
        /// <summary>
        /// Resolved lazily from the collaborative user's main camera. Once found, it is kept and
        /// not looked up again.
        /// </summary>
        private ICameraStreamer _cameraStreamer;
        #region DECLARATION
        #region BINDING
        #region ANIMATION
        [Header("Animation")]
        [SerializeField, Required]
        private UIRecordingAnimation _animation = null;
        #endregion ANIMATION

        #region INFOS
        [SerializeField, Required]
        private Transform _ipTransform = null;
        /// <summary>
        /// Each wrapper stays null until AsyncInit finds it; Update checks asyncInitDone, but the
        /// public button methods assume init has run.
        /// </summary>
        private ITextMeshProInputField_Wrapper _ip = null;

        [SerializeField, Required]
        private Transform _portTransform = null;
        private ITextMeshProInputField_Wrapper _port = null;
        #endregion INFOS

        #region DROPDOWN
        [SerializeField, Required]
        private Transform _codecTransform = null;
        private ITextMeshProDropdown_Wrapper _codec = null;

        [SerializeField, Required]
        private Transform _customResolutionTransform = null;
        private ITextMeshProDropdown_Wrapper _customResolution = null;
        #endregion DROPDOWN

        #region OTHERS
        [SerializeField, Required]
        private Slider _frameRateSlider = null;

        [SerializeField, Required]
        private Button _startButton = null;

        [SerializeField, Required]
        private Button _stopButton = null;

        [SerializeField, Required]
        private Transform _pingResultLabelTransform = null;
        private ITextMeshProUGUI_Wrapper _pingResultLabel = null;

        [SerializeField, Required]
        private Transform _classicLock = null;
        #endregion OTHERS
        #endregion BINDING

        /// <summary>
        /// Found in a parent. RebuildLayout is called on it each time the ping label is shown or
        /// hidden, so the menu resizes around it.
        /// </summary>
        private UIContextMenu _uiContextMenu = null;
        #endregion DECLARATION

        #region FIELDS
        /// <summary>
        /// -1 means no hide is pending; otherwise it holds a Time.time deadline. For example, a
        /// ping failing at 12.0 stores 17.0, and Update hides the label on the first frame at or
        /// after 17.0.
        /// </summary>
        private float _hidePingResultNextEvent = -1;

        /// <summary>
        /// Streaming has started, which occurs after the validation
        /// there is a ping test to the specified IP:PORT after the
        /// streaming properly initialize.
        /// </summary>
        private bool _attemptToStartStreaming = false;
        #endregion FIELDS

        /// <summary>
        /// Four dot-separated groups of one to three digits. The pattern is not anchored, so a
        /// match anywhere in the text passes, and a group such as 999 is accepted.
        /// </summary>
        private const string __IP_REGEX = "\\b\\d{1,3}\\.\\d{1,3}\\.\\d{1,3}\\.\\d{1,3}\\b";

        #region AsyncInit
        public override string asyncInitFamily => ZALRAZOAssetsAsyncInitFamiliesData.UI_SCREENS;

        #region COROUTINES
        public override System.Collections.IEnumerator AsyncInit()
        {
            // Defers all lookups below by one frame.
            yield return null;

            // Passing true lets the search include inactive children.
            _codec = _codecTransform.GetComponentInChildren<ITextMeshProDropdown_Wrapper>(true);
            _customResolution = _customResolutionTransform.GetComponentInChildren<ITextMeshProDropdown_Wrapper>(true);
            _ip = _ipTransform.GetComponentInChildren<ITextMeshProInputField_Wrapper>(true);
            _port = _portTransform.GetComponentInChildren<ITextMeshProInputField_Wrapper>(true);

            // Store UIContextMenu
            _uiContextMenu = GetComponentInParent<UIContextMenu>();

            _pingResultLabel = _pingResultLabelTransform.GetComponent<ITextMeshProUGUI_Wrapper>();
            _pingResultLabel.gameObject.SetActive(false);

            _codec.ClearOptions();
            // Different codec componant between Nvidia & AMD            
            if (SystemInfo.graphicsDeviceVendor.ToLower().Contains("nvidia"))
            {
                _codec.AddOptions(new List<string>() { VideoSettings.MPEG4, VideoSettings.NVIDIA, VideoSettings.NVIDIA_H264 });
            }
            else
            {
                _codec.AddOptions(new List<string>() { VideoSettings.MPEG4, VideoSettings.AMD, VideoSettings.AMD_H264 });
            }
            // CLASSIC users start on index 0 (MPEG4); all others start on index 1, the vendor's
            // HEVC entry.
            _codec.value = NotifyManager.instance.activeUser.userType == UserType.CLASSIC ? 0 : 1;
            if (_animation)
            {
                _animation.gameObject.SetActive(false);
            }
            _ip.text = "127.0.0.1";
            _port.text = "9999";
            _frameRateSlider.value = 60f;
            // Stop stays disabled until a stream has been started.
            _stopButton.interactable = false;

            // Removed again in OnDestroy.
            NotifyManager.instance.OnMessage += OnMessage;
            // Update lock status
            _classicLock.gameObject.SetActive(NotifyManager.instance.activeUser is ClassicUser);

            // Set last, so Update does nothing until every reference above is assigned.
            asyncInitDone = true;
        }
        #endregion COROUTINES
        #endregion AsyncInit

        #region INITIALIZATION
        #region UNITY_DEFAULT
        private void Update()
        {
            if (asyncInitDone)
            {
                // Disable ping result
                if (_hidePingResultNextEvent > -1 && Time.time >= _hidePingResultNextEvent)
                {
                    // Resetting to -1 makes the hide happen once per deadline.
                    _hidePingResultNextEvent = -1;

                    _pingResultLabel.gameObject.SetActive(false);
                    _uiContextMenu.RebuildLayout();
                }
            }
        }

        public override void OnDestroy()
        {
            // Unsubscribes only when a NotifyManager exists.
            if (NotifyManager.isInstantiated) NotifyManager.instance.OnMessage -= OnMessage;
            base.OnDestroy();
        }
        #endregion UNITY_DEFAULT

        #region ON_NOTIFY
        /// <summary>
        /// On user changed, or on a specified message
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="message">Message</param>
        /// <param name="parameters">Parameters</param>
        private void OnMessage(MonoBehaviour sender, string message, params object[] parameters)
        {
            if (message == Message.USER_CHANGE && sender is IUser)
            {
                if (!(sender is CollaborativeUser))
                {
                    // For non-collaborative users, the first parameter is cast to bool: true
                    // attaches the save and load handlers, false detaches them.
                    if ((bool)parameters[0])
                    {
                        (sender as IUser).OnSaveSettings += WriteSettings;
                        (sender as IUser).OnLoadSettings += ReadSettings;
                    }
                    else
                    {
                        (sender as IUser).OnSaveSettings -= WriteSettings;
                        (sender as IUser).OnLoadSettings -= ReadSettings;
                    }
                    // Returning here means only a collaborative user change rebuilds the
                    // resolution dropdown.
                    return;
                }
                // The size comes from CollaborativeUser.instance's camera, not from the sender.
                Vector2 camRes = new Vector2(CollaborativeUser.instance.mainCamera.pixelWidth, CollaborativeUser.instance.mainCamera.pixelHeight);
                _customResolution.ClearOptions();
                // Both width and height must strictly exceed a preset for it to be offered. A
                // 1920x1080 camera fails this test and gets Natif, 720p and 480p, while 2560x1440
                // gets all four options.
                if (camRes.x > VideoSettings.R_FHD_size.x && camRes.y > VideoSettings.R_FHD_size.y)
                {
                    _customResolution.AddOptions(new List<string>()
                    {
                        VideoSettings.R_NATIVE,
                        VideoSettings.R_FHD,
                        VideoSettings.R_HD,
                        VideoSettings.R_SD
                    });
                }
                else if (camRes.x > VideoSettings.R_HD_size.x && camRes.y > VideoSettings.R_HD_size.y)
                {
                    _customResolution.AddOptions(new List<string>()
                    {
                        VideoSettings.R_NATIVE,
                        VideoSettings.R_HD,
                        VideoSettings.R_SD
                    });
                }
                else if (camRes.x > VideoSettings.R_SD_size.x && camRes.y > VideoSettings.R_SD_size.y)
                {
                    _customResolution.AddOptions(new List<string>()
                    {
                        VideoSettings.R_NATIVE,
                        VideoSettings.R_SD
                    });
                }
                else
                {
                    // Cameras no larger than 854x480 in either dimension only get the native
                    // option.
                    _customResolution.AddOptions(new List<string>()
                    {
                        VideoSettings.R_NATIVE
                    });
                }
            }
        }
        #endregion ON_NOTIFY

        #region Collaborative_STREAMING
        /// <summary>
        /// Start required: ping -> Streaming
        /// </summary>
        public void StartStreaming()
        {
            if (_cameraStreamer == null)
            {
                _cameraStreamer = CollaborativeUser.instance.mainCamera.GetComponent<ICameraStreamer>();
            }
            // Without a streamer component, neither the ping nor the start happens.
            if (_cameraStreamer != null)
            {
                _attemptToStartStreaming = true;
                // Streaming does not begin here; PingSuccess continues the start only while the
                // flag is set.
                Ping();
            }
        }

        /// <summary>
        /// Start the streaming after ping have been done successful
        /// </summary>
        private void FinalizeStartStreaming()
        {
            // Cleared first, so a later successful ping from the Ping button alone does not start
            // a second stream.
            _attemptToStartStreaming = false;
            _cameraStreamer.ip = _ip.text;
            _cameraStreamer.port = _port.text;
            // The selected option's text is mapped to encoder arguments; text VideoSettings does
            // not know maps to an empty string.
            _cameraStreamer.codec = VideoSettings.CodecDropdownToString(_codec.options[_codec.value].text);
            // The slider's float is passed as text; for example, 60 becomes "60".
            _cameraStreamer.fps = _frameRateSlider.value.ToString();
            // Fixed presets set downScaleImage to true. Native, or any other text, uses the
            // camera's own pixel size and leaves it false.
            _cameraStreamer.resolution = VideoSettings.ResolutionDropdownToString(out bool downScaleImage, _customResolution.options[_customResolution.value].text, CollaborativeUser.instance.mainCamera);
            // StopStreaming is passed as a callback so the streamer can return the buttons and
            // animation to their idle state.
            var started = _cameraStreamer.StartStreaming(CollaborativeUser.instance.mainCamera, downScaleImage,
                new Action(StopStreaming));
            // The buttons follow the streamer's result: a failed start leaves Start enabled.
            _startButton.interactable = !started;
            _stopButton.interactable = started;
            _animation.gameObject.SetActive(true);
        }

        /// <summary>
        /// Stop streaming, useful for button
        /// </summary>
        public void StopStreaming()
        {
            if (_cameraStreamer != null)
            {
                // The UI is reset only when a streamer was ever found.
                _cameraStreamer.StopStreaming();
                _animation.gameObject.SetActive(false);
                _startButton.interactable = true;
                _stopButton.interactable = false;
            }
        }
        #endregion Collaborative_STREAMING

        #region PING
        /// <summary>
        /// Ping 
        /// </summary>
        public void Ping()
        {
            string ip = _ip.text;
            _pingResultLabel.gameObject.SetActive(true);

            if (Regex.Match(ip, __IP_REGEX).Success)
            {
                _pingResultLabel.color = Color.cyan;
                _pingResultLabel.text = "Ping en cours...";
                // No hide deadline is set on this path, so "Ping en cours..." stays until
                // PingSuccess or PingFailure replaces it.
                Network.PingRemote(_ip.text, PingSuccess, PingFailure);
            }
            else
            {
                _pingResultLabel.color = Color.red;
                _pingResultLabel.text = "Le format de l'adresse IP n'est pas valide";
                // A malformed address also cancels any start waiting on this ping.
                _attemptToStartStreaming = false;
                _hidePingResultNextEvent = Time.time + 5f;
            }
            _uiContextMenu.RebuildLayout();
        }

        private void PingSuccess()
        {
            _pingResultLabel.gameObject.SetActive(true);
            _pingResultLabel.color = Color.green;
            _pingResultLabel.text = "L'adresse spécifiée est accessible";
            _hidePingResultNextEvent = Time.time + 5f;
            _uiContextMenu.RebuildLayout();

            // A ping started from the Ping button only reports; only a ping started by
            // StartStreaming continues to FinalizeStartStreaming.
            if (_attemptToStartStreaming)
            {
                FinalizeStartStreaming();
            }
        }

        private void PingFailure()
        {
            _pingResultLabel.gameObject.SetActive(true);
            _pingResultLabel.color = Color.red;
            _pingResultLabel.text = "L'adresse spécifiée n'est pas accessible";
            // A failed ping cancels the pending start, so StartStreaming must be called again.
            _attemptToStartStreaming = false;
            _hidePingResultNextEvent = Time.time + 5f;
            _uiContextMenu.RebuildLayout();
        }
        #endregion PING

        #region WRITE_READ

        private const int __JSON_VERSION = 1;

        /// <summary>
        /// Saves to the "streaming" object of the application node. Data from a newer version
        /// (stored 2 against 1) throws instead of being overwritten.
        /// </summary>
        private void WriteSettings(JSONNode settingsNode, JSONNode appNode)
        {
            JSONNode node = appNode["streaming"].AsObject;
            var ver = node["version"].AsInt;
            if (ver > __JSON_VERSION) throw new JSON.VersionException(__JSON_VERSION, ver);
            node["version"].AsInt = __JSON_VERSION;
            // Write data
            node["ip"] = _ip.text;
            node["port"] = _port.text;
            // The codec is saved as a dropdown index, so its meaning depends on the
            // vendor-specific option order built in AsyncInit.
            node["codec"].AsInt = _codec.value;
            // The frame rate is truncated to an int; for example, 59.7 is saved as 59.
            node["frameRate"].AsInt = (int)_frameRateSlider.value;
        }

        private void ReadSettings(JSONNode settingsNode, JSONNode appNode)
        {
            if (appNode != null)
            {
                JSONNode node = appNode["streaming"].AsObject;
                // A missing version reads as 0, so settings are applied only when the stored
                // version is between 1 and __JSON_VERSION.
                int ver = node["version"].GetInt(0);
                if (ver > 0 && ver <= __JSON_VERSION)
                {
                    // Read data
                    _ip.text = node["ip"];
                    _port.text = node["port"];
                    // A missing codec entry falls back to index 2.
                    _codec.value = node["codec"].GetInt(2);
                    // A missing frameRate keeps the slider's current value.
                    _frameRateSlider.SetValue(node["frameRate"].GetInt((int)_frameRateSlider.value), true);
                }
            }
        }
        #endregion WRITE_READ
        #endregion INITIALIZATION
    }

    /// <summary>
    /// Version checker connect 
    /// </summary>
    [RequireComponent(typeof(ZALRAZO.Unity.UI.UIWindow))]
    public class UIVersionChecker : MonoBehaviour
    {
        private ZALRAZO.Unity.UI.UIWindow _uiWindow;

        /// <summary>
        /// Tracks the latest non-collaborative user announced by USER_CHANGE.
        /// </summary>
        private IUser _activeUser;
        private IUser _collaborativeUser;

        #region DEFAULT
        private void Start()
        {
            _uiWindow = GetComponent<ZALRAZO.Unity.UI.UIWindow>();
            // The subscription lasts until both users have been seen.
            NotifyManager.instance.OnMessage += OnMessage;
        }
        #endregion DEFAULT

        #region OnMessage
        private void OnMessage(MonoBehaviour sender, string message, params object[] parameters)
        {
            if (message == Message.USER_CHANGE && sender is IUser)
            {
                // Collaborative senders are stored separately, so the two users can arrive in
                // either order.
                if (sender is CollaborativeUser) _collaborativeUser = sender as CollaborativeUser;
                else _activeUser = sender as IUser;

                // Proceeds once IGameObjectHelper reports neither reference as destroyed.
                if (!IGameObjectHelper.IsDestroyed(_activeUser) && !IGameObjectHelper.IsDestroyed(_collaborativeUser))
                {
                    StartVersionCheckup();
                    // Unsubscribing right after the check makes it run only once per component.
                    NotifyManager.instance.OnMessage -= OnMessage;
                }
            }
        }
        #endregion OnMessage

        #region VERSION_CHECKUP
        private void StartVersionCheckup()
        {
        }
        #endregion VERSION_CHECKUP
    }
}
