/*
 * Implements a desktop user for the XR user framework, driven by mouse or Xbox controller instead
 * of tracked hardware. In 2D feedback, rays go from the camera through a virtual cursor; in 3D
 * feedback, they leave the hand and aim at the point the mouse ray reaches at the device distance.
 * Holding Left Alt swaps the two modes. On each replay pre-update where input is not locked,
 * controller input moves a cursor offset or toggles the view lock, and then each side's wand and
 * end ball are aimed and stretched to the hit or to a maximum length. Input activation,
 * collaborative view and navigation settings are saved to JSON and read back.
 */
using System.Collections;
using UnityEngine;
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR;
using ZALRAZO.Utils.IO;

namespace ZALRAZO.Unity.XR
{
    public sealed class ClassicUser : UserBase
    {
        /// <summary>
        /// Crouching multiplies the camera and hand local heights by this factor, e.g. a camera at
        /// 1.7 drops to 0.68.
        /// </summary>
        private const float _CROUCH_FACTOR = 0.4f;

        [System.NonSerialized]
        private static ClassicUser _instance;
        /// <summary>
        /// Hides the base instance so callers get this type without a cast; it stays null until
        /// AwakeInit runs and then points to the last component initialized.
        /// </summary>
        public new static ClassicUser instance { get { return _instance; } }


        public Camera camera;

        [System.Serializable]
        public class VisualRay : VisualRayBase
        {
            public GameObject wand;
            public GameObject ball;

            bool _deviceHideWand = false;
            bool _wandVisible = false;
            /// <summary>
            /// Tell if wand is visible or not.
            /// </summary>
            public bool wandVisible
            {
                get { return _wandVisible && !deviceHideWand; }
                // This setter and the one on deviceHideWand recompute the same condition, so the
                // wand object matches both flags whichever one changed last.
                set
                {
                    _wandVisible = value;
                    wand.SetActive(_wandVisible && !deviceHideWand);
                }
            }

            /// <summary>
            /// Tell if device has control on wand's visibility.
            /// </summary>
            public bool deviceHideWand
            {
                get { return _deviceHideWand; }
                set
                {
                    _deviceHideWand = value;
                    wand.SetActive(_wandVisible && !deviceHideWand);
                }
            }

            /// <summary>
            /// Counts as visible only when the base ray and the wand both are. The setter shows the
            /// ball according to ray.visible as read after the base setter has run.
            /// </summary>
            public override bool visible
            {
                get
                {
                    return base.visible && wandVisible;
                }
                set
                {
                    base.visible = value;
                    if (ball)
                    {
                        ball.SetActive(ray.visible);
                    }
                }
            }

            public override void SetRayVisible(bool visible)
            {
                this.visible = visible;
            }

            public VisualRay(Side side) : base(side) { }
        }

        /// <summary>
        /// AwakeInit also stores these in the base slots, so base-class code and this class work on
        /// the same instances.
        /// </summary>
        public VisualRay right = new VisualRay(Side.Right);
        public VisualRay left = new VisualRay(Side.Left);

        private float _defaultHeight;

        private bool _crouched;
        /// <summary>
        /// Crouch the camera with CROUCH_FACTOR as ratio.
        /// </summary>
        public bool crouched
        {
            get { return _crouched; }
            // Scaling is applied only when the value actually changes, so repeated sets do not
            // compound. Crouching multiplies the current heights, while standing sets absolute
            // heights from playerSettings.height with the hands 0.25 lower, e.g. height 1.7 puts
            // the hands at 1.45.
            set
            {
                if (_crouched != value)
                {
                    if (value)
                    {
                        camera.transform.localPosition = new Vector3(camera.transform.localPosition.x, camera.transform.localPosition.y * _CROUCH_FACTOR, camera.transform.localPosition.z);
                        leftHand.transform.localPosition = new Vector3(leftHand.transform.localPosition.x, leftHand.transform.localPosition.y * _CROUCH_FACTOR, leftHand.transform.localPosition.z);
                        rightHand.transform.localPosition = new Vector3(rightHand.transform.localPosition.x, rightHand.transform.localPosition.y * _CROUCH_FACTOR, rightHand.transform.localPosition.z);
                    }
                    else
                    {
                        camera.transform.localPosition = new Vector3(camera.transform.localPosition.x, playerSettings.height, camera.transform.localPosition.z);
                        leftHand.transform.localPosition = new Vector3(leftHand.transform.localPosition.x, playerSettings.height - 0.25f, leftHand.transform.localPosition.z);
                        rightHand.transform.localPosition = new Vector3(rightHand.transform.localPosition.x, playerSettings.height - 0.25f, rightHand.transform.localPosition.z);
                    }

                    _crouched = value;
                }
            }
        }

