using System.Collections;
using System;
using ZALRAZO.Unity.Data;
using ZALRAZO.Unity.Serialization;
using ZALRAZO.Unity.EventSystems;
using System.IO;
using UnityEngine;
using UnityEngine.Assertions;
using DG.Tweening;
using UnityEngine.SceneManagement;
using ZALRAZO.Utils.JSON;
using ZALRAZO.Unity.Interfaces.Utils;
using static ZALRAZO.Unity.TouchProperties;
using static ZALRAZO.Unity.ControllerProperties;
#if UNITY_EDITOR
using UnityEditor;
#endif

namespace ZALRAZO.Unity.XR
{
    public sealed class AndroidUser : UserBase, ISequence
    {
        [Serializable]
        public class VisualRay : VisualRayBase
        {
            public GameObject wand;

            public GameObject cube;

            public GameObject ball;

            public override bool visible
            {
                set
                {
                    base.visible = value;
                    if (ball)
                        ball.SetActive(ray.visible);
                }
            }

            public override bool controllerVisible
            {
                set
                {
                    base.controllerVisible = value;
                    if (cube)
                        cube.SetActive(_controllerVisible);
                }
            }

            public VisualRay(Side side)
                : base(side)
            {
            }
        }

        public enum Feedback
        {
            Mode2D, Mode3D
        }


        #region consts
        private const float _CROUCH_FACTOR = 0.4f;
        private const int JSON_VERSION = 2;
        #endregion

        #region static
        

        [NonSerialized]
        private static AndroidUser _instance;
        public static AndroidUser instance => _instance;
        #endregion

        #region serialized fields
        public Camera camera;
        public Sprite cursor;
        #endregion

        #region fields
        private float _defaultHeight;
        private bool _crouched;

        [SerializeField]
        private Feedback _feedback;

        private Sequence currentSequence;

        ITouchScreen_Wrapper _touchScreen_Wrapper;
        private WorldInputModule _worldInputModule;

        private Vector3 _mousePosition;

        #endregion

        #region properties
        public bool crouched
        {
            get
            {
                return _crouched;
            }
            set
            {
                if (_crouched != value)
                {
                    if (value)
                        playerSettings.height -= playerSettings.height * _CROUCH_FACTOR;
                    else
                    {
                        var d = _defaultHeight - playerSettings.height;
                        playerSettings.height = _defaultHeight;
                        transform.position += new Vector3(0, d, 0);
                    }
                    _crouched = value;
                }
            }
        }

        public override int userType
        {
            get
            {
                return 5;
            }
        }

        public Feedback feedback
        {
            get
            {
                if (Input.GetKey(KeyCode.LeftShift))
                {
                    switch (_feedback)
                    {
                        case Feedback.Mode2D:
                            return Feedback.Mode3D;
                        case Feedback.Mode3D:
                            return Feedback.Mode2D;
                    }
                }
                return _feedback;
            }
        }
        #endregion

        #region methods
        #region public methods

        public void Kill(bool complete = false)
        {
            if (currentSequence != null)
                currentSequence.Kill(complete);
        }

        public void Complete(bool withCallbacks = true)
        {
            if (currentSequence != null)
                currentSequence.Complete(withCallbacks);
        }
        #endregion


        internal override void AwakeInit()
        {
            base.AwakeInit();

            _instance = this;

            _touchScreen_Wrapper = GetComponent<ITouchScreen_Wrapper>();

            // Set references from start to the classes that depend on user devices to function.
            base.right = right;
            base.left = left;

        }

        internal override IEnumerator StartInit()
        {
            yield return base.StartInit();

            input.left.active = !Application.isEditor;
            input.right.active = true;

            _defaultHeight = playerSettings.height;

            _worldInputModule = WorldRaycasterDataHandler.instance.inputModule;

            var loader = new JSONAsyncLoader(XREnvironment.APKManifestFile, 2);
            yield return loader.Load();

            if (!String.IsNullOrEmpty(loader.resultData))
            {
                var writeManifest = true;
                if (File.Exists(XREnvironment.manifestFile))
                    writeManifest = false;

                if (writeManifest)
                {
                    if (!Directory.Exists(XREnvironment.manifestPath))
                    {
                        try
                        {
                            Directory.CreateDirectory(XREnvironment.manifestPath); // Create manifest path and parent directories if they not exist yet
                        }
                        catch (Exception ex)
                        {
                            Debug.LogException(ex);
                        }
                    }

                    try
                    {
                        File.WriteAllText(XREnvironment.manifestFile, loader.resultData);
                    }
                    catch (Exception ex)
                    {
                        Debug.LogException(ex);
                    }
                }
            }


        }

