#define DEBUG_XR

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using UnityEngine;
using ZALRAZO.License;
using ZALRAZO.Unity.License;
using ZALRAZO.Unity.XR.UI;
using ZALRAZO.Unity;
using ZALRAZO.Unity.Controller;
using ZALRAZO.Utils.Log;
using ZALRAZO.Utils;

namespace ZALRAZO.Unity.XR
{
    [AddComponentMenu("ZALRAZO/XR/Player (XRPlayer)")]
    public class XRPlayer : MonoBehaviour, ISerializationCallbackReceiver, IAsyncInitable
    {
        public static readonly string[] userDisplayNames = new string[] { "Classic (Standard PC)", "Cave (Multi-Face VR System by ZALRAZO)", "Rift (Headset by Oculus using OVR)", "Vive (Headset by HTC using SteamVR)", "Quest (Headset by Oculus using OVR)" };
        public static readonly string[] userDisplayNamesMobile = new string[] { "Android (Mobile platform using Android 7.1.1)" };

        [NonSerialized] static XRUser? _runtimeUser = null; // set only once at launch, never changes during game play
        [NonSerialized] static bool? _runtimeCollaborative = null; // set only once at launch, never changes during game play

        #region Private members

        MethodInfo applyPlayerSettingsMethod;
        MethodInfo getOrCreatePlayerSettingsMethod;

        #endregion 

        #region Optional inspector fields

        [SerializeField]
        private XRSettings _settings = null;
        [SerializeField] bool _assist = true;
        [SerializeField] string _applicationReference = string.Empty;
        [SerializeField] ApplicationLicense _applicationLicense = null;
        [SerializeField] DeveloperLicense _developerLicense = null;

        public GameObject root = null;

        #endregion

        #region Runtime assigned inspector fields

        [SerializeField, Required] GameObject _currentUser = null;
        IUser _currentIUser;

        #endregion

        #region Optional runtime assigned inspector fields

        public GameObject assistant = null;

        #endregion

        #region Required runtime assigned inspector fields

        [SerializeField, Required] UIRoot _ui = null;

        [SerializeField, Required] GameObject _commonAnchor = null;
        [SerializeField, Required] GameObject _devicesAnchor = null;

        #endregion

        #region Private fields

        Vector3 _worldPositionBeforeTP;
        Quaternion _worldRotationBeforeTP;
        bool _movedToLicense = false;
        bool _questLicenseRestored = false;

        bool updateAfterDeserialize = false;

        #endregion

        #region Static members

        static ZALRAZO.Utils.Log.ILogger _logger = null;

        #endregion


        #region IAsyncInitable implementation

        /// <summary>
        /// Is the asynchronous initializer ended ?
        /// </summary>
        public bool asyncInitDone { get; private set; }

        /// <summary>
        /// Family of the asynchronous initializer.
        /// </summary>
        public string asyncInitFamily { get { return "000_XR_PLAYER"; } }

        #endregion

        #region Public properties

        public XRSettings settings
        {
            get
            {
                if (_settings == null)
                {
                    AssignPlayerSettings();
                }
                return _settings;
            }
            set => _settings = value;
        }

        /// <summary>
        /// Get or set the license of the application, for CAVE and MOBILE(android) only
        /// </summary>
        public ApplicationLicense applicationLicense
        {
            get => _applicationLicense;
            private set => _applicationLicense = value;
        }

        /// <summary>
        /// Get or set the license for the developer
        /// </summary>
        public DeveloperLicense developerLicense
        {
            get => _developerLicense;
            private set => _developerLicense = value;
        }

