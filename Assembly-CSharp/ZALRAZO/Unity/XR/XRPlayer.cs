using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Unity;
using ZALRAZO.Core.Unity.Utils;
using ZALRAZO.Core.Unity.Extensions;
using ZALRAZO.Core.Extensions;
using ZALRAZO.Unity.XR.UI;
using ZALRAZO.License;
using System.Reflection;
using ZALRAZO.Core.Unity.Audio;
using ZALRAZO.Odoo;
using ZALRAZO.Odoo.License;
using ZALRAZO.Core;
using UnityEngine.SceneManagement;
using ZALRAZO.Core.Unity.UI;
using ZALRAZO.Core.Utils.Network;
using ZALRAZO.Core.Unity.Events;
using ZALRAZO.Core.Utils;
using UI = ZALRAZO.Unity.XR.UI;
using ZALRAZO.Unity.License;
using Debug = UnityEngine.Debug;
using ZALRAZO.Core.Unity.Interfaces;

#if UNITY_5_3_OR_NEWER
using Object = UnityEngine.Object;
#endif

namespace ZALRAZO.Unity.XR
{
    [AddComponentMenu("ZALRAZO/XR/Player (XRPlayer)")]
    public class XRPlayer : ZALRAZO.Core.Unity.AsyncInit.SimpleAsyncInitable, ISerializationCallbackReceiver
    {
        [SerializeField]
        private string _applicationReference = string.Empty;

        private MethodInfo _applyPlayerSettingsMethod;
        private MethodInfo _getOrCreatePlayerSettingsMethod;

        public override string asyncInitFamily => CoreAsyncInitFamiliesData.INIT_LOADING;

        [SerializeField]
        private XRSettings _settings;
        public XRSettings settings
        {
            get
            {
                if (_settings == null)
                {
                    this.AssignPlayerSettings();
                }
                return this._settings;
            }
            set
            {
                this._settings = value;
            }
        }

        [SerializeField]
        private ApplicationLicense _applicationLicense;
        public ApplicationLicense applicationLicense
        {
            get { return this._applicationLicense; }
            private set
            {
                this._applicationLicense = value;
            }
        }
        public LicenseBase licenseBase { get => applicationLicense; }

        private XRSettings CreatePlayerSettings()
        {
            XRSettings settings_ = null;

            if (PlayMode.isEditor && !PlayMode.application.isPlaying)
            {
                if (this._getOrCreatePlayerSettingsMethod == null)
                {
                    var type_ = TypeCache.GetType("ZALRAZO.Unity.XR.XRPlayerEditor");

                    if (type_ != null)
                    {
                        this._getOrCreatePlayerSettingsMethod = type_.GetMethod("GetOrCreatePlayerSettings", BindingFlags.Static|BindingFlags.Public);

                        if (this._getOrCreatePlayerSettingsMethod != null)
                        {
                            XRLogger.Log("GetOrCreatePlayerSettings found in assembly {0}", type_.Assembly.FullName);
                        }
                    }
                }

                if (this._getOrCreatePlayerSettingsMethod != null)
                {
                    Debug.LogFormat("XRPlayerEditor.GetOrCreatePlayerSettings");
                    settings_ = (XRSettings)this._getOrCreatePlayerSettingsMethod.Invoke(null, new object[] { });
                }
                else
                {
                    Debug.LogWarningFormat("XRPlayerEditor.GetOrCreatePlayerSettings not found in ANY assembly !");
                }
            }
            return settings_;
        }

        [ContextMenu("Create or assign default XRSettings")]
        private void AssignPlayerSettings()
        {
            this._settings = CreatePlayerSettings();
        }

        public XRUser user
        {
            get { return settings.user; }
            set
            {
                if (!EditorUtils.prefabStageActive)
                {
                    XRLogger.Log("Set settings.user value {0}", value);
                    settings.user = value;
                    if (!PlayMode.application.isPlaying)
                    {
                        OnUserChange();
                    }
                }
            }
        }