        protected override bool CheckLicenseSystem()
        {
            return true;
        }

        
        private void UpdateWand(VisualRay visual)
        {
            IUserDevice device = GetDevice(visual.side);
            bool visible = IsDeviceInputActive(device);
            visual.wand.SetActive(visible);

            
            if (visible)
            {
                GameObject hand = GetHand(visual.side);
                float fov;
                var ray = GetRay(out fov, visual.side, RaycastPass.initial);
                var slerp = 1f; //1 means no interpolation, used in Mode3D
                if (feedback == Feedback.Mode2D)
                {
                    slerp = Time.deltaTime * 8f;
                    if (device.activeHit.collider)
                    {
                        var projection = device.activeHit.point - visual.ray.transform.position;
                        ray.direction = projection.normalized;
                    }
                }
                visual.ray.transform.forward = Vector3.Lerp(visual.ray.transform.forward, ray.direction, slerp);
                visual.cube.transform.forward = Vector3.Lerp(visual.cube.transform.forward, ray.direction, slerp);
                hand.transform.forward = Vector3.Lerp(hand.transform.forward, ray.direction, slerp);

                if (device.activeHit.collider)
                {
                    var p = visual.ray.transform.position;
                    var distance = Vector3.Distance(p, device.activeHit.point);
                    visual.ray.transform.localScale = new Vector3(1, 1, distance / 2);
                    visual.ball.transform.position = visual.ray.transform.position;
                    visual.ball.transform.Translate(2 * visual.ray.transform.localScale.z * visual.ray.transform.forward);
                }
                else //depending on active Input let's project the ray on a camera sphere
                {
                    var dist = device.distance;

                    if (dist == double.PositiveInfinity)
                        dist = float.MaxValue; //this is required for Math3d.LineCircleIntersection, handling double.infinity requires too much complexity for Unity3d
                    Vector3[] result;
                    if (Math3d.LineCircleIntersection(mainCamera.transform.position, (float)dist, visual.ray.transform.position, visual.ray.transform.position + visual.ray.transform.forward * (float)dist, out result))
                        dist = Vector3.Distance(visual.ray.transform.position, result[0]);
                    dist = (dist - fov) / 2;
                    visual.ray.transform.localScale = new Vector3(1, 1, (float)dist);
                    visual.ball.transform.position = visual.ray.transform.position;
                    visual.ball.transform.Translate(2 * visual.ray.transform.localScale.z * visual.ray.transform.forward);
                }
            }
        }

        protected override void OnDrawGizmos()
        {
            base.OnDrawGizmos();
        }

        public VisualRay right = new VisualRay(Side.right);

        public VisualRay left = new VisualRay(Side.left);


        private Vector3 mousePosition
        {
            get
            {
                if (Application.isEditor)
                {
                    Vector3 mousePos = Input.mousePosition;
                    if (mousePos.x < 0
                        || mousePos.y < 0
                        || mousePos.x > Screen.width
                        || mousePos.y > Screen.height
                        )
                    {
                        if (!Cursor.visible)
                            Cursor.visible = true;
                    }
                    else
                    {
                        if (Cursor.visible)
                            Cursor.visible = false;
                        _mousePosition = mousePos;
                    }
                }
                else if (Input.touchCount > 0)
                {
                    var inputModule = WorldRaycasterDataHandler.instance;
                    var fingers = Input.touches;
                    for (int i = 0; i < fingers.Length; i++)
                    {
                        if (fingers[i].fingerId == _touchScreen_Wrapper.rotationJoystickCurrentPointerID || fingers[i].fingerId == _touchScreen_Wrapper.translationJoystickCurrentPointerID)
                        {
                            continue;
                        }
                        else if (inputModule.inputModule.pointerEventData.ContainsKey(fingers[i].fingerId))
                        {
                            var module = inputModule.inputModule.pointerEventData[fingers[i].fingerId].pointerCurrentRaycast.module;
                            if (module == null)
                            {
                                _mousePosition = fingers[i].position;
                                break;
                            }
                            else if (module.GetType() == typeof(WorldRaycaster))
                            {
                                _mousePosition = fingers[i].position;
                                break;
                            }
                        }
                        else
                        {
                            _mousePosition = fingers[i].position;
                            break;
                        }
                    }
                }
                return _mousePosition;
            }
        }