        public override int userType
        {
            get
            {
                return 0; // ClassicUser type
            }
        }

        [SerializeField]
        private Feedback _feedback = Feedback.Mode2D;

        /// <summary>
        /// Prevent user from rotating in view.
        /// Only works with Mouse or controllers.
        /// </summary>
        private bool _lockView = false;
        /// <summary>
        /// Tell if view is locked or not.
        /// </summary>
        public bool lockView
        {
            get { return _lockView; }
            // Locking the view frees the OS cursor (CursorLockMode.None), and unlocking locks it.
            // The flag also decides how mousePosition reads controller input and whether
            // ReplayPreUpdate accumulates stick offset.
            set
            {
                if (_lockView != value)
                {
                    if (value)
                        Cursor.lockState = CursorLockMode.None;
                    else
                        Cursor.lockState = CursorLockMode.Locked;

                    _lockView = value;
                }
            }
        }

        /// <summary>
        /// Reads the key on every call, so GetRay, UpdateWand and OnGUI all see the swapped mode
        /// during the frames Left Alt is down without _feedback being changed.
        /// </summary>
        public Feedback feedback
        {
            get
            {
                if (Input.GetKey(KeyCode.LeftAlt))
                {
                    switch (_feedback)
                    {
                        case Feedback.Mode2D: return Feedback.Mode3D;
                        case Feedback.Mode3D: return Feedback.Mode2D;
                    }
                }
                return _feedback;
            }
        }

        public enum Feedback
        {
            Mode2D,
            Mode3D
        }

        public override bool useGrab { get { return false; } }
        public override bool useClick { get { return true; } }

        private bool _allowHandTranslate = false;

        /// <summary>
        /// Registers the static instance and gives this class's VisualRay objects to the base
        /// before any Start code uses them.
        /// </summary>
        internal override void AwakeInit()
        {
            base.AwakeInit();
            _instance = this;
            base.right = right;
            base.left = left;
        }

        /// <summary>
        /// Waits for base start-up, then enables only the right input device. Both wands are marked
        /// as wanted, yet the left one stays hidden while its device is inactive, because
        /// UpdateWand sets deviceHideWand from the device state.
        /// </summary>
        internal override IEnumerator StartInit()
        {
            yield return base.StartInit();

            input.left.active = false;
            input.right.active = true;

            right.wandVisible = true;
            left.wandVisible = true;

            _defaultHeight = playerSettings.height;
        }

        protected override bool CheckLicenseSystem()
        {
            return true;
        }

