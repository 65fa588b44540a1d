/*
 * Drives an XR user rig as a replayable component. It first initializes input, the default hand
 * devices and the floor and wall tracking data. Once initDone is set, each ReplayPreUpdate runs
 * DoUpdate, which sphere-casts to the floor to snap or drop the rig, resizes the capsule collider,
 * aligns the body with the head and refreshes ray colors. TeleportTo and Translate move the rig
 * using the floor and wall data those casts fill, while Grab and Release swap the device held on
 * each side and restore default devices and layers. Settings flow through userPath: setting it
 * loads the user and class manifests and the per-user JSON settings, and Save writes them back.
 */
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Core.Unity.Audio;
using ZALRAZO.Core.Unity.Events;
using ZALRAZO.Core.Unity.Extensions;
using ZALRAZO.Core.Unity.Interfaces;
using static ZALRAZO.Core.Unity.PlayMode;
using ZALRAZO.Core.Unity.Utils;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Core.Utils;
using ZALRAZO.Core.Utils.IO;
using ZALRAZO.Core.Utils.JSON;
using ZALRAZO.Odoo;
using ZALRAZO.Unity.License.UI;
using ZALRAZO.Unity.Utils;
using ZALRAZO.Unity.XR.SaveSystem;
using ZALRAZO.Unity.XR.Tutorial;
using ZALRAZO.Unity.XR.UserInventory;
using DG.Tweening;
using System;
using System.Collections;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Object = UnityEngine.Object;

namespace ZALRAZO.Unity.XR {

    [RequireComponent(typeof(UserEditMode))]
    public abstract partial class UserBase : ReplayableBase, IUser, IHuman, IGameObject {

        #region Settings (should be serialized)
        /// <summary>
        /// Supplies the radius, height and maxStepHeight read every frame by the ground and wall
        /// casts, the step origins and the capsule collider.
        /// </summary>
        public User.PlayerSettings playerSettings = new User.PlayerSettings();

        /// <summary>
        /// When true, Save also writes the system-wide user file that Load reads back to find the
        /// last userPath; the per-user settings file is saved either way.
        /// </summary>
        [UnityEngine.SerializeField] bool _saveToSystemUserFile = true;
        #endregion

        #region Interactions

        /// <summary>
        /// Backing value for useClick; its setter may store true instead of the given value
        /// depending on the pass lock.
        /// </summary>
        private bool _useClick = true;

        /// <summary>
        /// Transforms whose position and forward give each side's ray origin and default direction
        /// in GetRay; GetRayDirection returns _leftDirection for any side other than Right.
        /// </summary>
        [Optional, UnityEngine.SerializeField]
        protected Transform _rightDirection;

        [Optional, UnityEngine.SerializeField]
        protected Transform _leftDirection;
        #endregion

        #region Raycast variables
        /// <summary>
        /// Reused hit buffers for the non-allocating casts: RaycastToGround considers at most 15
        /// hits and Translate at most 10, so further hits in one cast are dropped.
        /// </summary>
        RaycastHit[] _groundHits = new RaycastHit[15];
        RaycastHit[] _translationHits = new RaycastHit[10];
        #endregion

        #region Editor variables
        /// <summary>
        /// One stored foot position and Euler rotation per F1–F12 key in the editor; a slot holding
        /// Vector3.zero counts as empty, so a bookmark exactly at the world origin cannot be
        /// recalled.
        /// </summary>
        readonly Vector3[] _editorPosition = new Vector3[12];
        readonly Vector3[] _editorRotation = new Vector3[12];
        #endregion

        #region Interactions variables
        /// <summary>
        /// Layer a device had before Grab moved it onto the hand's layer; -1 means there is nothing
        /// to restore on Release.
        /// </summary>
        int _previousLayerRightDevice = -1;
        int _previousLayerLeftDevice = -1;
        #endregion

        #region Inspector properties
        /// <summary>
        /// Decides in TeleportTo whether a target needs a walkable floor below it (FloorOrWall), is
        /// accepted as is (Anywhere), or is refused unless the caller passes allowed.
        /// </summary>
        [UnityEngine.SerializeField]
        Teleport.Target _teleportTargetType = Teleport.Target.FloorOrWall;
        #endregion

        public enum ControllerType {
            HTCVive = 1,
            Cosmos = 2,
            Focus3 = 3,
            PicoNeo3 = 4,
            Pico4 = 5,
            QuestAndRiftS = 101,
            Quest2 = 103,
            Quest3 = 104,
            CavePSMove = 201,
            CaveSwitch = 202,
        }

        #region USER
        /// <summary>
        /// Seconds of the DOTween move that brings a grabbed device to its hand's local origin.
        /// </summary>
        public const float GRAB_ANIMATION_DURATION = 1.0f;

        #region Abstract Methods

        public abstract int userType { get; }

        public abstract int jsonUserVersion { get; }

        protected abstract bool CheckLicenseSystem();

        public abstract Quaternion orientation { get; }

        public abstract void Rotate(Vector3 axis, float angle);

        public abstract Camera mainCamera { get; }

        public abstract float viewMaxDistance { get; set; }

        public abstract void Fade(float duration, Color color);

        public abstract Vector3 footPosition { get; }

        #endregion

        #region USER

        /// <summary>
        /// Raised after the side's device has been switched, with the previous device first and the
        /// new one second.
        /// </summary>
        public event DeviceChangedEvent OnDeviceChanged;
        public event Teleport.OnTeleportDelegate OnUserTeleport;

        /// <summary>
        /// Head, hands and the common and devices containers; AwakeInit reparents the containers
        /// under this transform, and StartInit looks up the default devices under anchors.devices.
        /// </summary>
        public User.Anchors anchors;
        /// <summary>
        /// groundOrigin and bodyOrientation choose how DoUpdate moves and turns body;
        /// headBodyMaxAngle and headBodyMinAngle bound the turning hysteresis.
        /// </summary>
        public User.TrackingSettings trackingSettings;

        protected Rigidbody _rigidbody;
        protected CapsuleCollider _collider;

        /// <summary>
        /// Devices found at start-up under anchors.devices; Release switches the side back to them
        /// after a grabbed device is let go.
        /// </summary>
        protected IUserDevice _defaultRightDevice;
        protected IUserDevice _defaultLeftDevice;

        /// <summary>
        /// Optional component on this object; while it reports lockState, useGrab reads false and
        /// useClick reads true.
        /// </summary>
        private ZALRAZO.License.IPassLockable _passLockable;

        /// <summary>
        /// A fixed id, so the main user maps to the same replay entry in every session.
        /// </summary>
        public override void GenerateReplayId() {
            ApplyNewReplayId("_0000_main_user");
        }

        public override OrderingLevel orderingLevel { get => OrderingLevel.Low; }

        public override string asyncInitFamily => XRAsyncInitFamiliesData.PLAYER;

        /// <summary>
        /// The order of steps matters. Input is initialized first. The floor and wall data must
        /// exist before any RaycastToGround or Translate call. Audio stays muted until the first
        /// async-init pass finishes, when PostLoad_OnAsyncInitStarted restores it. initDone is set
        /// last because ReplayPreUpdate skips all per-frame work until then.
        /// </summary>
        [Obsolete]
        public virtual IEnumerator StartInit() {

            yield return (input as IAsyncInitable).AsyncInit();

            activeFloorData = new FloorRaycastData();
            activeWallData = new WallRaycastData();

            new StandaloneAsyncInitable(CoreAsyncInitFamiliesData.FINISH_FIRST_PASS).OnAsyncInitDone += PostLoad_OnAsyncInitStarted;

            AudioListener.volume = 0;
            _passLockable = GetComponent<ZALRAZO.License.IPassLockable>();

            // Default devices are optional: a missing child or component leaves that side without
            // a default, and Release will then set the side to null.
            GameObject rDefaultDevice = anchors.devices.FindInChildren("DeviceDefaultRight", false);
            if (rDefaultDevice && rDefaultDevice.TryGetComponent<IUserDevice>(out _defaultRightDevice))
                rightDevice = _defaultRightDevice;

            GameObject lDefaultDevice = anchors.devices.FindInChildren("DeviceDefaultLeft", false);
            if (lDefaultDevice && lDefaultDevice.TryGetComponent<IUserDevice>(out _defaultLeftDevice))
                leftDevice = _defaultLeftDevice;

            NotifyManager.instance.OnMessage += OnMessage;

            initDone = true;

            yield return null;
        }

        internal virtual void OnEnable() {
        }

        public event OnSettingsDelegate OnSaveSettings;

        public event OnSettingsDelegate OnLoadSettings;

        /// <summary>
        /// The base getters return null, so the ray color and visibility helpers do nothing until a
        /// subclass supplies visual rays.
        /// </summary>
        public virtual IUserVisualRay right { get; }

        public virtual IUserVisualRay left { get; }

        /// <summary>
        /// Lifts the sphere-cast start by radius plus epsilon so the sphere begins fully above the
        /// foot; with radius 0.3 the origin is 0.305 above footPosition.
        /// </summary>
        protected Vector3 footRaycastOrigin {
            get {
                Vector3 origin = footPosition;
                origin.y += playerSettings.radius + __RAYCAST_EPSILON;
                return origin;
            }
        }

        /// <summary>
        /// Named after the concrete type, so each subclass keeps its own file in the user folder; a
        /// subclass named X uses X_settings.json.
        /// </summary>
        string defaultFilename => string.Format("{0}_settings.json", GetType().Name);

        /// <summary>
        /// Created in StartInit; Translate dereferences it and RaycastToGround writes into
        /// activeFloorData, so neither may run earlier.
        /// </summary>
        public IUserWallData activeWallData { get; private set; }

        /// <summary>
        /// Origin of the second ground cast in UpdateGrounded, maxStepHeight plus epsilon above the
        /// foot, so a surface up to maxStepHeight higher still lies below the sphere.
        /// </summary>
        Vector3 _stepRaycastOrigin {
            get {
                Vector3 origin = _stepPosition;
                origin.y += playerSettings.maxStepHeight + __RAYCAST_EPSILON;
                return origin;
            }
        }

