/*
 * Runs a second, observer-type user whose camera rig follows the active user's head in one of
 * three view modes. It shows an avatar matching the active user's gender, switches cursor, UI,
 * input and navigation locks when it is activated, and saves PNG screenshots through a hidden copy
 * of its camera. AwakeInit builds the screenshot camera and registers the singleton. StartInit and
 * user messages hook avatar refreshes to the active user's settings events. DoUpdate syncs the
 * active state from the active user's type each frame and keeps the two UIs' button locks apart. A
 * floor raycast record type that pairs a floor with its hit sits alongside.
 */
using ZALRAZO.Unity.XR.UI;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.EventSystems;
using ZALRAZO.Core.Unity;
using ZALRAZO.Unity.Filters;
using ZALRAZO.Core.Unity.Utils;
using ZALRAZO.Core.Unity.Extensions;
using ZALRAZO.Core.Utils.IO;
using ZALRAZO.Core.Utils.JSON;
using ZALRAZO.Unity.Types;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using System.IO;
using ZALRAZO.Unity.PostProcessing;

namespace ZALRAZO.Unity.XR
{
    #region CollaborativeUser

    public sealed class CollaborativeUser : UserBase
    {
        /// <summary>
        /// The numeric value of each mode is what AssistViewChange listeners receive.
        /// </summary>
        [Serializable]
        public enum ViewType { UserView = 0, ThirdPersonView, FreeMovement };

        /// <summary>
        /// While true, AwakeInit and OnEnable do nothing, so no screenshot camera is built and the
        /// singleton is not registered.
        /// </summary>
        internal static bool _delayedAwake = false;

        //#################################################### Constants ####################################################

        private const int __JSON_VERSION = 5;

        //#################################################### Statics ####################################################

        private static CollaborativeUser _instance;

        //#################################################### Variables ####################################################

        public GameObject cameraRig;

        /// <summary>
        /// Its width and height size the screenshot descriptor, and the screenshot camera renders
        /// into it, so it must be assigned before AwakeInit.
        /// </summary>
        public RenderTexture renderTexture;

        /// <summary>
        /// Set by Screenshot and cleared in LateUpdate, so several requests in one frame collapse
        /// into a single capture using the last directory and filename.
        /// </summary>
        private bool _screenshot = false;
        /// <summary>
        /// InitAvatars replaces this from the "Avatar" pool entry whenever the reference counts as
        /// destroyed.
        /// </summary>
        [SerializeField]
        private GameObject _avatarMale = null;
        [SerializeField]
        private GameObject _avatarFemale = null;
        private string _screenshotFilename;
        private string _screenshotDirectory;

        /// <summary>
        /// Only its width and height are read, to size the texture that TakeScreenShot reads back.
        /// </summary>
        private RenderTextureDescriptor _renderTextureDescriptor;
        private Camera _screenShotCamera;

        /// <summary>
        /// Filled lazily by the mainCamera getter; StartInit reads this field directly, relying on
        /// the getter having run earlier.
        /// </summary>
        private Camera _mainCamera;

        private ViewType _view = ViewType.ThirdPersonView;

        //#################################################### Properties ####################################################

        public override int jsonUserVersion
        {
            get { return __JSON_VERSION; }
        }

        /// <summary>
        /// Assigned at the end of AwakeInit and cleared in OnDestroy only while it still points to
        /// this object.
        /// </summary>
        public static CollaborativeUser instance
        {
            get { return _instance; }
        }

        public UIRoot ui { get; internal set; }

        public override int userType
        {
            get { return UserType.Observer; }
        }