        /// <summary>
        /// Create or to get the settings from the corresponding asset/script/classe : XRPlayerEditor.
        /// </summary>
        /// <returns>XRSettings or null.</returns>
        private XRSettings CreatePlayerSettings()
        {
            XRSettings settings = null;
            // Logic to create or to get the default XRSettings from the scriptable XRPlayerEditor.
            // Not here but in the "editor" project.
            if (PlayMode.isEditor && !PlayMode.application.isPlaying)
            {
                if(getOrCreatePlayerSettingsMethod == null)
                {
                    Type t = TypeCache.GetType("ZALRAZO.Unity.XR.XRPlayerEditor");
                    if (t != null)
                    {
                        getOrCreatePlayerSettingsMethod = t.GetMethod("GetOrCreatePlayerSettings", BindingFlags.FlattenHierarchy | BindingFlags.Static | BindingFlags.Public);
                        if (getOrCreatePlayerSettingsMethod != null)
                        {
                            Log("GetOrCreatePlayerSettings found in assembly {0}", t.Assembly.FullName);
                        }
                    }    
                }

                if(getOrCreatePlayerSettingsMethod != null)
                {
                    Debug.LogFormat("XRPlayerEditor.GetOrCreatePlayerSettings");
                    settings = (XRSettings) getOrCreatePlayerSettingsMethod.Invoke(null, new object[] {});
                }
                else
                {
                    Debug.LogWarningFormat("XRPlayerEditor.GetOrCreatePlayerSettings not found in ANY assembly !");
                }
            }
            return settings;
        }

        [ContextMenu("Create or assign default XRSettings")]
        private void AssignPlayerSettings()
        {
            _settings = CreatePlayerSettings();
        }

        /// <summary>
        /// Get or set the user (where set happens only if editor and not playing)
        /// </summary>
        public XRUser user
        {
            get => settings.user;
            set
            {
                if(!EditorUtils.prefabStageActive)
                {
                    Log("Set settings.user value {0}", value);
                    settings.user = value;
                    if (!PlayMode.application.isPlaying) // OnUserChange is already activated in Awake when gameplay starts
                    {
                        OnUserChange();
                    }
                }
            }
        }

        public bool assist
        {
            get => settings.assist;
            set
            {
                settings.assist = value;
                if (!PlayMode.application.isPlaying) // OnCollaborativeChange is already activated in Awake when gameplay starts
                {
                    OnAssistChange(settings.assist);
                }
            }
        }

        public bool editPlayerSettings
        {
            get => settings.editPlayerSettings;
            set => settings.editPlayerSettings = value;
        }

        public bool editEyeMask
        {
            get => settings.editEyeMask;
            set => settings.editEyeMask = value;
        }

        public bool editVRDevice
        {
            get => settings.editVRDevice;
            set => settings.editVRDevice = value;
        }

        public bool editApiRendering
        {
            get => settings.editApiRendering;
            set => settings.editApiRendering = value;
        }

        public bool editRunInBackground
        {
            get => settings.editRunInBackground;
            set => settings.editRunInBackground = value;
        }

        public bool editSplashScreenShow
        {
            get => settings.editSplashScreenShow;
            set => settings.editSplashScreenShow = value;
        }

        public bool editGpuSkinning
        {
            get => settings.editGpuSkinning;
            set => settings.editGpuSkinning = value;
        }

        public bool editIcons
        {
            get => settings.editIcons;
            set => settings.editIcons = value;
        }

        public static string applicationReference { get; private set; }

        public UIRoot ui => _ui;

        public GameObject commonAnchor => _commonAnchor;

        public GameObject devicesAnchor => _devicesAnchor;

        #endregion

        void OnApplicationQuit() // OnApplicationQuit is called before OnDestroy
        {
            _runtimeUser = null;
            _runtimeCollaborative = null;
        }