        /// <summary>
        /// The base version ignores writes and always reads true; the Menu button in DoUpdate
        /// toggles it, so overriding classes must supply real storage.
        /// </summary>
        public virtual bool mainMenuView {
            get => true;
            set { }
        }

        public bool initDone { get; protected set; }

        /// <summary>
        /// Builds the body first so _collider and _rigidbody exist; assigning activeNavigation goes
        /// through its setter, which enables that component.
        /// </summary>
        public virtual void AwakeInit() {

            CreateBody();

            input = GetComponent<IUserInput>();
            activeNavigation = GetComponent<IUserNavigation>();

            if (anchors.common) {
                anchors.common.transform.SetParent(transform);
                anchors.common.transform.localPosition = Vector3.zero;
            }
            if (anchors.devices) {
                anchors.devices.transform.SetParent(transform);
                anchors.devices.transform.localPosition = Vector3.zero;
            }
        }

        /// <summary>
        /// Runs when the first-pass async init finishes and unmutes the audio that StartInit muted.
        /// </summary>
        protected virtual void PostLoad_OnAsyncInitStarted(IAsyncInitable asyncInitable) {
            AudioListener.volume = 1;
        }

        XRPlayer _xrPlayer;
        /// <summary>
        /// Looked up once in the parents and cached; DoUpdate reads licenseBase through it every
        /// frame.
        /// </summary>
        public XRPlayer xrPlayer {
            get {
                if (_xrPlayer == null) {
                    _xrPlayer = GetComponentInParent<XRPlayer>();
                }
                return _xrPlayer;
            }
        }

        IUserInventory _inventory;
        /// <summary>
        /// Created on first access, adding an Inventory component when none exists and tying it to
        /// this user.
        /// </summary>
        public IUserInventory inventory {
            get {
                if (_inventory == null) {
                    _inventory = gameObject.GetComponentOrAdd<Inventory>();
                    _inventory.activeUser = this;
                }
                return _inventory;
            }
        }

        /// <summary>
        /// When set, a rig standing higher than step height above the floor keeps its height
        /// instead of falling.
        /// </summary>
        public bool disableFall { get; set; }

        public bool locked { get; set; }

        /// <summary>
        /// Ghost users move through walls in Translate, although the wall hit is still recorded in
        /// activeWallData.
        /// </summary>
        public bool ghost { get; set; }

        /// <summary>
        /// The getter falls back to userRootPath/DEFAULT_CLASS/&lt;OS user name&gt; when nothing is
        /// set. The setter is the load entry point. It ensures the default class manifest exists,
        /// and reloads both manifests when the normalized path changes, except on
        /// CollaborativeUser, which keeps the old path. It then loads any manifest that is still
        /// missing and reloads the user settings, even when the path is unchanged.
        /// </summary>
        public string userPath {
            get {
                if (_userPath == null) {
                    _userPath = Path.Combine(XREnvironment.userRootPath, XREnvironment.DEFAULT_CLASS);
                    _userPath = Path.Combine(_userPath, System.Environment.UserName);
                }
                return _userPath;
            }
            set {
                SetupDefaultClass();

                string normalizedPath = PathEx.Normalize(value);
                if (normalizedPath != _userPath && GetType() != typeof(CollaborativeUser)) {
                    _userPath = normalizedPath;
                    LoadUserManifest();
                    LoadClassManifest();
                }

                if (manifestData == null) {
                    LoadUserManifest();
                }

                if (classManifestData == null) {
                    LoadClassManifest();
                }

                LoadUserSettings();
            }
        }

        /// <summary>
        /// The last path segment, that is the user's folder name; LoadUserManifest splits it into
        /// first and last names.
        /// </summary>
        public string userName => Path.GetFileName(userPath);

        #region Gizmos
        /// <summary>
        /// Editor drawing uses yellow spheres for the foot and step cast origins and blue markers
        /// for the foot and head. Red cubes mark the hands, green marks the current floor hit, and
        /// black marks the last wall hit and the teleport probe.
        /// </summary>
        protected virtual void OnDrawGizmos() {
            Color yellowColor = Color.yellow;
            yellowColor.a = 0.4f;
            Gizmos.color = yellowColor;
            Gizmos.DrawSphere(footRaycastOrigin, playerSettings.radius);

            Gizmos.DrawSphere(_stepRaycastOrigin, playerSettings.radius);

            Color darkgreenColor = Color.blue;
            darkgreenColor.a = 0.8f;
            Gizmos.color = darkgreenColor;
            Gizmos.DrawSphere(footPosition, 0.05f);

            if (head != null) {
                Gizmos.DrawSphere(head.transform.position, 0.1f);
            }

            Color InteractColor = Color.red;
            InteractColor.a = 0.8f;
            Gizmos.color = InteractColor;
            if (rightHand != null) {
                Gizmos.DrawCube(rightHand.transform.position, Vector3.one * 0.03f);
            }
            if (leftHand != null) {
                Gizmos.DrawCube(leftHand.transform.position, Vector3.one * 0.03f);
            }

            // The floor hit is drawn only while the current floor object still exists.
            if (activeFloorData != null && !activeFloorData.activeFloor.IsDestroyed()) {
                Color greenColor = Color.green;
                greenColor.a = 0.4f;
                Gizmos.color = greenColor;
                Gizmos.DrawSphere(activeFloorData.currentHit.point, playerSettings.radius);
                Gizmos.DrawLine(transform.position, activeFloorData.currentHit.point);
            }

            // Zero means no wall hit or teleport probe has been recorded yet.
            if (!_clipHitPoint.Equals(Vector3.zero)) {

                Color orangeColor = Color.black;
                orangeColor.a = 0.8f;
                Gizmos.color = orangeColor;

                Gizmos.DrawSphere(_clipHitPoint, playerSettings.radius);
                Gizmos.DrawLine(_stepPosition, _clipHitPoint);
            }

            if (!_teleportGround.Equals(Vector3.zero)) {

                Color orangeColor = Color.black;
                orangeColor.a = 0.8f;
                Gizmos.color = orangeColor;
                Gizmos.DrawSphere(_teleportGround, playerSettings.radius);
            }
        }

        protected virtual void OnDrawGizmosSelected() {

            GizmosUtils.DrawText("stepPosition", _stepPosition, 12);
            GizmosUtils.DrawText("stepRaycastOrigin", _stepRaycastOrigin, 12);

            GizmosUtils.DrawText("footPosition", footPosition, 12);
            GizmosUtils.DrawText("footRaycastOrigin", footRaycastOrigin, 12);

            if (activeFloorData != null && !activeFloorData.activeFloor.IsDestroyed()) {
                GizmosUtils.DrawText("floorHitPoint", activeFloorData.currentHit.point, 12);
            }

            if (!_clipHitPoint.Equals(Vector3.zero)) {
                GizmosUtils.DrawText("clipHitPoint", _clipHitPoint, 12);
            }
        }
        #endregion

        #region Update

        /// <summary>
        /// Per-frame work, driven by ReplayPreUpdate. It copies the license state, which locks or
        /// unlocks input and navigation, estimates velocity and keeps the rig on the ground unless
        /// flying. It then resizes the collider, aligns the body with the head, handles the menu
        /// and debug keys, and refreshes the ray colors and editor bookmarks.
        /// </summary>
        protected virtual void DoUpdate() {

            if (xrPlayer.licenseBase) {
                licenseState = xrPlayer.licenseBase.licenseState;
            }

            #region Locomotion
            // _direction is the rig's velocity in units per second: moving 0.1 during a 0.02 s
            // frame gives magnitude 5. An exact position match skips the division.
            if (transform.position.Equals(_previousPosition)) {
                _direction = Vector3.zero;
            }
            else {
                _direction = (transform.position - _previousPosition) / Time.deltaTime;
            }

            // While flying, the floor point is still tracked for gizmos, but the rig is not moved
            // vertically and counts as not grounded.
            if (flying) {
                if (RaycastToGround(footRaycastOrigin, out RaycastHit raycastHit)) {
                    _groundHitPoint = raycastHit.point;
                }

                isGrounded = false;

            }
            else {
                UpdateGrounded();
            }

            UpdateCollider();
            #endregion

            #region Tracking
            // Eyes keeps the body horizontally under the head, easing with factor deltaTime*20
            // (about 0.32 at 60 fps) so it catches up within a few frames; the body's y is left
            // untouched.
            switch (trackingSettings.groundOrigin) {
                case GroundOrigin.TrackingReference:
                    body.transform.localPosition = Vector3.zero;
                    break;
                case GroundOrigin.Eyes:
                    Vector3 bTransformPosition = body.transform.position;
                    bTransformPosition.x = head.transform.position.x;
                    bTransformPosition.z = head.transform.position.z;
                    body.transform.position = Vector3.Lerp(body.transform.position, bTransformPosition, Time.deltaTime * 20.0f);
                    break;
            }

            // Head orientation uses hysteresis. The body starts turning only once the head's
            // horizontal heading differs by more than headBodyMaxAngle, and keeps easing until the
            // gap drops below headBodyMinAngle, so small glances don't rotate the body.
            switch (trackingSettings.bodyOrientation) {
                case BodyOrientation.TrackingReference:
                    body.transform.localRotation = Quaternion.identity;
                    break;
                case BodyOrientation.Head:

                    // hForward keeps the body's vertical component and takes the head's x and z,
                    // so only the horizontal heading is compared.
                    Vector3 hForward = body.transform.forward;
                    hForward.x = head.transform.forward.x;
                    hForward.z = head.transform.forward.z;

                    float angle = Vector3.Angle(body.transform.forward, hForward);
                    if (!_headingBody && angle > trackingSettings.headBodyMaxAngle) {
                        _headingBody = true;
                    }

                    if (_headingBody) {
                        body.transform.forward = Vector3.Lerp(body.transform.forward, hForward, Time.deltaTime * 1.0f);
                        if (angle < trackingSettings.headBodyMinAngle) {
                            _headingBody = false;
                        }
                    }

                    break;
            }

            // Stored after the tracking step so the next frame's velocity starts from this frame's
            // final rig position.
            _previousPosition = transform.position;
            #endregion

            #region Menus
            // Either controller's Menu button toggles the menu, except during async init or while
            // the welcome screen or license UI is shown.
            if (input.right.IsButtonDown(ButtonID.Menu) || input.left.IsButtonDown(ButtonID.Menu)) {
                if (!AsyncInitializerManager.instance.needInit && !UIWelcome.instance.visible && !UILicense.visible) {
                    mainMenuView = !mainMenuView;
                }
            }
            #endregion

            // Shift+Space finishes every running DOTween tween at once, and Space alone clears the
            // developer console.
            if (Keyboard.current.spaceKey.wasPressedThisFrame) {
                if (InputUtils.GetKey(KeyCode.LeftShift)) {
                    DOTween.CompleteAll(true);
                }
                else {
                    UnityEngine.Debug.ClearDeveloperConsole();
                }
            }

            InteractionColorUpdate(rightDevice, right);
            InteractionColorUpdate(leftDevice, left);
            UpdateVisualRay(right);
            UpdateVisualRay(left);

            if (Application.isEditor) {
                UpdateEditorPosition();
            }
        }

