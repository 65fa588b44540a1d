/*
 * Drives first-person desktop and gamepad navigation each frame. DoUpdate steers yaw and camera
 * pitch from smoothed mouse deltas and from the left stick. Unless navigation is locked, it then
 * sets crouch from a key, moves the user according to navigationType, plays footsteps and runs
 * both teleporters. The translateSpeed getter also sets isRunning as a side effect, and
 * FootStepsUpdate reads that flag later in the same frame, so speed must be read before footsteps
 * are evaluated. WriteSettings and ReadSettings keep speeds, navigation type and input mapping in
 * a versioned "classicNavigation" JSON node.
 */
using System;
using UnityEngine;
using ZALRAZO.Utils.JSON;

namespace ZALRAZO.Unity.XR
{
    [AddComponentMenu("ZALRAZO/Navigation/Classic")]
    public class ClassicNavigation : NavigationBase
    {
        #region SETTINGS

        [Header("Classic Navigation Settings")]
        public float _translateSpeed = 2f;
        public float _rotateSpeed = 30f;
        public float smooth = 10f;
        public float smoothEpsilon = 0.01f;
        #endregion

        private MouseSmooth mouseRotate = new MouseSmooth(MouseType.Relative);

        #region INFOS
        public bool isRunning;
        #endregion
        private float _lastXBOXVertical;
        private float _lastXBOXHorizontal;
        private float _footStepTimer;
        const float ANGLE_MAX = 80f;
        const float ANGLE_FALLBACK = 75f;
		
        /// <summary>
        /// isRunning is cleared on every read and set again only when Shift is held and the base
        /// speed is positive. Crouching then halves the result. Example: base 2 with Shift gives 4,
        /// and with Shift plus crouch gives 2.
        /// </summary>
        public override float translateSpeed
        {
            get
            {
                float speed = _translateSpeed;
                isRunning = false;
                if ((Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)))
                {
                    if (speed>0)
                    {
                        speed *= 2;
                        isRunning = true;
                    }                   
                }

                if ((user as ClassicUser).crouched) speed *= 0.5f;

                return speed;
            }
        }

        public override float rotateSpeed
        {
            get
            {
                return _rotateSpeed;
            }
        }

        public override bool locked
        {
            get
            {
                return base.locked;
            }
            set
            {
                base.locked = value;
            }
        }