        #region MOVE_TO_CORE_UNITY

        public static string applicationReference { get; private set; }
        private bool _updateAfterDeserialize = false;

        /// <summary>
        /// The root of the user
        /// </summary>
        public GameObject root;

        /// <summary>
        /// The user that will be use in the scene
        /// </summary>
        [SerializeField]
        [Required]
        private GameObject _currentUser;

        /// <summary>
        /// The user used in the scene
        /// </summary>
        private IUser _currentIUser;

        /// <summary>
        /// The assistant that will be use in the scene
        /// </summary>
        public GameObject assistant;

        /// <summary>
        /// The User Interface
        /// </summary>
        [SerializeField]
        [Required]
        private UI.UIRoot _ui;
        public UI.UIRoot ui { get => _ui; }

        /// <summary>
        /// The common anchor points
        /// </summary>
        [SerializeField]
        [Required]
        private GameObject _commonAnchor;
        public GameObject commonAnchor => _commonAnchor;

        /// <summary>
        /// The device anchor points
        /// </summary>
        [SerializeField]
        [Required]
        private GameObject _devicesAnchor;
        public GameObject devicesAnchor => _devicesAnchor;

        /// <summary>
        /// The current used user
        /// </summary>
        [NonSerialized]
        private static XRUser? _runtimeUser;

        private Vector3 _worldPositionBeforeTP;
        private Quaternion _worldRotationBeforeTP;

        /// <summary>
        /// Remove static property
        /// </summary>
        private void OnApplicationQuit()
        {
            _runtimeUser = null;
        }

        /// <summary>
        /// Initialize the player
        /// </summary>
        public override void Awake()
        {
            // If there is already a player loaded do the destruction
            if (AsyncSceneLoader.masterInstance != null && AsyncSceneLoader.masterInstance.mainPlayer != null && AsyncSceneLoader.masterInstance.mainPlayer != this)
            {
                this.enabled = false;
                UnityEngine.Object.DestroyImmediate(gameObject);
                return;
            }

            XRLogger.Log("Awake");
            base.Awake();

            XRCamera.OnChange += XRCameraChange;

            //Odoo
            OdooTicketMetaData.AppendSoftwareInfo -= OdooTicketXRPlayerData.AppendApplicationData;
            OdooTicketMetaData.AppendSoftwareInfo += OdooTicketXRPlayerData.AppendApplicationData;
            OdooTicketMetaData.OnGetProjectTag -= OnGetProjectTag;
            OdooTicketMetaData.OnGetProjectTag += OnGetProjectTag;

            AndroidPathUtils.RequestFilePermissions();

            // Creating a DynamicParent here to be sure that it persists through scenes. This way it is more easier to find it.
            new DynamicParent();

            if (String.IsNullOrEmpty(XRPlayer.applicationReference))
            {
                XRPlayer.applicationReference = _applicationReference;
            }
            if (XREnvironment.applicationReference != XRPlayer.applicationReference)
            {
                XREnvironment.applicationReference = XRPlayer.applicationReference;
            }
            if (!_runtimeUser.HasValue)
            {
                //User not spawn !
                if (this.settings == null)
                {
                    PlayMode.Quit();
                    throw new Exception("Missing XRSettings ◀ Application will be STOPPED as soon as possible");
                }

                _runtimeUser = settings.user;
                XRLogger.Log("Set _runtimeUser to settings.user value {0}", settings.user);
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
            }

            CheckUserType();

            this.OnUserChange();
            if(this._currentUser != null)
            {
                this._currentUser.SetActive(false);
                this._currentUser.SetActive(true);
            }
            (GetIUser() as UserBase).AwakeInit();

            if (!this.assistant.IsComponentDestroyed())
            {
                this.assistant.GetComponent<CollaborativeUser>().ui = _ui;

                bool delayed_ = CollaborativeUser._delayedAwake;
                CollaborativeUser._delayedAwake = false;

                (this.assistant.GetComponent<IUser>() as UserBase).AwakeInit();
                if(delayed_)
                {
                    (this.assistant.GetComponent<IUser>() as UserBase).OnEnable();
                }
            }

            if (AsyncSceneLoader.masterInstance != null)
            {
                IUser assistant_ = null;

                if (!this.assistant.IsComponentDestroyed())
                {
                    assistant_ = this.assistant.GetComponent<IUser>();
                }

                (AsyncSceneLoader.masterInstance as AsyncSceneLoader).SetupUsersReferences(GetIUser(), assistant_);

                AsyncSceneLoader.masterInstance.FinalizeLoadingScreens(this);
            }
            else
            {
                AsyncInitializerManager.instance.locked = false;
            }
        }