        /// <summary>
        /// While Use is in the double-press set, moves the hand toward a target built from the
        /// cursor's viewport coordinates. x lies in a band on the hand's own side of centre, y runs
        /// from -0.8 to 0.15 (viewport y 0.5 gives -0.325), and z depends on how far the camera is
        /// turned from the body.
        /// </summary>
        void UpdateHand(Side side)
        {
            var inputDevice = GetDevice(side);
            if (IsDeviceInputActive(inputDevice))
            {
                GameObject hand = GetHand(side);
                if (inputDevice.input.buttonDouble.Contains(ButtonID.Use))
                {

                    var origin = mainCamera.ScreenToViewportPoint(mousePosition);

                    Vector3 position = hand.transform.localPosition;
                    switch (side)
                    {
                        case Side.Left: position.x = Mathf.Lerp(-0.5f, 0 - 0.02f, Mathf.Lerp(0, 2, origin.x)); break;
                        case Side.Right: position.x = Mathf.Lerp(0.0f + 0.02f, 0.5f, Mathf.Lerp(-1, 1, origin.x)); break;

                    }
                    position.y = Mathf.Lerp(-0.8f, 0.15f, origin.y);

                    var angle = Vector3.Angle(mainCamera.transform.forward, transform.forward);
                    // Mathf.Lerp clamps t to 0..1, so z is 0.5 looking straight ahead, 0.275 at 45
                    // degrees, and 0.05 from 90 degrees on.
                    position.z = Mathf.Lerp(0.5f, 0.05f, angle / 90);
                    
                    // Lerping by Time.deltaTime each frame makes the hand ease toward the target
                    // instead of jumping to it.
                    hand.transform.localPosition = Vector3.Lerp(hand.transform.localPosition, position, Time.deltaTime);

                }
            }
        }
        /// <summary>
        /// Hides the wand and controller when the side's device is inactive. Otherwise it aims the
        /// ray visual and the hand along the computed ray, sets the ray's z scale to half its
        /// length, and places the ball 2 × scale.z along the forward direction, which is the ray's
        /// tip.
        /// </summary>
        void UpdateWand(VisualRay visual)
        {
            var inputDevice = GetDevice(visual.side);
            bool deviceActive = IsDeviceInputActive(inputDevice);

            visual.deviceHideWand = !deviceActive;
            if (deviceActive)
            {
                visual.controllerVisible = true;

                GameObject hand = GetHand(visual.side);

                float offset;
                var ray = GetRay(out offset, visual.side, inputDevice.raycastPass);

                float dampRay = 1;
                // In 2D mode the turn is damped to 8 × deltaTime per frame (about 0.13 at 60 fps)
                // and re-aimed from the wand toward the hit point, since the camera ray starts
                // elsewhere. In 3D mode dampRay stays 1, so the wand snaps to the ray.
                if (feedback == Feedback.Mode2D)
                {
                    dampRay = Time.deltaTime * 8;
                    if (inputDevice.activeHit.collider)
                        ray.direction = (inputDevice.activeHit.point - visual.ray.transform.position).normalized;
                }
                visual.ray.transform.forward = Vector3.Lerp(visual.ray.transform.forward, ray.direction, dampRay);
                hand.transform.forward = Vector3.Lerp(hand.transform.forward, ray.direction, dampRay);

                if (inputDevice.activeHit.collider)
                {
                    // For example, a hit 3 units away gives a scale of 1.5, and the 3-unit ball
                    // offset lands the ball on the hit point.
                    float ratio = Vector3.Distance(visual.ray.transform.position, inputDevice.activeHit.point) / 2.0F;

                    visual.ray.transform.localScale = new Vector3(1F, 1F, ratio);

                    //Ball
                    visual.ball.transform.position = visual.ray.transform.position;
                    visual.ball.transform.Translate(2.0f * visual.ray.transform.localScale.z * visual.ray.transform.forward, Space.World);

                }
                else
                {
                    // With no hit, the length starts at the device distance, replaced by
                    // float.MaxValue when infinite so the intersection call gets a finite number.
                    // When Math3d.LineCircleIntersection reports an intersection, the length is
                    // cut to the distance to its first point.
                    float max = inputDevice.distance;
                    if (max == Mathf.Infinity)
                        max = float.MaxValue;

                    Vector3[] intersectionPoints;
                    bool intersect = Math3d.LineCircleIntersection(mainCamera.transform.position, max, visual.ray.transform.position, visual.ray.transform.position + visual.ray.transform.forward * max, out intersectionPoints);

                    if (intersect)
                    {
                        max = Vector3.Distance(visual.ray.transform.position, intersectionPoints[0]);
                    }

                    // The 3D offset from GetRay is removed before halving, e.g. a length of 10
                    // with an offset of 2 gives a scale of 4 and puts the ball 8 units out.
                    max = (max - offset) / 2.0f;

                    visual.ray.transform.localScale = new Vector3(1F, 1F, max);

                    //Ball
                    visual.ball.transform.position = visual.ray.transform.position;
                    visual.ball.transform.Translate(2.0f * visual.ray.transform.localScale.z * visual.ray.transform.forward, Space.World);
                }

            }
            else
            {
                visual.controllerVisible = false;
            }

        }
        public Sprite cursor;
        /// <summary>
        /// Draws the cursor sprite only in 2D mode with the camera enabled. GUI coordinates have y
        /// pointing down, so y is flipped from Screen.height and the pivot is subtracted so that
        /// the pivot sits on the cursor, e.g. on a 1080-pixel-high screen, mouse y 100 with a
        /// 32-pixel texture and pivot y 32 gives a top of 980.
        /// </summary>
        private void OnGUI()
        {
            if (cursor && mainCamera.enabled && feedback == Feedback.Mode2D)
            {
                float x = mousePosition.x - cursor.pivot.x;
                float y = Screen.height - mousePosition.y - (cursor.texture.height - cursor.pivot.y);

                GUI.DrawTexture(new Rect(x, y, cursor.texture.width, cursor.texture.height), cursor.texture);
            }
        }