        #region OVERRIDE
        /// <summary>
        /// Nothing runs, including base.DoUpdate, when there is no user or the user is in
        /// collaborative view.
        /// </summary>
        public override void DoUpdate()
        {
            if (user == null || user.collaborativeView) return;
            base.DoUpdate();
            _horizontal = user.input.right.axisHorizontal;
            _vertical = user.input.right.axisVertical;

            // Collaborative and Custom mappings turn full-mouse look on, unless the ClassicUser's
            // view is locked.
            bool useFullMouse = (user.input.mapping == Mapping.Collaborative || user.input.mapping == Mapping.Custom) && !(user as ClassicUser).lockView;
            if (useFullMouse) mouseRotate.useFullMouse = true;


            mouseRotate.Update(Time.smoothDeltaTime);

            // Because of operator precedence this reads as (drag or still smoothing, on a mapping
            // other than Collaborative, Keyboard or Custom) OR useFullMouse. Full-mouse mappings
            // therefore rotate every frame, without needing a button.
            if ((mouseRotate.buttonPressed || mouseRotate.smoothing) && (user.input.mapping != Mapping.Collaborative && user.input.mapping != Mapping.Keyboard && user.input.mapping != Mapping.Custom) || useFullMouse)
            {
                {

                    // MOUSE HORIZONTAL ROTATION
                    Vector3 deltaNav = Vector3.Lerp(mouseRotate.lastDelta, mouseRotate.delta, this.smooth * mouseRotate.deltaTime);
                    // Yaw turns the whole user around its up axis. deltaNav is the lerp from last
                    // frame's delta toward the current one, using smooth × deltaTime as the
                    // factor.
                    user.Rotate(transform.up, deltaNav.x * _rotateSpeed * mouseRotate.deltaTime * mouseRotate.multiplier);

                    // MOUSE VERTICAL ROTATION
                    float angle = Vector3.Angle(user.transform.forward, user.mainCamera.transform.forward);
                    // Pitch is limited by the angle between body forward and camera forward. Past
                    // 80° the mouse input is replaced by a push back toward the body forward.
                    // Example: at 85° with the camera looking above the body, deltaNav.y becomes
                    // -(85-75)/10 = -1, and the rotation below pitches the camera down.
                    if (angle > ANGLE_MAX)
                    {
                        int dir = user.transform.forward.y < user.mainCamera.transform.forward.y ? 1 : -1;
                
                        // Fallback when exceding maximum angle
                        deltaNav.y = (-dir) * (angle-ANGLE_FALLBACK) / 10;
                    }
                    user.mainCamera.transform.Rotate(-deltaNav.y * _rotateSpeed * mouseRotate.deltaTime * mouseRotate.multiplier, 0, 0, Space.Self);	
                    // Smoothing stops once the interpolated delta barely differs from the stored
                    // one. Without this, tiny residual deltas would keep the rotation branch alive
                    // through mouseRotate.smoothing.
                    if (Vector3.Distance(deltaNav, mouseRotate.lastDelta) < smoothEpsilon)
                    {
                        mouseRotate.StopSmoothing();
                    }

                    // Stores this frame's delta, which becomes lastDelta for the next frame's lerp
                    // and epsilon test.
                    mouseRotate.Store(deltaNav, mouseRotate.position);
                }
            }

            if(!(user as ClassicUser).lockView)
            {
                // The lerp factor is Time.deltaTime, so the result is mostly last frame's stick
                // value. Example: at deltaTime 0.02 it is 98% of the previous axis and 2% of the
                // current one. That gives roughly a one-frame lag.
                float deltaMove = Mathf.Lerp(_lastXBOXHorizontal,user.input.left.axisHorizontal,Time.deltaTime);
                _lastXBOXHorizontal = user.input.left.axisHorizontal;

                float deltaMoveY = Mathf.Lerp(_lastXBOXVertical,user.input.left.axisVertical,Time.deltaTime);
                _lastXBOXVertical = user.input.left.axisVertical;

                if (Mathf.Abs(deltaMove) > Mathf.Epsilon)
                {
                    // Stick yaw is scaled by rotateSpeed × 7 and turns the whole user.
                    user.Rotate(transform.up, (Time.deltaTime * deltaMove)* rotateSpeed * 7);
                }

                if (Mathf.Abs(deltaMoveY) > Mathf.Epsilon)
                {                
                    // Stick pitch turns only the camera, around its own position on the body's
                    // right axis. The 80° limit above is not applied to this path.
                    user.mainCamera.transform.RotateAround(user.mainCamera.transform.position,transform.right,Time.deltaTime * deltaMoveY * rotateSpeed * 7);
                }
            }


			if (!locked)
            {
                // Crouch is polled from the X key in the editor and LeftControl in builds, and
                // stays set only while the key is held.
                if (Application.isEditor) (user as ClassicUser).crouched = Input.GetKey(KeyCode.X);
                else (user as ClassicUser).crouched = Input.GetKey(KeyCode.LeftControl);

                // Both pads' vertical axes are summed. The sum is used only for up/down movement
                // in Free mode.
                float gamepadHeightAxis = user.input.right.padVertical + user.input.left.padVertical;

                // NO TRANSLATION IN COLLABORATIVE MODE
                if (user.input.mapping != Mapping.Collaborative)
                {
                    GameObject me = gameObject;
                    // Strafe along the body's right axis. This reads translateSpeed, which
                    // refreshes isRunning before FootStepsUpdate.
                    user.Translate(me.transform.right, horizontal * Time.deltaTime * translateSpeed, true);
                    switch (navigationType)
                    {
                        case Navigation.Type.Surface:
                            // Surface mode moves along the body's forward axis and drives
                            // footsteps.
                            user.Translate(me.transform.forward, vertical * Time.deltaTime * translateSpeed, true);
                            FootStepsUpdate();
                            break;
                        case Navigation.Type.Free:
                            // Free mode moves along the camera forward, so looking up climbs. The
                            // summed pad axis adds vertical movement along the body's up axis.
                            user.Translate(user.mainCamera.transform.forward, vertical * Time.deltaTime * translateSpeed, true);
                            user.Translate(me.transform.up, gamepadHeightAxis * Time.deltaTime * translateSpeed, true);
                            break;
                    }
                }


                // Each side's teleporter is updated only while that teleporter itself is unlocked.
                if (!rightTeleporter.locked) UpdateTeleportation(Side.Right, rightTeleporter);
                if (!leftTeleporter.locked) UpdateTeleportation(Side.Left, leftTeleporter);
            }
            else
            {
                (user as ClassicUser).crouched = false;
            }
        }
        #endregion

        /// <summary>
        /// Leaving the ground or stopping zeroes the timer, so the next step plays on the first
        /// moving frame. Intervals are 0.5 s normally, 0.75 s crouched and 0.3 s running. Running
        /// overrides crouch because it is checked last. The timer is reset even when no sound
        /// manager or library exists.
        /// </summary>
        private void FootStepsUpdate()
        {
            if (!user.isGrounded) { _footStepTimer = 0; return; }
            if (user.velocity == 0) { _footStepTimer = 0; return; }
            _footStepTimer -= Time.deltaTime;
            if (_footStepTimer <= 0)
            {
                if (AudioManager.instance && FloorTypeSoundsLibrary.instance)
                    FloorTypeSoundsLibrary.instance.PlayFootStepSound(user.activeFloor.floorType, this.transform.position, 1f, 1f, 1f, 7f);

                float timer = 1f;
                if ((user as ClassicUser).crouched) timer = 1.5f;
                if (isRunning) timer = 0.6f;

                _footStepTimer = 0.5f * timer;
            }
        }