        /// <summary>
        /// Called when license ui is created
        /// </summary>
        private void OnLicenseUICreated()
        {
            if (licenseBase != null && licenseBase.licenseInput != null)
            {
                if (user == XRUser.Classic)
                {
                    licenseBase.licenseInput.transform.SetParent(UIClassicView.instance.transform, false);
                    _currentIUser.mainMenuView = true;
                }
                else
                {
                    licenseBase.licenseInput.transform.SetParent(UnityEngine.Object.FindObjectOfType<UI.UICollaborativeView>().transform, false);
                }

                licenseBase.licenseInput.OnClickQuit += () => NotifyManager.instance.Quit();
            }
        }

        /// <summary>
        /// Check if the user type has changed
        /// </summary>
        private void CheckUserType()
        {
            CollaborativeUser._delayedAwake = false;

            XRUser currentUser_ = (XRUser)GetIUser().userType;

            if (currentUser_ != _runtimeUser.Value)
            {
                Debug.LogFormat("Changing user type from {0} to {1}", currentUser_.ToString(), _runtimeUser.Value.ToString());
                GameObject newUser = null;

                bool isCollab_ = true;
                if (!_ui.IsDestroyed() && !_ui.canvas.IsDestroyed())
                {
                    Destroy(_ui.canvas.gameObject);
                }
                UI.UICanvas spawnedCanvas_ = null;

                switch (_runtimeUser.Value)
                {
                    case XRUser.Classic:
                    case XRUser.WebGL:
                        newUser = Instantiate(Pool<GameObject>.Get("ClassicUser", typeof(PrefabPool)), _currentUser.transform.parent);
                        spawnedCanvas_ = Instantiate(Pool<GameObject>.Get("Classic_UICanvas", typeof(PrefabPool)), _ui.transform).GetComponent<UI.UICanvas>();

                        isCollab_ = false;
                        break;

                    case XRUser.Cave:
                        newUser = Instantiate(Pool<GameObject>.Get("CaveUser", typeof(PrefabPool)), _currentUser.transform.parent);
                        spawnedCanvas_ = Instantiate(Pool<GameObject>.Get("VR_UICanvas", typeof(PrefabPool)), _ui.transform).GetComponent<UI.UICanvas>();
                        break;

                    case XRUser.OpenXR:
                        newUser = Instantiate(Pool<GameObject>.Get("OpenXRUser", typeof(PrefabPool)), _currentUser.transform.parent);
                        spawnedCanvas_ = Instantiate(Pool<GameObject>.Get("VR_UICanvas", typeof(PrefabPool)), _ui.transform).GetComponent<UI.UICanvas>();
                        break;

                    case XRUser.AndroidOpenXR:
                        newUser = Instantiate(Pool<GameObject>.Get("OpenXRUser", typeof(PrefabPool)), _currentUser.transform.parent);
                        spawnedCanvas_ = Instantiate(Pool<GameObject>.Get("VRAndroid_UICanvas", typeof(PrefabPool)), _ui.transform).GetComponent<UI.UICanvas>();

                        isCollab_ = false;
                        break;
                }

                if (newUser != null)
                {
                    if (!isCollab_ && !this.assistant.IsComponentDestroyed())
                    {
                        UnityEngine.Object.Destroy(this.assistant);
                        this.assistant = null;
                    }
                    else if(isCollab_ && this.assistant.IsComponentDestroyed())
                    {
                        CollaborativeUser._delayedAwake = true;
                        this.assistant = Instantiate(Pool<GameObject>.Get("CollaborativeUser", typeof(PrefabPool)), _currentUser.transform.parent);
                    }

                    this.ui.canvas = spawnedCanvas_;
                    newUser.transform.SetPositionAndRotation(new Vector3(_currentUser.transform.position.x, _currentUser.transform.position.y, _currentUser.transform.position.z), _currentUser.transform.rotation);
                    UserBase userBase = newUser.GetComponent<UserBase>();
                    userBase.anchors.common = _commonAnchor;
                    userBase.anchors.devices = _devicesAnchor;

                    Destroy(_currentUser);
                    _currentUser = newUser;
                    _currentIUser = _currentUser.GetComponent<IUser>();
                }
            }
        }

