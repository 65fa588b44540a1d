using ZALRAZO.License;
using ZALRAZO.Unity.DefaultTime;
using ZALRAZO.Unity.Events;
using ZALRAZO.Unity.Validator;
using ZALRAZO.Unity.XR.SaveSystem;
using ZALRAZO.Unity.XR.UserInventory;
using ZALRAZO.Utils.IO;
using ZALRAZO.Utils.JSON;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UDebug = UnityEngine.Debug;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// Default abstract class representing the <see cref="User"/> in the <see cref="XREnvironment"/>
    /// </summary>
    [RequireComponent(typeof(UserEditMode))]
    public abstract class UserBase : ReplayableBase, IUser, IHuman, IGameObject
    {
        #region Public Fields

        /// <summary>
        /// Object body used by all the gameobject included in hand
        /// </summary>
        [HideInInspector]
        public GameObject _body;

        /// <summary>
        /// Describe Anchors used by the <see cref="IUser"/>
        /// </summary>
        public User.Anchors anchors;

        /// <summary>
        /// Describe <see cref="User.TrackingSettings"/> used by the <see cref="XREnvironment"/>
        /// </summary>
        public User.TrackingSettings trackingSettings;

        public User.PlayerSettings playerSettings = new User.PlayerSettings();

        /// <summary>
        /// Visual <see cref="Ray"/> reference used by right <see cref="IUserDevice"/>
        /// </summary>
        public IVisualRay right;

        /// <summary>
        /// Visual <see cref="Ray"/> reference used by left <see cref="IUserDevice"/>
        /// </summary>
        public IVisualRay left;

        /// <summary>
        /// Reference of <see cref="Transform"/> used to determine <see cref="Ray"/> direction of right <see cref="IUserDevice"/>
        /// </summary>
        [Required]
        [SerializeField]
        protected List<Transform> _rightDirection;

        /// <summary>
        /// Reference of <see cref="Transform"/> used to determine <see cref="Ray"/> direction of left <see cref="IUserDevice"/>
        /// </summary>
        [Required]
        [SerializeField]
        protected List<Transform> _leftDirection;

        public byte directionIndex = 0;

        [UnityEngine.SerializeField]
        bool _saveToSystemUserFile = true;

        /// <summary>
        /// Loaded user manifest datas
        /// </summary>
        [NonSerialized]
        public UserManifest.Data manifestData;

        /// <summary>
        /// Loaded class manifest datas
        /// </summary>
        [NonSerialized]
        public ClassManifest.Data classManifestData;
        #endregion Public Fields

        #region Protected/Private Fields

        /// <summary>
        /// Rigidbody of the body
        /// </summary>
        protected Rigidbody rigidbody;

        /// <summary>
        /// Collider of the body
        /// </summary>
        protected CapsuleCollider collider;

        /// <summary>
        /// Native right <see cref="IUserDevice"/> of IUser, reference by <see cref="anchors.rightDevice"/>
        /// </summary>
        protected IUserDevice _defaultRightDevice;

        /// <summary>
        /// Native left <see cref="IUserDevice"/> of IUser, reference by <see cref="anchors.leftDevice"/>
        /// </summary>
        protected IUserDevice _defaultLeftDevice;

        private IPassLockable _passLockable;

        private bool _useClick = true;
        private bool _useGrab = false;

        IUserWall _activeWall;

        Vector3 _direction;

        bool _detectCollisions;

        XRPlayer _xrPlayer = null;

        UserInventory.IUserInventory _inventory = null;

        RaycastHit[] _groundHits = new RaycastHit[15];

        bool _locked = false;
        bool _ghost = false;

        Vector3[] _editorPosition = new Vector3[12];
        Vector3[] _editorRotation = new Vector3[12];

        int _previousLayerRightDevice = -1;
        int _previousLayerLeftDevice = -1;

        [SerializeField]
        Teleport.Target _teleportTargetType = Teleport.Target.Terrain;

        /// <summary>
        /// Root in the <see cref="IUser.userPath"/>
        /// </summary>
        static string _userPath = null;

        bool _headingBody;

        protected Vector3 _previousPosition;

        Vector3 _clipHitPoint;

        const float _RAYCAST_EPSILON = 0.005f;

        const int _NO_LAYER = -1;

        const int JSON_USER_VERSION = 1;
        const int JSON_EDITOR_SETTINGS_VERSION = 1;
        const int JSON_USER_SETTINGS_VERSION = 1;
        #endregion Protected/Private Fields

        #region Delegates

        /// <summary>
        /// Hit pair information devices from collision, 
        /// </summary>
        public Translation translation = new Translation();

        #endregion Delegates
        #region Events

        /// <summary>
        /// Event delegate invoked when Saving settings 
        /// </summary>
        public event OnSettingsDelegate OnSaveSettings;
        /// <summary>
        /// Event delegate invoked when Loading settings 
        /// </summary>
        public event OnSettingsDelegate OnLoadSettings;

        #endregion Events

        #region Constructors

        #endregion Constructors

        #region Properties

        #region Public Abstracts Properties

        /// <summary>
        /// Gets user's head orientation in <see cref="World"/> space.
        /// </summary>
        public abstract Quaternion orientation { get; }

        /// <summary>
        /// Rotate the user around <paramref name="axis"/> by <paramref name="angle"/>
        /// </summary>
        public abstract void Rotate(Vector3 axis, float angle);

        /// <summary>
        /// Gets the main <see cref="Camera"/> attached to the head.
        /// Used to synchronize position and FOV.
        /// </summary>
        public abstract Camera mainCamera { get; }

        /// <summary>
        /// Path were the loaded user's datas are from as <see cref="string"/>
        /// </summary>
        protected abstract string defaultFilename { get; }

        /// <summary>
        /// Get or set the collaborative view activation status
        /// </summary>
        public abstract bool collaborativeView { get; set; }

        /// <summary>
        /// Get or set the view maximum view distance of the user
        /// </summary>
        public abstract float viewMaxDistance { get; set; }

        /// <summary>
        /// Fade the user view to <paramref name="color"/> during <paramref name="duration"/>
        /// </summary>
        public abstract void Fade(float duration, Color color);

        /// <summary>
        /// Get the type of user, most of <see cref="UserBase"/> based would be
        /// <see cref="UserType.Desktop"/> or <see cref="UserType.HMD"/>
        /// </summary>
        public abstract int userType { get; }

        /// <summary>
        /// Position of the feet of the user as <see cref="Vector3"/>
        /// </summary>
        public abstract Vector3 footPosition { get; }
        #endregion Public Abstracts Properties

        #region Protected/Private Properties

        protected Vector3 footRaycastOrigin
        {
            get
            {
                Vector3 origin = footPosition;
                // The cast starts one radius plus a small epsilon above the feet, so the sphere
                // begins just clear of the floor and a floor under the feet is still hit.
                origin.y += playerSettings.radius + _RAYCAST_EPSILON;
                return origin;
            }
        }

        Vector3 _stepRaycastOrigin
        {
            get
            {
                Vector3 origin = _stepPosition;
                // This origin sits one step height plus epsilon above the feet, so a cast from
                // here finds the top of any step lower than maxStepHeight.
                origin.y += playerSettings.maxStepHeight + _RAYCAST_EPSILON;
                return origin;
            }
        }

        Vector3 _stepPosition
        {
            get
            {
                Vector3 origin = footPosition;
                origin.y += playerSettings.maxStepHeight;
                return origin;
            }
        }
        #endregion Protected/Private Properties

        #region Interface Properties

        //
        // Summary:
        //     Write settings for <see cref="CavePlayer"/> and <see cref="HmdPlayer"/>
        public abstract void WriteSettings(JSONNode settingsNode, JSONNode appNode);

        //
        // Summary:
        //     Read settings for <see cref="CavePlayer"/> and <see cref="HmdPlayer"/>
        public abstract void ReadSettings(JSONNode settingsNode, JSONNode appNode);

        //
        // Summary:
        //     Gets or sets if the current instance has successfully looked for its mandatory
        //     references, during initialization phase
        public bool initDone { get; protected set; }

        protected abstract bool CheckLicenseSystem();
        //
        // Summary:
        //     Gets the global <see cref="XRPlayer"/> currently instantiated in current scene
        public XRPlayer xrPlayer
        {
            get
            {
                if (_xrPlayer == null)
                {
                    _xrPlayer = GetComponentInParent<XRPlayer>();
                }

                return _xrPlayer;
            }
        }

        //
        // Summary:
        //     Gets the <see cref="IUserInventory"/> of the player
        public IUserInventory inventory
        {
            get
            {
                if (_inventory == null)
                {
                    _inventory = gameObject.GetComponentOrAdd<Inventory>();
                    _inventory.activeUser = this;
                }

                return _inventory;
            }
        }

        //
        // Summary:
        //     While falling, allows the user to simulate its status to be on ground
        public bool disableFall { get { return _disableFall; } set { _disableFall = value; } }

        //
        // Summary:
        //     Force the user to stay still on its raycast position, even if <see cref="translation"/>
        //     order to move him. It will still interpolate to the ground
        public bool locked { get { return _locked; } set { _locked = value; } }

        //
        // Summary:
        //     Force the user to ignore every <see cref="ITargetInteractive"/>
        public bool ghost { get { return _ghost; } set { _ghost = value; } }

        //
        // Summary:
        //     Gets or sets the current path used to read or write for user's datas
        public string userPath
        {
            get
            {
                if (_userPath == null)
                {
                    // The default path is the user root, then the default class folder, then the
                    // operating system user name.
                    _userPath = Path.Combine(XREnvironment.userRootPath, "gr_default");
                    _userPath = Path.Combine(_userPath, Environment.UserName);
                }

                // The folder is created only when the full path lies under the user root, so a
                // path leading outside the root is returned but never created.
                if (!Directory.Exists(_userPath) && Path.GetFullPath(_userPath).StartsWith(Path.GetFullPath(XREnvironment.userRootPath)))
                {
                    try
                    {
                        Directory.CreateDirectory(_userPath);
                    }
                    catch (Exception e)
                    {
                        UDebug.LogException(e);
                    }
                }

                return _userPath;
            }
            set
            {
                //Manifest is applied directly so its ok if a \ or / is here
                string fixedPath = value.Replace("/", "\\");
                // Backslashes are used so the comparison with the stored path matches whatever
                // separator the caller used.
                if (fixedPath != _userPath)
                {
                    // A collaborative user never changes the shared static path, but still loads
                    // missing manifests and the settings below.
                    if (GetType() != typeof(CollaborativeUser))
                    {
                        _userPath = fixedPath;
                        LoadUserManifest();
                        LoadClassManifest();
                    }
                }

                if (manifestData == null)
                    LoadUserManifest();
                if (classManifestData == null)
                    LoadClassManifest();

                // Settings are reloaded on every assignment, even when the path did not change.
                LoadUserSettings();
            }
        }

        //
        // Summary:
        //     Name of the user only, according to userPath
        public string userName
        {
            get
            {
                return Path.GetFileName(userPath);
            }
        }
        #endregion Interface Properties
        #endregion Properties

        #region Methods

        #region Unity Callbacks

        public override void GenerateReplayId()
        {
            ApplyNewReplayId("_0000_user");
        }

        public override ReplayManager.OrderingLevel orderingLevel
        {
            get
            {
                // Users are replayed in order, with the async family named so the player group
                // starts first.
                return ReplayManager.OrderingLevel.Ordered;
            }
        }

        public override string asyncInitFamily { get { return "000_XR_PLAYER"; } }

        #region Awake

        //
        // Summary:
        //     Internal initialization from <see cref="XREnvironment.Awake"/> to initialize
        //     collider, association between reference and current scene (using Find methods).
        internal virtual void AwakeInit()
        {
            CreateBody();

            _input = GetComponent<IUserInput>();
            activeNavigation = GetComponent<IUserNavigation>();

            if (anchors.common)
            {
                anchors.common.transform.SetParent(transform);
                anchors.common.transform.localPosition = Vector3.zero;
            }

            if (anchors.devices)
            {
                anchors.devices.transform.SetParent(transform);
                anchors.devices.transform.localPosition = Vector3.zero;
            }
        }

        //
        // Summary:
        //     Find or create the body object, then attach its kinematic rigidbody and capsule collider
        private void CreateBody()
        {
            Transform bodyTransform = transform.Find("Body");
            if (bodyTransform)
            {
                _body = bodyTransform.gameObject;
            }
            else
            {
                _body = new GameObject("Body");
            }

            body.transform.SetParent(transform);
            body.transform.localPosition = Vector3.zero;
            body.transform.localRotation = Quaternion.identity;

            collider = body.GetComponentOrAdd<CapsuleCollider>();
            rigidbody = body.GetComponentOrAdd<Rigidbody>();
            rigidbody.isKinematic = true;
            // The body is kinematic, so physics never moves it; its collisions follow the stored
            // flag.
            rigidbody.detectCollisions = _detectCollisions;
        }

        #endregion Awake

        #region Start

        //
        // Summary:
        //     Startup internal initialization, invoked by <see cref="XREnvironment.Initialize"/>
        //     after scene loading and valid <see cref="IUser.player"/>
        internal virtual IEnumerator StartInit()
        {
            _passLockable = GetComponent<IPassLockable>();

            GameObject rightDevice = anchors.devices.FindInChildren("DeviceDefaultRight", false);
            if (rightDevice)
            {
                _defaultRightDevice = rightDevice.GetComponent<IUserDevice>();
                if (_defaultRightDevice != null)
                {
                    this.rightDevice = _defaultRightDevice;
                }
            }

            GameObject leftDevice = anchors.devices.FindInChildren("DeviceDefaultLeft", false);
            if (leftDevice)
            {
                _defaultLeftDevice = leftDevice.GetComponent<IUserDevice>();
                if (_defaultLeftDevice != null)
                {
                    this.leftDevice = _defaultLeftDevice;
                }
            }

            yield return _activeNavigation.Init();

            NotifyManager.instance.OnMessage += OnMessage;
            translation.lastValidPosition = transform.position;
            initDone = true;

            yield return null;
        }

        #endregion Start

        #region Update

        //
        // Summary:
        //     Internal Update() callback from <see cref="XREnvironment.Update"/> call order,
        //     this allow assured call order between <see cref="IUser"/> and its components.
        protected virtual void DoUpdate()
        {
            if (xrPlayer.applicationLicense)
            {
                applicationLicenseState = xrPlayer.applicationLicense.licenseState;
            }
            //No old poition since teleportion or first step
            if (transform.position.Equals(_previousPosition))
            {
                _direction = Vector3.zero;
            }
            else
            {
                // Velocity is the frame displacement divided by frame time, so teleports and
                // Translate calls also count as motion for one frame.
                _direction = (transform.position - _previousPosition) / Time.deltaTime;
                Debug.DrawRay(transform.position, _direction, Color.blue);
            }

            if (flying)
            {
                if (RaycastToGround(footRaycastOrigin, out RaycastHit hit))
                {
                    _groundHitPoint = hit.point;
                }

                _grounded = false;
            }
            else
            {
                UpdateGrounded();
            }

            UpdateCollider();

            switch (trackingSettings.groundOrigin)
            {
                case GroundOrigin.ZERO:
                    body.transform.localPosition = Vector3.zero;
                    break;
                case GroundOrigin.FEET:
                    Vector3 bodyPosition = body.transform.position;
                    bodyPosition.x = head.transform.position.x;
                    bodyPosition.z = head.transform.position.z;

                    // In FEET mode the body follows the head on X and Z only, closing about a
                    // third of the gap per frame at 60 frames per second.
                    body.transform.position = Vector3.Lerp(body.transform.position, bodyPosition, Time.deltaTime * 20);
                    break;
            }

            switch (trackingSettings.bodyOrientation)
            {
                case BodyOrientation.FIXED:
                    body.transform.localRotation = Quaternion.identity;
                    break;
                case BodyOrientation.FRONT_WITH_HEAD:
                    Vector3 bodyForward = body.transform.forward;
                    bodyForward.x = head.transform.forward.x;
                    bodyForward.z = head.transform.forward.z;

                    float angle = Vector3.Angle(body.transform.forward, bodyForward);

                    // Hysteresis: the body starts turning only past the max angle and stops once
                    // under the min angle, so small head turns leave the body still.
                    if (!_headingBody && angle > trackingSettings.headBodyMaxAngle)
                        _headingBody = true;

                    if (_headingBody)
                    {
                        body.transform.forward = Vector3.Lerp(body.transform.forward, bodyForward, Time.deltaTime * 1f);
                        if (angle < trackingSettings.headBodyMinAngle)
                            _headingBody = false;
                    }

                    break;
            }

            _previousPosition = transform.position;

            //Switch between HMD or Cave
            if ((Input.GetKeyDown(KeyCode.F12) && !InputHelper.AreModifierPressed()) || input.right.buttonDown.Contains(ButtonID.START))
            {
                collaborativeView = !collaborativeView;
            }

            //Stop transitions and fades
            if (Input.GetKeyDown(KeyCode.Space) && UI.UIBase.visibleCount == 0)
            {
                if (Input.GetKey(KeyCode.LeftShift))
                    DOTween.CompleteAll(true);
                else
                    UDebug.ClearDeveloperConsole();
            }

            InteractionColorUpdate(rightDevice, right);
            InteractionColorUpdate(leftDevice, left);

            UpdateEditorPosition();

        }

        //
        // Summary:
        //     Enable to use the hidden player position
        private void UpdateEditorPosition()
        {
            int index = 0;
            if (Input.GetKeyDown(KeyCode.F1))
                index = 1;
            if (Input.GetKeyDown(KeyCode.F2))
                index = 2;
            if (Input.GetKeyDown(KeyCode.F3))
                index = 3;
            if (Input.GetKeyDown(KeyCode.F4))
                index = 4;
            if (Input.GetKeyDown(KeyCode.F5))
                index = 5;
            if (Input.GetKeyDown(KeyCode.F6))
                index = 6;
            if (Input.GetKeyDown(KeyCode.F7))
                index = 7;
            if (Input.GetKeyDown(KeyCode.F8))
                index = 8;
            if (Input.GetKeyDown(KeyCode.F9))
                index = 9;
            if (Input.GetKeyDown(KeyCode.F10))
                index = 10;
            if (Input.GetKeyDown(KeyCode.F11))
                index = 11;
            if (Input.GetKeyDown(KeyCode.F12))
                index = 12;

            // Slot indexes run 1 to 12 for F1 to F12 and are stored at index minus one; Shift
            // stores the current feet and rotation, a plain press teleports there.
            if (index > 0)
            {
                if (Input.GetKey(KeyCode.LeftShift))
                {
                    _editorPosition[index - 1] = footPosition;
                    _editorRotation[index - 1] = transform.rotation.eulerAngles;
                }
                else if (_editorPosition[index - 1] != Vector3.zero)
                    TeleportTo(_editorPosition[index - 1], -1, null, Teleport.Type.CLASSIC, _editorRotation[index - 1]);

            }
        }

        //
        // Summary:
        //     Perform raycasting to the floor and smoothly adapt player to world surface
        private void UpdateGrounded()
        {
            //Fast because we want fast
            float deltaTime = Mathf.Clamp01(Time.deltaTime * 20);

            if (RaycastToGround(footRaycastOrigin, out RaycastHit hit))
            {
                _groundHitPoint = hit.point;

                float footPositionY = footPosition.y;
                float delta = footPositionY - groundHitPoint.y;

                // A ground closer than the step height counts as a step: a second cast from above
                // the step snaps the feet onto its top; a zero distance means the sphere started
                // inside geometry and is ignored.
                if (hit.distance <= playerSettings.maxStepHeight)
                {
                    if (RaycastToGround(_stepRaycastOrigin, out hit))
                    {
                        _groundHitPoint = hit.point;

                        if (hit.distance > 0)
                        {
                            footPositionY = groundHitPoint.y;
                            _grounded = true;
                        }
                    }
                }
                else if (delta > _RAYCAST_EPSILON && !_disableFall)
                {
                    // A zero falling time marks the first frame of a fall; it is reset to zero
                    // whenever the user is grounded or flying changes.
                    if (_fallingTime == 0)
                    {
                        _fallingTime = Time.time;
                        _initialPos = footPositionY;
                    }

                    float timeRunning = Time.time - _fallingTime;
                    // Free fall from rest: distance is g t squared over two, so after 0.5 seconds
                    // the feet are about 1.23 metres below the height where the fall began.
                    float currentFallingDistance = (0.5f * 9.81f * timeRunning * timeRunning) * (-1);

                    // gt^2 / 2 ==> v. current = v0 + (0.5 * 9.81 * time^2) * (-1)
                    footPositionY = _initialPos + currentFallingDistance;

                    //Ground limit
                    if (footPositionY < groundHitPoint.y)
                        footPositionY = groundHitPoint.y;
                    _grounded = false;
                }
                else
                    _grounded = true;

                Vector3 finalPos = transform.position;
                finalPos.y = footPositionY;
                // Only the height is changed, and it is approached by interpolation rather than
                // set, so steps and landings are smoothed over a few frames.
                transform.position = Vector3.Lerp(transform.position, finalPos, deltaTime);
            }
            else
                _grounded = false;

            if (_grounded)
                _fallingTime = 0;
        }

        //
        // Summary:
        //     Sphere cast downward from <paramref name="origin"/> and keep the closest walkable
        //     <see cref="IUserFloor"/> that is not a trigger
        private bool RaycastToGround(Vector3 origin, out RaycastHit hitResult)
        {
            hitResult = default(RaycastHit);

            // The buffer holds 15 hits; further hits are dropped by the non-allocating cast, so
            // the closest floor may be missed in very cluttered places.
            int hitCount = Physics.SphereCastNonAlloc(new Ray(origin, Vector3.down), playerSettings.radius, _groundHits, float.PositiveInfinity);
            float closestDistance = float.PositiveInfinity;

            for (int i = 0; i < hitCount; i++)
            {
                IUserFloor floor = _groundHits[i].collider.transform.GetComponent<IUserFloor>();
                // A floor must carry IUserFloor, be walkable and not be a trigger; the closest
                // such hit wins, and activeFloor is updated as a side effect even during teleport
                // checks.
                if (!IGameObjectHelper.IsDestroyed((IGameObject)floor) && floor.isWalkable && _groundHits[i].distance < closestDistance && !_groundHits[i].collider.isTrigger)
                {
                    closestDistance = _groundHits[i].distance;
                    _activeFloor = floor;
                    hitResult = _groundHits[i];
                }
            }

            if (hitResult.collider)
            {
                return true;
            }

            return false;
        }

        //
        // Summary:
        //     Update body collider's size according to new height
        private void UpdateCollider()
        {
            if (collider)
            {
                Vector3 constraintCenter = collider.center;
                // The capsule center sits at half the height, so its base rests on the body
                // origin.
                constraintCenter.y = realHeight / 2;
                collider.center = constraintCenter;
                collider.height = realHeight;
                collider.radius = playerSettings.radius;
            }
        }
        #endregion Update

        #region Destroy

        public override void OnDestroy()
        {
            base.OnDestroy();
            if (NotifyManager.instance)
                NotifyManager.instance.OnMessage -= OnMessage;

            // Clearing the shared static path makes the next user rebuild it from the default
            // root.
            _userPath = null;
        }

        #endregion Destroy

        #region Enable/Disable

        protected virtual void OnDisable()
        {
            // No message is sent while the application quits or before initialisation ended.
            if (!PreDefaultTime.applicationQuit && initDone)
                NotifyManager.SendMessage(this, "user_change", false);
        }
        #endregion Enable/Disable
        #region Debug

        static ZALRAZO.Utils.Log.ILogger _logger;

        public static ZALRAZO.Utils.Log.ILogger logger
        {
            get
            {
                if (_logger == null)
                {
                    ZALRAZO.Utils.Log.ILogging logging = ZALRAZO.Utils.Implementator.Get<ZALRAZO.Utils.Log.ILogging>();
                    if (logging != null)
                    {
                        _logger = logging.Get("UnityLogger", "USER");
                    }
                }

                return _logger;
            }
        }

        /// <summary>
        /// These calls are removed at compile time unless DEBUG_USER is defined, so their arguments
        /// are not even evaluated.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG_USER")]
        public static void Log(string format, params object[] paramList)
        {
            logger.Info(format, paramList);
        }

        [System.Diagnostics.Conditional("DEBUG_USER")]
        public static void LogWarning(string format, params object[] paramList)
        {
            logger.Warn(format, paramList);
        }

        [System.Diagnostics.Conditional("DEBUG_USER")]
        public static void LogError(string format, params object[] paramList)
        {
            logger.Error(format, paramList);
        }

        protected virtual void OnDrawGizmos()
        {
            Color transparentYellow = Color.yellow;
            transparentYellow.a = 0.4f;
            Gizmos.color = transparentYellow;
            Gizmos.DrawSphere(footRaycastOrigin, playerSettings.radius);
            Gizmos.DrawSphere(_stepRaycastOrigin, playerSettings.radius);

            Color transparentBlue = Color.blue;
            transparentBlue.a = 0.8f;
            Gizmos.color = transparentBlue;
            Gizmos.DrawSphere(footPosition, 0.05f);

            if (head != null)
                Gizmos.DrawSphere(head.transform.position, 0.1f);


            Color transparentRed = Color.red;
            transparentRed.a = 0.8f;
            Gizmos.color = transparentRed;

            if (rightHand != null)
                Gizmos.DrawCube(rightHand.transform.position, Vector3.one * 0.03f);
            if (leftHand != null)
                Gizmos.DrawCube(leftHand.transform.position, Vector3.one * 0.03f);

            if (!groundHitPoint.Equals(Vector3.zero))
            {
                Color green = Color.green;
                green.a = 0.4f;
                Gizmos.color = green;

                Gizmos.DrawSphere(groundHitPoint, playerSettings.radius);
                Gizmos.DrawLine(transform.position, groundHitPoint);
            }

            if (!_clipHitPoint.Equals(Vector3.zero))
            {
                Color transparentBlack = Color.black;
                transparentBlack.a = 0.8f;
                Gizmos.color = transparentBlack;
                Gizmos.DrawSphere(_clipHitPoint, playerSettings.radius);
                Gizmos.DrawLine(_stepPosition, _clipHitPoint);
            }

            if (!_teleportGround.Equals(Vector3.zero))
            {
                Color transparentBlack = Color.black;
                transparentBlack.a = 0.8f;
                Gizmos.color = transparentBlack;
                Gizmos.DrawSphere(_teleportGround, playerSettings.radius);
            }

            Gizmos.color = Color.yellow;
            Gizmos.DrawLine(translation.hitCollision.point, translation.hitCollision.point + translation.hitCollision.normal);

            Gizmos.color = Color.red;
            Gizmos.DrawLine(translation.hitCollision.point, translation.hitCollision.point + translation.composite);


            Gizmos.color = Color.black;
            Gizmos.DrawLine(translation.hitCollision.point, translation.hitCollision.point + translation.newDirection.normalized);

        }

        protected virtual void OnDrawGizmosSelected()
        {
            GizmosUtils.DrawText("stepPosition", _stepPosition);
            GizmosUtils.DrawText("stepRaycastOrigin", _stepRaycastOrigin);
            GizmosUtils.DrawText("footPosition", footPosition);
            GizmosUtils.DrawText("footRaycastOrigin", footRaycastOrigin);

            if (!groundHitPoint.Equals(Vector3.zero))
                GizmosUtils.DrawText("groundHitPoint", groundHitPoint);
            if (!_clipHitPoint.Equals(Vector3.zero))
                GizmosUtils.DrawText("clipHitPoint", _clipHitPoint);
        }
        #endregion Debug

        #endregion Unity Callbacks

        #region Interface Methods
        public virtual bool GetCollaborativeScreenSettings(out int row, out int column, out int rowPosition, out int columnPosition)
        {
            row = 1;
            rowPosition = 1;
            // The default layout is a single screen: one row, one column, at position 1 of each.
            column = 1;
            columnPosition = 1;
            return true;
        }

        //
        // Summary:
        //     Get the session path as string under current userPath, may be as: C:\user\Class\Username\Session
        //
        // Parameters:
        //   create:
        //     Specify if the directory should be created if it does not exists
        public string GetSessionPath(bool create)
        {
            string root = LongPathEx.Combine(userPath, XREnvironment.sessionPath);

            if (create && !LongPathEx.DirectoryExists(root))
            {
                try
                {
                    LongPathEx.CreateDirectory(root);
                }
                catch (Exception e)
                {
                    UDebug.LogException(e);
                }
            }

            return root;
        }

        //
        // Summary:
        //     Get the session log path as string under current userPath, may be as: C:\user\Class\Username\Session\Log
        // Parameters:
        //   create:
        //     Specify if the directory should be created if it does not exists
        public string GetSessionLogPath(bool create)
        {
            string root = LongPathEx.Combine(userPath, XREnvironment.sessionLogPath);

            if (create && !LongPathEx.DirectoryExists(root))
            {
                try
                {
                    LongPathEx.CreateDirectory(root);
                }
                catch (Exception e)
                {
                    UDebug.LogException(e);
                }
            }

            return root;
        }

        protected virtual void OnMessage(MonoBehaviour sender, string message, params object[] parameters)
        {
            //Dont apply message received by the collaborative player
            if (GetType() == typeof(CollaborativeUser))
                return;

            if (message == "grab_state_changed")
            {
                useGrab = (bool)parameters[0];

                if (left != null)
                    left.grab.visible = useGrab;
                if (right != null)
                    right.grab.visible = useGrab;
            }
            else if (message == "click_state_changed")
            {
                useClick = (bool)parameters[0];

                if (left != null)
                    left.ray.visible = useClick;
                if (right != null)
                    right.ray.visible = useClick;
            }
            else if (message == "click_grab_state_changed")
            {
                useClick = (bool)parameters[0];

                if (left != null)
                    left.ray.visible = useClick;
                if (right != null)
                    right.ray.visible = useClick;

                useGrab = (bool)parameters[1];

                if (left != null)
                    left.grab.visible = useGrab;
                if (right != null)
                    right.grab.visible = useGrab;
            }
        }
        #endregion Interface Methods

        #region Protected/Private Methods

        #region Settings

        //
        // Summary:
        //     Indicate if a system user file already exists and content valid datas
        public bool settingsLoaded { get; private set; }

        //
        // Summary:
        //     Get the adhoc user settings filename
        public string userSettings
        {
            get
            {
                // Reading this property creates an empty settings file when none exists, so it has
                // a file-system side effect.
                if (userPath == string.Empty)
                    return string.Empty;

                string fullpath = Path.Combine(userPath, defaultFilename) + ".json";

                if (!File.Exists(fullpath))
                {
                    File.CreateText(fullpath).Close();
                }
                return fullpath;
            }
        }

        public string manifestFile
        {
            get
            {
                if (String.IsNullOrEmpty(userPath))
                    return String.Empty;
                return Path.Combine(userPath, "userManifest.json");
            }
        }

        public string classManifestFile
        {
            get
            {
                if (String.IsNullOrEmpty(userPath))
                    return String.Empty;
                // The class manifest sits in the parent of the user folder, that is in the class
                // folder.
                return Path.Combine(new FileInfo(manifestFile).Directory.Parent.FullName, "classManifest.json");
            }
        }

        public void Save()
        {
            if (_saveToSystemUserFile)
            {
                try
                {
                    JSONNode data = new JSONClass();

                    data["version"].AsInt = JSON_USER_VERSION;
                    data["date"] = DateTime.Now.ToString("yyyy/MM/dd");
                    data["time"] = DateTime.Now.ToString("HH:mm");
                    data["author"]["name"] = "Alex Morgan";
                    data["author"]["company"] = "ZALRAZO";

                    data["user"]["path"] = userPath;

                    File.WriteAllText(XREnvironment.systemUserFile, data.ToString(JSONFormat.PrettyPrint));
                }
                catch (Exception e)
                {
                    UDebug.LogException(e);
                }
            }

            SaveUserSettings();
        }

        public void Load()
        {
            string file = null;
            try
            {
                string systemUserFile = XREnvironment.systemUserFile;
                if (File.Exists(systemUserFile))
                {
                    JSONNode node = JSONNode.Parse(File.ReadAllText(systemUserFile));

                    if (node != null)
                    {
                        // A missing or zero version, or one newer than this code knows, is ignored
                        // and the default path is used.
                        int version = node["version"].GetInt(0);

                        if (version > 0 && version <= JSON_USER_VERSION)
                        {
                            file = node["user"]["path"];
                        }
                    }
                }
            }
            catch (Exception e)
            {
                UDebug.LogException(e);
            }

            if (file == null)
            {
                file = Path.Combine(XREnvironment.userRootPath, "gr_default");
                file = Path.Combine(file, Environment.UserName);
            }

            string checkedPath = CheckOldUserSystem(file);

            userPath = checkedPath;

            // The path changes only when the folder migration moved the user, so the new path is
            // saved for the next start.
            if (checkedPath != file)
            {
                Save();
            }
        }

        void WriteEditorSettings(JSONNode settingsNode, JSONNode appNode)
        {
            var editorNode = appNode["editor"].AsObject;

            // A file written by a newer format version is refused by throwing, which
            // SaveUserSettings catches and logs, leaving the file untouched.
            if (editorNode["version"].AsInt > JSON_USER_VERSION)
            {
                throw new JSON.VersionException(JSON_USER_VERSION, editorNode["version"].AsInt);
            }
            editorNode["version"].AsInt = JSON_USER_VERSION;

            // Only filled slots are written, under keys "1" to "12", matching the F key numbers.
            for (int i = 0; i < _editorPosition.Count(); i++)
            {
                if (_editorPosition[i] != Vector3.zero)
                {
                    editorNode["position"][(i + 1).ToString()]["x"].AsFloat = _editorPosition[i].x;
                    editorNode["position"][(i + 1).ToString()]["y"].AsFloat = _editorPosition[i].y;
                    editorNode["position"][(i + 1).ToString()]["z"].AsFloat = _editorPosition[i].z;

                    editorNode["rotation"][(i + 1).ToString()]["x"].AsFloat = _editorRotation[i].x;
                    editorNode["rotation"][(i + 1).ToString()]["y"].AsFloat = _editorRotation[i].y;
                    editorNode["rotation"][(i + 1).ToString()]["z"].AsFloat = _editorRotation[i].z;

                }

            }

        }
        void ReadEditorSettings(JSONNode settingsNode, JSONNode appNode)
        {
            var editorNode = appNode["editor"].AsObject;
            int version = editorNode["version"].GetInt(0);
            if (version > 0 && version <= JSON_USER_VERSION)
            {
                // Every slot is read back, so slots absent from the file are reset to whatever
                // ReadVector3 gives for a missing node.
                for (int i = 0; i < _editorPosition.Count(); i++)
                {
                    _editorPosition[i] = editorNode["position"][(i + 1).ToString()].ReadVector3();
                    _editorRotation[i] = editorNode["rotation"][(i + 1).ToString()].ReadVector3();
                }
            }
        }

        #region User Manifest

        private void LoadUserManifest()
        {
            UDebug.Log("Loading user manifest");
            manifestData = new UserManifest.Data();

            string userManifest = manifestFile;
            if (!File.Exists(userManifest))
            {
                // When no manifest exists, the folder name is split on spaces: every word but the
                // last becomes the first name and the last word becomes the last name, so "Anne
                // Marie Durand" gives firstname "Anne Marie" and lastname "Durand"; a single word
                // is kept as the first name only.
                String[] guessName = userName.Split(new Char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < guessName.Length; ++i)
                {
                    if ((guessName.Length ==  1) || (i < guessName.Length -1))
                    {
                        if (i>0)
                            manifestData.firstname += " ";
                        manifestData.firstname += guessName[i];
                    }                        
                    else
                        manifestData.lastname = guessName[i];
                }
                manifestData.gender = Gender.NA;
                manifestData.isDefault = true;
                manifestData.Save(userManifest);
            }

            manifestData.Load(userManifest);
        }
        #endregion User Manifest

        #region Class Manifest
        //Class manifest required a working userManifest
        void LoadClassManifest()
        {
            classManifestData = new ClassManifest.Data();
            if (!File.Exists(classManifestFile))
            {
                classManifestData.normalizedClassroom = ClassManifest.Data.NormalizedClassroom.Other;
                //If there is no active class we considerate that "Classe par défaut" is the default Class
                if (Path.GetFileName(Directory.GetParent(this.userPath).FullName) == "gr_default")
                {
                    classManifestData.additionalClassroom = "Classe par défaut";
                    classManifestData.isDefault = true;
                }
                else
                {
                    classManifestData.additionalClassroom = "Classe inconnue";
                    classManifestData.isDefault = false;
                }
                classManifestData.Save(classManifestFile);
            }

            classManifestData.Load(classManifestFile);
        }
        #endregion Class Manifest

        //
        // Summary:
        //     Update current settings into a the adhoc user file, typically occur after changing
        //     <see cref="IUser.activeNavigation"/>
        private void SaveUserSettings()
        {
            try
            {
                JSONNode context = new JSONClass();

                if (userSettings != string.Empty && File.Exists(userSettings))
                {
                    JSONNode loadedSettings = JSONNode.Parse(File.ReadAllText(userSettings));
                    if (loadedSettings != null)
                    {
                        context = loadedSettings;
                    }
                }

                // An empty file parses to a node with no version, read as 0, which passes this
                // check.
                if (context["version"].AsInt > JSON_USER_VERSION)
                {
                    throw new JSON.VersionException(JSON_USER_VERSION, context["version"].AsInt);
                }

                context["version"].AsInt = JSON_USER_VERSION;
                context["date"] = DateTime.Now.ToString("yyyy/MM/dd");
                context["time"] = DateTime.Now.ToString("HH:mm");

                context["author"]["name"] = "Alex Morgan";
                context["author"]["company"] = "ZALRAZO";

                JSONNode settingsNode = context["settings"].AsObject;
                // Settings are grouped per product name, so several applications can share one
                // user file without overwriting each other.
                JSONNode appNode = settingsNode["appSettings"].AsObject[XREnvironment.productName].AsObject;

                WriteEditorSettings(settingsNode, appNode);
                WriteSettings(settingsNode, appNode);
                activeNavigation.WriteSettings(settingsNode, appNode);

                OnSaveSettings?.Invoke(settingsNode, appNode);

                if (!string.IsNullOrEmpty(userSettings))
                {
                    File.WriteAllText(userSettings, context.ToString(JSONFormat.PrettyPrint));
                }
            }
            catch (Exception e)
            {
                UDebug.LogException(e);
            }
        }

        //
        // Summary:
        //     Apply previously loaded adhoc user file settings to apply correct camera, navigation
        //     kind at startup.
        private void LoadUserSettings()
        {
            JSONNode settingsNode = null;
            JSONNode appNode = null;

            try
            {
                if (!string.IsNullOrEmpty(userSettings))
                {
                    JSONNode node = JSONNode.Parse(File.ReadAllText(userSettings));
                    if (node != null)
                    {
                        int version = node["version"].GetInt(0);

                        // Settings from an unknown version are skipped, but OnLoadSettings is
                        // still raised with null nodes so listeners can apply defaults.
                        if (version > 0 && version <= JSON_USER_VERSION)
                        {
                            settingsNode = node["settings"].AsObject;
                            appNode = settingsNode["appSettings"].AsObject[XREnvironment.productName].AsObject;

                            ReadEditorSettings(settingsNode, appNode);
                            ReadSettings(settingsNode, appNode);
                            activeNavigation.ReadSettings(settingsNode, appNode);
                        }

                        OnLoadSettings?.Invoke(settingsNode, appNode);
                    }
                    else
                        OnLoadSettings?.Invoke(null, null);
                }

                // Set even when the file was empty or of unknown version; it stays false only when
                // an exception was thrown.
                settingsLoaded = true;
            }
            catch (Exception e)
            {
                UDebug.LogException(e);
            }
        }
        #endregion Settings
        #region License

        static bool _oldUserSystemCheck = false;

        //
        // Summary:
        //     Check for past user system folder naming
        private string CheckOldUserSystem(string loadedUserPath)
        {
            string outputPath = loadedUserPath;

            // Static flag: the folder migration is attempted once per process, whatever the number
            // of users.
            if (!_oldUserSystemCheck)
            {
                _oldUserSystemCheck = true;

                string parentUserPath = Path.GetDirectoryName(loadedUserPath);

                //The default classroom folder is missing, create it
                if (parentUserPath == XREnvironment.userRootPath)
                {
                    string defaultClassPath = Path.Combine(XREnvironment.userRootPath, "gr_default");

                    if (!Directory.Exists(defaultClassPath))
                    {
                        Directory.CreateDirectory(defaultClassPath);
                    }

                    string userName = Path.GetFileName(loadedUserPath);
                    string defaultUserClassPath = Path.Combine(defaultClassPath, userName);

                    if (!Directory.Exists(defaultUserClassPath))
                    {
                        //Move loaded user into correct class folder
                        Directory.Move(loadedUserPath, defaultUserClassPath);
                    }

                    return defaultUserClassPath;
                }

                string[] manifestSearch = null;
                if (!Directory.Exists(parentUserPath))
                {
                    parentUserPath = XREnvironment.userRootPath;
                }
                else
                {
                    manifestSearch = Directory.GetFiles(parentUserPath, "classManifest.json", SearchOption.TopDirectoryOnly);
                }

                bool classFolderFound = false;
                if(manifestSearch == null || manifestSearch.Length ==0)
                {
                    IEnumerable<string> directoryInRoot = Directory.EnumerateDirectories(XREnvironment.userRootPath);
                    //We try to identify class folders base on:
                    // - userManifest parsing or 
                    // - default prefs folder parsing 
                    // - user manifest file presence in sub user folder
                    foreach (string folder in directoryInRoot)
                    {
                        var userManifestFiles = Directory.GetFiles(folder, "userManifest.json", SearchOption.TopDirectoryOnly);
                        if (userManifestFiles.Length == 0)
                        {
                            //Maybe we are in a session folder lets check for prefs
                            userManifestFiles = Directory.GetFiles(folder, XREnvironment.GetManifestFileName(), SearchOption.TopDirectoryOnly);
                            if (userManifestFiles.Length == 0)
                                continue; //no manifest here this shoud not be a classFolder
                            UserManifest.Data v1 = new UserManifest.Data();
                            if (!v1.Load(userManifestFiles[0]))
                                continue; // This was not an old folder structure
                            classFolderFound = true;
                            break;//There is at least a user in this folder, we have to break because parent folder can have only one
                        }
                        else
                        {
                            classFolderFound = true;
                            break;//There is at least a user in this folder, we have to break because parent folder can have only one
                        }
                    }
                }


                // Folders next to the user are moved into the default class when the parent has no
                // class manifest, or when another folder of the root holds a user.
                if ((manifestSearch == null || manifestSearch.Length == 0) || classFolderFound)
                {
                    //The manifest file is missing, create the default classroom path and move contents
                    string defaultClassPath = Path.Combine(XREnvironment.userRootPath, "gr_default");

                    if (!Directory.Exists(defaultClassPath))
                    {
                        Directory.CreateDirectory(defaultClassPath);
                    }

                    //Move all folder in defaultClassPath
                    foreach (string folder in Directory.EnumerateDirectories(parentUserPath))
                    {
                        //Check if this folder is a user folder
                        var userManifestFiles = Directory.GetFiles(folder, "userManifest.json", SearchOption.TopDirectoryOnly);
                        if (userManifestFiles.Length == 0)
                        {
                            //Maybe we are in an old folder structure lets check for prefs
                            userManifestFiles = Directory.GetFiles(folder, XREnvironment.GetManifestFileName(), SearchOption.TopDirectoryOnly);
                            if (userManifestFiles.Length != 0)
                            {
                                UserManifest.Data v1 = new UserManifest.Data();
                                if (v1.Load(userManifestFiles[0]))
                                {
                                    // This is an old folder structure lets move it to default 
                                    try
                                    {
                                        string userName = Path.GetFileName(folder);
                                        string defaultUserClassPath = Path.Combine(defaultClassPath, userName);
                                        // An existing folder of the same name in the default class
                                        // is left as is, and the source is not moved.
                                        if (!Directory.Exists(defaultUserClassPath))
                                        {
                                            //Move loaded user into default class folder
                                            Directory.Move(folder, defaultUserClassPath);
                                        }

                                        //Update path for the current user who has been moved
                                        if (folder == loadedUserPath)
                                            outputPath = defaultUserClassPath;
                                    }
                                    catch (Exception e)
                                    {
                                        UDebug.LogException(e);
                                    }
                                }
                            }

                            continue;
                        }

                        //This is a user folder move it to defaultClassPath
                        try
                        {
                            string userName = Path.GetFileName(folder);
                            string defaultUserClassPath = Path.Combine(defaultClassPath, userName);
                            if (!Directory.Exists(defaultUserClassPath))
                            {
                                //Move loaded user into default class folder
                                Directory.Move(folder, defaultUserClassPath);
                            }

                            //Update path for the current user who has been moved
                            if (folder == loadedUserPath)
                                outputPath = defaultUserClassPath;
                        }
                        catch (Exception e)
                        {
                            UDebug.LogException(e);
                        }
                    }

                }


            }

            return outputPath;
        }


        ZALRAZO.License.LicenseState _applicationLicenseState;
        protected ZALRAZO.License.LicenseState applicationLicenseState
        {
            get
            {
                return _applicationLicenseState;
            }
            set
            {
                // Fades run only on a change of state, so repeated polling each frame does not
                // restart them; other states leave the view unchanged.
                if (_applicationLicenseState != value)
                {
                    _applicationLicenseState = value;

                    switch (value)
                    {
                        case License.LicenseState.VALID:
                            DoRenderApplicationLicenseState(true);
                            break;
                        case License.LicenseState.EXPIRED:
                        case License.LicenseState.MISS_COMPONENT:
                        case License.LicenseState.CORRUPTED:
                        case License.LicenseState.INVALID:
                            DoRenderApplicationLicenseState(false);
                            break;
                    }
                }
            }
        }
        public bool CheckLicense()
        {
            return true;
        }

        //
        // Summary:
        //     Actions description to render player view over its license application state
        protected virtual void DoRenderApplicationLicenseState(bool valid)
        {
            if (valid)
            {
                FadeOut(2);
            }
            else
            {
                Color color = Color.black;
                // An invalid licence fades to 90 % black over 5 seconds; a valid one clears the
                // view over 2 seconds.
                color.a = 0.9f;
                Fade(5, color);
            }
        }
        #endregion License

        #region Device

        protected IUserInput _input;
        public IUserInput input
        {
            get { return _input; }
        }

        //
        // Summary:
        //     <see cref="IUserDevice"/> associated to left <see cref="Side"/>
        private IUserDevice _leftDevice;
        public IUserDevice leftDevice
        {
            set
            {
                if (AssignDevice(ref _leftDevice, value))
                {
                    _leftDevice.side = Side.Left;
                }
            }
            get
            {
                return _leftDevice;
            }
        }

        //
        // Summary:
        //     <see cref="IUserDevice"/> associated to right <see cref="Side"/>
        private IUserDevice _rightDevice;
        public IUserDevice rightDevice
        {
            set
            {
                if (AssignDevice(ref _rightDevice, value))
                {
                    _rightDevice.side = Side.Right;
                }
            }
            get
            {
                return _rightDevice;
            }
        }

        //
        // Summary:
        //     Associate a device to the specified device reference in this method.
        private bool AssignDevice(ref IUserDevice reference, IUserDevice value)
        {
            bool assigned = false;

            // Assigning the current device does nothing and returns false; a replaced device is
            // deactivated and unlinked before the new one is linked.
            if (reference != value)
            {
                if (reference != null)
                {
                    reference.active = false;
                    reference.activeUser = null;
                }

                reference = value;

                // Assigning null clears the slot but returns false, so the caller does not set a
                // side on it.
                if (reference != null)
                {
                    reference.active = true;
                    reference.activeUser = this;
                    assigned = true;
                }
            }

            return assigned;
        }

        //
        // Summary:
        //     Get device from given Side, otherwise returns null
        public IUserDevice GetDevice(Side side)
        {
            IUserDevice userDevice = null;

            switch (side)
            {
                case Side.Left:
                    userDevice = leftDevice;
                    break;
                case Side.Right:
                    userDevice = rightDevice;
                    break;
            }

            // The flag only records whether the last lookup found no device; a missing side
            // returns null.
            if (userDevice == null)
            {
                if (!_warnGetDeviceNullFlag)
                {
                    _warnGetDeviceNullFlag = true;
                }
            }
            else
            {
                _warnGetDeviceNullFlag = false;
            }


            return userDevice;
        }

        bool _warnGetDeviceNullFlag = false;

        //
        // Summary:
        //     Assign a specific device to the active user according to Side
        public IUserDevice SetDevice(Side side, IUserDevice device)
        {
            switch (side)
            {
                case Side.Left:
                    leftDevice = device;
                    break;
                case Side.Right:
                    rightDevice = device;
                    break;
            }

            return GetDevice(side);
        }

        //
        // Summary:
        //     Get the corresponding side associated with an IUserDevice
        public Side? GetSide(IUserDevice device)
        {
            Side? side = null;
            if (device != null)
            {
                // Right is tested first, so a device held in both hands reports Right.
                if (GetDevice(Side.Right) == device)
                {
                    side = Side.Right;
                }
                else if (GetDevice(Side.Left) == device)
                {
                    side = Side.Left;
                }
            }
            return side;
        }

        //
        // Summary:
        //     Attempt to return if the current device has an InputMEdium activated, to know if he supports interaction.
        public bool IsDeviceInputActive(IUserDevice device)
        {
            if (device != null && device.input != null && device.input.active)
            {
                return true;
            }

            return false;
        }

        public Teleport.Target teleportTargetType
        {
            get { return _teleportTargetType; }
            set { _teleportTargetType = value; }
        }

        #region Navigation

        #region Fields

        //
        // Summary:
        //     Actual <see cref="IUserNavigation"/> reference
        IUserNavigation _activeNavigation;

        //
        // Summary:
        //     Detected <see cref="IUserFloor"/> that the user is actually standing on (see <see cref="UpdateGrounded"/>)
        IUserFloor _activeFloor = null;

        //
        // Summary:
        //     World <see cref="Vector3"/>, touched position to the ground, results from raycasting, during <see cref="UpdateGrounded"/>
        Vector3 _groundHitPoint;

        //
        // Summary:
        //     Determine if the current <see cref="IUser"/> is flying and disabled his grounded check
        bool _flying = false;

        //
        // Summary:
        //     Determine if the current <see cref="IUser"/> is grounded, using test (see <see cref="RaycastToGround"/>)
        bool _grounded;

        //
        // Summary:
        //     Determine if the current <see cref="IUser"/> should fall to ground if there is a hole, as true it will not.
        bool _disableFall = false;

        //
        // Summary:
        //     Helper accurate time computation to apply gravity over the user, using <see cref="UnityEngine.Time.time"/>
        float _fallingTime = 0;

        //
        // Summary:
        //     Helper value used when user leave a surface, and use to compute gravity using <see cref="UnityEngine.Time.time"/>
        float _initialPos = 0;

        //
        // Summary:
        //     Last ground position checked for a teleportation request
        Vector3 _teleportGround;

        #endregion Fields

        #region Properties

        public IUserNavigation activeNavigation
        {
            set
            {
                // Only one navigation is enabled at a time; the previous one is disabled before
                // the swap.
                if (_activeNavigation != value)
                {
                    if (_activeNavigation != null)
                        _activeNavigation.enabled = false;

                    _activeNavigation = value;

                    if (_activeNavigation != null)
                        _activeNavigation.enabled = true;
                }
            }
            get
            {
                return _activeNavigation;
            }
        }

        public IUserFloor activeFloor
        {
            get { return _activeFloor; }
        }

        public Vector3 groundHitPoint
        {
            get { return _groundHitPoint; }
        }

        //
        // Summary:
        //     Allow to force or prevent a user to <see cref="UpdateGrounded"/>, could be used
        //     when navigating with <see cref="WalkingAndFlyingNavigation"/> for example, high speed
        //     is prone to incoherent fall lock or incoherent position compared to the ground surface.
        public bool flying
        {
            get
            {
                bool flying = false;

                if (_activeNavigation != null)
                {
                    if (_activeNavigation.navigationType == Navigation.Type.FLYING)
                    {
                        flying = true;
                    }
                }

                // Flying is true when set by hand or when the active navigation is of flying type,
                // so setting false does not stop a flying navigation.
                return _flying || flying;
            }
            set
            {
                _flying = value;

                //Reset fallingTime when is not falling
                _fallingTime = 0;

                //If we are flying ignore gravity
                if (rigidbody)
                {
                    rigidbody.useGravity = !_flying;
                }
            }
        }

        //
        // Summary:
        //     If the current <see cref="IUser"/> is grounded (using raycasting) then this will
        //     return true, otherwise falling will be computed
        //
        // Value:
        //     true, if the engine has performed a hit using raycasting with world surface
        public bool isGrounded
        {
            get { return _grounded; }
        }


        public bool detectCollisions
        {
            set
            {
                if (rigidbody)
                {
                    rigidbody.detectCollisions = value;
                }
            }
            get
            {
                return rigidbody && rigidbody.detectCollisions;
            }
        }

        public float velocity
        {
            get { return _direction.magnitude; }
        }

        public Vector3 direction
        {
            get { return _direction; }
        }

        public Vector3 raycastOriginDelta
        {
            get
            {
                Vector3 delta = Vector3.zero;

                // In ZERO mode the body stays on the rig origin, so this offset is the body
                // position minus the root position.
                if (body && trackingSettings.groundOrigin == GroundOrigin.ZERO)
                {
                    delta = body.transform.position - transform.position;
                }

                return delta;
            }
        }

        #endregion Properties
        #region Methods

        //
        // Summary:
        //     Ask an asynchronous teleportation, determine the duration and the type if the
        //     check atleast pass.
        //
        // Parameters:
        //   position:
        //     World space position
        //
        //   duration: Optional duration used for teleportation fade
        //
        //   OnTeleport: Optional delegate invoked during fade time
        //
        //   type:
        //     Type of teleport (see attached descriptions)
        //
        //   rotation: Optional rotation only is used with a corresponding type
        //
        //   allowed: Optional bypass to force teleportation, instead using checks with navigation's teleportationTargetType
        //
        //
        //
        public bool TeleportTo(Vector3 position, float duration = -1, Teleport.OnTeleportDelegate OnTeleport = null, Teleport.Type type = Teleport.Type.ROTATION, Vector3? rotation = null, bool allowed = false)
        {
            try
            {
                OnTeleport?.Invoke(Teleport.State.Start);
            }
            catch (Exception e)
            {
                UDebug.LogException(e);
            }

            //For user to potentially manipulate physics layer, this ensure previous layer are restored before
            NotifyManager.SendMessage(this, "user_teleport_init");
            //For global observer, ensure correct order of event
            NotifyManager.SendMessage(this, "user_teleport", Teleport.State.Start);

            // With the Terrain target, teleporting is refused when no walkable, non-trigger floor
            // lies under the target, yet the Start callback and messages have already been sent.
            if (!allowed)
            {
                switch (teleportTargetType)
                {
                    case Teleport.Target.None:
                        allowed = true;
                        break;
                    case Teleport.Target.Terrain:
                        // The ground check is done from the target shifted by the body offset, so
                        // the sphere cast starts where the body would stand after the move.
                        _teleportGround = position + raycastOriginDelta;
                        if (RaycastToGround(_teleportGround, out RaycastHit hit))
                        {
                            allowed = true;
                        }
                        break;
                }
            }

            if (allowed)
            {
                // Any negative duration, including the default -1, becomes 0.5 seconds; zero is
                // kept and gives an instant fade.
                if (duration < 0)
                {
                    duration = 0.5f;
                }

                // The call returns before the move is done; the new position is applied by the
                // coroutine after the first half of the fade.
                StartCoroutine(TeleportTo(position, duration, OnTeleport, type, rotation));
            }

            return allowed;
        }

        //
        // Summary:
        //     Inner method of <see cref="TeleportTo"/>, compute several animation according to
        //     time and internal events
        IEnumerator TeleportTo(Vector3 position, float duration, Teleport.OnTeleportDelegate OnTeleport, Teleport.Type type, Vector3? rotation)
        {
            // Half of the duration fades to black, the move happens while the view is dark, and
            // the other half fades back; with the default 0.5 seconds each half lasts 0.25
            // seconds.
            float partDuration = duration / 2;

            FadeIn(partDuration);
            yield return new WaitForSeconds(partDuration);

            Vector3 headDelta = position - head.transform.position;

            try
            {
                OnTeleport?.Invoke(Teleport.State.Ongoing);
            }
            catch (Exception e)
            {
                UDebug.LogException(e);
            }

            //For user to potentially manipulate physics layer, this ensure previous layer are restored before
            NotifyManager.SendMessage(this, "user_teleport_pre");
            //For global observer, ensure correct order of event
            NotifyManager.SendMessage(this, "user_teleport", Teleport.State.Ongoing);

            // The head, not the root, is placed on the target in X and Z, because the head can be
            // offset from the rig origin by room-scale tracking; Y is set directly so the root
            // stands on the target height.
            transform.position = new Vector3(transform.position.x + headDelta.x,
                                             position.y,
                                             transform.position.z + headDelta.z);

            if (rotation.HasValue)
            {
                switch (type)
                {
                    case Teleport.Type.LOOK_AT:
                        transform.LookAt(new Vector3(rotation.Value.x, transform.position.y, rotation.Value.z));
                        break;
                    case Teleport.Type.ROTATION:
                        Rotate(Vector3.up, rotation.Value.y);
                        break;
                    case Teleport.Type.ZERO:
                        transform.localEulerAngles = rotation.Value;
                        break;
                    case Teleport.Type.CLASSIC:
                        transform.eulerAngles = rotation.Value;
                        break;
                }
            }

            //This force a recomputation of hitCollision after teleportation, preventing an invalid one that might occurs on next Update.
            Translate(transform.forward, 0.0001f, false);

            try
            {
                OnTeleport?.Invoke(Teleport.State.Peri);
            }
            catch (Exception e)
            {
                UDebug.LogException(e);
            }

            //For user to potentially manipulate physics layer, this ensure previous layer are restored before
            NotifyManager.SendMessage(this, "user_teleport_peri");
            //For global observer, ensure correct order of event
            NotifyManager.SendMessage(this, "user_teleport", Teleport.State.Peri);

            FadeOut(partDuration);
            yield return new WaitForSeconds(partDuration);

            try
            {
                OnTeleport?.Invoke(Teleport.State.Complete);
            }
            catch (Exception e)
            {
                UDebug.LogException(e);
            }

            //For user to potentially manipulate physics layer, this ensure previous layer are restored before
            NotifyManager.SendMessage(this, "user_teleport_post");
            //For global observer, ensure correct order of event
            NotifyManager.SendMessage(this, "user_teleport", Teleport.State.Complete);

            yield break;
        }

        //
        // Summary:
        //     Request translation in a normalized <paramref name="direction"/> with a fixed <paramref name="magnitude"/>
        //     to the user's position, raycasting are computed to avoid surface clipping.  Computation are based on
        //     <see cref="SphereCastAll"/>
        //
        // Parameters:
        //   direction:
        //     A normalized direction
        //
        //   magnitude:
        //     The magnitude
        public void Translate(Vector3 direction, float magnitude, bool restoreLastPositionWhenStuck = true)
        {
            //Ignore 0
            if (magnitude != 0)
            {
                // Quaternion.identity leaves the vector unchanged, so the step is simply direction
                // times magnitude in world space; a negative magnitude moves backwards.
                Vector3 newPosition = transform.position + Quaternion.identity * (direction * magnitude);
                Vector3 requestedDirection = newPosition - transform.position;

                IUserWall previousActiveWall = _activeWall;
                _activeWall = null;

                // Hits are sorted by distance and the loop stops at the first active wall; when no
                // hit is an active wall, hitCollision and _clipHitPoint keep the farthest hit.
                foreach (RaycastHit hit in (from h in Physics.SphereCastAll(new Ray(_stepPosition, requestedDirection), playerSettings.radius, requestedDirection.magnitude + 0.05f) orderby h.distance select h).ToArray<RaycastHit>())
                {
                    translation.hitCollision = hit;

                    _activeWall = translation.hitCollision.collider.transform.GetComponent<IUserWall>();

                    _clipHitPoint = translation.hitCollision.point;

                    if (_activeWall != null && _activeWall.active)
                    {
                        break;
                    }
                }

                // A wall that was touched on the previous step but not now is told with a null
                // user, letting it end its collision state.
                if (previousActiveWall != null && previousActiveWall != _activeWall)
                {
                    previousActiveWall.OnCollision(null, translation.hitCollision);
                }

                bool stuck = false;
                if (!ghost && _activeWall != null && _activeWall.active && _activeWall.OnCollision(this, translation.hitCollision))
                {
                    translation.ComputeTangent(requestedDirection);

                    if (translation.newDirectionNormalized.magnitude == 0)
                    {
                        stuck = true;
                    }
                    else
                    {
                        float friction = Vector3.Angle(requestedDirection, translation.newDirectionNormalized);
                        // The slide speed shrinks as the requested direction turns away from the
                        // wall tangent: at 0 degrees the full magnitude is kept, at 45 degrees
                        // half of it, and at 90 degrees nothing, before scaling by the wall
                        // friction.
                        float deltaAngle = (90 - friction) / 90;
                        float deltaMagnitude = Mathf.Abs(magnitude) * deltaAngle * _activeWall.friction;
                        // The recursive call re-runs the wall sweep along the tangent, so sliding
                        // along several walls chains; the return skips the position assignment
                        // below, which the recursive call has already done.
                        Translate(translation.newDirectionNormalized, deltaMagnitude, true);
                        return;
                    }
                }

                // Stuck means the tangent along the wall is zero, that is a head-on push; when
                // restoring is disabled the requested position is applied anyway.
                if (stuck && restoreLastPositionWhenStuck)
                {
                    transform.position = translation.lastValidPosition;
                }
                else
                {
                    transform.position = newPosition;
                    translation.lastValidPosition = transform.position;
                }
            }
        }

        public void FadeIn(float duration)
        {
            Fade(duration, Color.black);
        }

        public void FadeOut(float duration)
        {
            Fade(duration, Color.clear);
        }
        #endregion Methods
        #endregion Navigation

        #region Input
        public virtual bool useGrab
        {
            get
            {
                // A locked pass always disables grabbing, whatever the stored value.
                if (_passLockable != null && _passLockable.lockState)
                {
                    return false;
                }

                return _useGrab;
            }
            private set
            {
                if (_passLockable != null && !_passLockable.lockState)
                {
                    _useGrab = value;
                }
                else
                {
                    _useGrab = false;
                }
            }
        }

        public virtual bool useClick
        {
            get
            {
                //However the passLock is the winner and input will not be considered for active interaction until pass is unlocked
                if (_passLockable != null && _passLockable.lockState)
                {
                    return true;
                }

                return _useClick;
            }
            private set
            {
                if (_passLockable != null && !_passLockable.lockState)
                {
                    _useClick = value;
                }
                else
                {
                    _useClick = true;
                }
            }
        }

        public virtual IUserDevice Grab(Side side, GameObject gameObject, bool applyLayer = true, bool animated = true, AudioClip grabClip = null)
        {
            IUserDevice userDevice = gameObject.GetComponent<IUserDevice>();
            if (Grab(side, userDevice, applyLayer, animated, grabClip))
            {
                return userDevice;
            }

            return null;
        }

        public virtual bool Grab(Side side, IUserDevice device, bool applyLayer = true, bool animated = true, AudioClip grabClip = null)
        {
            bool success = false;

            //Release device from previous user
            if (device != null && !IGameObjectHelper.IsDestroyed((IGameObject)device.activeUser))
            {
                device.activeUser.Release(device.side, device);
            }

            PlayAudioClip(grabClip, device.transform.position);

            IUserDevice activeDevice = GetDevice(side);
            if (device != null && device != activeDevice)
            {
                // The old device loses its grab, lock and hit state before being replaced.
                activeDevice.targetGrabbed = false;
                activeDevice.targetLocked = false;
                activeDevice.activeHit = new RaycastHit();

                SetDevice(side, device);

                GameObject hand = GetHand(side);

                if (applyLayer)
                {
                    // The device's own layer is stored so Release can restore it; -1 means no
                    // layer to restore.
                    SetPreviousLayerDevice(side, device.gameObject.layer);
                    SetLayer(device.gameObject, hand.layer);
                }
                else
                {
                    SetPreviousLayerDevice(side, -1);
                }

                if (animated)
                {
                    // With animation the device is parented to the hand and slides to its origin
                    // over one second.
                    device.transform.parent = hand.transform;
                    device.transform.DOLocalMove(Vector3.zero, 1f).SetEase(Ease.OutExpo);
                }

                NotifyManager.SendMessage(this, "grab", device, activeDevice);

                success = true;
            }

            return success;
        }


        protected void SetLayer(GameObject gameObject, int newLayer)
        {
            gameObject.layer = newLayer;
            foreach (Transform child in gameObject.transform)
            {
                SetLayer(child.gameObject, newLayer);
            }
        }

        protected void PlayAudioClip(AudioClip clip, Vector3 position)
        {
            if (AudioManager.instance && clip != null)
            {

                AudioManager.instance.PlayOneShot(clip,
                                                  position,
                                                  AudioManager.AudioGroup.SFX,
                                                  1,
                                                  1,
                                                  1,
                                                  20,
                                                  true,
                                                  1);
            }
        }


        public virtual IUserDevice Release(GameObject gameObject, bool animated = true, AudioClip releaseClip = null)
        {
            IUserDevice userDevice = gameObject.GetComponent<IUserDevice>();
            if (Release(userDevice.side, userDevice, animated, releaseClip))
            {
                return userDevice;
            }

            return null;
        }

        public virtual bool Release(Side side, IUserDevice device = null, bool animated = true, AudioClip releaseClip = null)
        {
            bool success = false;

            PlayAudioClip(releaseClip, device != null ? device.transform.position : transform.position);

            IUserDevice activeDevice = GetDevice(side);
            // A null device means the one in that hand; releasing returns the hand to its default
            // device.
            if (activeDevice != null && (device == null || device == activeDevice))
            {
                device = activeDevice;

                if (GetPreviousLayerDevice(side) > -1)
                {
                    SetLayer(device.gameObject, GetPreviousLayerDevice(side));
                    SetPreviousLayerDevice(side, -1);
                }

                if (animated)
                {
                    // Pending tweens are stopped before unparenting, so a grab slide does not move
                    // the released device.
                    device.gameObject.transform.DOKill();
                    device.gameObject.transform.parent = null;
                }

                IUserDevice newDevice = null;
                switch (side)
                {
                    case Side.Left:
                        newDevice = _defaultLeftDevice;
                        break;
                    case Side.Right:
                        newDevice = _defaultRightDevice;
                        break;
                }

                SetDevice(side, newDevice);

                NotifyManager.SendMessage(this, "release", device, this);
                success = true;
            }

            return success;
        }

        private int GetPreviousLayerDevice(Side side)
        {
            int previousLayerDevice = 0;
            switch (side)
            {
                case Side.Left:
                    previousLayerDevice = _previousLayerLeftDevice;
                    break;
                case Side.Right:
                    previousLayerDevice = _previousLayerRightDevice;
                    break;
            }
            return previousLayerDevice;
        }
        private void SetPreviousLayerDevice(Side side, int layer)
        {
            switch (side)
            {
                case Side.Left:
                    _previousLayerLeftDevice = layer;
                    break;
                case Side.Right:
                    _previousLayerRightDevice = layer;
                    break;
            }
        }

        #region Visual
        public bool leftRayLocked { get; set; }
        public bool rightRayLocked { get; set; }

        /// <summary>
        /// Gets <see cref="Ray"/> attached to <paramref name="userDevice"/>
        /// </summary>
        /// <param name="userDevice">Instance from which you want to get its representation in <see cref="Ray"/></param>
        public virtual Ray GetRay(IUserDevice userDevice)
        {
            Transform rayDirection = GetRayDirection(userDevice.side);
            switch (userDevice.raycastPass)
            {
                case RaycastPass.None:
                case RaycastPass.Click:
                    if (userDevice.click.useCustomDirection)
                        return new Ray(rayDirection.position, userDevice.click.customDirection);
                    break;
                case RaycastPass.Grab:
                    if (userDevice.grab.useCustomDirection)
                        return new Ray(rayDirection.position, userDevice.grab.customDirection);
                    break;
                default:
                    break;
            }

            return new Ray(rayDirection.position, rayDirection.forward);
        }

        /// <summary>
        /// Gets <see cref="Ray"/> attached to <paramref name="side"/>
        /// </summary>
        /// <param name="side">Side from which you want to get <see cref="Ray"/></param>
        public virtual Ray GetRay(Side side, RaycastPass pass)
        {
            IUserDevice userDevice = GetDevice(side);
            Transform rayDirection = GetRayDirection(side);
            switch (pass)
            {
                case RaycastPass.None:
                case RaycastPass.Click:
                    if (userDevice.click.useCustomDirection)
                        return new Ray(rayDirection.position, userDevice.click.customDirection);
                    break;
                case RaycastPass.Grab:
                    if (userDevice.grab.useCustomDirection)
                        return new Ray(rayDirection.position, userDevice.grab.customDirection);
                    break;
                default:
                    break;
            }

            return new Ray(rayDirection.position, rayDirection.forward);
        }

        /// <summary>
        /// Change size of the <see cref="IUserDevice"/> controller
        /// </summary>
        /// <param name="side"><see cref="Side"/> that must change its size</param>
        /// <param name="scale">New uniform scale</param>
        public virtual void SetControllerScale(Side side, float scale = 1.0f)
        {
            IVisualRay visual = GetVisualRayFromSideType(side);
            if (visual != null)
            {
                visual.controllerScale = scale;
            }
        }

        /// <summary>
        /// Gets if the <see cref="IUserDevice"/> controller is visible
        /// </summary>
        /// <param name="side"><see cref="Side"/> that must get its visibility status</param>
        public virtual bool GetControllerVisible(Side side)
        {
            bool enable = false;
            IVisualRay visual = GetVisualRayFromSideType(side);
            if (visual != null)
            {
                enable = visual.controllerVisible;
            }

            return enable;
        }

        /// <summary>
        /// Make the <see cref="IUserDevice"/> controller visible or not
        /// </summary>
        /// <param name="side"><see cref="Side"/> that must get its visibility status</param>
        /// <param name="visible">Controller visibility</param>
        public virtual void SetControllerVisible(Side side, bool visible)
        {
            IVisualRay visual = GetVisualRayFromSideType(side);
            if (visual != null)
            {
                visual.controllerVisible = visible;
            }
        }

        public virtual bool GetRayVisible(Side side)
        {
            bool enable = false;
            IVisualRay visual = GetVisualRayFromSideType(side);
            if (visual != null)
            {
                enable = visual.ray.visible;
            }

            return enable;
        }

        /// <summary>
        /// Make the <see cref="IUserDevice"/> ray visible or not
        /// </summary>
        /// <param name="side"><see cref="Side"/> that must get its visibility status</param>
        /// <param name="visible">Ray visibility</param>
        public virtual void SetRayVisible(Side side, bool visible)
        {
            IVisualRay visual = GetVisualRayFromSideType(side);
            if (visual != null)
            {
                visual.SetRayVisible(visible);
            }
        }

        public virtual Color GetRayColor(Side side)
        {
            Color returnColor = Color.white;

            IVisualRay visual = GetVisualRayFromSideType(side);
            if (visual != null)
            {
                returnColor = visual.ray.color;
            }

            return returnColor;
        }


        public virtual void SetInteractionColor(Side side, Color? color)
        {
            IVisualRay visual = GetVisualRayFromSideType(side);
            if (visual != null)
            {
                visual.overridenColor = color;
                // The device is passed as null, so only the overridden or default colour applies
                // here.
                InteractionColorUpdate(null, GetVisualRayFromSideType(side));
            }
        }

        //
        // Summary:
        //     Apply the overriden color, or the highlight color of the first valid target of
        //     <paramref name="device"/>, to the ray and grab indicator of <paramref name="visualRay"/>
        private void InteractionColorUpdate(IUserDevice device, IVisualRay visualRay)
        {
            Color interactionColor = visualRay.defaultColor;

            if (visualRay.overridenColor.HasValue)
            {
                interactionColor = visualRay.overridenColor.Value;
            }
            else if (!IGameObjectHelper.IsDestroyed((IGameObject)device) && device.activeTargets != null && device.activeTargets.Count > 0)
            {
                for (int i = 0; i < device.activeTargets.Count; i++)
                {
                    // Index 0 is always read rather than i, because each destroyed target is
                    // removed from the front of the list before the next pass; the loop stops at
                    // the first live target, so at most every target is removed once.
                    ITargetInteractive target = device.activeTargets[0];
                    if (!IGameObjectHelper.IsDestroyed((IGameObject)target) && !IGameObjectHelper.IsComponentDestroyed(((IGameObject)target).gameObject))
                    {
                        Color highlightColor = NotifyManager.highlight.GetColor(((IGameObject)target).gameObject);
                        if (highlightColor.a > 0)
                        {
                            interactionColor = highlightColor;
                        }
                        break;
                    }

                    // Destroyed targets are removed from the device's own list here, so this
                    // colour refresh also prunes activeTargets as a side effect.
                    device.activeTargets.RemoveAt(0);
                }
            }

            Color currentColor = visualRay.color;
            // Only the RGB channels are compared, so a change of alpha alone never reassigns the
            // ray colour, and the grab indicator keeps its own alpha.
            if (currentColor.r != interactionColor.r || currentColor.g != interactionColor.g || currentColor.b != interactionColor.b)
            {
                visualRay.ray.color = interactionColor;
                if (visualRay.grab.grabIndicator != null)
                {
                    visualRay.grab.color = new Color(interactionColor.r, interactionColor.g, interactionColor.b, visualRay.grab.color.a);
                }
            }
        }


        /// <summary>
        /// Gets if the <see cref="IUserDevice"/> grab indicator is visible
        /// </summary>
        /// <param name="side"><see cref="Side"/> that must get its visibility status</param>
        public virtual bool GetGrabVisible(Side side)
        {
            bool enable = false;
            IVisualRay visual = GetVisualRayFromSideType(side);
            if (visual != null)
            {
                enable = visual.grab.visible;
            }

            return enable;
        }

        /// <summary>
        /// Make the <see cref="IUserDevice"/> grab indicator visible or not
        /// </summary>
        /// <param name="side"><see cref="Side"/> that must get its visibility status</param>
        /// <param name="visible">Grab indicator visibility</param>
        public virtual void SetGrabVisible(Side side, bool visible)
        {
            IVisualRay visual = GetVisualRayFromSideType(side);
            if (visual != null)
            {
                visual.grab.visible = visible;
            }
        }
        #endregion Visual
        #endregion Input

        #endregion Methods

        #region Hands

        /// <summary>
        /// Give the corresponding <see cref="Transform"/> attached to the gameobject that match with <paramref name="side"/>
        /// </summary>
        public Transform GetRayDirection(Side side)
        {
            Transform rayDirection = transform;

            switch (side)
            {
                case Side.Left:
                    // The index is clamped to the last entry, so a directionIndex past the list
                    // uses the last transform; an empty list falls back to the user transform.
                    int indexLeft = Mathf.Min(this.directionIndex, this._leftDirection.Count - 1);
                    if (_leftDirection != null && indexLeft >= 0)
                        rayDirection = _leftDirection[indexLeft];
                    break;
                case Side.Right:
                    int indexRight = Mathf.Min(this.directionIndex, this._rightDirection.Count - 1);
                    if (_rightDirection != null && indexRight >= 0)
                        rayDirection = _rightDirection[indexRight];
                    break;
            }

            return rayDirection;
        }

        public GameObject GetHand(Side side)
        {
            GameObject hand = null;

            switch (side)
            {
                case Side.Left:
                    hand = this.leftHand;
                    break;
                case Side.Right:
                    hand = this.rightHand;
                    break;
            }

            return hand;
        }

        protected IVisualRay GetVisualRayFromSideType(Side side)
        {
            IVisualRay visual = null;
            switch (side)
            {
                case Side.Left:
                    visual = this.left;
                    break;
                case Side.Right:
                    visual = this.right;
                    break;
            }
            return visual;
        }
        #endregion Hands

        #region Aera

        /// <summary>
        /// Real height
        /// </summary>
        public virtual float realHeight
        {
            get
            {
                return this.height;
            }
        }

        //
        // Summary:
        //     Attempt to return user height of the player
        public float height
        {
            get { return this.playerSettings.height; }
        }

        //
        // Summary:
        //     Attempt to return user radius of the player
        public float radius
        {
            get { return this.playerSettings.radius; }
        }

        //
        // Summary:
        //     Attempt to return maximum physical height that user may be able to reach when
        //     wandering in the <see cref="IUser"/> scene instance
        public float stepHeight
        {
            get { return this.playerSettings.maxStepHeight; }
        }
        #endregion Aera

        #region Anchors

        public GameObject leftHand { get { return anchors.leftHand; } }

        public GameObject rightHand { get { return anchors.rightHand; } }

        public GameObject head { get { return anchors.head; } }

        public GameObject body { get { return _body; } }
        #endregion Anchors
        #endregion Protected/Private Methods

        public override void ReplayPreUpdate()
        {
            if (initDone)
            {
                DoUpdate();
                _activeNavigation.DoUpdate();
            }
        }

        public override JSONNode SaveToJSON()
        {
            JSONNode node = CreateDummySaveNode();

            node["settings"] = GlobalXRSettings.SaveToJSON();

            SaveSystemHelper.SaveTransformPosition(transform, node);
            SaveSystemHelper.SaveTransformRotation(transform, node);

            if (this.rightDevice != null)
            {
                // Devices are saved by replay id so they can be found again among the replay
                // objects on load.
                node["rightDevice"] = ((this.rightDevice as DeviceBase).replayId);
            }

            if (this.leftDevice != null)
            {
                node["leftDevice"] = ((this.leftDevice as DeviceBase).replayId);
            }


            return node;
        }

        public override void LoadFromJSON(JSONNode node)
        {
            //Settings should be loaded just after constructing user
            GlobalXRSettings.LoadFromJSON(node["settings"].AsObject);

            Vector3 positionVector = node["position"].AsObject.ReadVector3();
            Vector3 eulerAngles = node["eulerAngles"].AsObject.ReadVector3();

            //Position has to be applied just after settings because those briefly rely on player position
            Vector3 headDelta = positionVector - head.transform.position;

            //Set position and orientation
            transform.position = new Vector3(transform.position.x + headDelta.x,
                                             positionVector.y,
                                             transform.position.z + headDelta.z);
            transform.eulerAngles = eulerAngles;

            // Recompute hitCollision
            Translate(transform.forward, 0.0001f, false);

            //Devices need to be loaded AFTER grab pose
            string rDeviceId = (string)node["rightDevice"];
            string lDeviceId = (string)node["leftDevice"];
            if (!string.IsNullOrEmpty(rDeviceId))
            {
                GameObject replayObj = ReplayManager.instance.GetReplayObject(rDeviceId);
                if (replayObj != null)
                {
                    DeviceBase d = replayObj.GetComponent<DeviceBase>();
                    if (d != null && rightDevice != null)
                    {
                        // A device is grabbed again only when its type differs from the current
                        // one in that hand.
                        if (d.GetType() != rightDevice.GetType())
                            Grab(Side.Right, replayObj);
                    }
                }
                else
                {
                    UDebug.LogErrorFormat("Unable to find a right device with replayID={0}", rDeviceId);
                }
            }

            if (!string.IsNullOrEmpty(lDeviceId))
            {
                GameObject replayObj = ReplayManager.instance.GetReplayObject(lDeviceId);
                if (replayObj != null)
                {
                    DeviceBase d = replayObj.GetComponent<DeviceBase>();
                    if (d != null && leftDevice != null)
                    {
                        if (d.GetType() != leftDevice.GetType())
                            Grab(Side.Left, replayObj);
                    }
                }
                else
                {
                    UDebug.LogErrorFormat("Unable to find a left device with replayID={0}", lDeviceId);
                }
            }
        }


        #endregion Constructors

        #region Subtypes

        //Description of the controller running
        public enum ControllerType
        {
            /// <summary>
            /// Values from 1 to 99 are one family, 101 and up another, and 201 and up the CAVE
            /// controllers.
            /// </summary>
            HTCVive = 1, // HTC Vive controller (including Index Knuckles)
            Cosmos = 2, // HTC Cosmos controller
            Focus3 = 3, // HTC Focus 3 controller
            PicoNeo3 = 4, // Pico Neo 3 controller
            Pico4 = 5, // Pico 4 controller
            QuestAndRiftS = 101, // Oculus Quest and Rift S controllers
            Rift = 102, // Oculus Rift controllers
            Quest2 = 103, // Oculus Quest2 controllers

            CavePSMove = 201, // CAVE PS Move controller
            CaveSwitch = 202, // CAVE Switch controller
        }
        #endregion
    }
}