        public override void Rotate(Vector3 axis, float angle)
        {
            //center of rotation should be the users position
            transform.RotateAround(transform.position, axis, angle);
        }


        public override Ray GetRay(Side side = Side.right, RaycastPass pass = RaycastPass.initial)
        {
            float f;
            return GetRay(out f, side, pass);
        }

        public Ray GetRay(out float offset, Side side = Side.right, RaycastPass pass = RaycastPass.initial)
        {
            offset = 0f;
            Ray ray = base.GetRay(side, pass);

            var device = GetDevice(side);
            Vector2 touchPosition = _touchScreen_Wrapper.GetTouchPos((int)side);

            //Should be a derivative of the feedback mode, there is new UI element to represent this
            if (feedback == Feedback.Mode2D)
            {
                if ((pass == RaycastPass.initial || pass == RaycastPass.final))
                {
                    ray = mainCamera.ScreenPointToRay(touchPosition);
                }
            }
            else if (feedback == Feedback.Mode3D)
            {
                var mray = mainCamera.ScreenPointToRay(touchPosition);
                var mpoint = mray.origin + mray.direction * device.distance;
                ray.origin = GetHand(side).transform.position;
                ray.direction = (mpoint - ray.origin).normalized;

                var rpoint = ray.origin + ray.direction * device.distance;
                ray.origin = ray.origin - (rpoint - mpoint); //little bit deeper to aknowledge the ball radius

                offset = Vector3.Distance(rpoint, mpoint);
            }
            return ray;
        }

        public override void Fade(float duration, Color color)
        {
            Fade fade = mainCamera.gameObject.GetComponentOrAdd<Fade>();
            fade.fadeColor = color;
            fade.Execute(duration);
        }

        protected override string defaultFilename
        {
            get
            {
                return "user_android_settings";
            }
        }

        public override void WriteSettings(JSONNode settingsNode, JSONNode appNode)
        {
            try
            {
                if (settingsNode["version"].AsInt > JSON_VERSION)
                    throw new JSON.VersionException(JSON_VERSION, settingsNode["version"].AsInt);
                settingsNode["version"].AsInt = JSON_VERSION;
                //one generic version for all the dependent file here in order to match manifest in the write project
                if (appNode["version"].AsInt > JSON_VERSION)
                    throw new JSON.VersionException(JSON_VERSION, appNode["version"].AsInt);
                appNode["version"].AsInt = JSON_VERSION;
                appNode["input"]["right"]["active"].AsBool = input.right.active;
                appNode["input"]["left"]["active"].AsBool = input.left.active;
                appNode["collaborativeView"].AsBool = collaborativeView;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public override void ReadSettings(JSONNode settingsNode, JSONNode appNode)
        {
            try
            {
                settingsNode["version"].GetInt(0);
                var version = appNode["version"].GetInt(0);
                if (version >= 1 && version <= JSON_VERSION)
                {
                    collaborativeView = appNode["collaborativeView"].AsBool;
                }
                if (version >= 2)
                {
                    input.right.active = appNode["input"]["right"]["active"].AsBool;
                    input.left.active = appNode["input"]["left"]["active"].AsBool;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public override Vector3 footPosition
        {
            get
            {
                var pos = transform.position;
                pos.y -= height;
                return pos;
            }
        }

        public override Quaternion orientation
        {
            get
            {
                return mainCamera.transform.rotation;
            }
        }

        public override Camera mainCamera
        {
            get
            {
                return camera;
            }
        }

        public override float viewMaxDistance
        {
            get
            {
                return mainCamera.farClipPlane;
            }
            set
            {
                mainCamera.farClipPlane = value;
            }
        }

        public override bool collaborativeView
        {
            get
            {
                return !mainCamera.enabled;
            }
            set
            {
                mainCamera.enabled = !value;
                activeNavigation.enabled = !value;
                locked = value;
                input.locked = value;
            }
        }

        #region IReplayable implementation
        public override void ReplayPreUpdate()
        {
            base.ReplayPreUpdate();

            if (!rightRayLocked)
                UpdateWand(right);
            if (!leftRayLocked)
                UpdateWand(left);
        }

        public override void SaveData(long tick, long subtick)
        {
        }

        public override void LoadData(long tick, long subtick, float ratio)
        {
        }

        public override IReplayData replayData { get { return null; }
            set
            {
            }
        }
        #endregion
        #endregion
    }
}