        /// <summary>
        /// Called to check the license
        /// </summary>
        /// <param name="licenseBase"></param>
        /// <returns></returns>
        private ZALRAZO.License.LicenseCheck OnApplicationLicenseCheck(LicenseBase licenseBase)
        {
            ZALRAZO.License.LicenseCheck licenseCheck = LicenseCheck.GenericLicenseFailed;
            if (_runtimeUser == XRUser.Classic && licenseBase.classicSupported)
            {
                licenseCheck = LicenseCheck.Valid;
            }
            else if (_runtimeUser == XRUser.Cave && licenseBase.caveSupported)
            {
                licenseCheck = LicenseCheck.Valid;
            }
            else if (_runtimeUser == XRUser.OpenXR || _runtimeUser == XRUser.AndroidOpenXR)
            {
                if (licenseBase.openXRSupported)
                {
                    licenseCheck = LicenseCheck.Valid;
                }
            }
            return licenseCheck;
        }

        /// <summary>
        /// Called when the license state changed
        /// </summary>
        /// <param name="newValue"></param>
        private void OnApplicationLicenseStateChanged(int newValue)
        {
            LicenseState newState = (LicenseState)newValue;
            NotifyManager.SendMessage(this, "license_state_changed", newState, licenseBase.pack, licenseBase.features);
        }

        /// <summary>
        /// Get the product name for application license
        /// </summary>
        /// <returns></returns>
        private string OnGetProductName()
        {
            return XREnvironment.productName;
        }

        /// <summary>
        /// Called when license path is get
        /// </summary>
        /// <returns></returns>
        private string OnGetLicenseFolder()
        {
            return ZALRAZO.Core.Utils.IO.PathEx.CombinePaths(XREnvironment.loadedSettings.applicationDataFolder, "Licenses");
        }

        /// <summary>
        /// Called when cache path is get
        /// </summary>
        /// <returns></returns>
        private string OnGetCacheFolder()
        {
            return XREnvironment.loadedSettings.applicationDataFolder;
        }

        private string OnGetProjectTag()
        {
            string outString = string.Empty;

            if (this.licenseBase != null)
            {
                outString = this.licenseBase.GetOdooApplicationID();
            }

            return outString;
        }