        /// <summary>
        /// Pressing the trigger arms the teleporter if the device's current targets allow it.
        /// Releasing the trigger teleports when the ray hit an allowed spot. Otherwise the release
        /// disarms the teleporter. A notification goes out before the move starts.
        /// </summary>
        private void UpdateTeleportation(Side side, ITeleporter teleporter)
        {
            IControllerInput controllerInput = user.input.Get(side);
            IUserDevice device = user.GetDevice(side);

            if (!teleporter.active && controllerInput.buttonPressed.Contains(ButtonID.Trigger))
            {
                teleporter.active = DoesTeleporterCanBeActive(device.activeTargets);
            }

            if ((controllerInput.buttonUp.Contains(ButtonID.Trigger)) && teleporter.active)
            {
                if (teleporter.hit && teleporter.allowed)
                {
                    NotifyManager.SendMessage(this, "user_teleport_call", teleporter.targetPosition, side);
                    user.TeleportTo(teleporter.targetPosition, teleportDuration, GetOnTeleported(teleporter));
                }
                else
                {
                    teleporter.active = false;
                }
            }
        }

        #region INITIALISATION

        #endregion

        #region IO
        private const int JSON_VERSION = 5;
        private string jsonNodeName
        {
            get
            {
                return "classicNavigation";
            }
        }

        public override void WriteSettings(JSONNode settingsNode, JSONNode appNode)
        {
            try
            {
                var gpNode = appNode[jsonNodeName].AsObject;

                // A node already written by a newer version raises an exception before any field
                // is touched, so its content is left intact. The exception is logged by the catch
                // below.
                if (gpNode["version"].AsInt > JSON_VERSION) throw new JSON.VersionException(JSON_VERSION, gpNode["version"].AsInt);
                gpNode["version"].AsInt = JSON_VERSION;

                gpNode["translateSpeed"].AsFloat = _translateSpeed;
                gpNode["rotateSpeed"].AsFloat = _rotateSpeed;
                // The navigation type is stored by name, and the mapping is stored as its integer
                // value.
                gpNode["navigationType"] = navigationType.ToString();
                gpNode["mappingType"].AsInt = (int)user.input.mapping;
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        public override void ReadSettings(JSONNode settingsNode, JSONNode appNode)
        {
            try
            {
                var gpNode = appNode[jsonNodeName].AsObject;
                var version = gpNode["version"].GetInt(0);

                // A missing version (read as 0) or a newer one leaves every current setting
                // unchanged. Version 1 passes this check but reads no fields.
                if (version == 0 || version > JSON_VERSION) return;

                if (version >= 2)
                {
                    _translateSpeed = gpNode["translateSpeed"].AsFloat;

                    // Version 5 stores the rotation speed under "rotateSpeed". Versions 2 to 4 use
                    // the "sensitivity" key.
                    if (version > 4)
                        _rotateSpeed = gpNode["rotateSpeed"].AsFloat;
                    else
                        _rotateSpeed = gpNode["sensitivity"].AsFloat;
                }

                if (version >= 3)
                {
                    // A bad navigation type name is logged on its own, so the mapping is still
                    // read.
                    try
                    {
                        navigationType = (Navigation.Type)Enum.Parse(typeof(Navigation.Type), gpNode["navigationType"]);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }

                if (version >= 4)
                {
                    Mapping mapping;
                    // Cursor handling runs only when the stored mapping differs from the current
                    // one.
                    if (Enum.TryParse<Mapping>(gpNode["mappingType"].AsInt.ToString(), out mapping) && user.input.mapping != mapping)
                    {
                        user.input.mapping = mapping;


                        var cUser = NotifyManager.instance.collaborativeUser as CollaborativeUser;

                        switch (mapping)
                        {
                            case Mapping.Joystick:
                            case Mapping.GearVR:
                            case Mapping.CardBoard:
                                break;
                            // Cursor state changes only when no collaborative user is active.
                            // Mouse and Keyboard free and show the cursor, while Custom and
                            // Collaborative lock and hide it. Joystick, GearVR and CardBoard leave
                            // the cursor unchanged.
                            case Mapping.Mouse:
                                if (cUser == null || !cUser.active) 
                                {
                                    Cursor.lockState = CursorLockMode.None;
                                    Cursor.visible = true;
                                }
                                break;
                            case Mapping.Keyboard:
                                if (cUser == null || !cUser.active)
                                {
                                    Cursor.lockState = CursorLockMode.None;
                                    Cursor.visible = true;
                                }
                                break;
                            case Mapping.Custom:
                            case Mapping.Collaborative:
                                if (cUser == null || !cUser.active)
                                {
                                    Cursor.lockState = CursorLockMode.Locked;
                                    Cursor.visible = false;
                                }
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }
        #endregion
    }
}
