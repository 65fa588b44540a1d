/*
 * Drives first-person movement for a user. Each frame, DoUpdate turns right-controller pad input
 * into yaw on the user transform and pitch on the camera, eases the camera height for crouching,
 * then moves the user along the floor and plays footsteps. The translateSpeed getter also tracks
 * sprint state and widens or restores the camera field of view, so horizontal and vertical must be
 * assigned before it is read. Sprint, crouch and FOV transitions share the OutExpo ease-out curve,
 * timed against Time.time. AsyncInit must run first to record the standing head height and hook
 * settings and teleport events.
 */
using System;
using System.Collections;
using ZALRAZO.Core.Unity;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    public class ClassicNavigation : NavigationBase
    {
        public float horizontal { get; private set; }
        public float vertical { get; private set; }
        public override Navigation.Type navigationType => Navigation.Type.Classic;
        /// <summary>
        /// Pitch limit in degrees; keeping it under 90 holds the camera short of looking straight
        /// up or down.
        /// </summary>
        private const float __ANGLE_MAX = 89f; //Must be comprised between 0 and 90
        public const float DEFAULT_FOV = 60f;
        /// <summary>
        /// Extra degrees added to DEFAULT_FOV at full sprint, so the sprinting view widens to just
        /// under 68.
        /// </summary>
        public const float MAX_SPRINT_FOV = 8.0f;
        public const float SPRINT_FOV_DURATION = 0.5f;
        /// <summary>
        /// Fraction of the standing head height removed at full crouch; with a head at 1.7 the
        /// camera drops by 0.68 to 1.02.
        /// </summary>
        private const float __CROUCH_FACTOR = 0.4f;
        private const float __CROUCH_DURATION = 0.5f;

        private bool _isRunning = false;
        private float _sprintStart = 0;
        private bool _isCrouching = false;
        private float _crouchStart = 0;
        /// <summary>
        /// Camera local height captured in AsyncInit before any crouch; crouch offsets scale from
        /// it and standing up restores it.
        /// </summary>
        private float _headInitialLocalValue = 0f;
        /// <summary>
        /// Accumulated pitch (x) and yaw (y) in degrees, kept here so yaw can build up freely while
        /// pitch is clamped, instead of being read back from the transforms.
        /// </summary>
        private Vector2 _rotation;
        [SerializeField]
        [Header("Classic Navigation Settings")]
        private float _translateSpeed = 2f;
        [SerializeField]
        private float _rotateSpeed = 8f;
        /// <summary>
        /// -1 marks that no FOV ease-back is in progress; ResetFOV replaces it with the FOV excess
        /// to ease from, and active sprinting sets it back to -1.
        /// </summary>
        private float _sprintResetInitialValue = -1f;
        /// <summary>
        /// -1 marks that no stand-up ease is in progress; the release branch of UpdateCrouchedState
        /// replaces it with the height to rise from, and pressing crouch sets it back to -1.
        /// </summary>
        private float _crouchHeadResetInitialValue = -1f;
        public float smooth = 10f;
        public float smoothEpsilon = 0.01f;
        /// <summary>
        /// The getter returns the configured speed with its sign dropped. It is doubled while
        /// sprinting with movement input and halved while crouched. As a side effect it updates
        /// _isRunning, the sprint clock and the camera FOV. Example: base 2 with sprint held while
        /// crouched gives 2 * 2 * 0.5 = 2.
        /// </summary>
        public float translateSpeed
        {
            get
            {
                float returnValue = Mathf.Abs(_translateSpeed);
                if (!user.IsDestroyed())
                {
                    if (returnValue > 0)
                    {
                        // On the frame sprint is pressed while moving, start the sprint clock; the
                        // FOV widening happens on the following held frames.
                        if (user.input.right.IsButtonDown(ButtonID.Sprint) || user.input.left.IsButtonDown(ButtonID.Sprint))
                        {
                            if (Mathf.Abs(horizontal) > 0 || Mathf.Abs(vertical) > 0)
                            {
                                _isRunning = true;
                                _sprintStart = Time.time;
                                returnValue *= 2;
                            }
                        }
                        else if (user.input.right.IsButtonPressed(ButtonID.Sprint) || user.input.left.IsButtonPressed(ButtonID.Sprint))
                        {
                            if (Mathf.Abs(horizontal) > 0 || Mathf.Abs(vertical) > 0)
                            {
                                if (!_isRunning)
                                {
                                    _isRunning = true;
                                    _sprintStart = Time.time;
                                    returnValue *= 2;
                                }
                                else
                                {
                                    returnValue *= 2;
                                    // Eases the FOV toward DEFAULT_FOV + MAX_SPRINT_FOV over
                                    // SPRINT_FOV_DURATION. Example: 0.25 s in, t = 0.5, OutExpo
                                    // gives 0.96875 and the FOV is 67.75. Clearing the sentinel
                                    // makes a later release ease back from wherever this leaves
                                    // the FOV.
                                    user.mainCamera.fieldOfView = OutExpo(Mathf.Clamp((Time.time - _sprintStart) / SPRINT_FOV_DURATION, 0, 1)) * MAX_SPRINT_FOV + DEFAULT_FOV;
                                    _sprintResetInitialValue = -1f;
                                }
                            }
                            else
                            {
                                // Holding sprint while standing still counts as not running and
                                // lets the FOV ease back.
                                _isRunning = false;
                                ResetFOV();
                            }
                        }
                        else
                        {
                            _isRunning = false;
                            ResetFOV();
                        }
                    }
                    else
                    {
                        _isRunning = false;
                        ResetFOV();
                    }

                    // _isCrouching was refreshed by UpdateCrouchedState earlier in the same
                    // DoUpdate.
                    if (_isCrouching)
                    {
                        returnValue *= 0.5f;
                    }
                }
                return returnValue;
            }
            set
            {
                _translateSpeed = value;
            }
        }

        /// <summary>
        /// Eases the FOV back to DEFAULT_FOV across repeated per-frame calls. The first call after
        /// sprinting captures the current excess and restarts the clock; later calls scale that
        /// excess by 1 - OutExpo(t). Example: leaving sprint at 68 stores 8; 0.25 s later the FOV
        /// is 0.03125 * 8 + 60 = 60.25, and after 0.5 s it is exactly 60.
        /// </summary>
        private void ResetFOV()
        {
            if (_sprintResetInitialValue == -1f)
            {
                _sprintResetInitialValue = user.mainCamera.fieldOfView - DEFAULT_FOV;
                _sprintStart = Time.time;
            }
            float time = (Time.time - _sprintStart) / SPRINT_FOV_DURATION;
            if (time <= 1f)
            {
                user.mainCamera.fieldOfView = (1 - OutExpo(time)) * _sprintResetInitialValue + DEFAULT_FOV;
            }
            else
            {
                user.mainCamera.fieldOfView = DEFAULT_FOV;
            }
        }

        /// <summary>
        /// Exponential ease-in, 2^(10(t-1)): about 0.001 at t = 0 and 1 at t = 1.
        /// </summary>
        public static float InExpo(float t)
        {
            return (float)Math.Pow(2, 10 * (t - 1));
        }

        /// <summary>
        /// Exponential ease-out, equal to 1 - 2^(-10t). It is 0 at t = 0, 0.96875 at t = 0.5 and
        /// just under 1 at t = 1, so most of a transition happens early.
        /// </summary>
        public static float OutExpo(float t)
        {
            return 1 - InExpo(1 - t);
        }
        public float rotateSpeed
        {
            get
            {
                return _rotateSpeed;
            }
            set
            {
                _rotateSpeed = value;
            }
        }
        public override bool locked { get => base.locked; 
            set
            {
                base.locked = value;
            }
        }
        public override IEnumerator AsyncInit()
        {
            yield return base.AsyncInit();
            // Stores the standing camera height before any crouch so crouching can scale from it
            // and return to it.
            _headInitialLocalValue = user.mainCamera.transform.localPosition.y;
            GlobalClassicUserSettings.OnSettingsChanged += OnClassicUserSettingsChanged;
            // Applies the current global settings right away, so the speeds match them without
            // waiting for a change event.
            OnClassicUserSettingsChanged(null, null);
            user.OnUserTeleport += OnUserTeleport;
        }

        /// <summary>
        /// Copies the user's yaw into _rotation once a teleport completes. The next pad rotation
        /// then continues from the new heading instead of writing the old stored yaw back onto the
        /// transform.
        /// </summary>
        private void OnUserTeleport(Teleport.State state)
        {
            if (state == Teleport.State.Done)
            {
                _rotation = new Vector2(_rotation.x, user.transform.localEulerAngles.y);
            }
        }

        protected override void InitTeleporters()
        {
        }

        private void OnClassicUserSettingsChanged(string key, object value)
        {
            rotateSpeed = GlobalClassicUserSettings.rotateSpeed;
            translateSpeed = GlobalClassicUserSettings.translateSpeed;
        }
        /// <summary>
        /// Runs each frame, skipped while the user is destroyed or the main menu is shown. Order
        /// matters: rotation, then crouch, then movement, because the translateSpeed read depends
        /// on the crouch state and on the axis values set just before it.
        /// </summary>
        public override void DoUpdate()
        {
            if (!user.IsDestroyed() && !user.mainMenuView)
            {
                base.DoUpdate();
                Vector2 delta = new Vector2(user.input.right.padHorizontal, user.input.right.padVertical);
                // Dead zone: pad input with a magnitude below 0.1 does not rotate.
                if (delta.sqrMagnitude >= 0.01f)
                {
                    // time.dt is already included here in device AxisSensitivity
                    float adjustedSpeed = rotateSpeed * 0.015f;
                    // The default rotateSpeed of 8 gives 0.12 degrees per unit of pad delta. Yaw
                    // accumulates without bound, while pitch stays within ±89.
                    _rotation.y += delta.x * adjustedSpeed;
                    _rotation.x = Mathf.Clamp(_rotation.x - delta.y * adjustedSpeed, -__ANGLE_MAX, __ANGLE_MAX);

                    // Yaw turns the whole user so movement follows the heading; pitch goes only on
                    // the camera so walking stays level.
                    user.transform.localEulerAngles = new Vector3(0, _rotation.y, 0);
                    user.mainCamera.transform.localEulerAngles = new Vector3(_rotation.x, 0, 0);
                }
                UpdateCrouchedState();
                if (!locked)
                {

                    horizontal = user.input.right.axisHorizontal;
                    vertical = user.input.right.axisVertical;
                    // Reading translateSpeed here also updates the sprint and FOV state for this
                    // frame.
                    float finalSpeed = translateSpeed * Time.deltaTime;

                    Vector3 trans;
                    Vector3 moveForward, moveRight;
                    switch (navigationType)
                    {
                        case Navigation.Type.Free:

                            trans = user.transform.right * (horizontal * finalSpeed) + user.mainCamera.transform.forward * (vertical * finalSpeed);

                            user.Translate(trans);
                            break;
                        default:
                            moveForward = user.transform.forward;
                            moveRight = user.transform.right;
                            if (!user.activeFloorData.activeFloor.IsDestroyed())
                            {
                                // Projects movement onto the floor. Crossing the user's right with
                                // the floor normal gives a forward tangent to the surface, and
                                // crossing the normal with that gives right. On flat ground with
                                // the normal pointing up, this yields the user's own forward and
                                // right.
                                moveForward = Vector3.Cross(user.transform.right, user.activeFloorData.currentHit.normal).normalized;
                                moveRight = Vector3.Cross(user.activeFloorData.currentHit.normal, moveForward).normalized;
                            }
                            // Footsteps advance only while there is axis input.
                            if (!Mathf.Approximately(horizontal, 0) || !Mathf.Approximately(vertical, 0))
                            {
                                trans = moveRight * (horizontal * finalSpeed) + moveForward * (vertical * finalSpeed);
                                user.Translate(trans);
                                FootStepsUpdate();
                            }
                            break;
                    }
                }
            }
        }

        public void ResetRotation()
        {
            _rotation = Vector2.zero;
        }

        /// <summary>
        /// Handles three cases. Pressing crouch starts the clock and cancels any stand-up. Holding
        /// it eases the camera down from the standing height. Otherwise, or with forceStand, the
        /// camera eases back up from wherever it is.
        /// </summary>
        private void UpdateCrouchedState(bool forceStand = false)
        {
            if ((user.input.right.IsButtonDown(ButtonID.Ducking) || user.input.left.IsButtonDown(ButtonID.Ducking)) && !forceStand)
            {
                _isCrouching = true;
                _crouchHeadResetInitialValue = -1f;
                _crouchStart = Time.time;
            }
            else if ((user.input.right.IsButtonPressed(ButtonID.Ducking) || user.input.left.IsButtonPressed(ButtonID.Ducking)) && !forceStand)
            {
                _isCrouching = true;
                // Example: with a head at 1.7 and crouch held for 0.25 s, the drop is 0.96875 *
                // 0.68 = 0.659.
                float crouchFactor = OutExpo(Mathf.Clamp((Time.time - _crouchStart) / __CROUCH_DURATION, 0, 1)) * __CROUCH_FACTOR * _headInitialLocalValue;
                user.mainCamera.transform.localPosition = new Vector3(user.mainCamera.transform.localPosition.x, _headInitialLocalValue - crouchFactor, user.mainCamera.transform.localPosition.z);
            }
            else
            {
                // On the first frame after release, record the current height and restart the
                // clock, so standing eases up from a partial crouch rather than from full depth.
                if (_crouchHeadResetInitialValue == -1f)
                {
                    _crouchHeadResetInitialValue = user.mainCamera.transform.localPosition.y;
                    _crouchStart = Time.time;
                }
                float time = (Time.time - _crouchStart) / __CROUCH_DURATION;
                if (time <= 1f)
                {
                    // Interpolates from the captured height up to the standing height; past the
                    // duration the standing height is set exactly.
                    float factor = OutExpo(time) * (_headInitialLocalValue - _crouchHeadResetInitialValue);
                    user.mainCamera.transform.localPosition = new Vector3(
                        user.mainCamera.transform.localPosition.x,
                        _crouchHeadResetInitialValue + factor,
                        user.mainCamera.transform.localPosition.z);
                }
                else
                {
                    user.mainCamera.transform.localPosition = new Vector3(user.mainCamera.transform.localPosition.x, _headInitialLocalValue, user.mainCamera.transform.localPosition.z);
                }
                _isCrouching = false;
            }
        }

        private float _footStepTimer = 0;
        /// <summary>
        /// Counts down between steps while grounded and moving. When the timer reaches zero it
        /// plays a floor-specific sound and rearms for 0.5 s walking, 0.75 s crouched or 0.3 s
        /// running. Resetting to zero when airborne or stopped makes the first step after resuming
        /// sound at once.
        /// </summary>
        private void FootStepsUpdate()
        {
            if (!user.isGrounded)
            {
                _footStepTimer = 0;
                return;
            }

            if (user.velocity == 0)
            {
                _footStepTimer = 0;
                return;
            }

            _footStepTimer -= Time.deltaTime;
            if (_footStepTimer <= 0)
            {

                if (AudioManager.instance && FloorTypeSoundsLibrary.instance && user.activeFloorData != null && !user.activeFloorData.activeFloor.IsDestroyed())
                {
                    FloorTypeSoundsLibrary.instance.PlayFootStepSound(user.activeFloorData.activeFloor.floorType, base.transform.position, 1f, 1f, 1f, 7.0f);
                }

                float coefFactor = 1.0f;
                if (_isCrouching)
                {
                    coefFactor = 1.5f;
                }

                // Running is checked after crouching, so it takes precedence over crouching.
                if (_isRunning)
                {
                    coefFactor = 0.6f;
                }

                _footStepTimer = 0.5f * coefFactor;
            }
        }
    }
}