        /// <summary>
        /// Action to do async for the player one async initialization starts
        /// </summary>
        /// <returns></returns>
        public override IEnumerator AsyncInit()
        {
            //Initialize License
            if (licenseBase != null)
            {
                AsyncSceneLoader.UpdateMasterLoadingTexts("Vérification de la licence");
                applicationLicense.OnGetProductName += OnGetProductName;
                LicensePaths.OnGetLicenseFolder += OnGetLicenseFolder;
                OdooRequests.OnGetCacheFolder += OnGetCacheFolder;
                LicensesActivation.cacheFolder = XREnvironment.tempCacheFolder;

                licenseBase.OnGetLicenseTarget += OnGetLicenseTarget;
                licenseBase.OnLicenseStateChanged += OnApplicationLicenseStateChanged;
                applicationLicense.OnLicenseCheck += OnApplicationLicenseCheck;
                licenseBase.UILicenceCreationEvent += UILicenseCreationEvent;
                licenseBase.Init(true);

                yield return new UnityEngine.WaitUntil(()=>licenseBase.firstInitDone);
            }

            //Initialize the path
            AsyncSceneLoader.UpdateMasterLoadingTexts("Chargement des chemins");
            ZALRAZOPaths.LoadData();
            yield return new WaitUntil(() => ZALRAZOPaths.loadingDone);

            //Proxy
            AsyncSceneLoader.UpdateMasterLoadingTexts("Vérification du proxy");
            // WebGL doesn't support WebProxy class
            if (Application.platform == RuntimePlatform.WebGLPlayer)
            {
                Proxy.CreateEmptyProxyData();
            }
            else
            {
                Proxy.UpdateWebProxy();
                yield return new WaitUntil(()=>Proxy.busy==false);
            }

            //highlight
            AsyncSceneLoader.UpdateMasterLoadingTexts("Chargement des données de surbrillance");
            yield return NotifyManager.highlight.Init();

            //Initialize the cursor
            AsyncSceneLoader.UpdateMasterLoadingTexts("Chargement des curseurs");
            ZALRAZO.Unity.CursorManager.Init();
            yield return new WaitUntil(() => ZALRAZO.Unity.CursorManager.loading == ZALRAZO.Unity.CursorManager.LoadingState.loaded);

            //Initialize the players
            AsyncSceneLoader.UpdateMasterLoadingTexts("Initialisation du joueur");
            UserBase currentUserBase = GetIUser() as UserBase;
            yield return currentUserBase.StartInit();

            if (!this.assistant.IsComponentDestroyed())
            {
                yield return (this.assistant.GetComponent<IUser>() as UserBase).StartInit();
            }

            yield return _ui.Init(this.assistant != null ? this.assistant.GetComponent<IUser>() : null);//Initialize UI

            yield return null;

            NotifyManager.SendMessage(currentUserBase, Message.USER_CHANGE, true);
            if (!this.assistant.IsComponentDestroyed())
            {
                NotifyManager.SendMessage(this.assistant.GetComponent<IUser>() as UserBase, Message.USER_CHANGE, true);
            }

            yield return null;

            //Move to the gender spawn
            yield return null;
            if (AsyncSceneLoader.masterInstance == null && currentUserBase != null)
            {
                if (currentUserBase.manifestData != null)
                {
                    UserGenderSpawn genderSpawn = UserGenderSpawn.GetGenderSpawn(currentUserBase.manifestData.gender);
                    if (genderSpawn != null)
                    {
                        GetIUser().transform.parent.SetPositionAndRotation(genderSpawn.transform.position, genderSpawn.transform.rotation);
                        NotifyManager.SendMessage(this, Message.REQUEST_MOVE_ACTIVITY_LAUNCHER);
                    }
                }
            }

            asyncInitDone = true;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            if (applicationLicense != null)
            {
                applicationLicense.OnLicenseCheck -= OnApplicationLicenseCheck;
                applicationLicense.UILicenceCreationEvent -= UILicenseCreationEvent;
                applicationLicense.OnLicenseStateChanged -= OnApplicationLicenseStateChanged;
                applicationLicense.OnGetLicenseTarget -= OnGetLicenseTarget;
                applicationLicense.OnGetProductName -= OnGetProductName;
            }

            XRCamera.OnChange -= XRCameraChange;

            LicensePaths.OnGetLicenseFolder -= OnGetLicenseFolder;
            OdooRequests.OnGetCacheFolder -= OnGetCacheFolder;

            GlobalQualitySettings.ClearEvent();
            GlobalAudioSettings.ClearEvent();
            GlobalXRSettings.ClearEvent();
            GlobalClassicUserSettings.ClearEvent();
            GlobalCollaborativeUserSettings.ClearEvent();
            GlobalOpenXRUserSettings.ClearEvent();

            ZALRAZO.Unity.Utils.DoTweenHelpers.DestroyAllTweens();
        }