        /// <summary>
        /// F1–F12 map to slots 1–12, with 0 meaning no key; if several are pressed in one frame the
        /// highest key wins, because later checks overwrite index. Shift plus the key stores the
        /// current foot position and rotation. The key alone teleports to a stored non-zero slot
        /// with EulerAngles rotation and the default duration.
        /// </summary>
        void UpdateEditorPosition() {

            int index = 0;
            if (Keyboard.current.f1Key.wasPressedThisFrame) {
                index = 1;
            }
            if (Keyboard.current.f2Key.wasPressedThisFrame) {
                index = 2;
            }
            if (Keyboard.current.f3Key.wasPressedThisFrame) {
                index = 3;
            }
            if (Keyboard.current.f4Key.wasPressedThisFrame) {
                index = 4;
            }
            if (Keyboard.current.f5Key.wasPressedThisFrame) {
                index = 5;
            }
            if (Keyboard.current.f6Key.wasPressedThisFrame) {
                index = 6;
            }
            if (Keyboard.current.f7Key.wasPressedThisFrame) {
                index = 7;
            }
            if (Keyboard.current.f8Key.wasPressedThisFrame) {
                index = 8;
            }
            if (Keyboard.current.f9Key.wasPressedThisFrame) {
                index = 9;
            }
            if (Keyboard.current.f10Key.wasPressedThisFrame) {
                index = 10;
            }
            if (Keyboard.current.f11Key.wasPressedThisFrame) {
                index = 11;
            }
            if (Keyboard.current.f12Key.wasPressedThisFrame) {
                index = 12;
            }

            if (index > 0) {
                if (Keyboard.current.leftShiftKey.IsPressed()) {
                    _editorPosition[index - 1] = footPosition;
                    _editorRotation[index - 1] = transform.rotation.eulerAngles;
                }
                else {
                    if (_editorPosition[index - 1] != Vector3.zero) {
                        TeleportTo(_editorPosition[index - 1], -1, null, Teleport.Type.EulerAngles, _editorRotation[index - 1]);
                    }
                }
            }
        }

        protected virtual void UpdateVisualRay(IUserVisualRay visualRay) { }

        /// <summary>
        /// A base user reports a single 1x1 screen at position 1,1 and success.
        /// </summary>
        public virtual bool GetCollaborativeScreenSettings(out int row, out int column, out int rowPosition, out int columnPosition) {
            row = 1;
            column = 1;
            rowPosition = 1;
            columnPosition = 1;
            return true;
        }

        /// <summary>
        /// Returns the session folder under userPath. With create set, a missing folder is created,
        /// and a failure is only logged, so callers may receive a path that does not exist.
        /// </summary>
        public string GetSessionPath(bool create) {
            string sessionPath = LongPathEx.Combine(userPath, XREnvironment.sessionPath);

            if (create && !LongPathEx.DirectoryExists(sessionPath)) {
                try {
                    LongPathEx.CreateDirectory(sessionPath);
                }
                catch (Exception e) {
                    UnityEngine.Debug.LogException(e);
                }
            }

            return sessionPath;
        }

        public string GetSessionLogPath(bool create) {
            string sessionLogPath = LongPathEx.Combine(userPath, XREnvironment.sessionLogPath);

            if (create && !LongPathEx.DirectoryExists(sessionLogPath)) {
                try {
                    LongPathEx.CreateDirectory(sessionLogPath);
                }
                catch (Exception e) {
                    UnityEngine.Debug.LogException(e);
                }
            }

            return sessionLogPath;
        }

        /// <summary>
        /// Applies global click and grab toggles to both rays' visuals, and CollaborativeUser
        /// ignores them. For CLICK_GRAB_STATE_CHANGED, parameters[0] is the click flag and
        /// parameters[1] the grab flag, while the other two messages carry a single bool. Values
        /// pass through the useClick and useGrab setters, so visibility reflects any pass lock
        /// rather than the raw parameter.
        /// </summary>
        protected virtual void OnMessage(MonoBehaviour sender, string message, params object[] parameters) {

            if (GetType() == typeof(CollaborativeUser)) {
                return;
            }

            bool updateClick = false;
            bool updateGrab = false;

            switch (message) {
                case Message.GRAB_STATE_CHANGED:
                    useGrab = (bool)parameters[0];
                    updateGrab = true;
                    break;
                case Message.CLICK_STATE_CHANGED:
                    useClick = (bool)parameters[0];
                    updateClick = true;
                    break;
                case Message.CLICK_GRAB_STATE_CHANGED:
                    useClick = (bool)parameters[0];
                    updateClick = true;
                    break;
            }

            if (updateClick) {
                if (left != null && left.ray != null) {
                    left.ray.visible = useClick;
                }
                if (right != null && right.ray != null) {
                    right.ray.visible = useClick;
                }
            }

            if (message == Message.CLICK_GRAB_STATE_CHANGED) {
                useGrab = (bool)parameters[1];
                updateGrab = true;
            }

            if (updateGrab) {
                if (left != null && left.grab != null) {
                    left.grab.visible = useGrab;
                }
                if (right != null && right.grab != null) {
                    right.grab.visible = useGrab;
                }
            }
        }

        /// <summary>
        /// Recursive, so every descendant of the object moves to the layer too, at one call per
        /// object.
        /// </summary>
        protected void SetLayer(GameObject gameObject, int newLayer) {
            gameObject.layer = newLayer;

            foreach (Transform child in gameObject.transform) {
                SetLayer(child.gameObject, newLayer);
            }
        }

        /// <summary>
        /// Keeps a walking rig on the floor. A first sphere cast from just above the foot finds the
        /// floor. If the floor is within maxStepHeight, a second cast from maxStepHeight above the
        /// foot finds the step top, and the target height becomes that hit. If the floor is further
        /// down and falling is allowed, the height follows free fall from where the fall began;
        /// otherwise the rig is grounded in place. The result is eased in with factor deltaTime*20
        /// clamped to 1.
        /// </summary>
        void UpdateGrounded() {

            float lerpValue = Mathf.Clamp01(Time.deltaTime * 20.0f);

            if (RaycastToGround(footRaycastOrigin, out RaycastHit raycastHit)) {

                _groundHitPoint = raycastHit.point;
                float newHeight = footPosition.y;
                float delta = newHeight - groundHitPoint.y;

                // Distance is how far the sphere, whose bottom starts just above the foot, travels
                // before touching: with maxStepHeight 0.3, a hit at 0.2 is treated as a step.
                if (raycastHit.distance <= playerSettings.maxStepHeight) {
                    if (RaycastToGround(_stepRaycastOrigin, out raycastHit)) {

                        _groundHitPoint = raycastHit.point;
                        // Distance 0 means the sphere already overlapped something at its origin,
                        // and that hit is not used as the ground height.
                        if (raycastHit.distance > 0) {
                            newHeight = groundHitPoint.y;
                            isGrounded = true;
                        }

                    }

                }
                else if (delta > __RAYCAST_EPSILON && !disableFall) {

                    // A _fallingTime of 0 marks no fall in progress; the first falling frame
                    // records the start time and the starting height.
                    if (_fallingTime == 0f) {
                        _fallingTime = Time.time;
                        _initialPos = newHeight;
                    }

                    float timeElapsed = Time.time - _fallingTime;
                    // -4.905 is -g/2 with g = 9.81. Half a second into a fall from y = 3, the
                    // target height is 3 - 1.226 = 1.774, clamped so it never goes below the floor
                    // hit.
                    float actualHeight = -4.905f * timeElapsed * timeElapsed;

                    newHeight = _initialPos + actualHeight;

                    if (newHeight < groundHitPoint.y) {
                        newHeight = groundHitPoint.y;
                    }

                    isGrounded = false;

                }
                else {
                    isGrounded = true;
                }

                Vector3 currentPosition = transform.position;
                float finalHeight = Mathf.Lerp(currentPosition.y, newHeight, lerpValue);

                // Changes under a millimetre are not written, so a settled rig stops rewriting its
                // transform.
                if (Mathf.Abs(finalHeight - currentPosition.y) > 0.001f) {
                    transform.position = currentPosition.Y(finalHeight);
                }

            }
            else {
                isGrounded = false;
            }

            // Landing resets the fall clock so the next fall is timed from its own start.
            if (isGrounded) {
                _fallingTime = 0;
            }
        }

        /// <summary>
        /// The capsule spans from the body origin up to realHeight: for realHeight 1.8, the center
        /// sits at y 0.9 with height 1.8 and radius playerSettings.radius.
        /// </summary>
        void UpdateCollider() {
            if (_collider) {
                Vector3 offsetPosition = _collider.center;
                offsetPosition.y = realHeight / 2.0f;
                _collider.center = offsetPosition;
                _collider.height = realHeight;
                _collider.radius = playerSettings.radius;
            }
        }