        /// <summary>
        /// Pixel offset from screen centre, built from the left stick while the view is locked on
        /// an Xbox mapping, and reset when the lock toggles.
        /// </summary>
        Vector2 _controllerMouseOffset = Vector2.zero;
        /// <summary>
        /// Last accepted cursor position, kept while the real mouse is outside the window so rays
        /// and the drawn cursor stay at the last in-window point.
        /// </summary>
        private Vector3 _mousePosition;

        /// <summary>
        /// Reading this also toggles OS cursor visibility. On Xbox mappings, an unlocked view pins
        /// the cursor at screen centre, while a locked view uses the real mouse for the Xbox One
        /// mappings and centre plus stick offset for the Xbox 360 mapping. With a mouse, positions
        /// outside the screen leave _mousePosition unchanged and show the OS cursor.
        /// </summary>
        private Vector3 mousePosition
        {
            get
            {
                Vector3 mousePosition = Input.mousePosition;

                if (input.mapping == Mapping.Win_Xbox_One_Controller || input.mapping == Mapping.Win_Xbox_360_Controller || input.mapping == Mapping.Win_Xbox_One_Bluetooth)
                {
                    if (Cursor.visible)
                        Cursor.visible = false;

                    //Unfortunatly, lock can't change position
                    if (!lockView)
                    {
                        //Screen center
                        _mousePosition = new Vector3(Screen.width / 2.0f, Screen.height / 2.0f, mousePosition.z);
                    }
                    else
                    {
                        if (input.mapping == Mapping.Win_Xbox_One_Controller || input.mapping == Mapping.Win_Xbox_One_Bluetooth)
                        {
                            _mousePosition = mousePosition;
                        }
                        else
                        {
                            //Screen center + leftController.axis multiplied by factor

                            _mousePosition = new Vector3(Screen.width / 2.0f + _controllerMouseOffset.x, Screen.height / 2.0f + _controllerMouseOffset.y, mousePosition.z);
                        }

                    }
                }
                else
                {
                    if (mousePosition.x < 0 || mousePosition.y < 0 || mousePosition.x > Screen.width || mousePosition.y > Screen.height)
                    {
                        if (!Cursor.visible)
                            Cursor.visible = true;

                    }
                    else
                    {

                        if (Cursor.visible)
                            Cursor.visible = false;

                        _mousePosition = mousePosition;
                    }
                }

                return _mousePosition;
            }
        }

        public override void Rotate(Vector3 axis, float angle)
        {
            // Rotating around the root's own position turns the user in place instead of orbiting
            // the world origin.
            transform.RotateAround(transform.position, axis, angle);
        }