        /// <summary>
        /// Called when scrip is reloaded or changed
        /// </summary>
        private void OnValidate()
        {
            if (!EditorUtils.prefabStageActive && this._updateAfterDeserialize)
            {
                if (!PlayMode.application.isPlaying && !String.IsNullOrEmpty(XREnvironment.applicationReference) && XREnvironment.applicationReference != _applicationReference)
                {
                    _applicationReference = XREnvironment.applicationReference;
                }

                if (this._settings != null && PlayMode.isEditor && !PlayMode.editor.aboutToPlay && !PlayMode.editor.aboutToPlayAsPaused && !PlayMode.application.isPlaying && !PlayMode.application.aboutToPlay && !PlayMode.application.aboutToPlayAsPaused && _currentUser != null)
                {
                    this.OnUserChange(true);

                    if (this._applyPlayerSettingsMethod == null)
                    {
                        List<Type> lstTypes_ = TypeCache.types;
                        int count_ = lstTypes_.Count;
                        for (int index_ = 0; index_ < count_; ++index_)
                        {
                            if (lstTypes_[index_].Name.Contains("XRPlayerEditor"))
                            {
                                this._applyPlayerSettingsMethod = lstTypes_[index_].GetMethod("ApplyPlayerSettings", BindingFlags.Static|BindingFlags.Public);

                                if (this._applyPlayerSettingsMethod != null)
                                {
                                    XRLogger.Log("ApplyPlayerSettings found in assembly {0}", lstTypes_[index_].Assembly.FullName);
                                    break;
                                }
                            }
                        }
                    }

                    if (this._applyPlayerSettingsMethod != null)
                    {
                        XRLogger.Log("XRPlayerEditor.ApplyPlayerSettings {0} from {1}", user, gameObject.Path(" ▶ "));
                        if (PlayMode.editor.isStopped)
                        {
                            this._applyPlayerSettingsMethod.Invoke(null, new object[] { user, this, false });
                        }
                    }
                    else
                    {
                        Debug.LogWarningFormat("XRPlayerEditor.ApplyPlayerSettings not found in ANY assembly !", user);
                    }
                }

                this._updateAfterDeserialize = false;
                return;
            }

            this._settings = null;

            if (root)
            {
                if(root.transform.localPosition.EqualsTo(Vector3.zero)== false)
                {
                    XRLogger.Log("OnValidate set root localPosition from {1} to {2} ", this, root.transform.localPosition, Vector3.zero);
                    root.transform.localPosition = Vector3.zero;
                }

                if (root.transform.localRotation.EqualsTo(Quaternion.identity) == false)
                {
                    XRLogger.Log("OnValidate set root localRotation from {1} to {2} ", this, root.transform.localRotation, Quaternion.identity);
                    root.transform.localRotation = Quaternion.identity;
                }
            }
        }

        /// <summary>
        /// Called when the user has been changed 
        /// </summary>
        public void OnUserChange(bool calledFromOnValidate=false)
        {
            XRLogger.Log("OnUserChange: GetUser = {0}  GetIUser = {1}", GetUser(), GetIUser());
            if(_currentUser != null && _currentUser.activeInHierarchy == false)
            {
                _currentUser.SetActive(value: true);
            }

            if (calledFromOnValidate == false)
            {
                XRCameraChange(GetComponentsInChildren<XRCamera>().ToList().AsReadOnly());
            }

            if (!EditorUtils.prefabStageActive)
            {
                var iUser = GetIUser();

                if (!iUser.IsDestroyed())
                {
                    if (PlayMode.isEditor && PlayMode.editor.isStopped)
                    {
                        iUser.CheckLicense();
                    }

                    XRLogger.Log("_user = {0}  _runtimeUser = {1}", user, _runtimeUser);
                }
            }
        }