        public void Awake()
        {
            Log("Awake");

            AsyncInitializerManager.Register(this, 1);

            XRCamera.OnChange += XRCameraChange;

            // AsyncInitializerManager use the creation of templates
            var dp = new DynamicParent();

            if (string.IsNullOrEmpty(applicationReference))
            {
                applicationReference = _applicationReference;
            }
            if (XREnvironment.applicationReference != applicationReference)
            {
                XREnvironment.applicationReference = applicationReference;
            }

            // Read-only parameters, defined once in the entry point of the application
            if (_runtimeUser == null)
            {
                if(settings == null)
                {
                    PlayMode.Quit();
                    throw new Exception("Missing XRSettings ◀ Application will be STOPPED as soon as possible");
                }
                _runtimeUser = settings.user;
                Log("Set _runtimeUser to settings.user value {0}", settings.user);
            }
            if (_runtimeCollaborative == null)
            {
                _runtimeCollaborative = _assist;
            }

            if (_currentUser == null)
            {
                PlayMode.Quit();
                throw new Exception("Current user is null ◀ Application will be STOPPED as soon as possible");
            }

            if (GetIUser() == null)
            {
                PlayMode.Quit();
                throw new Exception("Current user is null ◀ Application will be STOPPED as soon as possible");
            }

            if (PlayMode.application.isPlaying)
            {
                ControllerInput.ClearPointerCounter();

                ReplayManager.GetOrCreateInstance();

                NotifyManager.GetOrCreateInstance(true);

#if PUBLIC_RELEASE
                Log("PUBLIC_RELEASE is defined");
#else
                Log("PUBLIC_RELEASE is not set");
#endif
                if (applicationLicense != null)
                {
                    applicationLicense.OnGetProductName = () =>
                    {
                        return XREnvironment.productName;
                    };

                    applicationLicense.OnGetLicenseTarget = () =>
                    {
                        return _runtimeUser.Value.ToString().ToLower();
                    };

                    applicationLicense.Init(true);
                    applicationLicense.OnLicenseStateChanged += OnApplicationLicenseStateChanged;

                    applicationLicense.OnLicenseCheck += OnApplicationLicenseCheck;
                    applicationLicense.UILicenceCreationEvent += o =>
                    {
                        IUser user = GetIUser();

                        if(user is ClassicUser)
                        {
                            ClassicUser cuser = user as ClassicUser;
                            if (cuser.input.mapping == Mapping.Desktop || cuser.input.mapping == Mapping.Laptop)
                            {
                                if (o == null)
                                {
                                    Cursor.lockState = CursorLockMode.Locked;
                                    Cursor.visible = false;
                                }
                                else
                                {
                                    Cursor.lockState = CursorLockMode.None;
                                    Cursor.visible = true;
                                }
                            }
                        }
                    };
                }
                else
                {
                    Log("ApplicationLicense instance not found");
                }

                Log("DEVELOPER_LICENSE is not set");
            }

            CheckUserType();

            OnUserChange();

            _currentUser.SetActive(false);
            _currentUser.SetActive(true);

            (GetIUser() as UserBase).AwakeInit();

            if (assistant != null)
            {
                assistant.GetComponent<CollaborativeUser>().UI = _ui;
                if(_runtimeCollaborative.Value)
                {
                    assistant.SetActive(false);
                }
                (assistant.GetComponent<IUser>() as UserBase).AwakeInit();

                OnAssistChange(_runtimeCollaborative.Value);
            }

            if(AsyncSceneLoaderBase.masterInstance != null)
            {
                (AsyncSceneLoaderBase.masterInstance as AsyncSceneLoader).SetupUsersReferences(GetIUser(), assistant == null ? null : assistant.GetComponent<IUser>());
                AsyncSceneLoaderBase.masterInstance.FinalizeLoadingScreens(this);
            }
            else
            {
                AsyncInitializerManager.instance.locked = false;
            }
        }

        void CheckUserType()
        {
            if((int)GetIUser().userType != (int)_runtimeUser.Value)
            {
                GameObject obj = null;
                switch (_runtimeUser.Value)
                {
                    case XRUser.Classic:
                        obj = Instantiate(Pool<GameObject>.Get("ClassicUser", typeof(PrefabPool)), _currentUser.transform.parent);
                        break;

                    case XRUser.Cave:
                        obj = Instantiate(Pool<GameObject>.Get("CaveUser", typeof(PrefabPool)), _currentUser.transform.parent);
                        break;

                    case XRUser.Rift:
                        obj = Instantiate(Pool<GameObject>.Get("RiftUser", typeof(PrefabPool)), _currentUser.transform.parent);
                        break;

                    case XRUser.Vive:
                        obj = Instantiate(Pool<GameObject>.Get("ViveUser", typeof(PrefabPool)), _currentUser.transform.parent);
                        break;

                    case XRUser.Quest:
                        obj = Instantiate(Pool<GameObject>.Get("QuestUser", typeof(PrefabPool)), _currentUser.transform.parent);
                        break;

                    case XRUser.Android:
                        obj = Instantiate(Pool<GameObject>.Get("AndroidUser", typeof(PrefabPool)), _currentUser.transform.parent);
                        break;
                }

                if(obj != null)
                {
                    obj.transform.position = new Vector3(_currentUser.transform.position.x, _currentUser.transform.position.y, _currentUser.transform.position.z);
                    obj.transform.rotation = _currentUser.transform.rotation;

                    UserBase component = obj.GetComponent<UserBase>();
                    component.anchors.common = _commonAnchor;
                    component.anchors.devices = _devicesAnchor;
                    Destroy(_currentUser);
                    _currentUser = obj;
                    _currentIUser = _currentUser.GetComponent<IUser>();
                }
            }
        }