        /// <summary>
        /// Reuses a child named Body when present and resets it to the rig's origin. It gives the
        /// body a kinematic rigidbody so physics never moves it, with detectCollisions taken from
        /// _detectCollisions.
        /// </summary>
        void CreateBody() {

            Transform bodyTransform = transform.Find("Body");
            body = bodyTransform ? bodyTransform.gameObject : new GameObject("Body");
            body.transform.SetParent(transform);
            body.transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);

            _collider = body.GetComponentOrAdd<CapsuleCollider>();

            _rigidbody = body.GetComponentOrAdd<Rigidbody>();
            _rigidbody.isKinematic = true;
            _rigidbody.detectCollisions = _detectCollisions;
        }

        /// <summary>
        /// Casts a sphere of playerSettings.radius straight down without a distance limit, sorts
        /// the hits by distance, and accepts the nearest non-trigger collider with an active,
        /// walkable IUserFloor. The outcome is written into activeFloorData, so every call,
        /// including TeleportTo's probe, replaces the current floor. Returns true only when such a
        /// floor was hit, through the collider's implicit bool.
        /// </summary>
        bool RaycastToGround(Vector3 origin, out RaycastHit hitResult) {
            hitResult = new RaycastHit();
            IUserFloor floor = null;

            int count = Physics.SphereCastNonAlloc(new Ray(origin, Vector3.down), playerSettings.radius, _groundHits, float.PositiveInfinity);

            if (count > 0) {
                // Non-alloc casts return hits in no guaranteed order, hence the sort before
                // picking the nearest.
                PhysicsUtils.SortRaycastHitsByDistance(ref _groundHits, count);

                for (int i = 0; i < count; i++) {
                    Collider hitCollider = _groundHits[i].collider;

                    if (!hitCollider.isTrigger && hitCollider.transform.TryGetComponent<IUserFloor>(out floor) && floor.active && floor.isWalkable) {
                        hitResult = _groundHits[i];
                        break;
                    }
                }
            }

            activeFloorData.SetFloor(floor, hitResult);

            return hitResult.collider;
        }

        /// <summary>
        /// Announces that the user is gone only if initialization completed.
        /// </summary>
        protected virtual void OnDisable() {
            if (initDone)
                NotifyManager.SendMessage(this, Message.USER_CHANGE, false);
        }
        #endregion

        /// <summary>
        /// Unsubscribes from messages while the manager still exists, and clears the shared
        /// _userPath so the next access recomputes it.
        /// </summary>
        [Obsolete]
        public override void OnDestroy() {
            base.OnDestroy();

            if (NotifyManager.instance) {
                NotifyManager.instance.OnMessage -= OnMessage;
            }

            _userPath = null;
        }

        #region Attributes
        /// <summary>
        /// Copied to the body rigidbody in CreateBody; it is readonly, so later changes go through
        /// the detectCollisions property.
        /// </summary>
        readonly bool _detectCollisions;
        #endregion

        #region Interaction color update functions
        /// <summary>
        /// Chooses the ray color by priority: an overridden color wins. Otherwise the highlight
        /// color of the device's front live target is used if its alpha is above zero, and failing
        /// that the ray's default. Destroyed targets met at the front of activeTargets are removed.
        /// The ray and grab indicator are rewritten only when RGB changes, and the grab indicator
        /// keeps its own alpha.
        /// </summary>
        void InteractionColorUpdate(IUserDevice device, IUserVisualRay visualRay) {

            if (visualRay != null) {

                Color finalColor = visualRay.defaultColor;

                if (visualRay.overridenColor != null) {
                    finalColor = visualRay.overridenColor.Value;
                }
                else {
                    if (!device.IsDestroyed() && device.activeTargets != null) {
                        for (int i = 0; i < device.activeTargets.Count; i++) {
                            ITargetInteractive target = device.activeTargets[0];
                            if (!target.IsDestroyed() && !target.gameObject.IsComponentDestroyed()) {

                                Color hColor = NotifyManager.highlight.GetColor(target.gameObject);
                                if (hColor.a <= 0) {
                                    break;
                                }

                                finalColor = hColor;
                                break;
                            }
                            else {
                                device.activeTargets.RemoveAt(0);
                            }
                        }
                    }
                }

                Color oldColor = visualRay.color;

                visualRay.UpdateAnimation();

                if (oldColor.r != finalColor.r || oldColor.g != finalColor.g || oldColor.b != finalColor.b) {

                    if (visualRay.ray != null) {
                        visualRay.ray.color = finalColor;
                    }

                    if (visualRay.grab != null && visualRay.grab.grabIndicator != null) {
                        visualRay.grab.color = new Color(finalColor.r, finalColor.g, finalColor.b, visualRay.grab.color.a);
                    }

                }
            }

        }
        #endregion

        /// <summary>
        /// Reads the layer Grab saved for that side, where -1 means none saved.
        /// </summary>
        int GetPreviousLayerDevice(Side side) {
            int layer = 0;

            switch (side) {
                case Side.Left:
                    layer = _previousLayerLeftDevice;
                    break;
                case Side.Right:
                    layer = _previousLayerRightDevice;
                    break;
            }

            return layer;
        }

        void SetPreviousLayerDevice(Side side, int layer) {
            switch (side) {
                case Side.Left:
                    _previousLayerLeftDevice = layer;
                    break;
                case Side.Right:
                    _previousLayerRightDevice = layer;
                    break;
            }
        }

        #region SaveLoadSettings

        public bool settingsLoaded {
            get; private set;
        }

        /// <summary>
        /// Path of this type's settings file in the user folder. A missing file is created empty on
        /// access, so reading this property touches the disk.
        /// </summary>
        public string userSettings {
            get {

                if (userPath == string.Empty) {
                    return string.Empty;
                }

                string path = PathEx.Normalize(Path.Combine(userPath, defaultFilename));
                if (!File.Exists(path)) {
                    File.CreateText(path).Close();
                }

                return path;
            }
        }

        public string manifestFile {
            get {
                if (string.IsNullOrEmpty(userPath)) {
                    return string.Empty;
                }
                return PathEx.Normalize(Path.Combine(userPath, XREnvironment.USER_MANIFEST_FILENAME));
            }
        }

        /// <summary>
        /// The class manifest lives in the parent of the user's folder. For manifestFile
        /// root/classA/user1/&lt;manifest&gt;, the parent is root/classA, and the class manifest is
        /// looked up there.
        /// </summary>
        public string classManifestFile {
            get {
                if (string.IsNullOrEmpty(userPath)) {
                    return string.Empty;
                }
                FileInfo userPathInfo = new FileInfo(manifestFile);
                DirectoryInfo parentInfo = userPathInfo.Directory.Parent;
                return PathEx.Normalize(Path.Combine(parentInfo.FullName, XREnvironment.CLASS_MANIFEST_FILENAME));
            }
        }

        /// <summary>
        /// When _saveToSystemUserFile is set, records the current userPath with a version, date and
        /// time in the system user file, logging rather than throwing on failure. The per-user
        /// settings are then written in every case.
        /// </summary>
        public void Save() {
            if (_saveToSystemUserFile) {
                try {
                    JSONNode jsonNode = new JSONClass();
                    jsonNode["version"].AsInt = __JSON_USER_VERSION;
                    jsonNode["date"] = DateTime.Now.ToString("yyyy/MM/dd");
                    jsonNode["time"] = DateTime.Now.ToString("HH:mm");
                    jsonNode["author"]["name"] = "Alex Durand";
                    jsonNode["author"]["company"] = "ZALRAZO";
                    jsonNode["user"]["path"] = userPath;

                    File.WriteAllText(XREnvironment.systemUserFile, jsonNode.ToString(JSONFormat.prettyPrint));

                }
                catch (Exception e) {
                    UnityEngine.Debug.LogException(e);
                }
            }

            SaveUserSettings();
        }

        /// <summary>
        /// Restores the last user. The path comes from the system user file if its version is
        /// valid, or else the OS user's folder in the default class. Assigning userPath loads the
        /// manifests and settings, and Save runs only when the path differs from the previous one.
        /// </summary>
        public void Load() {
            string userFolder = null;

            try {
                string file = XREnvironment.systemUserFile;

                if (File.Exists(file)) {
                    JSONNode jsonNode = JSONNode.Parse(File.ReadAllText(file));

                    if (jsonNode != null) {
                        int version = jsonNode["version"].GetInt(0);
                        // A missing version, read as 0, or one newer than __JSON_USER_VERSION
                        // makes the stored path be ignored.
                        if (version > 0 && version <= __JSON_USER_VERSION) {
                            userFolder = jsonNode["user"]["path"];
                        }
                    }
                }
            }
            catch (Exception e) {
                UnityEngine.Debug.LogException(e);
            }

            if (userFolder == null) {
                userFolder = Path.Combine(Path.Combine(XREnvironment.userRootPath, XREnvironment.DEFAULT_CLASS), System.Environment.UserName);
            }

            string oldPath = userPath;

            userPath = userFolder;

            if (oldPath != userFolder) {
                Save();
            }
        }

        /// <summary>
        /// Snapshots the three global settings types into one node, used both by the settings file
        /// and by the replay save; subclasses can add to it.
        /// </summary>
        protected virtual JSONNode SaveCurrentSettingsToJSON() {

            JSONClass settingsNode = new JSONClass();
            settingsNode["globalQualitySettings"] = JSONSettings.SaveToJSON(null, typeof(GlobalQualitySettings), true);
            settingsNode["globalXRSettings"] = JSONSettings.SaveToJSON(null, typeof(GlobalXRSettings), true);
            settingsNode["globalAudioSettings"] = JSONSettings.SaveToJSON(null, typeof(GlobalAudioSettings), true);

            return settingsNode;
        }

        protected virtual void LoadCurrentSettingsFromJSON(JSONNode settingsNode) {
            JSONSettings.LoadFromJSON(settingsNode["globalQualitySettings"], typeof(GlobalQualitySettings));
            JSONSettings.LoadFromJSON(settingsNode["globalXRSettings"], typeof(GlobalXRSettings));
            JSONSettings.LoadFromJSON(settingsNode["globalAudioSettings"], typeof(GlobalAudioSettings));
        }