        /// <summary>
        /// The setter reapplies everything even for an unchanged value, which OnMessage uses to
        /// reposition. It reads the active user's head, so it expects an active user to be set.
        /// </summary>
        public ViewType view
        {
            get { return _view; }
            set
            {
                _view = value;

                IUser activeUser = NotifyManager.instance.activeUser;

                RemoveDevices();
                collaborativeNavigation.viewType = value;
                // Navigation is locked and the camera disabled while this user is inactive.
                collaborativeNavigation.locked = !active;
                mainCamera.enabled = active;
                mainCamera.LayerCullingShow("Collaborative");
                mainCamera.LayerCullingHide("User");

                // Resetting the camera to the rig origin means only the rig transform placed below
                // decides the view.
                mainCamera.transform.ResetLocal();

                switch (_view)
                {
                    case ViewType.UserView:
                        transform.SetPositionAndRotation(activeUser.head.transform.position, activeUser.head.transform.rotation);
                        break;

                    case ViewType.ThirdPersonView:
                        transform.SetPositionAndRotation(activeUser.head.transform.position, activeUser.head.transform.rotation);
                        // Moves one unit back along the new local forward: a head at (0, 1.6, 0)
                        // facing +Z puts the rig at (0, 1.6, -1).
                        transform.Translate(-Vector3.forward, Space.Self);
                        break;

                    case ViewType.FreeMovement:
                        transform.position = activeUser.head.transform.position;
                        // Keeps pitch and yaw but drops roll, then backs off one unit as in the
                        // third person case.
                        transform.eulerAngles = new Vector3(activeUser.head.transform.eulerAngles.x, activeUser.head.transform.eulerAngles.y, 0); ;
                        transform.Translate(-Vector3.forward, Space.Self);
                        break;
                }

                // Runs after the culling layers change so the screenshot camera shows the same
                // layers.
                CopyMainCameraDataToScreenshot();

                // The avatar hides in UserView, where the camera sits inside the head.
                UpdateAvatar();

                AssistViewChange?.Invoke((int)_view);
            }
        }

        public event ZALRAZO.Core.IntEvent AssistViewChange;

        public GameObject avatarMale
        {
            get { return _avatarMale; }
        }

        public GameObject avatarFemale
        {
            get { return _avatarFemale; }
        }

        public override bool useGrab
        {
            get { return false; }
        }

        public override bool useClick
        {
            get { return true; }
        }

        //#################################################### Event Handlers ####################################################

        public override void GenerateReplayId()
        {
            // Every instance uses the same fixed replay id.
            ApplyNewReplayId("_0000_secondary_user");
        }

        public override void AwakeInit()
        {
            if (!_delayedAwake)
            {
                base.AwakeInit();

                input = GetComponent<IUserInput>();
                activeNavigation = GetComponent<IUserNavigation>();

                // The descriptor uses 32 depth bits and no mip generation.
                _renderTextureDescriptor = new RenderTextureDescriptor(renderTexture.width, renderTexture.height, RenderTextureFormat.ARGB32, 32)
                { autoGenerateMips = false };
                // The clone is parented to the main camera with reset locals, so it follows its
                // pose. It stays inactive except during a capture.
                _screenShotCamera = Instantiate(mainCamera);
                _screenShotCamera.transform.SetParentResetLocals(mainCamera.transform);
                _screenShotCamera.targetTexture = renderTexture;
                CopyMainCameraDataToScreenshot();

                _screenShotCamera.gameObject.SetActive(false);

                // Ghost mode is re-read from the global settings whenever any of them changes.
                GlobalCollaborativeUserSettings.OnSettingsChanged += OnCollaborativeUserSettingsChanged;

                _instance = this;
            }
        }

        private void OnCollaborativeUserSettingsChanged(string key, object value)
        {
            // The key and value are ignored; the current ghostMode is read on every change.
            ghost = GlobalCollaborativeUserSettings.ghostMode;
        }