        LicenseCheck OnApplicationLicenseCheck(LicenseBase licenseBase)
        {
            LicenseCheck check = LicenseCheck.INVALID_DECLICENSETARGET;

            if (_runtimeUser.Value == XRUser.Classic && licenseBase.classicSupported)
            {
                check = LicenseCheck.VALID;
            }
            else if (_runtimeUser.Value == XRUser.Cave && licenseBase.caveSupported)
            {
                check = LicenseCheck.VALID;
            }
            else if (_runtimeUser.Value == XRUser.Rift && licenseBase.riftSupported)
            {
                check = LicenseCheck.VALID;
            }
            else if (_runtimeUser.Value == XRUser.Vive && licenseBase.viveSupported)
            {
                check = LicenseCheck.VALID;
            }
            else if (_runtimeUser.Value == XRUser.Quest && licenseBase.questSupported)
            {
                check = LicenseCheck.VALID;
            }
            else if (_runtimeUser.Value == XRUser.Android && licenseBase.androidSupported)
            {
                check = LicenseCheck.VALID;
            }

            return check;
        }

        void OnApplicationLicenseStateChanged(int newValue)
        {
            LicenseState licenseState = (LicenseState)newValue;

            NotifyManager.SendMessage(this, "license_state_changed", licenseState, applicationLicense.pack, applicationLicense.features);
        }

        public IEnumerator AsyncInit()
        {
            yield return NotifyManager.highlight.Init();

            UserBase currentUserBase = GetIUser() as UserBase;
            yield return currentUserBase.StartInit();

            if (assistant != null)
            {
                yield return (assistant.GetComponent<IUser>() as UserBase).StartInit();
            }
            yield return _ui.Init(assistant != null ? assistant.GetComponent<IUser>() : null);
            yield return null;

            // To force a first (after Awake) read of the ui by host user
            NotifyManager.SendMessage(currentUserBase, "user_change", true);
            if (assistant != null)
            {
                NotifyManager.SendMessage((assistant.GetComponent<IUser>() as UserBase), "user_change", true);
            }

            yield return null;
            yield return null;

            if (AsyncSceneLoaderBase.masterInstance == null) // only once !
            {
                if(currentUserBase != null && currentUserBase.manifestData != null)
                {
                    UserGenderSpawn spawn = UserGenderSpawn.GetGenderSpawn(currentUserBase.manifestData.gender);
                    if(spawn != null)
                    {
                        GetIUser().transform.parent.SetPositionAndRotation(spawn.transform.position, spawn.transform.rotation);
                        NotifyManager.SendMessage(this, "request_move_activity_launcher");
                    }
                }
            }

            asyncInitDone = true;
            yield break;
        }

        void Update()
        {
            if(PlayMode.application.isPlaying && applicationLicense != null)
            {
                // Needed in case of a problem of http/https call (like in oculus) 
                applicationLicense.ManualUpdate();

                IUser user = GetIUser();
                if(user is QuestUser)
                {
                    if (applicationLicense.licenseState == LicenseState.Signed_Active && !_questLicenseRestored)
                    {
                        if (_movedToLicense)
                        {
                            _questLicenseRestored = true;
                            
                            user.transform.parent.SetPositionAndRotation(_worldPositionBeforeTP, _worldRotationBeforeTP);
                        }
                        _movedToLicense = true;
                    }

                    if(AsyncSceneLoaderBase.masterInstance == null || AsyncSceneLoaderBase.masterInstance.loadingDone)
                    {
                        if(!_movedToLicense)
                        {
                            _worldPositionBeforeTP = user.transform.parent.position;
                            _worldRotationBeforeTP = user.transform.parent.rotation;

                            DebugPlayerSlot slot = applicationLicense.licenseInput.transform.GetComponentInChildren<DebugPlayerSlot>();
                            user.transform.parent.SetPositionAndRotation(slot.transform.position, slot.transform.rotation);
                            _movedToLicense = true;
                        }
                    }
                }
            }
        }