        /// <summary>
        /// Get the user game object used in the scene
        /// </summary>
        /// <returns>Return the used gameObject</returns>
        public GameObject GetUser()
        {
            return _currentUser;
        }

        /// <summary>
        /// Get the IUser used in the scene
        /// </summary>
        public IUser GetIUser()
        {
            if (_currentIUser == null && _currentUser != null)
            {
                _currentIUser = _currentUser.GetComponent<IUser>();
            }

            return _currentIUser;
        }

        public static string GetCommonProductName()
        {
            string productName_ = string.Empty;

            if (PlayMode.application.isPlaying)
            {
                if (!string.IsNullOrEmpty(XRPlayer.applicationReference))
                {
                    var appReference_ = !string.IsNullOrEmpty(XRPlayer.applicationReference) ? XRPlayer.applicationReference : "APP";
                    productName_ = string.Format("ZALRAZO.Unity.{0}", appReference_);
                }
            }
            else
            {
                XRPlayer player_ = FindObjectOfType<XRPlayer>();
                if (player_ != null)
                {
                    var appReference_ = !string.IsNullOrEmpty(player_._applicationReference) ? player_._applicationReference : "APP";
                    productName_ = string.Format("ZALRAZO.Unity.{0}", appReference_);
                }
                else
                {
                    productName_ = "ZALRAZO.Unity";
                }
            }

            return productName_;
        }

        private void UILicenseCreationEvent(object o)
        {
            if (GetIUser().userType == (int)XRUser.Classic)
            {
            }

            OnLicenseUICreated();
        }

        private string OnGetLicenseTarget()
        {
            return _runtimeUser.Value.ToString().ToLower();
        }

        public string GetProductName()
        {
            return $"{XRPlayer.GetCommonProductName()}.{user.ToString().ToUpper()}";
        }

       
        public void OnBeforeSerialize()
        {
            
        }

        public void OnAfterDeserialize()
        {
            this._updateAfterDeserialize = true;
        }

        /// <summary>
        /// Called when a camera has been added or removed
        /// </summary>
        /// <param name="cameras">The list of cameras</param>
        private void XRCameraChange(ReadOnlyCollection<XRCamera> cameras)
        {
            List<Camera> assistCameras_ = new List<Camera>();

            foreach (var cam_ in cameras)
            {
                if (cam_.renderTo == XRCamera.Type.Assist)
                {
                    assistCameras_.Add(cam_.camera);
                }
            }

            AssistCameraChange(assistCameras_);
        }

        /// <summary>
        /// Called when a camera for assists has been added or removed
        /// </summary>
        /// <param name="cameras">The list of cameras for assists</param>
        private void AssistCameraChange(List<Camera> cameras)
        {
            StereoTargetEyeMask eyeMask_ = StereoTargetEyeMask.None;

            if (user == XRUser.Cave)
            {
                eyeMask_ = StereoTargetEyeMask.Both;
            }

            foreach (var cam_ in cameras)
            {
                if (cam_.stereoTargetEye != eyeMask_)
                {
                    XRLogger.Log("Set [{0}] eyeMask to {1}", cam_.gameObject.Path(" ▶ "), eyeMask_);
                    cam_.stereoTargetEye = eyeMask_;

                    if (!Application.isPlaying)
                    {
                        EditorUtils.SetDirty(cam_);
                    }
                }
            }
        }

        #endregion MOVE_TO_CORE_UNITY
    }
}