        internal override void OnEnable()
        {
            if (!_delayedAwake)
            {
                // Reapplies the stored state to cursor, camera, locks and UI without sending the
                // state-change message that the active setter would send.
                SetActive(_active);
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
        }

        public override IEnumerator StartInit()
        {
            // Base initialization finishes before devices are cleared and events are hooked.
            yield return base.StartInit();

            RemoveDevices();

            if (NotifyManager.isActiveUserAssigned)
            {
                // When a post-process layer is present, its final blit to the camera target is
                // switched off.
                if (mainCamera.TryGetComponent(out IPostProcessLayer_Wrapper postProcessLayer))
                {
                    postProcessLayer.finalBlitToCameraTarget = false;
                }
                NotifyManager.instance.activeUser.OnSaveSettings += UpdateAvatar;
                NotifyManager.instance.activeUser.OnLoadSettings += UpdateAvatar;
                // Hiding the user UI or changing the user manifest also refreshes the avatar.
                UIUser.instance.OnHide += (sender, result) =>
                {
                    UpdateAvatar();
                };
                UIUser.instance.OnUserManifestChanged += () =>
                {
                    UpdateAvatar();
                };
            }

            // Avatars are created even when no active user exists yet.
            InitAvatars();

            // The depth ends at 1.
            _mainCamera.depth = 0;
            _mainCamera.depth = 1;
        }

        private void InitAvatars()
        {
            // Each avatar is only created when its reference counts as destroyed, so repeated
            // calls reuse existing instances.
            if (_avatarMale.IsComponentDestroyed())
            {
                _avatarMale = Instantiate(Pool<GameObject>.Get("Avatar", typeof(PrefabPool)));
                _avatarMale.name = "AvatarMale";
            }

            if (_avatarFemale.IsComponentDestroyed())
            {
                _avatarFemale = Instantiate(Pool<GameObject>.Get("Avatar_Femme", typeof(PrefabPool)));
                _avatarFemale.name = "AvatarFemale";
            }
        }

        protected override void OnMessage(MonoBehaviour sender, string message, params object[] parameters)
        {
            base.OnMessage(sender, message, parameters);

            // A USER_CHANGE from this user re-runs the view setter with the current view when the
            // first parameter is true. A USER_CHANGE from another user hooks the new active user's
            // save and load events and refreshes the avatar.
            if (message == Message.USER_CHANGE)
            {
                if (sender == this)
                {
                    if ((bool)parameters[0])
                        view = _view;
                }
                else
                {
                    if (mainCamera.TryGetComponent(out IPostProcessLayer_Wrapper postProcessLayer))
                    {
                        postProcessLayer.finalBlitToCameraTarget = false;
                    }

                    if (NotifyManager.isActiveUserAssigned)
                    {
                        NotifyManager.instance.activeUser.OnSaveSettings += UpdateAvatar;
                        NotifyManager.instance.activeUser.OnLoadSettings += UpdateAvatar;
                    }
                    UpdateAvatar();
                }
            }
            else if (message == Message.USER_GENDER_CHANGED)
            {
                // A gender change only needs the avatar choice redone.
                UpdateAvatar();
            }
        }

        /// <summary>
        /// Both parameters are ignored; the signature lets it subscribe to the active user's save
        /// and load settings events.
        /// </summary>
        private void UpdateAvatar(JSONNode settingsNode = null, JSONNode appNode = null)
        {
            if (NotifyManager.isActiveUserAssigned)
            {
                UserManifest.Data manifestData = ((UserBase)NotifyManager.instance.activeUser).manifestData;
                if (manifestData != null)
                {
                    Gender gender = manifestData.gender;
                    // Range(0, 2) returns 0 or 1, so an unset gender picks male or female at
                    // random on every call and can flip between refreshes.
                    if (gender == Gender.NotSet)
                        gender = UnityEngine.Random.Range(0, 2) == 0 ? Gender.Male : Gender.Female;

                    InitAvatars();

                    GameObject shownAvatar, hiddenAvatar;

                    if (gender == Gender.Male)
                    {
                        shownAvatar = avatarMale;
                        hiddenAvatar = avatarFemale;

                    }
                    else
                    {
                        shownAvatar = avatarFemale;
                        hiddenAvatar = avatarMale;
                    }

                    // Outside UserView, the shown avatar is visible and its IK runs. In UserView
                    // it is hidden so it cannot block the head camera.
                    shownAvatar.SetActive(view != ViewType.UserView);
                    shownAvatar.GetComponent<IAvatarVRIK_Wrapper>().active = view != ViewType.UserView;
                    shownAvatar.GetComponent<IAvatarVRIK_Wrapper>().ForceRefresh();

                    // IK is switched off before the other avatar is deactivated.
                    hiddenAvatar.GetComponent<IAvatarVRIK_Wrapper>().active = false;
                    hiddenAvatar.SetActive(false);
                }
                else
                {
                    // Logs the manifest path and whether that file exists.
                    Debug.LogErrorFormat("Unable to get user manifest data : File exists={0} File path={1}", File.Exists(((UserBase)NotifyManager.instance.activeUser).manifestFile), ((UserBase)NotifyManager.instance.activeUser).manifestFile);
                }
            }
        }

        private void RemoveDevices()
        {
            // The observer drives no controllers, so both device slots are cleared.
            rightDevice = null;
            leftDevice = null;
        }

        private void CopyMainCameraDataToScreenshot()
        {
            // Only projection and culling are copied; position comes from parenting to the main
            // camera.
            _screenShotCamera.orthographic = mainCamera.orthographic;
            _screenShotCamera.orthographicSize = mainCamera.orthographicSize;
            _screenShotCamera.cullingMask = mainCamera.cullingMask;
        }

        /// <summary>
        /// The setter acts only on a real change and then broadcasts ASSIST_VIEW_STATE_CHANGE with
        /// the new state and the current view.
        /// </summary>
        public override bool active
        {
            get { return _active; }
            set
            {
                if (_active != value)
                {
                    SetActive(value);
                    NotifyManager.SendMessage(this, Message.ASSIST_VIEW_STATE_CHANGE, _active, _view);
                }
            }
        }

        private void SetActive(bool value)
        {
            _active = value;
            if (NotifyManager.isActiveUserAssigned)
            {
                // The cursor is unlocked while active and locked otherwise, but only once an
                // active user exists. It stays visible in the editor either way.
                Cursor.lockState = value ? CursorLockMode.None : CursorLockMode.Locked;
            }
            Cursor.visible = value || Application.isEditor;
            mainCamera.enabled = _active;

            if (activeNavigation != null)
            {
                activeNavigation.locked = !_active;
            }
            if (input != null)
            {
                input.locked = !_active;
            }
            locked = !_active;
            // Disabling the raycaster stops the collaborative UI from taking pointer input while
            // inactive.
            ui.canvas.graphicRaycaster.enabled = _active;

            InitAvatars();

            if (_active)
            {
                ui.canvas.canvas.ShowElement();
                // The IK is refreshed on both avatars before and after UpdateAvatar picks the
                // visible one.
                avatarMale.GetComponent<IAvatarVRIK_Wrapper>().ForceRefresh();
                avatarFemale.GetComponent<IAvatarVRIK_Wrapper>().ForceRefresh();
                UpdateAvatar();
                avatarMale.GetComponent<IAvatarVRIK_Wrapper>().ForceRefresh();
                avatarFemale.GetComponent<IAvatarVRIK_Wrapper>().ForceRefresh();
            }
            else
            {
                ui.canvas.canvas.HideElement();
                // When inactive, both avatars are hidden whatever the view.
                avatarFemale.SetActive(false);
                avatarMale.SetActive(false);
            }
        }

        private void UpdateActiveState()
        {
            // This runs every frame from DoUpdate, but the active setter ignores equal values, so
            // the state message goes out only on transitions.
            if (NotifyManager.isActiveUserAssigned)
            {
                // A CAVE user always activates this user. A VR user makes this user follow
                // its mainMenuView. Any other type leaves the state unchanged.
                if (NotifyManager.instance.activeUser.userType == UserType.CAVE)
                    active = true;

                if (NotifyManager.instance.activeUser.userType == UserType.VR)
                    active = NotifyManager.instance.activeUser.mainMenuView;
            }
        }

        protected override void DoUpdate()
        {
            // Cursor and tab-field processing wait for asynchronous initialization.
            if (asyncInitDone)
            {
                CursorManager.ProcessCursor();
                UIUtils.ProcessTabFieldSwitch();
            }
            UpdateActiveState();

            if (active)
            {
                // Update the locked state on the buttons of the inputs between main UI and collaborative UI to avoid accidental user clicks.
                if (UIContextMenu.focusedMenu != null || EventSystem.current.currentInputModule is WorldInputModule)
                {
                    // The cast is null when only a context menu is focused, so that case skips the
                    // lock updates.
                    WorldInputModule worldInputModule = EventSystem.current.currentInputModule as WorldInputModule;

                    if (worldInputModule != null)
                    {
                        GameObject currentGo = worldInputModule.GetPointerEventData(PointerInputModule.kMouseLeftId).pointerCurrentRaycast.gameObject;
                        // With the pointer over nothing, both hands' button locks are released.
                        if (currentGo == null)
                        {
                            if (input.right.lockedButton)
                                input.right.lockedButton = false;

                            if (input.left.lockedButton)
                                input.left.lockedButton = false;
                        }

                        if (currentGo)
                        {
                            UIScreen hoveredScreen = currentGo.GetComponentInParent<UIScreen>();

                            // Over this user's own screen both buttons lock. Over any other UI
                            // object they unlock, so clicks go to one UI only.
                            bool currentScreenCollab = hoveredScreen != null && hoveredScreen == ui.screen;

                            input.right.lockedButton = currentScreenCollab;
                            input.left.lockedButton = currentScreenCollab;
                        }
                    }
                }

                // Button A on the right hand toggles the exit popup.
                if (input.right.IsButtonDown(ButtonID.Button_A))
                {
                    if (ExitPopup.instance.visible)
                    {
                        ExitPopup.instance.Hide();
                    }
                    else
                    {
                        ExitPopup.instance.Show(ExitPopup.PopupType.Exit);
                    }
                }
            }
        }

        /// <summary>
        /// Serving the request here, then waiting for end of frame in the coroutine, captures after
        /// the frame's rendering.
        /// </summary>
        private void LateUpdate()
        {
            if (_screenshot)
            {
                _screenshot = false;
                StartCoroutine(TakeScreenShot());
            }
        }

        public override void Rotate(Vector3 axis, float angle)
        {
            // Rotates in place around the rig's own position.
            transform.RotateAround(transform.position, axis, angle);
        }

        /// <summary>
        /// The filename is given without extension; TakeScreenShot appends ".png".
        /// </summary>
        public void Screenshot(string directory, string filename)
        {
            _screenshot = true;
            _screenshotDirectory = directory;
            _screenshotFilename = filename;
        }

        private IEnumerator TakeScreenShot()
        {
            UnityEngine.Profiling.Profiler.BeginSample("TakeScreenShot");

            yield return new WaitForEndOfFrame();

            _screenShotCamera.gameObject.SetActive(true);
            // The texture matches the render texture size captured in AwakeInit.
            Texture2D texture = new Texture2D(_renderTextureDescriptor.width, _renderTextureDescriptor.height, TextureFormat.RGBA32, false);
            _screenShotCamera.Render();

            // The previous active render texture is saved and restored around ReadPixels so other
            // rendering is left as it was.
            RenderTexture currentActiveRT = RenderTexture.active;
            RenderTexture.active = renderTexture;
            texture.ReadPixels(new Rect(0, 0, _renderTextureDescriptor.width, _renderTextureDescriptor.height), 0, 0);
            texture.RemoveAlphaFromTexture2D();
            RenderTexture.active = currentActiveRT;

            _screenShotCamera.gameObject.SetActive(false);

            byte[] bytes = ImageConversionUtils.EncodeToPNG(texture);
            // The extension is appended to the stored field itself, so the name read back later
            // ends in ".png".
            _screenshotFilename = string.Format("{0}.png", _screenshotFilename);
            // WriteAllBytes overwrites any existing file at the combined path.
            System.IO.File.WriteAllBytes(PathEx.CombineAndNormalize(_screenshotDirectory, _screenshotFilename), bytes);

            UnityEngine.Profiling.Profiler.EndSample();
        }

        protected override void OnDrawGizmos()
        {
            base.OnDrawGizmos();

            // In play mode, the right device's name is drawn at the rig position.
            if (PlayMode.editor.isPlaying)
            {
                IUserDevice device = GetDevice(Side.Right);

                if (device != null)
                {
                    GizmosUtils.DrawText(device.gameObject.name, transform.position, fontSize: 24);
                }
            }
        }

        public override void SetControllerVisible(Side side, bool visible)
        {
            Debug.Log("Not implemented");
        }

        public override void SetRayVisible(Side side, bool visible)
        {
        }

        public override Ray GetRay(Side side = Side.Right, RaycastPass pass = RaycastPass.BeforeUI)
        {
            // The ray always goes from the main camera through the mouse position; side and pass
            // are ignored.
            return mainCamera.ScreenPointToRay(InputUtils.mousePosition);
        }

        public override void Fade(float duration, Color color)
        {
            // Only the duration reaches the Fade component, which is added to the camera object if
            // it is absent.
            mainCamera.gameObject.GetComponentOrAdd<Fade>().Execute(duration);
        }

        public CollaborativeNavigation collaborativeNavigation
        {
            // Null when the active navigation is not a CollaborativeNavigation.
            get { return activeNavigation as CollaborativeNavigation; }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            if (_instance == this)
                _instance = null;

            // Avatars this user still holds are destroyed with it.
            if (!_avatarMale.IsComponentDestroyed())
                Destroy(_avatarMale);

            if (!_avatarFemale.IsComponentDestroyed())
                Destroy(_avatarFemale);
        }

        protected override bool CheckLicenseSystem()
        {
            // The license check always passes for this user.
            return true;
        }

        protected override JSONNode SaveCurrentSettingsToJSON()
        {
            JSONClass node = new JSONClass();

            // Settings are saved under the same key that LoadCurrentSettingsFromJSON reads.
            node["collaborativeUserSettings"]
                 = JSONSettings.SaveToJSON(null, typeof(GlobalCollaborativeUserSettings), true);

            return node;
        }

        protected override void LoadCurrentSettingsFromJSON(JSONNode settingsNode)
        {
            JSONSettings.LoadFromJSON(settingsNode["collaborativeUserSettings"],
                                      typeof(GlobalCollaborativeUserSettings));
        }

        public override Vector3 footPosition
        {
            get
            {
                Vector3 pos = transform.position;
                // The foot sits one height below the rig position.
                pos.y -= height;

                return pos;
            }
        }

        public override Quaternion orientation
        {
            // Orientation follows the camera, not the rig.
            get { return mainCamera.transform.rotation; }
        }

        public override Camera mainCamera
        {
            get
            {
                if (_mainCamera == null)
                {
                    // Only active child cameras are found, and the result is cached once non-null.
                    _mainCamera = cameraRig.GetComponentInChildren<Camera>(false);
                }
                return _mainCamera;
            }
        }

        public override float viewMaxDistance
        {
            get { return mainCamera.farClipPlane; }
            set { mainCamera.farClipPlane = value; }
        }

        public override bool mainMenuView
        {
            // Always reports false, and assignments are ignored.
            get { return false; }
            set
            {
            }
        }

        /// <summary>
        /// Resets both navigation filters and sets whether each is active. Outside FreeMovement it
        /// then sphere-casts from the head toward the camera and pulls the rig in front of any
        /// obstacle.
        /// </summary>
        public void CollaborativeCameraPos(bool filterPos, bool filterRot)
        {
            CollaborativeNavigation navigation = activeNavigation as CollaborativeNavigation;
            navigation.positionFilter.Reset();
            navigation.rotationFilter.Reset();
            navigation.positionFilter.active = filterPos;
            navigation.rotationFilter.active = filterRot;

            if (view != ViewType.FreeMovement)
            {
                Vector3 skimDir;
                float skimDist;
                if (view == ViewType.UserView)
                {
                    // In UserView the cast runs from the head to the current rig position over
                    // their present separation.
                    skimDir = transform.position - NotifyManager.instance.activeUser.head.transform.position;
                    skimDist = skimDir.magnitude;
                }
                else
                {
                    // This subtraction reduces to minus the active user's forward, cast over a
                    // fixed check distance.
                    skimDir = NotifyManager.instance.activeUser.head.transform.position - (NotifyManager.instance.activeUser.head.transform.position + NotifyManager.instance.activeUser.transform.forward);
                    skimDist = CollaborativeNavigation.THIRD_PERSON_DISTANCE_CHECK;
                }
                skimDir.Normalize();
                // The cast uses this user's radius. With the head at the origin, direction (0, 0,
                // -1), radius 0.2 and a hit at (0, 0, -0.8), the rig moves to (0, 0, -0.6).
                if (Physics.SphereCast(new Ray(NotifyManager.instance.activeUser.head.transform.position, skimDir), radius, out RaycastHit hit, skimDist))
                {
                    if (hit.collider)
                    {
                        Vector3 newPos = hit.point - (skimDir * radius);
                        transform.position = newPos;
                        // Both the transform and _previousPosition receive the corrected point.
                        _previousPosition = newPos;
                    }
                }
            }
        }
    }

    #endregion CollaborativeUser

    #region FloorRaycastData

    /// <summary>
    /// Records the floor under a user together with the hit, exposing the hit through the floor
    /// data interface explicitly.
    /// </summary>
    public class FloorRaycastData : RaycastResultData, IUserFloorData
    {
        //#################################################### Properties ####################################################

        public IUserFloor activeFloor { get; private set; }

        //#################################################### Public Methods ####################################################

        public void SetFloor(IUserFloor floor, RaycastHit hit)
        {
            // Floor and hit are always set together, so they describe the same raycast.
            activeFloor = floor;
            currentHit = hit;
        }

        RaycastHit IUserFloorData.currentHit
        {
            get { return currentHit; }
        }
    }

    #endregion FloorRaycastData
}