        public void OnDestroy()
        {
            AsyncInitializerManager.Unregister(this);

            if(applicationLicense != null)
            {
                applicationLicense.OnGetProductName = null;
                applicationLicense.OnGetLicenseTarget = null;
                applicationLicense.OnLicenseCheck -= OnApplicationLicenseCheck;
            }

            XRCamera.OnChange -= XRCameraChange;
        }

        #region Serialization methods

        public void OnBeforeSerialize()
        {
        }

        public void OnAfterDeserialize()
        {
            updateAfterDeserialize = true;
        }

        #endregion

        #region Editor specific methods

        /// <summary>
        /// Unity events callback
        /// </summary>
        void OnValidate()
        {
            if (EditorUtils.prefabStageActive || !updateAfterDeserialize)
            {
                _settings = null;

                if (root)
                {
                    if(!Math3d.V3Equal(root.transform.localPosition, Vector3.zero))
                    {
                        logger.Info("OnValidate set root localPosition from {1} to {2} ", this, root.transform.localPosition, Vector3.zero);
                        root.transform.localPosition = Vector3.zero;
                    }
                    if(!Math3d.QuaternionEqual(root.transform.localRotation, Quaternion.identity))
                    {
                        logger.Info("OnValidate set root localRotation from {1} to {2} ", this, root.transform.localRotation, Quaternion.identity);
                        root.transform.localRotation = Quaternion.identity;
                    }
                }
                return;
            }

            if (updateAfterDeserialize)
            {
                if (!PlayMode.application.isPlaying && !string.IsNullOrEmpty(XREnvironment.applicationReference))
                {
                    if (XREnvironment.applicationReference != _applicationReference)
                    {
                        _applicationReference = XREnvironment.applicationReference;
                    }
                }

                if (_settings != null && PlayMode.isEditor && !PlayMode.application.isPlaying && !PlayMode.application.AboutToPlay && _currentUser != null)
                {
                    OnUserChange();
                    OnAssistChange(_settings.assist);

                    // Apply playersettings via player prefab in editor
                    if (editPlayerSettings)
                    {
                        if (applyPlayerSettingsMethod == null)
                        {
                            List<Type> list = TypeCache.types;
                            int count = list.Count;
                            for (int i = 0; i < count; i++)
                            {
                                if (list[i].Name.Contains("XRPlayerEditor"))
                                {
                                    applyPlayerSettingsMethod = list[i].GetMethod("ApplyPlayerSettings", BindingFlags.FlattenHierarchy | BindingFlags.Static | BindingFlags.Public);
                                    if (applyPlayerSettingsMethod != null)
                                    {
                                        Log("ApplyPlayerSettings found in assembly {0}", list[i].Assembly.FullName);
                                        break;
                                    }
                                }
                            }
                        }

                        if (applyPlayerSettingsMethod != null)
                        {
                            Log("XRPlayerEditor.ApplyPlayerSettings {0} from {1}", user, gameObject.Path());
                            if (PlayMode.editor.isStopped)
                            {
                                applyPlayerSettingsMethod.Invoke(null, new object[] { user, this });
                            }
                        }
                        else
                        {
                            Debug.LogWarningFormat("XRPlayerEditor.ApplyPlayerSettings not found in ANY assembly !", user);
                        }
                    }
                }
                updateAfterDeserialize = false;
            }
        }

        #endregion

        #region OnChange methods

