/*
 * Runs a streaming panel that sends the collaborative user's main camera to an IP and port. After
 * the async initializer calls AsyncInit, the panel fills the codec list from the GPU vendor, sets
 * default values and listens to NotifyManager messages. Starting a stream always goes through a
 * ping: StartStreaming sets _attemptToStartStreaming, and only a successful ping with that flag
 * still set reaches FinalizeStartStreaming. The ping result label is hidden again by Update once
 * the time stored in _hidePingResultNextEvent is reached. User-change messages either hook the
 * settings save and load for the user or rebuild the resolution list from the collaborative camera
 * size.
 */
using System.Collections;
using System.Text.RegularExpressions;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.Validator;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.UI;
using ZALRAZO.Utils.JSON;
using ZALRAZO.Utils.Network;
using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Unity {
    public class UIStreaming : MonoBehaviour, IAsyncInitable {
        public string asyncInitFamily => "003_XR_UI";
        /// <summary>
        /// Becomes true only at the end of AsyncInit, so Update does nothing before the UI wrappers
        /// are found.
        /// </summary>
        public bool asyncInitDone { get; private set; }

        /// <summary>
        /// Stays null until the first StartStreaming, which takes it from the collaborative camera;
        /// StopStreaming does nothing while it is null.
        /// </summary>
        private ICameraStreamer _cameraStreamer;

        [SerializeField][Required]
        private UIRecordingAnimation _animation;

        [SerializeField][Required]
        private Transform _ipTransform;
        private ITextMeshProInputField_Wrapper _ip;

        [SerializeField][Required]
        private Transform _portTransform;
        private ITextMeshProInputField_Wrapper _port;

        [SerializeField][Required]
        private Transform _codecTransform;
        private ITextMeshProDropdown_Wrapper _codec;

        [SerializeField][Required]
        private Transform _customResolutionTransform;
        private ITextMeshProDropdown_Wrapper _customResolution;

        [SerializeField][Required]
        private Slider _frameRateSlider;

        [SerializeField][Required]
        private Button _startButton, _stopButton;

        [SerializeField][Required]
        private Transform _pingResultLabelTransform;
        private ITextMeshProUGUI_Wrapper _pingResultLabel;
        /// <summary>
        /// A value of -1 means no hide is pending; otherwise it holds the Time.time at which Update
        /// hides the label, always set to the current time plus 5 seconds.
        /// </summary>
        private float _hidePingResultNextEvent = -1;

        [SerializeField][Required]
        private Transform _classicLock;

        private UIContextMenu _uiContextMenu;

        /// <summary>
        /// Lets a plain Ping show its result without starting a stream; only StartStreaming sets
        /// this flag, and each failure path or the finalize step clears it.
        /// </summary>
        private bool _attemptToStartStreaming;

        //
        // IPv4 (bonne chance pour la partie IPv6)
        private const string __IP_REGEX = @"\b\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}\b";
        /// <summary>
        /// WriteSettings throws when the stored version is newer than this, and ReadSettings only
        /// loads versions from 1 up to this value.
        /// </summary>
        private const int JSON_VERSION = 1;

        public void Awake() {
            AsyncInitializerManager.Register(this, 1);
        }

        public IEnumerator AsyncInit() {
            // Waits one frame before looking up the child components.
            yield return null;

            // Passing true also finds wrappers on inactive children.
            _codec                      = _codecTransform.GetComponentInChildren<ITextMeshProDropdown_Wrapper>(true);
            _customResolution           = _customResolutionTransform.GetComponentInChildren<ITextMeshProDropdown_Wrapper>(true);
            _ip                         = _ipTransform.GetComponentInChildren<ITextMeshProInputField_Wrapper>(true);
            _port                       = _portTransform.GetComponentInChildren<ITextMeshProInputField_Wrapper>(true);

            _uiContextMenu              = GetComponentInParent<UIContextMenu>();
            // Unlike the other lookups, this one reads the transform itself and not its children.
            _pingResultLabel            = _pingResultLabelTransform.GetComponent<ITextMeshProUGUI_Wrapper>();
            _pingResultLabel.gameObject.SetActive(false);

            _codec.ClearOptions();
            // In both lists MPEG4 is at index 0 and HEVC at index 1, so the default indexes below
            // mean the same codec whichever vendor is found.
            if (SystemInfo.graphicsDeviceVendor.ToLower().Contains("nvidia")) {
                _codec.AddOptions(new System.Collections.Generic.List<string> { "MPEG4 (mp4)", "HEVC (NVIDIA)", "H264 (NVIDIA)" });
            } else {
                _codec.AddOptions(new System.Collections.Generic.List<string> { "MPEG4 (mp4)", "HEVC (AMD)", "H264 (AMD)" });
            }

            // A CaveUser gets index 0 (MPEG4), and every other user gets index 1 (HEVC).
            if (NotifyManager.instance.activeUser is CaveUser) {
                // Souci de performances, on prend l'encodeur MP4 qui utilise le processeur en priorité (connexion 4K)
                _codec.value = 0;
            } else {
                // H265 par défaut
                _codec.value = 1;
            }

            if (_animation != null) {
                _animation.gameObject.SetActive(false);
            }

            _ip.text                    = "127.0.0.1";  // Pour les tests
            _port.text                  = "9999";
            _frameRateSlider.value      = 60;
            _stopButton.interactable    = false;

            NotifyManager.instance.OnMessage                        += OnMessage;

            // The lock object is visible only when the active user is a ClassicUser.
            _classicLock.gameObject.SetActive(NotifyManager.instance.activeUser is ClassicUser);

            asyncInitDone = true;
        }

        private void Update() {
            if(asyncInitDone) {
                // If a ping result was shown at time 12.0, the hide time is 17.0, and the first
                // frame at or after 17.0 hides the label, resets the value to -1 and rebuilds the
                // layout.
                if (_hidePingResultNextEvent>-1 && Time.time >= _hidePingResultNextEvent) {
                    _hidePingResultNextEvent = -1;
                    _pingResultLabel.gameObject.SetActive(false);
                    _uiContextMenu.RebuildLayout();
                }
            }
        }

        public void OnDestroy() {
            // The handler is removed only while the manager instance still exists.
            if (NotifyManager.isInstantiated) {
                NotifyManager.instance.OnMessage                    -= OnMessage;
            }
            AsyncInitializerManager.Unregister(this);
        }

        private void OnMessage(MonoBehaviour sender, string message, params object[] parameters) {
            // For non-collaborative users, parameters[0] must be a bool: true subscribes to the
            // save and load events, false unsubscribes.
            if (message == "user_change" && sender is IUser) {
                if (!(sender is CollaborativeUser)) {
                    // Abonnement aux sauvegardes de paramètres qui se font à partir du User
                    if ((bool)parameters[0]) {
                        (sender as IUser).OnSaveSettings    += WriteSettings;
                        (sender as IUser).OnLoadSettings    += ReadSettings;
                    } else {
                        (sender as IUser).OnSaveSettings    -= WriteSettings;
                        (sender as IUser).OnLoadSettings    -= ReadSettings;
                    }
                } else {
                    // The comparisons are strict in both dimensions: a camera larger than
                    // R_FHD_size gets all four options, while a camera larger than R_HD_size but
                    // not R_FHD_size gets Natif, 720p and 480p.
                    var c1 = new Vector2(CollaborativeUser.instance.mainCamera.pixelWidth, CollaborativeUser.instance.mainCamera.pixelHeight);
                    _customResolution.ClearOptions();
                    if (c1.x > VideoSettings.R_FHD_size.x && c1.y > VideoSettings.R_FHD_size.y) {
                        _customResolution.AddOptions(new System.Collections.Generic.List<string> { "Natif", "1080p", "720p", "480p" });
                    } else if (c1.x > VideoSettings.R_HD_size.x && c1.y > VideoSettings.R_HD_size.y) {
                        _customResolution.AddOptions(new System.Collections.Generic.List<string> { "Natif", "720p", "480p" });
                    } else if (c1.x > VideoSettings.R_SD_size.x && c1.y > VideoSettings.R_SD_size.y) {
                        _customResolution.AddOptions(new System.Collections.Generic.List<string> { "Natif", "480p" });
                    } else {
                        _customResolution.AddOptions(new System.Collections.Generic.List<string> { "Natif" });
                    }
                }
            }
        }

        /// <summary>
        /// Streaming does not start here: this only flags the attempt and pings, and PingSuccess
        /// finishes the start. If no ICameraStreamer is found, nothing happens.
        /// </summary>
        public void StartStreaming() {
            if(_cameraStreamer == null) {
                _cameraStreamer = CollaborativeUser.instance.mainCamera.GetComponent<ICameraStreamer>();
            }

            if(_cameraStreamer != null) {
                _attemptToStartStreaming = true;
                Ping();
            }
        }

        /// <summary>
        /// Reads the IP, port, codec, frame rate and resolution when the ping succeeds, not when
        /// the button was pressed.
        /// </summary>
        private void FinalizeStartStreaming() {
            _attemptToStartStreaming                = false;

            _cameraStreamer.ip                      = _ip.text;
            _cameraStreamer.port                    = _port.text;
            _cameraStreamer.codec                   = VideoSettings.CodecDropdownToString(_codec.options[_codec.value].text);
            _cameraStreamer.fps                     = _frameRateSlider.value.ToString();
            // Also outputs _customRes, which is passed on to the streamer's StartStreaming.
            _cameraStreamer.resolution              = VideoSettings.ResolutionDropdownToString(out var _customRes, _customResolution.options[_customResolution.value].text, CollaborativeUser.instance.mainCamera);

            // The callback given to the streamer runs StopStreaming, which resets the buttons and
            // the animation.
            var success = _cameraStreamer.StartStreaming(CollaborativeUser.instance.mainCamera, _customRes, () => {
                StopStreaming();
            });

            _startButton.interactable               = !success;
            _stopButton.interactable                = success;

            _animation.gameObject.SetActive(true);
        }

        public void StopStreaming() {
            if (_cameraStreamer != null) {
                _cameraStreamer.StopStreaming();

                _animation.gameObject.SetActive(false);
                _startButton.interactable           = true; 
                _stopButton.interactable            = false;
            }
        }

        public void Ping() {
            var ip = _ip.text;

            _pingResultLabel.gameObject.SetActive(true);

            // With a valid format the label stays shown until a ping callback sets the hide time;
            // with an invalid format it hides after 5 seconds.
            if (Regex.Match(ip, __IP_REGEX).Success) {
                _pingResultLabel.color              = Color.cyan;
                _pingResultLabel.text               = "Ping en cours...";

                // The result comes back later through PingSuccess or PingFailure.
                Network.PingRemote(_ip.text, PingSuccess, PingFailure);
            } else {
                _pingResultLabel.color              = Color.red;
                _pingResultLabel.text               = "Le format de l'adresse IP n'est pas valide";
                _attemptToStartStreaming            = false;

                _hidePingResultNextEvent            = Time.time + 5;
            }

            // Rebuilds the menu layout because the label's visibility or text has changed.
            _uiContextMenu.RebuildLayout();
        }

        private void PingSuccess() {
            _pingResultLabel.gameObject.SetActive(true);
            _pingResultLabel.color                  = Color.green;
            _pingResultLabel.text                   = "L'adresse spécifiée est accessible";

            _hidePingResultNextEvent                = Time.time + 5;

            _uiContextMenu.RebuildLayout();



            // A ping started from StartStreaming continues into the stream start; a manual ping
            // ends here.
            if (_attemptToStartStreaming) {
                FinalizeStartStreaming();
            }
        }

        private void PingFailure() {
            _pingResultLabel.gameObject.SetActive(true);
            _pingResultLabel.color                  = Color.red;
            _pingResultLabel.text                   = "L'adresse spécifiée n'est pas accessible";
            _attemptToStartStreaming                = false;

            _hidePingResultNextEvent                = Time.time + 5;

            _uiContextMenu.RebuildLayout();
        }

        /// <summary>
        /// Throws before writing anything if the stored block has a newer version, so that data is
        /// not overwritten in the older format.
        /// </summary>
        private void WriteSettings(JSONNode settingsNode, JSONNode appNode) {    
            JSONNode    app         = appNode["streaming"].AsObject;

            if(app["version"].AsInt > JSON_VERSION) {
                throw new JSON.VersionException(JSON_VERSION, app["version"].AsInt);
            }

            // Version // Mise à jour du JSON
            app["version"].AsInt    = JSON_VERSION;

            // Valeurs
            app["ip"]               = _ip.text;
            app["port"]             = _port.text;
            app["codec"].AsInt      = _codec.value;
            // The cast to int drops any fraction of the slider value.
            app["frameRate"].AsInt  = (int)_frameRateSlider.value;
        }

        private void ReadSettings(JSONNode settingsNode, JSONNode appNode) {
            if (appNode != null) {
                JSONNode    app         = appNode["streaming"].AsObject;
                // A missing version reads as 0, which the check below rejects, so nothing is
                // loaded.
                int         version     = app["version"].GetInt(0);

                if(version > 0 && version <= JSON_VERSION) {
                    _ip.text                = app["ip"];
                    _port.text              = app["port"];
                    // Falls back to index 2 when no codec is stored, and the frame rate keeps its
                    // current slider value when none is stored.
                    _codec.value            = app["codec"].GetInt(2);
                    _frameRateSlider.SetValue(app["frameRate"].GetInt((int)_frameRateSlider.value));
                }
            }
        }
    }
}