        /// <summary>
        /// Written as settingsVersion into the product's section by WriteSettings.
        /// </summary>
        public virtual int jsonSettingsVersion => __JSON_USER_SETTINGS_VERSION;

        /// <summary>
        /// Fills only appNode, this product's section; settingsNode is left for subclasses and
        /// OnSaveSettings subscribers. Errors are logged, keeping whatever part was already
        /// written.
        /// </summary>
        public virtual void WriteSettings(JSONNode settingsNode, JSONNode appNode) {
            try {
                appNode["settingsVersion"].AsInt = jsonSettingsVersion;
                appNode["userVersion"].AsInt = jsonUserVersion;

                appNode["settings"] = SaveCurrentSettingsToJSON();

            }
            catch (Exception e) {
                UnityEngine.Debug.LogException(e);
            }

        }

        /// <summary>
        /// Applies the settings object in appNode to the global settings types; errors are logged
        /// so one bad entry does not stop loading.
        /// </summary>
        public virtual void ReadSettings(JSONNode settingsNode, JSONNode appNode) {
            try {
                int version = appNode["settingsVersion"].GetInt(0);

                LoadCurrentSettingsFromJSON(appNode["settings"].AsObject);
            }
            catch (Exception e) {
                UnityEngine.Debug.LogException(e);
            }

        }

        /// <summary>
        /// Stores the F-key bookmarks under appNode.editor with keys "1" to "12", skipping empty
        /// zero slots. A stored version newer than __JSON_EDITOR_SETTINGS_VERSION throws;
        /// SaveUserSettings catches it and leaves the file unwritten rather than downgraded.
        /// </summary>
        void WriteEditorSettings(JSONNode a, JSONNode appNode) {
            JSONNode settingsNode = appNode["editor"].AsObject;

            if (settingsNode["version"].AsInt > __JSON_EDITOR_SETTINGS_VERSION) {
                throw new JSON.VersionException(__JSON_EDITOR_SETTINGS_VERSION, settingsNode["version"].AsInt);
            }

            settingsNode["version"].AsInt = __JSON_EDITOR_SETTINGS_VERSION;

            for (int i = 0; i < _editorPosition.Count(); i++) {
                if (_editorPosition[i] != Vector3.zero) {

                    settingsNode["position"][(i + 1).ToString()]["x"].AsFloat = _editorPosition[i].x;
                    settingsNode["position"][(i + 1).ToString()]["y"].AsFloat = _editorPosition[i].y;
                    settingsNode["position"][(i + 1).ToString()]["z"].AsFloat = _editorPosition[i].z;

                    settingsNode["rotation"][(i + 1).ToString()]["x"].AsFloat = _editorRotation[i].x;
                    settingsNode["rotation"][(i + 1).ToString()]["y"].AsFloat = _editorRotation[i].y;
                    settingsNode["rotation"][(i + 1).ToString()]["z"].AsFloat = _editorRotation[i].z;
                }
            }
        }

        /// <summary>
        /// Reads all twelve slots only when the stored editor version lies between 1 and the
        /// current one; otherwise the bookmarks in memory stay as they are.
        /// </summary>
        void ReadEditorSettings(JSONNode a, JSONNode appNode) {
            JSONNode settingsNode = appNode["editor"].AsObject;

            int version = settingsNode["version"].GetInt(0);
            if (version > 0 && version <= __JSON_EDITOR_SETTINGS_VERSION) {
                for (int i = 0; i < _editorPosition.Count(); i++) {
                    _editorPosition[i] = settingsNode["position"][(i + 1).ToString()].ReadVector3();
                    _editorRotation[i] = settingsNode["rotation"][(i + 1).ToString()].ReadVector3();
                }
            }
        }

        /// <summary>
        /// When the manifest file is missing, one is generated from the folder name and saved
        /// before loading. Every word but the last becomes the first name and the last word the
        /// last name: folder "ab cd ef" gives first name "ab cd" and last name "ef". A single word
        /// gives only a first name.
        /// </summary>
        private void LoadUserManifest() {
            manifestData = new UserManifest.Data();

            string _manifestFile = manifestFile;
            if (!File.Exists(_manifestFile)) {

                // No user manifest found, generate it from user name
                string parentFolder = Directory.GetParent(userPath).FullName;


                // A user whose parent folder is the default class, or is not a class, is moved
                // into the default class folder. _userPath is rewritten directly, bypassing the
                // setter, with backslash separators.
                bool parentfolderIsClass = XREnvironment.ContainsClassManifest(parentFolder, out _);
                if (Path.GetFileName(parentFolder) == XREnvironment.DEFAULT_CLASS || !parentfolderIsClass) {
                    string oldUserPath = userName;

                    string classFolder = Path.GetDirectoryName(XREnvironment.defaultClassManifest);
                    _userPath = Path.Combine(classFolder, oldUserPath);
                    _userPath = _userPath.Replace("/", "\\");

                    _manifestFile = Path.Combine(_userPath, XREnvironment.USER_MANIFEST_FILENAME);
                }

                string[] words = userName.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                for (int wordIndex = 0; wordIndex < words.Length; wordIndex++) {
                    if (words.Length == 1 || wordIndex < words.Length - 1) {
                        if (wordIndex > 0) manifestData.firstname += " ";
                        manifestData.firstname += words[wordIndex];
                    }
                    else {
                        manifestData.lastname = words[wordIndex];
                    }
                }
                manifestData.gender = Gender.Undefined;
                manifestData.isDefault = true;
                manifestData.Save(_manifestFile);
            }

            manifestData.Load(_manifestFile);
        }

        /// <summary>
        /// Ensures the default class manifest exists, creating one flagged isDefault with a fixed
        /// label when missing; an existing file is left as is.
        /// </summary>
        private void SetupDefaultClass() {
            string _classDefaultFile = XREnvironment.defaultClassManifest;
            if (!File.Exists(_classDefaultFile)) {
                new ClassManifest.Data() {
                    normalizedClassroom = ClassManifest.Data.NormalizedClassroom.Other,
                    additionalClassroom = "Classe par défaut",
                    isDefault = true,
                }.Save(_classDefaultFile);
            }
        }

        /// <summary>
        /// Creates a missing class manifest before loading it. It is flagged as default only when
        /// the user's parent folder is named DEFAULT_CLASS; otherwise it gets a fixed placeholder
        /// label and isDefault false.
        /// </summary>
        private void LoadClassManifest() {
            classManifestData = new ClassManifest.Data();

            string _classManifestFile = classManifestFile;
            if (!File.Exists(_classManifestFile)) {
                UnityEngine.Debug.LogWarningFormat("Cannot find the class manifest at {0}, creating a new one", _classManifestFile);
                classManifestData.normalizedClassroom = ClassManifest.Data.NormalizedClassroom.Other;

                string parentFolder = Directory.GetParent(userPath).FullName;

                if (Path.GetFileName(parentFolder) == XREnvironment.DEFAULT_CLASS) {
                    classManifestData.additionalClassroom = "Classe par défaut";
                    classManifestData.isDefault = true;
                }
                else {
                    classManifestData.additionalClassroom = "Classe inconnue";
                    classManifestData.isDefault = false;
                }

                classManifestData.Save(_classManifestFile);
            }

            classManifestData.Load(_classManifestFile);
        }

        /// <summary>
        /// Starts from the existing file so other products' and subscribers' sections survive, and
        /// refuses to overwrite a file with a newer version. It stamps the version, date and time,
        /// then fills settings.appSettings[productName]. That section gets the editor bookmarks (in
        /// the editor only), this class's settings and anything OnSaveSettings subscribers add. Any
        /// error is logged and the file is left unwritten.
        /// </summary>
        private void SaveUserSettings() {
            try {
                JSONNode jsonNode = new JSONClass();

                if (userSettings != string.Empty && File.Exists(userSettings)) {
                    JSONNode savedNode = JSONNode.Parse(File.ReadAllText(userSettings));

                    if (savedNode != null) {
                        jsonNode = savedNode;
                    }
                }

                if (jsonNode["version"].AsInt > __JSON_USER_VERSION) {
                    throw new JSON.VersionException(__JSON_USER_VERSION, jsonNode["version"].AsInt);
                }

                jsonNode["version"].AsInt = __JSON_USER_VERSION;

                DateTime currentDate = DateTime.Now;

                jsonNode["date"] = currentDate.ToString("yyyy/MM/dd");
                jsonNode["time"] = currentDate.ToString("HH:mm");
                jsonNode["author"] = "ZALRAZO";

                JSONNode settingsNode = jsonNode["settings"].AsObject;

                JSONNode appNode = settingsNode["appSettings"].AsObject[XREnvironment.productName].AsObject;

                if (Application.isEditor) {
                    WriteEditorSettings(settingsNode, appNode);
                }

                WriteSettings(settingsNode, appNode);

                OnSaveSettings?.Invoke(settingsNode, appNode);

                if (!string.IsNullOrEmpty(userSettings))
                    File.WriteAllText(userSettings, jsonNode.ToString(JSONFormat.prettyPrint));

            }
            catch (Exception e) {
                UnityEngine.Debug.LogException(e);
            }

        }