        /// <summary>
        /// Overload for callers that do not need the 3D length offset.
        /// </summary>
        public override Ray GetRay(Side side = Side.Right, RaycastPass pass = RaycastPass.Default)
        {
            float offset;
            return GetRay(out offset, side, pass);
        }

        /// <summary>
        /// Starts from the base ray. In 2D mode, the Default and SkipGrabbable passes use the
        /// camera ray through the cursor, and other passes keep the base ray. In 3D mode the ray is
        /// aimed from the hand at the point the mouse ray reaches at the device distance, and then
        /// its origin is moved so that this point lies exactly one device distance ahead.
        /// </summary>
        public Ray GetRay(out float offset, Side side = Side.Right, RaycastPass pass = RaycastPass.Default)
        {
            offset = 0;
            var ray = base.GetRay(side, pass);

            var inputDevice = GetDevice(side);
            switch (feedback)
            {
                case Feedback.Mode2D:

                    if (pass == RaycastPass.Default || pass == RaycastPass.SkipGrabbable)
                    {
                        ray = mainCamera.ScreenPointToRay(mousePosition);
                    }
                    else if (pass == RaycastPass.OnlyGuizmo)
                    {
                        //skip
                    }
                    break;

                case Feedback.Mode3D:

                    Ray mouseRay = mainCamera.ScreenPointToRay(mousePosition);
                    Vector3 mouseTarget = mouseRay.origin + mouseRay.direction * (inputDevice.distance);

                    ray.origin = GetHand(side).transform.position;
                    ray.direction = (mouseTarget - ray.origin).normalized;

                    Vector3 intersection = ray.origin + ray.direction * (inputDevice.distance);
                    // Shifts the origin to one device distance before mouseTarget. If the target
                    // is 1.2 from the hand and the distance is 5, the origin moves 3.8 back, and
                    // offset returns 3.8 so that UpdateWand can shorten the visible ray.
                    ray.origin -= intersection - mouseTarget;

                    offset = Vector3.Distance(intersection, mouseTarget);

                    break;
            }
            return ray;
        }


        public override void Fade(float duration, Color color)
        {
            // Applies the colour before Execute so the fade starts with it.
            Fade fade = mainCamera.gameObject.GetComponentOrAdd<Fade>();
            fade.fadeColor = color;
            fade.Execute(duration);
        }

        protected override string defaultFilename
        {
            get
            {
                return "user_classic_settings";
            }
        }

        /// <summary>
        /// WriteSettings rejects nodes newer than this and stamps both nodes with it; ReadSettings
        /// restores input activation only from version 2 on.
        /// </summary>
        const int JSON_VERSION = 2;

        /// @{ ---------------------------------------------------------------------------------------------------
        /// @name Session Settings To Generic JSONNode

