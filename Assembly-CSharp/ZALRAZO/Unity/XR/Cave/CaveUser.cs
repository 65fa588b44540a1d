/*
 * Drives the user rig for a CAVE setup, built on UserBase. AwakeInit wires the multi-facer
 * display, the hand anchors, the joystick IDs and the collaborative stereo projection, and each
 * DoUpdate places the wand rays and the audio listener from the devices and the head. Grab and
 * Release share a cached transform so that a user item's scale survives the base grab logic.
 * WriteSettings and ReadSettings save and restore the multi-facer, tracking offsets, joystick IDs
 * and ground origin, and gate each node on a JSON format version. The nested VisualRay adds a
 * tweened controller model to each wand.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Extensions;
using ZALRAZO.Core.Unity.Audio;
using ZALRAZO.Unity.XR;
using ZALRAZO.Core.Utils.JSON;
using DG.Tweening;

namespace ZALRAZO.Unity.XR.Cave {
    /// <summary>
    /// The static instance is set in AwakeInit and cleared in OnDestroy only when it still points
    /// at this object, so a newer user that has already replaced it is not wiped.
    /// </summary>
    public sealed class CaveUser : UserBase {

        /// <summary>
        /// These IDs are assigned in AwakeInit and are overwritten by ReadSettings when the saved
        /// settings are version 5 or later.
        /// </summary>
        public const int JOYSTICK_ID_LEFT = 1;
        public const int JOYSTICK_ID_RIGHT = 2;

        //  UNITY FIELDS & PROPERTIES
        ////////////////////////////////////////////

        public static CaveUser instance { get; private set; }

        public override int userType {
            get {
                return UserType.CAVE;
            }
        }

        public override IUserVisualRay right {
            get {
                return _right;
            }
        }

        public override IUserVisualRay left {
            get {
                return _left;
            }
        }

        public IMultiFacer multiFacer { get; private set; }

        private AudioListener _audioListener;

        private float _calibrationTimeChange;
        private bool _calibrationNavigationLock;
        private bool _heightCalibration;

        //  ABSTRACT METHODS
        ////////////////////////////////////////////

        public override void AwakeInit() {
            base.AwakeInit();

            instance = this;

            // The XRPlayer and its CollaborativeUser child are looked up here and dereferenced
            // below without a null check, so the rig must sit under an XRPlayer that has a
            // CollaborativeUser.
            var xrplayer = GetComponentInParent<XRPlayer>();
            _audioListener = GetComponentInChildren<AudioListener>();
            multiFacer = transform.GetComponentInChildren<IMultiFacer>();

            // A hand that is not tracked is reparented to the multi-facer's BodyAnchor child, so
            // it follows the body instead of staying at a fixed tracking pose.
            if(trackingSettings.rightHandIsTracked == false) {
                rightHand.transform.parent = multiFacer.transform.Find("BodyAnchor");
            }

            if(trackingSettings.leftHandIsTracked == false) {
                leftHand.transform.parent = multiFacer.transform.Find("BodyAnchor");
            }

            input.right.joystickID = JOYSTICK_ID_RIGHT;
            input.left.joystickID = JOYSTICK_ID_LEFT;

            //  COLLAB
            var collaborativeUser = xrplayer.GetComponentInChildren<CollaborativeUser>();
            collaborativeUser.gameObject.AddComponent<StereoProjection>();
        }

        public override IEnumerator StartInit() {
            yield return base.StartInit();
            // Started as a separate coroutine so StartInit returns without waiting for the console
            // to appear.
            StartCoroutine(ClearConsole());
        }

        IEnumerator ClearConsole() {
            // Waits for the developer console to become visible, then skips one more frame before
            // clearing it.
            yield return new WaitUntil(() => Debug.developerConsoleVisible);
            yield return null;
            Debug.ClearDeveloperConsole();
        }

        protected override bool CheckLicenseSystem() {
            return true;
        }

        protected override void OnDisable() {
            base.OnDisable();
        }

        public override void OnDestroy() {
            base.OnDestroy();

            if(instance == this) {
                instance = null;
            }
        }

        /// <summary>
        /// Runs the base update first, then the calibration step, the two wand rays and finally the
        /// audio listener, which is moved to the head each frame so sound is heard from the tracked
        /// head position.
        /// </summary>
        protected override void DoUpdate() {
            base.DoUpdate();

            UpdateCalibration();

            UpdateWand(_right);
            UpdateWand(_left);

            if(settingsLoaded) {
            }
            if(_audioListener) {
                _audioListener.transform.position = head.transform.position;
            }

        }

        /// <summary>
        /// Aligns a wand's ray with the device ray for its side and stretches it along local z. On
        /// a hit, z is half the hit distance; a hit at 4 m gives a z scale of 2.
        /// </summary>
        void UpdateWand(VisualRay visual) {
            var device = GetDevice(visual.side);
            var r = GetRay(visual.side, device.raycastPass);
            visual.ray.transform.position = r.origin;
            visual.ray.transform.forward = r.direction;

            if(device.activeHit.collider) {
                visual.ray.transform.localScale = new Vector3(1f, 1f, device.activeHit.distance / 2);
            } else {
                // With no hit, the device's distance is halved instead; an infinite distance stays
                // infinite after halving, so it is clamped to float.MaxValue to keep the scale
                // finite.
                float d = device.distance / 2;
                if(d == float.PositiveInfinity) {
                    d = float.MaxValue;
                }
                visual.ray.transform.localScale = new Vector3(1f, 1f, d);
            }

            // Keeps the grab visual's radius in step with the device's grab radius every frame.
            visual.grab.UpdateGrabRadius(device.grab.radius);
        }

        void UpdateCalibration() {
        }

        public void CalibratingHeight() {
            Debug.Log("Calibrating HEIGHT");
            // This takes the rig's y minus the stored height. Adding the head height above it,
            // plus 0.18, gives the new stored height. The rig is then shifted by the difference.
            // For example, with rig y 0, stored height 1.7 and head y 1.6: baseY = -1.7,
            // newHeight = 1.6 + 1.7 + 0.18 = 3.48, and the rig moves up 1.78.
            float baseY = transform.position.y - playerSettings.height;
            float newHeight = head.transform.position.y - baseY + 0.18f;
            var heightChange = newHeight - playerSettings.height;
            var localPosition = transform.localPosition;
            localPosition.y = localPosition.y + heightChange;
            transform.localPosition = localPosition;

            // The new height is stored after the move, so a second call starts from the updated
            // value.
            playerSettings.height = newHeight;
        }

        public override IUserDevice Grab(Side side, GameObject gameObject, bool applyLayer = true, bool animated = true, AdvancedAudioClip grabClip = null) {
            // For user items the transform is captured before the base grab, which may change the
            // scale, so the original local scale can be restored afterwards.
            bool isUserItem = gameObject && gameObject.GetComponent<IUserItem>() != null;
            if(isUserItem) {
                _userItemTransformData = new TransformData();
                _userItemTransformData.CopyFrom(gameObject.transform);
            }

            var res = base.Grab(side, gameObject, applyLayer, animated, grabClip);

            // The cached scale is applied only when this grab's object is a user item, whose
            // data was captured just above.
            if(isUserItem && _userItemTransformData) {
                gameObject.transform.localScale = _userItemTransformData.localScale;
            }

            return res;
        }

        /// <summary>
        /// Restores the cached scale and drops the cache only when the base release returned a
        /// device and the object is a user item; otherwise the cache is kept.
        /// </summary>
        public override IUserDevice Release(GameObject gameObject, bool animated = true, AdvancedAudioClip releaseClip = null) {

            var res = base.Release(gameObject, animated, releaseClip);

            if(res != null && gameObject && gameObject.GetComponent<IUserItem>() != null && _userItemTransformData) {
                gameObject.transform.localScale = _userItemTransformData.localScale;
                _userItemTransformData = null;
            }

            return res;
        }

        /// <summary>
        /// Rotates the rig around a pivot picked by the ground origin: the rig itself for Head, the
        /// body for Body. Any other value pivots around the world origin.
        /// </summary>
        public override void Rotate(Vector3 axis, float angle) {
            Vector3 point = Vector3.zero;
            switch(trackingSettings.groundOrigin) {
                case GroundOrigin.Head:
                    point = transform.position;
                    break;
                case GroundOrigin.Body:
                    point = body.transform.position;
                    break;
            }
            transform.RotateAround(point, axis, angle);
        }

        /// <summary>
        /// Fading is passed to the multi-facer, which owns the cameras.
        /// </summary>
        public override void Fade(float duration, Color color) {
            multiFacer.Fade(duration, color);
        }

        // SAVE AND LOAD
        ////////////////////////////////////////////

        [SerializeField]
        VisualRay _right = new VisualRay(Side.RIGHT);

        [SerializeField]
        VisualRay _left = new VisualRay(Side.LEFT);

        public override int jsonUserVersion {
            get {
                return JSON_VERSION;
            }
        }

        /// <summary>
        /// Written into both the user and the app node, and read back to decide which fields exist
        /// in saved settings.
        /// </summary>
        const int JSON_VERSION = 6;  // <<<<<<<<<<<<<<<<<<<<<<<<<<<< CHANGE THIS LINE IF THE JSON FORMAT CHANGES !!!

        /// <summary>
        /// Stops with a logged exception when a node is marked newer than JSON_VERSION. The user
        /// node is checked first, before any write, so a version of 7 leaves everything untouched;
        /// if only the app node is newer, the user fields are already written and only the app node
        /// is left unchanged.
        /// </summary>
        public override void WriteSettings(JSONNode settingsNode, JSONNode appNode) {

            try {
                //  USER
                if(settingsNode["version"].AsInt > JSON_VERSION)
                    throw new JSON.VersionException(JSON_VERSION, settingsNode["version"].AsInt);
                settingsNode["version"].AsInt = JSON_VERSION;

                settingsNode["leftJoystickID"].AsInt = input.left.joystickID;
                settingsNode["rightJoystickID"].AsInt = input.right.joystickID;


                multiFacer.WriteSettings(settingsNode, appNode);

                //  HEADTRACKING OFFSET
                if(head.TryGetComponent(out ITracking tracking)) {
                    settingsNode["headtrackingOffset"]["x"].AsFloat = tracking.offset.transform.localPosition.x;
                    settingsNode["headtrackingOffset"]["y"].AsFloat = tracking.offset.transform.localPosition.y;
                    settingsNode["headtrackingOffset"]["z"].AsFloat = tracking.offset.transform.localPosition.z;
                }

                if(rightHand.TryGetComponent(out ITracking rightTracking)) {
                    settingsNode["rightHandtrackingOffset"]["x"].AsFloat = rightTracking.offset.transform.localPosition.x;
                    settingsNode["rightHandtrackingOffset"]["y"].AsFloat = rightTracking.offset.transform.localPosition.y;
                    settingsNode["rightHandtrackingOffset"]["z"].AsFloat = rightTracking.offset.transform.localPosition.z;
                }

                if(leftHand.TryGetComponent(out ITracking leftTracking)) {
                    settingsNode["leftHandtrackingOffset"]["x"].AsFloat = leftTracking.offset.transform.localPosition.x;
                    settingsNode["leftHandtrackingOffset"]["y"].AsFloat = leftTracking.offset.transform.localPosition.y;
                    settingsNode["leftHandtrackingOffset"]["z"].AsFloat = leftTracking.offset.transform.localPosition.z;
                }

                if(appNode["version"].AsInt > JSON_VERSION)
                    throw new JSON.VersionException(JSON_VERSION, appNode["version"].AsInt);
                appNode["version"].AsInt = JSON_VERSION;

                // GROUND MODE
                appNode["groundOrigin"] = trackingSettings.groundOrigin.ToString();

            }
            catch(System.Exception e) {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// A single try block covers the whole read, so an exception while reading the user fields
        /// also skips the ground mode. A missing or zero version, or one above JSON_VERSION, skips
        /// that node's section.
        /// </summary>
        public override void ReadSettings(JSONNode settingsNode, JSONNode appNode) {
            try {
                //  USER
                int version = settingsNode["version"].GetInt(0);
                if(version > 0 && version <= JSON_VERSION) {

                    multiFacer.ReadSettings(settingsNode, appNode);

                    //  HEADTRACKING OFFSET
                    if(head.TryGetComponent(out ITracking tracking)) {
                        var pos = Vector3.zero;
                        pos.x = settingsNode["headtrackingOffset"]["x"].AsFloat;
                        pos.y = settingsNode["headtrackingOffset"]["y"].AsFloat;
                        pos.z = settingsNode["headtrackingOffset"]["z"].AsFloat;
                        tracking.offset.transform.localPosition = pos;
                    }

                    // Settings from before version 3 hold one shared hand offset, which is applied
                    // to the right hand only.
                    if(version < 3) {
                        if(rightHand.TryGetComponent(out ITracking rightTracking)) {
                            var pos = Vector3.zero;
                            pos.x = settingsNode["handtrackingOffset"]["x"].AsFloat;
                            pos.y = settingsNode["handtrackingOffset"]["y"].AsFloat;
                            pos.z = settingsNode["handtrackingOffset"]["z"].AsFloat;
                            rightTracking.offset.transform.localPosition = pos;
                        }
                    }
                    else {
                        if(rightHand.TryGetComponent(out ITracking rightTracking)) {
                        // Each axis is set through the X, Y and Z helpers on the current local
                        // position, one component per assignment.
                        rightTracking.offset.transform.localPosition = rightTracking.offset.transform.localPosition.X(settingsNode["rightHandtrackingOffset"]["x"].AsFloat);
                        rightTracking.offset.transform.localPosition = rightTracking.offset.transform.localPosition.Y(settingsNode["rightHandtrackingOffset"]["y"].AsFloat);
                        rightTracking.offset.transform.localPosition = rightTracking.offset.transform.localPosition.Z(settingsNode["rightHandtrackingOffset"]["z"].AsFloat);
                        }
                      
                        if(leftHand.TryGetComponent(out ITracking leftTracking)) {
                        leftTracking.offset.transform.localPosition = leftTracking.offset.transform.localPosition.X(settingsNode["leftHandtrackingOffset"]["x"].AsFloat);
                        leftTracking.offset.transform.localPosition = leftTracking.offset.transform.localPosition.Y(settingsNode["leftHandtrackingOffset"]["y"].AsFloat);
                        leftTracking.offset.transform.localPosition = leftTracking.offset.transform.localPosition.Z(settingsNode["leftHandtrackingOffset"]["z"].AsFloat);

                        }
                    }
                    
                    // Joystick IDs exist only from version 5; older settings keep the IDs set in
                    // AwakeInit.
                    if(version >= 5) {
                        input.left.joystickID = settingsNode["leftJoystickID"].AsInt;
                        input.right.joystickID = settingsNode["rightJoystickID"].AsInt;
                    }

                }

                // GROUND MODE
                version = appNode["version"].GetInt(0);
                if(version > 0 && version <= JSON_VERSION) {
                    // Enum.Parse throws if the stored string is not a GroundOrigin member; the
                    // catch below logs it and the current ground origin stays.
                    trackingSettings.groundOrigin = (GroundOrigin)System.Enum.Parse(typeof(GroundOrigin), appNode["groundOrigin"]);
                }

            }
            catch(System.Exception e) {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Cache shared by Grab and Release; it holds the transform of the last user item grabbed
        /// and is cleared when a user item is released with a non-null result.
        /// </summary>
        TransformData _userItemTransformData = null;
        
        /// <summary>
        /// Projects the head onto the rig's floor: head x and z with the rig's y, so a head at (1,
        /// 1.7, 2) on a rig at y 0 gives (1, 0, 2).
        /// </summary>
        public override Vector3 footPosition {
            get {
                return new Vector3(head.transform.position.x, transform.position.y, head.transform.position.z);
            }
        }

        public override Quaternion orientation {
            get {
                return anchors.head.transform.rotation;
            }
        }

        public override Camera mainCamera {
            get {
                return multiFacer.mainCamera;
            }
        }

        /// <summary>
        /// Reads the far clip plane from the main camera but writes it through the multi-facer,
        /// which passes it on to its cameras.
        /// </summary>
        public override float viewMaxDistance {
            get {
                return mainCamera.farClipPlane;
            }

            set {
                multiFacer.farClipPlane = value;
            }
        }

        /// <summary>
        /// Uses the multi-facer's values only while this component is active and enabled and the
        /// multi-facer exists and is active. Otherwise the base fills the outputs, and the result
        /// is always false in that case.
        /// </summary>
        public override bool GetCollaborativeScreenSettings(out int row, out int column, out int rowPosition, out int columnPosition) {
            bool value = false;
            if(isActiveAndEnabled && !IGameObjectHelper.IsDestroyed(multiFacer) && multiFacer.active) {
                multiFacer.ExtractCollaborativeScreenSettings(out value, out row, out column, out rowPosition, out columnPosition);
            } else {
                base.GetCollaborativeScreenSettings(out row, out column, out rowPosition, out columnPosition);
            }
            return value;
        }

        [System.Serializable]
        public class VisualRay : VisualRayBase {

            //  UNITY FIELDS & PROPERTIES
            ////////////////////////////////////////////

            public GameObject trackedWand;
            /// <summary>
            /// Controller model whose visibility and scale follow the wand's controller settings.
            /// </summary>
            public GameObject pSNavi;

            public override bool controllerVisible {
                set {
                    base.controllerVisible = value;
                    pSNavi.SetActive(value);
                }
            }

            Sequence _controllerSequence = null;

            /// <summary>
            /// Each new scale kills any running tween first, so only the latest value animates. The
            /// ease is set on the sequence returned by Append, and on completion the scale is
            /// snapped to the exact value and the reference is cleared.
            /// </summary>
            public override float controllerScale {
                set {
                    base.controllerScale = value;

                    _controllerSequence?.Kill();

                    _controllerSequence = DOTween.Sequence();
                    _controllerSequence.Append(pSNavi.transform.DOScale(value, 0.35f)).SetEase(Ease.OutBounce);
                    _controllerSequence.OnComplete(()=> {
                        pSNavi.transform.localScale = Vector3.one * value;
                        _controllerSequence = null;
                    });
                }
            }

            /// <summary>
            /// Killing without completing leaves the model at its mid-tween scale; passing true
            /// jumps it to the end value.
            /// </summary>
            public void KillControllerSequence(bool complete = false) {
                _controllerSequence?.Kill(complete);
            }

            public void CompleteControllerSequence(bool withCallbacks = true) {
                _controllerSequence?.Complete(withCallbacks);
            }

            public VisualRay(Side side) : base(side) { }
        }
    }
}