        /// <summary>
        /// When the version lies between 1 and __JSON_USER_VERSION, reads the editor bookmarks (in
        /// the editor only) and this class's settings. OnLoadSettings fires whenever the file was
        /// read: with null nodes when the version is rejected, and with (null, null) when parsing
        /// returns null. settingsLoaded becomes true after any pass that does not throw, even when
        /// nothing was applied.
        /// </summary>
        private void LoadUserSettings() {

            JSONNode settingsNode = null;
            JSONNode appNode = null;
            try {
                if (!string.IsNullOrEmpty(userSettings)) {
                    if (File.Exists(userSettings)) {
                        JSONNode jsonNode = JSONNode.Parse(File.ReadAllText(userSettings));

                        if (jsonNode != null) {
                            int version = jsonNode["version"].GetInt(0);

                            if (version > 0 && version <= __JSON_USER_VERSION) {

                                settingsNode = jsonNode["settings"].AsObject;
                                appNode = settingsNode["appSettings"].AsObject[XREnvironment.productName].AsObject;

                                if (Application.isEditor) {
                                    ReadEditorSettings(settingsNode, appNode);
                                }

                                ReadSettings(settingsNode, appNode);
                            }

                            OnLoadSettings?.Invoke(settingsNode, appNode);
                        }
                        else {

                            OnLoadSettings?.Invoke(null, null);
                        }
                    }
                    else {
                        UnityEngine.Debug.LogErrorFormat("Cannot find the file {0}", userSettings);
                    }
                }

                settingsLoaded = true;
            }
            catch (Exception e) {
                UnityEngine.Debug.LogException(e);
            }
        }
        #endregion

        /// <summary>
        /// Only a change of value acts: Granted unlocks navigation and input, and any other state
        /// locks both. DoUpdate feeds it from xrPlayer.licenseBase each frame.
        /// </summary>
        protected ZALRAZO.License.LicenseState licenseState {
            get => _licenseState;
            set {
                if (_licenseState != value) {
                    _licenseState = value;
                    if (value == ZALRAZO.License.LicenseState.Granted) {
                        activeNavigation.locked = false;
                        input.locked = false;
                    }
                    else {
                        activeNavigation.locked = true;
                        input.locked = true;
                    }
                }
            }
        }

        private ZALRAZO.License.LicenseState _licenseState;

        public bool CheckLicense() {
            return true;
        }

        #region Device management

        public IUserInput input { get; protected set; }

        /// <summary>
        /// Goes through AssignDevice; the side is stamped only when a new non-null device was
        /// attached.
        /// </summary>
        public IUserDevice leftDevice {
            get => _leftDevice;
            set {
                if (AssignDevice(ref _leftDevice, value)) {
                    _leftDevice.side = Side.Left;
                }
            }
        }
        private IUserDevice _leftDevice;

        public IUserDevice rightDevice {
            get => _rightDevice;
            set {
                if (AssignDevice(ref _rightDevice, value)) {
                    _rightDevice.side = Side.Right;
                }
            }
        }
        IUserDevice _rightDevice;

        /// <summary>
        /// Detaches the old device (inactive, no user) and attaches the new one (active, this
        /// user). Returns true only when the side changed to a non-null device: clearing a side
        /// returns false, and assigning the same device does nothing.
        /// </summary>
        private bool AssignDevice(ref IUserDevice reference, IUserDevice value) {
            bool changed = false;

            if (reference != value) {
                if (reference != null) {

                    reference.active = false;
                    reference.activeUser = null;
                }

                reference = value;

                if (reference != null) {
                    reference.active = true;
                    reference.activeUser = this;

                    changed = true;
                }
            }

            return changed;
        }

        private bool _warnGetDeviceNullFlag = false;

        /// <summary>
        /// Returns null for any side other than Left or Right.
        /// </summary>
        public IUserDevice GetDevice(Side side) {

            IUserDevice device = null;

            switch (side) {
                case Side.Left:
                    device = leftDevice;
                    break;
                case Side.Right:
                    device = rightDevice;
                    break;
            }

            if (device == null) {
                if (!_warnGetDeviceNullFlag) {
                    _warnGetDeviceNullFlag = true;
                }
            }
            else {
                _warnGetDeviceNullFlag = false;
            }

            return device;
        }

        /// <summary>
        /// Returns the device actually held afterwards, read back through GetDevice.
        /// </summary>
        public IUserDevice SetDevice(Side side, IUserDevice device) {

            switch (side) {
                case Side.Left:
                    leftDevice = device;
                    break;
                case Side.Right:
                    rightDevice = device;
                    break;
            }

            return GetDevice(side);
        }

        /// <summary>
        /// Right is checked first, so a device held on both sides reports Right; null or unheld
        /// devices give null.
        /// </summary>
        public Side? GetSide(IUserDevice device) {

            Side? side = null;

            if (device != null) {
                if (GetDevice(Side.Right) == device) {
                    side = Side.Right;
                }
                else if (GetDevice(Side.Left) == device) {
                    side = Side.Left;
                }
            }

            return side;
        }

        public bool IsDeviceInputActive(IUserDevice device) {
            return device != null && device.input != null && device.input.active;
        }

        #endregion

        #region Locomotion

        public Teleport.Target teleportTargetType {
            get => _teleportTargetType;
            set => _teleportTargetType = value;
        }

        /// <summary>
        /// Keeps one navigation component enabled: the previous one is disabled before the new one
        /// is enabled, and setting the same value does nothing.
        /// </summary>
        public IUserNavigation activeNavigation {
            get => _activeNavigation;
            set {
                if (_activeNavigation != value) {
                    if (_activeNavigation != null) {
                        _activeNavigation.enabled = false;
                    }

                    _activeNavigation = value;

                    if (_activeNavigation != null) {
                        _activeNavigation.enabled = true;
                    }
                }
            }

        }
        IUserNavigation _activeNavigation;



        /// <summary>
        /// Overwritten by every RaycastToGround call.
        /// </summary>
        public IUserFloorData activeFloorData { get; private set; }

        public Vector3 groundHitPoint => _groundHitPoint;
        private Vector3 _groundHitPoint;

        /// <summary>
        /// True when set explicitly or when the active navigation is of Flying type. The setter
        /// resets the fall timer, so the next fall starts fresh, and turns rigidbody gravity off
        /// while flying. It does not affect the navigation-based case.
        /// </summary>
        public bool flying {
            get {

                bool advancedFlying = false;

                if (_activeNavigation != null) {
                    if (_activeNavigation.navigationType == Navigation.Type.Flying) {
                        advancedFlying = true;
                    }
                }

                return _flying | advancedFlying;
            }
            set {
                _flying = value;
                _fallingTime = 0f;
                if (_rigidbody) {
                    _rigidbody.useGravity = !_flying;
                }
            }
        }
        bool _flying;

        public bool isGrounded {
            get; private set;
        }

        /// <summary>
        /// Reads false and ignores writes until CreateBody has made the rigidbody.
        /// </summary>
        public bool detectCollisions {
            get {
                if (!_rigidbody) {
                    return false;
                }

                return _rigidbody.detectCollisions;
            }
            set {
                if (_rigidbody) {
                    _rigidbody.detectCollisions = value;
                }
            }
        }

        /// <summary>
        /// Speed in units per second, from the rig's movement over the last frame.
        /// </summary>
        public float velocity => _direction.magnitude;

        public Vector3 direction => _direction;

        /// <summary>
        /// The same lift as footRaycastOrigin; TeleportTo raises its floor probe by this amount.
        /// </summary>
        public float raycastOriginDelta => playerSettings.radius + __RAYCAST_EPSILON;

        #region Privates