        public override void WriteSettings(Utils.JSON.JSONNode settingsNode, Utils.JSON.JSONNode appNode)
        {
            try
            {
                // The version checks come before any input or view value is written. A newer node
                // raises VersionException, which is only logged.
                if (settingsNode["version"].AsInt > JSON_VERSION)
                    throw new Utils.JSON.JSON.VersionException(JSON_VERSION, settingsNode["version"].AsInt);
                settingsNode["version"].AsInt = JSON_VERSION;

                if (appNode["version"].AsInt > JSON_VERSION)
                    throw new Utils.JSON.JSON.VersionException(JSON_VERSION, appNode["version"].AsInt);
                appNode["version"].AsInt = JSON_VERSION;


                appNode["input"]["right"]["active"].AsBool = input.right.active;
                appNode["input"]["left"]["active"].AsBool = input.left.active;


                appNode["collaborativeView"].AsBool = collaborativeView;
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }
        /// <summary>
        /// Decisions use only the app node's version. Versions 1 and 2 restore collaborativeView,
        /// and version 2 and above also restore each side's active flag, so an app node with
        /// version 0 leaves everything unchanged.
        /// </summary>
        public override void ReadSettings(Utils.JSON.JSONNode settingsNode, Utils.JSON.JSONNode appNode)
        {
            try
            {
                int version = settingsNode["version"].GetInt(0);

                version = appNode["version"].GetInt(0);
                if (version >= 1 && version <= 2)
                {
                    collaborativeView = appNode["collaborativeView"].AsBool;
                }
                if (version >= 2)
                {
                    input.right.active = appNode["input"]["right"]["active"].AsBool;
                    input.left.active = appNode["input"]["left"]["active"].AsBool;
                }
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }


        public override Vector3 footPosition
        {
            get
            {
                // Takes the camera's horizontal position at the root's height, so crouching or
                // head height never moves the feet vertically.
                return new Vector3(camera.transform.position.x, transform.position.y, camera.transform.position.z);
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
            get { return mainCamera.farClipPlane; }
            set { mainCamera.farClipPlane = value; }
        }

        /// <summary>
        /// Set user inputs and camera status in classroom mode.
        /// </summary>
        public override bool collaborativeView
        {
            // Derived from the camera state, so it is true whenever the main camera is disabled.
            // Setting it switches camera and navigation and locks both the user and the input,
            // which makes ReplayPreUpdate skip all input handling.
            get { return !mainCamera.enabled; }
            set
            {
                mainCamera.enabled = !value;
                activeNavigation.enabled = !value;

                locked = value;


                input.locked = value;

            }
        }

        /// <summary>
        /// Condition of replay.
        /// </summary>
        public override void ReplayPreUpdate()
        {
            base.ReplayPreUpdate();

            


            // Nothing below runs while input is locked, e.g. in collaborative view, so wands and
            // hands stay where they were.
            if (!input.locked)
            {
                if (input.mapping == Mapping.Win_Xbox_One_Controller || input.mapping == Mapping.Win_Xbox_360_Controller || input.mapping == Mapping.Win_Xbox_One_Bluetooth)
                {
                    // The toggle button is read from the left device, or from the right one when
                    // the left is inactive, while the stick offset always comes from the left
                    // device.
                    var inputDevice = input.left;
                    if (!input.left.active)
                        inputDevice = input.right;

                    if (lockView)
                    {
                        // Adds 10 pixels per stick unit on each update, with the vertical axis
                        // negated.
                        _controllerMouseOffset += new Vector2(input.left.axisHorizontal, -input.left.axisVertical) * 10;
                    }

                    if (inputDevice.buttonDown.Contains(ButtonID.FormURL))
                    {
                        _controllerMouseOffset = Vector2.zero;
                        // Toggling the lock recentres the virtual cursor, because the offset was
                        // just cleared.
                        lockView = !lockView;
                    }
                }

                if (_allowHandTranslate)
                {
                    UpdateHand(Side.Right);
                    UpdateHand(Side.Left);
                }
                UpdateWand(right);
                UpdateWand(left);

            }
        }

        public override Utils.JSON.JSONNode SaveToJSON()
        {
            // Adds the input mapping, whether navigation is flying, and both navigation speeds to
            // the base node, under the keys LoadFromJSON reads back.
            Utils.JSON.JSONNode node = base.SaveToJSON();

            //Write your properties
            node["inputMapping"].AsInt = (int)input.mapping;
            node["flying"].AsBool = activeNavigation.navigationType == Navigation.Type.Flying;
            node["translationSpeed"].AsFloat = activeNavigation.translateSpeed;
            node["rotateSpeed"].AsFloat = activeNavigation.rotateSpeed;

            return node;
        }

        public override void LoadFromJSON(Utils.JSON.JSONNode node)
        {
            base.LoadFromJSON(node);

            //Read your properties
            input.mapping = (Mapping)node["inputMapping"].AsInt;
            // Expects the active navigation to be a ClassicNavigation and writes the speeds
            // straight to its underscore fields.
            ClassicNavigation curNav = activeNavigation as ClassicNavigation;
            curNav.navigationType = node["flying"].AsBool ? Navigation.Type.Flying : Navigation.Type.Walking;
            curNav._translateSpeed = node["translationSpeed"].AsFloat;
            curNav._rotateSpeed = node["rotateSpeed"].AsFloat;
        }
    }

}