        /// <summary>
        /// Callback from the get accessor of user
        /// </summary>
        public void OnUserChange()
        {
            Log("OnUserChange: GetUser = {0}  GetIUser = {1}", GetUser(), GetIUser());
            if (_currentUser != null)
            {
                _currentUser.SetActive(true);
            }
            if (editEyeMask)
            {
                XRCameraChange(GetComponentsInChildren<XRCamera>().ToList().AsReadOnly());
            }

            if (!EditorUtils.prefabStageActive)
            {
                IUser user = GetIUser();
                if (!user.IsDestroyed())
                {
                    if (PlayMode.isEditor && PlayMode.editor.isStopped) // do not check license in editor when not playing
                    {
                        user.CheckLicense();
                    }

                    Log("_user = {0}  _runtimeUser = {1}", this.user, _runtimeUser);
                }
            }

        }

        /// <summary>
        /// Callback from the get accessor of assist
        /// </summary>
        public void OnAssistChange(bool assist)
        {
            if (assistant && assistant.activeInHierarchy != assist)
            {
                assistant.SetActive(assist);
            }

            if (_ui != null && assistant && _ui.screen.gameObject.activeInHierarchy != assist)
            {
                _ui.screen.gameObject.SetActive(assist);
            }
        }

        #endregion

        #region Public methods

        public GameObject GetUser()
        {
            return _currentUser;
        }

        public IUser GetIUser()
        {
            if(_currentIUser == null && _currentUser != null)
            {
                _currentIUser = _currentUser.GetComponent<IUser>();
            }
            return _currentIUser;
        }

        public static string GetCommonProductName()
        {
            string name = string.Empty;
            if (PlayMode.application.isPlaying)
            {
                if (!string.IsNullOrEmpty(applicationReference))
                {
                    string environment = !string.IsNullOrEmpty(applicationReference) ? applicationReference : "APP";
                    name = string.Format("ZALRAZO.Unity.{0}", environment);
                }
            }
            else
            {
                XRPlayer player = FindObjectOfType<XRPlayer>();
                if (player != null)
                {
                    string environment = !string.IsNullOrEmpty(player._applicationReference) ? player._applicationReference : "APP";
                    name = string.Format("ZALRAZO.Unity.{0}", environment);
                }
                else
                {
                    name = "ZALRAZO.Unity";
                }
            }
            return name;
        }

        public string GetProductName()
        {
            return string.Format("{0}.{1}", GetCommonProductName(), user.ToString().ToUpper());
        }

        #endregion

        void XRCameraChange(ReadOnlyCollection<XRCamera> cameras)
        {
            List<Camera> list = new List<Camera>();

            foreach (XRCamera camera in cameras)
            {
                if (camera.renderTo == XRCamera.Type.Assist)
                {
                    list.Add(camera.camera);
                }
            }

            AssistCameraChange(list);
        }

        void AssistCameraChange(List<Camera> cameras)
        {
            StereoTargetEyeMask maskFromUser = StereoTargetEyeMask.None;
            if (user == XRUser.Cave)
            {
                maskFromUser = StereoTargetEyeMask.Both;
            }

            foreach (Camera camera in cameras)
            {
                if (camera.stereoTargetEye != maskFromUser)
                {
                    Log("Set [{0}] eyeMask to {1}", camera.gameObject.Path(), maskFromUser);
                    camera.stereoTargetEye = maskFromUser;
                    if (!UnityEngine.Application.isPlaying)
                    {
                        EditorUtils.SetDirty(camera);
                    }
                }
            }
        }

        #region Logs

        public static ZALRAZO.Utils.Log.ILogger logger
        {
            get
            {
                if(_logger == null)
                {
                    ILogging iLogging = Implementator.Get<ILogging>();
                    if(iLogging != null)
                    {
                        _logger = iLogging.Get("UnityLogger", "XR");
                    }
                }
                return _logger;
            }
        }
        [System.Diagnostics.Conditional("DEBUG_XR")]
        public static void Log(string format, params object[] paramList)
        {
            logger.Info(format, paramList);
        }
        
        [System.Diagnostics.Conditional("DEBUG_XR")]
        public static void LogWarning(string format, params object[] paramList)
        {
            logger.Warn(format, paramList);
        }

        [System.Diagnostics.Conditional("DEBUG_XR")]
        public static void LogError(string format, params object[] paramList)
        {
            logger.Error(format, paramList);
        }

        #endregion

    }

}