        /// <summary>
        /// The foot raised by maxStepHeight; the step cast origin adds the epsilon on top, and the
        /// gizmos draw wall-clip lines from here.
        /// </summary>
        Vector3 _stepPosition {
            get {
                Vector3 origin = footPosition;
                origin.y += playerSettings.maxStepHeight;
                return origin;
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Start fires on both callbacks first, even when the teleport is then refused. Unless
        /// allowed is passed, Anywhere accepts, and FloorOrWall accepts only if a walkable floor
        /// lies below the point raised by raycastOriginDelta; that probe also replaces
        /// activeFloorData. Other targets refuse. A negative duration becomes 0.5 s, and the call
        /// returns at once while the coroutine moves the rig.
        /// </summary>
        public bool TeleportTo(Vector3 position, float duration = -1, Teleport.OnTeleportDelegate onTeleport = null, Teleport.Type type = Teleport.Type.YAxis, Vector3? rotation = null, bool allowed = false) {

            try {
                onTeleport?.Invoke(Teleport.State.Start);

                OnUserTeleport?.Invoke(Teleport.State.Start);
            }
            catch (Exception e) {
                UnityEngine.Debug.LogException(e);
            }

            if (!allowed) {
                switch (teleportTargetType) {
                    case Teleport.Target.Anywhere:
                        allowed = true;
                        break;
                    case Teleport.Target.FloorOrWall:
                        _teleportGround = position + Vector3.up * raycastOriginDelta;
                        if (RaycastToGround(_teleportGround, out RaycastHit _)) {
                            allowed = true;
                        }

                        break;
                    default:
                        break;
                }
            }

            if (allowed) {
                if (duration < 0) {
                    duration = 0.5f;
                }

                StartCoroutine(TeleportTo(position, duration, onTeleport, type, rotation));
            }

            return allowed;
        }

        /// <summary>
        /// Origin of the last teleport probe, kept only for the gizmos; zero means none yet.
        /// </summary>
        private Vector3 _teleportGround = Vector3.zero;

        /// <summary>
        /// Splits duration into a fade-to-black half and a fade-back half (0.5 s gives 0.25 + 0.25)
        /// and moves while the screen is black. The rig shifts horizontally so the head, not the
        /// rig origin, ends above the target, and the rig takes the target's y. With the head at
        /// (2,1.7,3), the rig at (1,0,3) and target (5,0,5), the rig moves to (4,0,5).
        /// </summary>
        IEnumerator TeleportTo(Vector3 position, float duration, Teleport.OnTeleportDelegate OnTeleport, Teleport.Type type, Vector3? rotation) {

            float partDuration = duration / 2;

            FadeIn(partDuration);

            yield return new WaitForSeconds(partDuration);

            Vector3 delta = position - head.transform.position;

            try {
                OnTeleport?.Invoke(Teleport.State.Middle);

                OnUserTeleport?.Invoke(Teleport.State.Middle);
            }
            catch (Exception e) {
                UnityEngine.Debug.LogException(e);
            }

            transform.position = new Vector3(transform.position.x + delta.x, position.y, transform.position.z + delta.z);

            // LookAt treats rotation as a point to face at rig height, YAxis as an angle about up
            // passed to Rotate, and the Euler types as absolute angles; a null rotation keeps the
            // heading.
            if (rotation != null) {
                switch (type) {
                    case Teleport.Type.LookAt:
                        transform.LookAt(new Vector3(rotation.Value.x, transform.position.y, rotation.Value.z));
                        break;
                    case Teleport.Type.YAxis:
                        Rotate(Vector3.up, rotation.Value.y);
                        break;
                    case Teleport.Type.LocalEulerAngles:
                        transform.localEulerAngles = rotation.Value;
                        break;
                    case Teleport.Type.EulerAngles:
                        transform.eulerAngles = rotation.Value;
                        break;
                    default:
                        break;
                }
            }

            // A 0.1 mm step runs Translate once, so wall contact data is recomputed at the new
            // spot.
            Translate(transform.forward * 0.0001f, false);

            try {
                OnTeleport?.Invoke(Teleport.State.Stop);

                OnUserTeleport?.Invoke(Teleport.State.Stop);
            }
            catch (Exception e) {
                UnityEngine.Debug.LogException(e);
            }

            FadeOut(partDuration);

            yield return new WaitForSeconds(partDuration);

            try {
                OnTeleport?.Invoke(Teleport.State.Stop2);

                OnUserTeleport?.Invoke(Teleport.State.Stop2);
            }
            catch (Exception e) {
                UnityEngine.Debug.LogException(e);
            }
        }

        /// <summary>
        /// Moves the rig by direction, treating IUserWall colliders as obstacles. A capsule from
        /// just above the foot to the head is cast along the move; the nearest active wall hit at
        /// positive distance becomes the candidate, and each wall hit updates _clipHitPoint. A
        /// previous wall that is no longer hit gets OnCollision with a null user. If the wall
        /// accepts the collision and the user is not a ghost, the move becomes a slide along the
        /// wall, or is cancelled when the slide is blocked.
        /// </summary>
        public void Translate(Vector3 direction, bool restoreLastPositionWhenStuck = true) {
            Vector3 finalPosition = transform.position + direction;
            IUserWall lastWall = activeWallData.activeWall;

            IUserWall currentWall = null;
            RaycastHit currentRaycast = new RaycastHit();

            Vector3 origin = footPosition + new Vector3(0, playerSettings.radius + 0.1f, 0);
            // tip sits at head height minus radius, so the capsule's top hemisphere ends about at
            // the head.
            Vector3 tip = origin + new Vector3(0, Vector3.Distance(origin, head.transform.position) - playerSettings.radius, 0);

            // Casting twice the move length detects walls slightly beyond the new position.
            int count = Physics.CapsuleCastNonAlloc(origin, tip, playerSettings.radius, direction.normalized, _translationHits, direction.magnitude * 2f);

            if (count > 0) {
                PhysicsUtils.SortRaycastHitsByDistance(ref _translationHits, count);
                for (int i = 0; i < count; i++) {
                    RaycastHit raycastHit = _translationHits[i];

                    if (raycastHit.distance > 0 && raycastHit.collider.transform.TryGetComponent<IUserWall>(out IUserWall wall)) {

                        _clipHitPoint = raycastHit.point;

                        if (wall.active) {
                            currentWall = wall;
                            currentRaycast = raycastHit;
                            break;
                        }
                    }
                }
            }

            if (lastWall != null && lastWall != currentWall) {
                lastWall.OnCollision(null, currentRaycast);
            }

            bool skipTranslation = false;

            if (!ghost && !currentWall.IsDestroyed() && currentWall.active && currentWall.OnCollision(this, currentRaycast)) {

                // ADVANCED COLLISION DETECTION
                Vector3 slideDirection = Vector3.Cross(Vector3.Cross(currentRaycast.normal, direction), currentRaycast.normal);
                // slideDirection is direction with its component along the wall normal removed:
                // moving (1,0,1) into a wall with normal (-1,0,0) slides by (0,0,1). A hit on any
                // collider along the slide cancels the move.
                count = Physics.SphereCastNonAlloc(new Ray(origin, slideDirection), this.playerSettings.radius, _translationHits, slideDirection.magnitude);
                if (count > 0) {
                    skipTranslation = true;
                }
                else {
                    currentWall = null;
                    finalPosition = transform.position + slideDirection;
                }
            }

            // The outcome is recorded in every case, as null after a successful slide.
            activeWallData.SetWall(currentWall, currentRaycast);

            if (!skipTranslation) {
                transform.position = finalPosition;
            }

        }

        /// <summary>
        /// FadeIn and FadeOut go to opaque black and back to transparent through the subclass's
        /// Fade.
        /// </summary>
        public void FadeIn(float duration) {
            Fade(duration, Color.black);
        }

        public void FadeOut(float duration) {
            Fade(duration, Color.clear);
        }
        #endregion

        #endregion

        #region Interactions

        /// <summary>
        /// Reads false while the pass lock is engaged. The setter stores the value only when a lock
        /// component exists and is unlocked, so with no IPassLockable it stores false.
        /// </summary>
        public virtual bool useGrab {
            get { return (_passLockable == null || !_passLockable.lockState) ? _useGrab : false; }
            private set { _useGrab = _passLockable != null && !_passLockable.lockState ? value : false; }
        }
        private bool _useGrab;

        /// <summary>
        /// Reads true while the pass lock is engaged; the setter stores the value only when a lock
        /// component exists and is unlocked, and true otherwise.
        /// </summary>
        public virtual bool useClick {
            get { return (_passLockable != null && _passLockable.lockState) ? true : _useClick; }
            private set { _useClick = _passLockable != null && !_passLockable.lockState ? value : true; }
        }

        #region Grab

        /// <summary>
        /// Looks up the IUserDevice on the object and returns it when the grab succeeded, else
        /// null.
        /// </summary>
        public virtual IUserDevice Grab(Side side, GameObject gameObject, bool applyLayer = true, bool animated = true, AdvancedAudioClip grabClip = null) {

            IUserDevice device = gameObject.GetComponent<IUserDevice>();

            if (!Grab(side, device, applyLayer, animated, grabClip)) {
                return null;
            }

            return device;
        }

        /// <summary>
        /// The device is first released from whichever user holds it, this one included. The switch
        /// happens only when the new and current devices are both alive and differ. The old
        /// device's grab, lock and hit state is cleared, and the new one becomes the side's device.
        /// Its layer is saved and replaced by the hand's unless applyLayer is false, and when
        /// animated it is parented to the hand and tweened to the hand's origin. OnDeviceChanged
        /// then fires, followed by a release hint chosen by userType.
        /// </summary>
        public virtual bool Grab(Side side, IUserDevice device, bool applyLayer = true, bool animated = true, AdvancedAudioClip grabClip = null) {

            bool success = false;

            if (device != null && !device.activeUser.IsDestroyed()) {
                device.activeUser.Release(device.side, device);
            }

            // A clip entry without audio falls back to a generic grab sound.
            if (grabClip != null) {
                if (grabClip.clip != null) {
                    AudioManager.instance.Play(grabClip, device.transform);
                }
                else {
                    AudioManager.instance.Play("GrabGeneric", device.transform);
                }

            }

            IUserDevice currentDevice = GetDevice(side);

            if (!device.IsDestroyed() && !currentDevice.IsDestroyed() && device != currentDevice) {

                currentDevice.targetGrabbed = false;
                currentDevice.targetLocked = false;
                currentDevice.activeHit = new RaycastHit();

                SetDevice(side, device);

                GameObject handGameObject = GetHand(side);

                if (applyLayer) {
                    SetPreviousLayerDevice(side, device.gameObject.layer);
                    SetLayer(device.gameObject, handGameObject.layer);
                }
                else {
                    SetPreviousLayerDevice(side, -1);
                }


                if (animated) {

                    device.transform.parent = handGameObject.transform;

                    device.transform.DOLocalMove(Vector3.zero, GRAB_ANIMATION_DURATION, false)
                        .SetEase(Ease.OutExpo);
                }

                // Send event AFTER setting devices
                try {
                    OnDeviceChanged?.Invoke(currentDevice, device);
                }
                catch (Exception e) {
                    UnityEngine.Debug.LogException(e);
                }

                UserHelpHUD helpHUD = UserHUD.instance.GetHUDPanel<UserHelpHUD>();

                if (userType == UserType.Classic) {
                    helpHUD.StartDialog(UserHelpHUD.UNIQUE_PROMPTS, "release_classic", false);
                }
                else {
                    helpHUD.StartDialog(UserHelpHUD.UNIQUE_PROMPTS, "release_vr", false);
                }

                success = true;
            }

            return success;
        }

        /// <summary>
        /// Releases from the side stored on the device itself, and returns null when the device is
        /// not held there.
        /// </summary>
        public virtual IUserDevice Release(GameObject gameObject, bool animated = true, AdvancedAudioClip releaseClip = null) {

            IUserDevice device = gameObject.GetComponent<IUserDevice>();

            if (!Release(device.side, device, animated, releaseClip)) {
                return null;
            }

            return device;
        }

        /// <summary>
        /// Acts only when the side holds a device and device is null or that same device. Its
        /// targets are cleared and the layer saved by Grab is restored. An animated release kills
        /// its tweens and detaches it to the scene root. The side then reverts to its default
        /// device before OnDeviceChanged fires; otherwise the method returns false.
        /// </summary>
        public virtual bool Release(Side side, IUserDevice device = null, bool animated = true, AdvancedAudioClip releaseClip = null) {
            bool success = false;

            if (releaseClip != null) {
                if (releaseClip.clip != null) {
                    AudioManager.instance.Play(releaseClip, device.transform);
                }
                else {
                    AudioManager.instance.Play("ReleaseGeneric", device.transform);
                }

            }

            IUserDevice currentDevice = GetDevice(side);
            if (currentDevice != null && (device == null || device == currentDevice)) {
                device = currentDevice;

                device.ClearTargets();

                if (GetPreviousLayerDevice(side) > -1) {
                    SetLayer(device.gameObject, GetPreviousLayerDevice(side));
                    SetPreviousLayerDevice(side, -1);
                }

                if (animated) {
                    device.gameObject.transform.DOKill();
                    device.gameObject.transform.parent = null;
                }

                IUserDevice defaultDevice = null;

                switch (side) {
                    case Side.Left:
                        defaultDevice = _defaultLeftDevice;
                        break;
                    case Side.Right:
                        defaultDevice = _defaultRightDevice;
                        break;
                }

                SetDevice(side, defaultDevice);

                // Send event AFTER setting devices
                try {
                    OnDeviceChanged?.Invoke(currentDevice, defaultDevice);
                }
                catch (Exception e) {
                    UnityEngine.Debug.LogException(e);
                }

                success = true;
            }

            return success;
        }
        #endregion

        #region Color
        public bool leftRayLocked { get; set; }

        public bool rightRayLocked { get; set; }

        #endregion

        #region Raycast Locks

        /// <summary>
        /// The origin is the side's direction transform. The direction is the device's custom click
        /// or grab direction when enabled for its raycast pass, and otherwise the transform's
        /// forward; Both is handled like Click.
        /// </summary>
        public virtual Ray GetRay(IUserDevice userDevice) {

            Transform rayTransform = GetRayDirection(userDevice.side);

            switch (userDevice.raycastPass) {
                case RaycastPass.Click:
                case RaycastPass.Both:
                    if (userDevice.click.useCustomDirection) {
                        return new Ray(rayTransform.position, userDevice.click.customDirection);
                    }
                    break;
                case RaycastPass.Grab:
                    if (userDevice.grab.useCustomDirection) {
                        return new Ray(rayTransform.position, userDevice.grab.customDirection);
                    }
                    break;
                default:
                    break;
            }

            return new Ray(rayTransform.position, rayTransform.forward);
        }

        /// <summary>
        /// Same rule as the device overload, but the caller chooses the pass and the device is the
        /// one held on that side.
        /// </summary>
        public virtual Ray GetRay(Side side, RaycastPass pass) {
            IUserDevice device = GetDevice(side);
            Transform rayTransform = GetRayDirection(side);

            switch (pass) {
                case RaycastPass.Click:
                case RaycastPass.Both:
                    if (device.click.useCustomDirection) {
                        return new Ray(rayTransform.position, device.click.customDirection);
                    }
                    break;
                case RaycastPass.Grab:
                    if (device.grab.useCustomDirection) {
                        return new Ray(rayTransform.position, device.grab.customDirection);
                    }
                    break;
                default:
                    break;
            }

            return new Ray(rayTransform.position, rayTransform.forward);
        }

        /// <summary>
        /// These controller and ray accessors resolve the side's visual ray and do nothing, or
        /// return the default value, when the side has none.
        /// </summary>
        public virtual void SetControllerScale(Side side, float scale = 1.0f) {

            IUserVisualRay userVisualRay = GetVisualRayFromSideType(side);

            if (userVisualRay != null) {
                userVisualRay.controllerScale = scale;
            }
        }

        public virtual bool GetControllerVisible(Side side) {

            bool isControllerVisible = false;

            IUserVisualRay userVisualRay = GetVisualRayFromSideType(side);

            if (userVisualRay != null) {
                isControllerVisible = userVisualRay.controllerVisible;
            }

            return isControllerVisible;
        }

        public virtual void SetControllerVisible(Side side, bool visible) {

            IUserVisualRay userVisualRay = GetVisualRayFromSideType(side);

            if (userVisualRay != null) {
                userVisualRay.controllerVisible = visible;
            }
        }

        public virtual bool GetRayVisible(Side side) {

            bool isRayVisible = false;

            IUserVisualRay userVisualRay = GetVisualRayFromSideType(side);

            if (userVisualRay != null && userVisualRay.ray != null) {
                isRayVisible = userVisualRay.ray.visible;
            }

            return isRayVisible;
        }

        public virtual void SetRayVisible(Side side, bool visible) {
            GetVisualRayFromSideType(side)?.SetRayVisible(visible);
        }

        public virtual Color GetRayColor(Side side) {
            Color color = Color.white;

            IUserVisualRay visualRay = GetVisualRayFromSideType(side);

            if (visualRay != null) {
                color = visualRay.ray.color;
            }

            return color;
        }

        /// <summary>
        /// Passing null or the ray's default color clears the override so highlight colors apply
        /// again; the result is pushed right away instead of on the next frame.
        /// </summary>
        public virtual void SetInteractionColor(Side side, Color? color) {

            IUserVisualRay visualRay = GetVisualRayFromSideType(side);

            if (visualRay != null) {
                if (color == null || color.Value == visualRay.defaultColor) {
                    visualRay.overridenColor = null;
                }
                else {
                    visualRay.overridenColor = color;
                }
                InteractionColorUpdate(null, GetVisualRayFromSideType(side));
            }
        }

        public virtual bool GetGrabVisible(Side side) {

            bool isGrabVisible = false;

            IUserVisualRay userVisualRay = GetVisualRayFromSideType(side);

            if (userVisualRay != null) {
                isGrabVisible = userVisualRay.grab.visible;
            }

            return isGrabVisible;
        }

        public virtual void SetGrabVisible(Side side, bool visible) {
            IUserVisualRay userVisualRay = GetVisualRayFromSideType(side);

            if (userVisualRay != null && userVisualRay.grab != null) {
                userVisualRay.grab.visible = visible;
            }
        }

        #endregion

        /// <summary>
        /// Any side other than Right yields the left transform.
        /// </summary>
        public Transform GetRayDirection(Side side) {
            Transform folder;
            if (side == Side.Right) {
                folder = _rightDirection;
            }
            else {
                folder = _leftDirection;
            }

            return folder;
        }

        public GameObject GetHand(Side side) {
            GameObject hand = null;

            switch (side) {
                case Side.Left:
                    hand = leftHand;
                    break;
                case Side.Right:
                    hand = rightHand;
                    break;
            }

            return hand;
        }

        protected IUserVisualRay GetVisualRayFromSideType(Side side) {
            IUserVisualRay visualRay = null;

            switch (side) {
                case Side.Left:
                    visualRay = left;
                    break;
                case Side.Right:
                    visualRay = right;
                    break;
            }

            return visualRay;
        }

        #endregion

        #region Players
        public virtual float realHeight => height;

        public float height => playerSettings.height;

        public float radius => playerSettings.radius;

        public float stepHeight => playerSettings.maxStepHeight;

        public GameObject leftHand => anchors.leftHand;

        public GameObject rightHand => anchors.rightHand;

        public GameObject head => anchors.head;

        /// <summary>
        /// Root body to be moved by tracking settings
        /// </summary>
        public GameObject body { get; private set; }

        #endregion

        #region Replayer
        /// <summary>
        /// Per-frame entry point: nothing runs until StartInit sets initDone, and then the user's
        /// own update runs before the navigation's.
        /// </summary>
        public override void ReplayPreUpdate() {
            if (initDone) {
                DoUpdate();
                activeNavigation.DoUpdate();
            }
        }
        #endregion

        #region SaveLoad

        protected const int __USERBASE_SAVE_VERSION = 1;

        /// <summary>
        /// Saves the global settings and the transform, and stores held devices by replay id so
        /// LoadFromJSON can find them again.
        /// </summary>
        public override JSONNode SaveToJSON() {
            JSONNode node = CreateDummySaveNode(null);

            node["settings"] = SaveCurrentSettingsToJSON();
            SaveSystemHelper.SaveTransformPosition(transform, node, false);
            SaveSystemHelper.SaveTransformRotation(transform, node, false);

            if (rightDevice != null)
                node["rightDevice"] = (rightDevice as ReplayableBase).replayId;

            if (leftDevice != null)
                node["leftDevice"] = (leftDevice as ReplayableBase).replayId;

            return node;
        }

        /// <summary>
        /// Restores the settings, then places the rig as TeleportTo does: head over the saved
        /// position horizontally, with y from the save. It applies the saved Euler angles and runs
        /// a tiny Translate to refresh wall data. A saved device is grabbed again only when that
        /// side holds a device of a different type, and unknown ids are logged.
        /// </summary>
        public override void LoadFromJSON(JSONNode node) {
            VersionsSaveFile.TryGetVersion(typeof(UserBase), out int version);

            LoadCurrentSettingsFromJSON(node["settings"].AsObject);

            Vector3 position = node["position"].AsObject.ReadVector3();
            Vector3 rotation = node["eulerAngles"].AsObject.ReadVector3();

            Vector3 delta = position - head.transform.position;

            transform.position = new Vector3(transform.position.x + delta.x, position.y, transform.position.z + delta.z);
            transform.eulerAngles = rotation;

            Translate(transform.forward * 0.0001f, false);

            string rDevice = node["rightDevice"];
            string lDevice = node["leftDevice"];

            if (!string.IsNullOrEmpty(rDevice)) {
                Component replayComponent = ReplayManager.instance.GetReplayComponent(rDevice);
                if (replayComponent != null) {
                    IUserDevice userDevice = replayComponent.GetComponent<IUserDevice>();
                    if (userDevice != null && rightDevice != null && userDevice.GetType() != rightDevice.GetType()) {
                        Grab(Side.Right, replayComponent.gameObject);
                    }
                }
                else {
                    UnityEngine.Debug.LogErrorFormat("Unable to find a right device with replayID={0}", rDevice);
                }
            }

            if (!string.IsNullOrEmpty(lDevice)) {
                Component replayComponent = ReplayManager.instance.GetReplayComponent(lDevice);
                if (replayComponent != null) {
                    IUserDevice userDevice = replayComponent.GetComponent<IUserDevice>();
                    if (userDevice != null && leftDevice != null && userDevice.GetType() != leftDevice.GetType()) {
                        Grab(Side.Left, replayComponent.gameObject);
                    }
                }
                else {
                    UnityEngine.Debug.LogErrorFormat("Unable to find a left device with replayID={0}", lDevice);
                }
            }
        }
        #endregion

        #endregion

        #endregion
    }
}
