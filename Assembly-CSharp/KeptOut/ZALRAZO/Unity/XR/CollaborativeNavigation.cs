/*
 * Provides navigation for the collaborative view. The mode is chosen by type: first-person look
 * and pan (FPS), orthographic top-down zoom and pan (TOP), or orbiting a follow camera (TPS). Any
 * other value does nothing. DoUpdate does nothing while locked, which includes while any UIBase is
 * visible. When the focused context menu changes, all six MouseSmooth trackers are reset, and
 * navigation runs only when no menu has focus. Every mouse gesture follows the same Begin/act/End
 * pattern on its own tracker. The user reference is filled by the Init coroutine. Start launches
 * Init only when no AsyncSceneLoaderBase master instance exists.
 */
#region USING_DIRECTIVES

using System.Collections;
using UnityEngine;
using ZALRAZO.Unity.XR.UI;
using ZALRAZO.Unity.UI;
using ZALRAZO.Utils.JSON;

#endregion

namespace ZALRAZO.Unity.XR
{
    [AddComponentMenu("ZALRAZO/Navigation/Collaborative")]
    public class CollaborativeNavigation : MonoBehaviour, IUserNavigation
    {
        #region STATIC_VARIABLES

        protected IUser _user;
        private bool _locked;

        #endregion

        #region EXPOSED_VARIABLES

        /// <summary>
        /// The navigation mode handled in UpdateNavigation. disabled and CAO have no branch there,
        /// so they leave the view still.
        /// </summary>
        public enum Type
        {
            disabled,
            FPS,
            CAO,
            TOP,
            TPS
        }

        public Type type = Type.disabled;

        [System.Serializable]
        public class FPSSettings
        {
            /// <summary>
            /// Shift doubles this speed, unlike the rotation speed, which Shift does not affect.
            /// </summary>
            public float translateSpeed
            {
                get
                {
                    float speed = _translateSpeed;
                    if ((Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)))
                        speed *= 2;
                    return speed;
                }
            }
            public float rotateSpeed
            {
                get
                {
                    return _rotateSpeed;
                }
            }
            /// <summary>
            /// Shift doubles the pan speed as well.
            /// </summary>
            public float panSpeed
            {
                get
                {
                    float speed = _panSpeed;
                    if ((Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)))
						speed *= 2;
                    return speed;
                }
            }
            public float _translateSpeed = 2f;
            public float _rotateSpeed = 40f;
            public float _panSpeed = 0.5f;
            public float smooth = 10f;
            public float smoothEpsilon = 0.01f;
        }
        public FPSSettings FPS;

        #endregion

        #region MEMBER_VARIABLES

        #region SETTINGS

        public float scrollSensitivity = 10f;
        public float panSensitivity = 0.003f;

        #endregion

        /// <summary>
        /// Each gesture has its own tracker, so residual smoothing from one gesture never leaks
        /// into another. Each tracker's type sets how its delta is measured.
        /// </summary>
        private MouseSmooth fpsMouseRotate = new MouseSmooth(MouseType.Relative);
        private MouseSmooth fpsMousePan = new MouseSmooth(MouseType.Smooth);
        private MouseSmooth topMouseMove = new MouseSmooth(MouseType.Absolute);
        private MouseSmooth topMouseZoom = new MouseSmooth(MouseType.Relative);
        private MouseSmooth tpsMouseRotate = new MouseSmooth(MouseType.Relative);
        private MouseSmooth tpsMouseZoom = new MouseSmooth(MouseType.Smooth);

        #endregion

        #region PROPERTIES
        /// <summary>
        /// Always reports Surface, and the setter discards any assigned value.
        /// </summary>
        public Navigation.Type navigationType
        {
            get
            {
                return Navigation.Type.Surface;
            }
            set
            {

            }
        }

        public float horizontal
        {
            get
            {
                return user.input.right.axisHorizontal;
            }
        }

        public float vertical
        {
            get
            {
                return user.input.right.axisVertical;
            }
        }

        public float scrollWheel
        {
            get
            {
                return user.input.right.padVertical;
            }
        }

        public IUser user
        {
            get
            {
                return _user;
            }
        }

        /// <summary>
        /// Locked is reported while the flag is set or any UIBase is visible. Every assignment
        /// resets all trackers, so no stale delta resumes after unlocking.
        /// </summary>
        public bool locked
        {
            get
            {
                return _locked || UIBase.visibleCount > 0;
            }
            set
            {
                _locked = value;

                fpsMouseRotate.Reset();
                fpsMousePan.Reset();
                tpsMouseRotate.Reset();
                tpsMouseZoom.Reset();
                topMouseMove.Reset();
                topMouseZoom.Reset();
            }
        }

        public float translateSpeed
        {
            get
            {
                return FPS.translateSpeed;
            }
        }

        public float rotateSpeed
        {
            get
            {
                return FPS.rotateSpeed;
            }
        }

        /// <summary>
        /// This component has no teleporters; both sides return null.
        /// </summary>
        public ITeleporter leftTeleporter
        {
            get
            {
                return null;
            }
        }
        public ITeleporter rightTeleporter
        {
            get
            {
                return null;
            }
        }
        #endregion

        #region SETTINGS

        private UIContextMenu _lastContextMenu;
        #endregion

        #region COROUTINES
        private void Start()
        {

            if (AsyncSceneLoaderBase.masterInstance == null)
            {
                StartCoroutine(Init());
            }
        }
        #endregion

        #region INITIALISATION
        /// <summary>
        /// _user is null until this coroutine's first step runs. DoUpdate skips navigation until
        /// then.
        /// </summary>
        public IEnumerator Init()
        {
            _user = GetComponent<IUser>();
            yield return null;
        }
        #endregion

        public void DoUpdate()
        {
            if (!locked && user != null)
            {
                // Resets all trackers when menu focus changes, so a drag that started on a menu
                // does not turn into a camera move.
                if (UIContextMenu.focusedMenu != _lastContextMenu)
                {
                    fpsMouseRotate.Reset();
                    fpsMousePan.Reset();
                    topMouseZoom.Reset();
                    topMouseMove.Reset();
                    tpsMouseRotate.Reset();
                    tpsMouseZoom.Reset();
                }

                if (UIContextMenu.focusedMenu == null)
                    UpdateNavigation();
                _lastContextMenu = UIContextMenu.focusedMenu;
            }
        }

        #region NAVIGATION
        private void UpdateNavigation()
        {
            switch (type)
            {
                case Type.FPS:
                    if (fpsMouseRotate.Begin(Time.smoothDeltaTime, FPS.smooth))
                    {
                        // These locals shadow the horizontal and vertical properties only inside
                        // this block.
                        float horizontal = fpsMouseRotate.smoothDelta.x * FPS.rotateSpeed * fpsMouseRotate.deltaTime;
                        float vertical = fpsMouseRotate.smoothDelta.y * FPS.rotateSpeed * fpsMouseRotate.deltaTime;

                        if (horizontal != 0)
                            user.Rotate(transform.up, horizontal);
                        if (vertical != 0)
                            user.mainCamera.transform.RotateAround(user.mainCamera.transform.position, -transform.right, vertical);

                        fpsMouseRotate.End(FPS.smoothEpsilon);
                    }

                    // These horizontal and vertical are the right-axis properties, not the mouse
                    // values above. Example: axis 1, translateSpeed 2, deltaTime 0.02 gives a 0.04
                    // unit step.
                    user.Translate(gameObject.transform.right, horizontal * Time.deltaTime * FPS.translateSpeed, true);
                    user.Translate(user.mainCamera.transform.forward, vertical * Time.deltaTime * FPS.translateSpeed, true);
                    if (fpsMousePan.Begin(Time.smoothDeltaTime, FPS.smooth))
                    {
                        // Panning moves opposite to the drag, along the body's right axis and the
                        // camera's up axis.
                        user.Translate(gameObject.transform.right * -fpsMousePan.smoothDelta.x, Time.deltaTime * FPS.panSpeed, true);
                        user.Translate(user.mainCamera.transform.up * -fpsMousePan.smoothDelta.y, Time.deltaTime * FPS.panSpeed, true);
                        fpsMousePan.End(FPS.smoothEpsilon);
                    }
                    break;
                case Type.TOP:
                    if (topMouseZoom.Begin(Time.smoothDeltaTime, FPS.smooth))
                    {
                        // Zoom by vertical drag.
                        user.mainCamera.orthographicSize += -topMouseZoom.smoothDelta.y * scrollSensitivity * 0.001f;
                        topMouseZoom.End(FPS.smoothEpsilon);
                    }
                    // The wheel subtracts padVertical × scrollSensitivity from the orthographic
                    // size. Example: 1 × 10 gives 10 units per frame. The size is then clamped at
                    // 0, so it cannot go negative.
                    user.mainCamera.orthographicSize -= scrollWheel * scrollSensitivity;
                    if (user.mainCamera.orthographicSize < 0) user.mainCamera.orthographicSize = 0;

                    if (topMouseMove.Begin(Time.smoothDeltaTime, FPS.smooth))
                    {
                        // The pan moves in the XZ plane and scales with the zoom. Example: at size
                        // 10 with sensitivity 0.003, each delta unit moves 0.03.
                        user.Translate(new Vector3(-topMouseMove.smoothDelta.x, 0, -topMouseMove.smoothDelta.y), panSensitivity * user.mainCamera.orthographicSize, true);
                        topMouseMove.End(FPS.smoothEpsilon);
                    }
                    break;
                case Type.TPS:
                    // TPS acts only when the user is a CollaborativeUser. Keys orbit the follow
                    // camera and change its distance, mouse drags orbit it, and a vertical zoom
                    // drag changes the distance.
                    if (user is CollaborativeUser)
                    {
                        var cUser = user as CollaborativeUser;

                        cUser.followSettings.Rotate(-horizontal, 0);
                        cUser.followSettings.distance -= vertical * 0.1f;

                        if (tpsMouseRotate.Begin(Time.smoothDeltaTime, FPS.smooth))
                        {
                            float h = tpsMouseRotate.smoothDelta.x * FPS.rotateSpeed * tpsMouseRotate.deltaTime;
                            float v = tpsMouseRotate.smoothDelta.y * FPS.rotateSpeed * tpsMouseRotate.deltaTime;

                            cUser.followSettings.Rotate(h, -v);
                            tpsMouseRotate.End(FPS.smoothEpsilon);
                        }
                        if (tpsMouseZoom.Begin(Time.smoothDeltaTime, FPS.smooth))
                        {
                            cUser.followSettings.distance += -tpsMouseZoom.smoothDelta.y * scrollSensitivity * 0.001f;
                            tpsMouseZoom.End(FPS.smoothEpsilon);
                        }
                        // The scroll wheel changes the distance only while the application has
                        // focus.
                        if (PreDefaultTime.instance.applicationFocus)
                            cUser.followSettings.distance -= scrollWheel * scrollSensitivity;
                    }
                    break;
            }
        }
        #endregion

        #region IO
        private const int JSON_VERSION = 3;
        private string jsonNodeName
        {
            get
            {
                return "collaborativeNavigation";
            }
        }

        public void WriteSettings(JSONNode settingsNode, JSONNode appNode)
        {
            try
            {
                var gpNode = appNode[jsonNodeName].AsObject;

                // A node from a newer version is left untouched. The exception is logged by the
                // catch below.
                if (gpNode["version"].AsInt > JSON_VERSION) throw new JSON.VersionException(JSON_VERSION, gpNode["version"].AsInt);
                gpNode["version"].AsInt = JSON_VERSION;

                // Only the FPS translation and rotation speeds are saved. Pan speed and the
                // sensitivities are not.
                gpNode["FPS"]["translateSpeed"].AsFloat = FPS._translateSpeed;
                gpNode["FPS"]["rotateSpeed"].AsFloat = FPS._rotateSpeed;
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        public void ReadSettings(JSONNode settingsNode, JSONNode appNode)
        {
            try
            {
                var gpNode = appNode[jsonNodeName].AsObject;
                var version = gpNode["version"].GetInt(0);

                // A missing version (read as 0) or a newer one keeps the current settings, and
                // version 1 reads nothing.
                if (version == 0 || version > JSON_VERSION) return;

                if (version >= 2 && version <= 3)
                {
                    FPS._translateSpeed = gpNode["FPS"]["translateSpeed"].AsFloat;
                    // Version 3 reads "rotateSpeed", while version 2 reads the same value from the
                    // "sensitivity" key.
                    if (version > 2)
                        FPS._rotateSpeed = gpNode["FPS"]["rotateSpeed"].AsFloat;
                    else
                        FPS._rotateSpeed = gpNode["FPS"]["sensitivity"].AsFloat;
                }
            }
            catch (System.Exception ex)
            {
                Debug.LogException(ex);
            }
        }
        #endregion
    }
}
