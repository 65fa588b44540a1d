/*
 * Moves an observer camera in the view mode set by viewType. The modes are free flight from
 * right-controller input, following the active user's head through position and rotation filters,
 * or orbiting that head in third person at a collision-limited distance. DoUpdate refreshes the
 * axis input and delegates to UpdateNavigation, which looks up NotifyManager's active user each
 * frame. Sprint and FOV easing reuse ClassicNavigation's constants and OutExpo curve. MouseSmooth
 * separately samples a pointer from the mouse or a controller pad and blends its deltas between
 * Begin and End calls.
 */
using System.Collections;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Utils;
using ZALRAZO.Unity.Filters;
using ZALRAZO.Unity.XR.UI;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    [ZALRAZOCustomEditor]
    public class CollaborativeNavigation : NavigationBase
    {
        public float horizontal { get; private set; }
        public float vertical { get; private set; }
        public override Navigation.Type navigationType => Navigation.Type.Classic;
        /// <summary>
        /// Starts in third person; changing it through viewType also resets rotation, FOV and both
        /// filters.
        /// </summary>
        private CollaborativeUser.ViewType _viewType = CollaborativeUser.ViewType.ThirdPersonView;
        [SerializeField]
        private float _translateSpeed = 2f;
        [SerializeField]
        private float _rotateSpeed = 40f;
        private float _sprintResetInitialValue = -1f;
        [SerializeField]
        private PositionFilter _positionFilter = new PositionFilter();
        [SerializeField]
        private RotationFilter _rotationFilter = new RotationFilter();
        private float _sprintStart = 0;
        /// <summary>
        /// Pose from the last third-person frame whose pitch stayed short of vertical; it is
        /// restored when an orbit step goes too steep.
        /// </summary>
        private Quaternion _lastCorrectRotation;
        private Vector3 _lastCorrectPosition;
        /// <summary>
        /// Accumulated pitch (x) and yaw (y) in degrees for free movement; cleared whenever the
        /// view type changes.
        /// </summary>
        private Vector3 _rotation;

        private const float __ANGLE_MAX = 89f; //Must be comprised between 0 and 90
        public const float THIRD_PERSON_DISTANCE_CHECK = 3.5f;
        public override bool locked
        {
            get => _locked;
            set => _locked = value;
        }

        /// <summary>
        /// Switching modes clears the free-movement rotation, starts easing the FOV back toward the
        /// default and resets both filters, so the new mode does not carry over their earlier
        /// state.
        /// </summary>
        public CollaborativeUser.ViewType viewType
        {
            get
            {
                return _viewType;
            }
            set
            {
                _viewType = value;
                _rotation = Vector3.zero;
                if (!user.IsDestroyed()) //We must make sure the fov is 60 after switching from another viewtype
                {
                    ResetFOV();
                }

                positionFilter?.Reset();
                rotationFilter?.Reset();
            }
        }

        /// <summary>
        /// Same sprint logic as ClassicNavigation, but it reads only the right controller and keeps
        /// no running flag. While sprint is held the speed is doubled even with no movement input,
        /// though the FOV widens only when moving; otherwise the FOV eases back through ResetFOV.
        /// Example: base 2 held gives 4.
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
                        if (user.input.right.IsButtonDown(ButtonID.Sprint))
                        {
                            if (Mathf.Abs(horizontal) > 0 || Mathf.Abs(vertical) > 0)
                            {
                                _sprintStart = Time.time;
                                returnValue *= 2;
                            }
                        }
                        else if (user.input.right.IsButtonPressed(ButtonID.Sprint))
                        {
                            // Fraction of the sprint FOV transition elapsed, clamped to 0..1; 0.25
                            // s after the press gives 0.5 and an FOV of 67.75.
                            float sprintProgress = Mathf.Clamp((Time.time - _sprintStart) / ClassicNavigation.SPRINT_FOV_DURATION, 0, 1);
                            if (Mathf.Abs(horizontal) > 0 || Mathf.Abs(vertical) > 0)
                            {
                                user.mainCamera.fieldOfView = ClassicNavigation.OutExpo(sprintProgress) * ClassicNavigation.MAX_SPRINT_FOV + ClassicNavigation.DEFAULT_FOV;
                                _sprintResetInitialValue = -1f;
                            }
                            else
                            {
                                ResetFOV();
                            }
                            returnValue *= 2;
                        }
                        else
                        {
                            ResetFOV();
                        }
                    }
                    else
                    {
                        ResetFOV();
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
        /// Same ease-back as ClassicNavigation.ResetFOV. -1 marks that no ease is in progress, the
        /// first call captures the FOV excess and restarts the clock, and later calls shrink it
        /// along 1 - OutExpo until it reaches DEFAULT_FOV.
        /// </summary>
        private void ResetFOV()
        {
            if (_sprintResetInitialValue == -1f)
            {
                _sprintResetInitialValue = user.mainCamera.fieldOfView - ClassicNavigation.DEFAULT_FOV;
                _sprintStart = Time.time;
            }
            float time = (Time.time - _sprintStart) / ClassicNavigation.SPRINT_FOV_DURATION;
            if (time <= 1f)
            {
                user.mainCamera.fieldOfView = (1 - ClassicNavigation.OutExpo(time)) * _sprintResetInitialValue + ClassicNavigation.DEFAULT_FOV;
            }
            else
            {
                user.mainCamera.fieldOfView = ClassicNavigation.DEFAULT_FOV;
            }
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

        public PositionFilter positionFilter => _positionFilter;

        public RotationFilter rotationFilter => _rotationFilter;

        public override IEnumerator AsyncInit()
        {
            yield return base.AsyncInit();
            GlobalCollaborativeUserSettings.OnSettingsChanged += OnCollaborativeUserSettingsChanged;
            // Applies the current settings at once instead of waiting for a change event.
            OnCollaborativeUserSettingsChanged(null, null);
        }

        protected override void InitTeleporters()
        {
        }

        private void OnCollaborativeUserSettingsChanged(string key, object value)
        {
            rotateSpeed = GlobalCollaborativeUserSettings.rotateSpeed;
            translateSpeed = GlobalCollaborativeUserSettings.translateSpeed;
        }

        /// <summary>
        /// Does nothing until AsyncInit has finished, while locked, or once the user is destroyed.
        /// The axis values must be set before UpdateNavigation, because it reads translateSpeed and
        /// the orbit uses them directly.
        /// </summary>
        public override void DoUpdate()
        {
            if (!asyncInitDone || locked || user.IsDestroyed())
                return;

            base.DoUpdate();

            horizontal = user.input.right.axisHorizontal;
            vertical = user.input.right.axisVertical;

            UpdateNavigation();
        }

        private void UpdateNavigation()
        {
            // The user being observed; UserView and ThirdPersonView do nothing while it is
            // destroyed.
            IUser forUser = NotifyManager.instance.activeUser;

            switch (viewType)
            {
                case CollaborativeUser.ViewType.FreeMovement:
                    // All free movement and rotation pause while a context menu has focus.
                    if (UIContextMenu.focusedMenu == null)
                    {
                        float finalSpeed = translateSpeed * Time.deltaTime;

                        // Strafes along this object's right but advances along the camera's
                        // forward, so forward input climbs or descends when the camera is pitched.
                        Vector3 trans = gameObject.transform.right * horizontal * finalSpeed + finalSpeed * vertical * user.mainCamera.transform.forward;

                        user.Translate(trans);

                        // Look rotation applies only while the pad is touched and its delta passes
                        // the 0.1 dead zone; the default rotateSpeed of 40 gives 0.6 degrees per
                        // unit of delta.
                        if (user.input.right.IsButtonPressed(ButtonID.Touch))
                        {
                            Vector2 delta = new Vector2(user.input.right.padHorizontal, user.input.right.padVertical);
                            if (delta.sqrMagnitude >= 0.01f)
                            {
                                // time.dt is already included here in device AxisSensitivity
                                float adjustedSpeed = rotateSpeed * 0.015f;
                                _rotation.y += delta.x * adjustedSpeed;
                                _rotation.x = Mathf.Clamp(_rotation.x - delta.y * adjustedSpeed, -__ANGLE_MAX, __ANGLE_MAX);

                                gameObject.transform.localEulerAngles = new Vector3(0, _rotation.y, 0);
                                user.mainCamera.transform.localEulerAngles = new Vector3(_rotation.x, 0, 0);
                            }
                        }
                    }
                    break;
                case CollaborativeUser.ViewType.UserView:
                    if (!forUser.IsDestroyed())
                    {
                        // Passes the observed head and this object's transform to both filters
                        // each frame.
                        positionFilter.Update(forUser.head.transform, gameObject.transform);
                        rotationFilter.Update(forUser.head.transform, gameObject.transform);
                    }
                    break;
                case CollaborativeUser.ViewType.ThirdPersonView:
                    if (!forUser.IsDestroyed())
                    {
                        if (user.input.right.IsButtonPressed(ButtonID.Touch))
                        {
                            // While the pad is touched, its values replace the stick axes with
                            // their signs flipped.
                            horizontal = -user.input.right.padHorizontal;
                            vertical = -user.input.right.padVertical;
                        }

                        Vector3 headPosition = forUser.head.transform.position;
                        if (UIContextMenu.focusedMenu == null)
                        {
                            // Orbit steps are degrees per frame taken straight from input: yaw
                            // around the head about this object's up axis, then pitch about its
                            // right axis.
                            gameObject.transform.RotateAround(headPosition, gameObject.transform.up, -horizontal);

                            // Captures the pose after yaw but before pitch; this is the pose saved
                            // as the last good one.
                            gameObject.transform.GetPositionAndRotation(out var yawedPosition, out var yawedRotation);

                            gameObject.transform.RotateAround(headPosition, gameObject.transform.right, vertical);

                            // A |dot| of 0.97 or more means the view is within about 14 degrees of
                            // straight up or down. Such a frame is rolled back to the last good
                            // pose, discarding both this frame's yaw and its pitch.
                            if (Mathf.Abs(Vector3.Dot(gameObject.transform.forward, Vector3.up)) >= 0.97f)
                            {
                                base.transform.SetPositionAndRotation(_lastCorrectPosition, _lastCorrectRotation);
                            }
                            else
                            {
                                _lastCorrectRotation = yawedRotation;
                                _lastCorrectPosition = yawedPosition;
                            }
                        }

                        float distanceCheck = THIRD_PERSON_DISTANCE_CHECK;
                        var dir = (gameObject.transform.position - headPosition).normalized;
                        // Sphere-casts from the head toward the observer with the user's radius.
                        // On a hit, the allowed distance becomes the hit distance minus that
                        // radius, and it is then clamped to between the radius and 3.5. Example:
                        // radius 0.3 and a wall 2.0 away allow 1.7; with no hit, 3.5 is allowed.
                        if (Physics.SphereCast(new Ray(headPosition, dir), forUser.radius, out var hit, distanceCheck))
                        {
                            if (hit.collider)
                            {
                                distanceCheck = Vector3.Distance(headPosition, hit.point);
                                distanceCheck -= forUser.radius;
                            }
                        }
                        distanceCheck = Mathf.Clamp(distanceCheck, forUser.radius, THIRD_PERSON_DISTANCE_CHECK);

                        var currentDistance = Vector3.Distance(headPosition, gameObject.transform.position);
                        // Slides the observer along the head-to-observer line by the difference;
                        // going from 3.5 to 1.7 moves it 1.8 toward the head.
                        if (currentDistance != distanceCheck)
                        {
                            var trans = gameObject.transform.position - headPosition;
                            trans = trans.normalized * (distanceCheck - currentDistance);
                            gameObject.transform.Translate(trans, Space.World);
                        }

                        // Aims at the head last, after both the orbit and the distance change.
                        gameObject.transform.LookAt(headPosition, Vector3.up);
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Tracks a 2D pointer sampled either from the mouse or from a controller pad, and blends frame
    /// deltas. Begin samples and lerps the previous delta toward the new one; End then stores the
    /// result as the baseline for the next frame.
    /// </summary>
    internal class MouseSmooth
    {
        private bool _initialized = false;
        private readonly int _index;

        public bool useFullMouse { get; set; }

        private Vector2 _position;
        private Vector2 _smoothDelta;
        private Vector2 _lastPosition;
        private Vector2 _lastDelta;
        private readonly IControllerInput _controllerInput;

        public MouseSmooth(int index, IControllerInput controllerInput)
        {
            _controllerInput = controllerInput;
            _index = index;
        }

        public void Reset()
        {
            _initialized = false;
        }

        public bool smoothing { get; private set; }
        public Vector2 smoothDelta => _smoothDelta;
        public float deltaTime { get; private set; }
        /// <summary>
        /// Scale factor: 6 when sampling the pad, 1 for the mouse.
        /// </summary>
        public float multiplier => useFullMouse ? 6 : 1;

        /// <summary>
        /// When not smoothing, this is the live sample: the mouse position read directly, or the
        /// stored pad sample. Otherwise it is the last stored position.
        /// </summary>
        public Vector2 position
        {
            get
            {
                if (!smoothing)
                {
                    if (!useFullMouse)
                        return InputUtils.mousePosition;

                    return _position;
                }
                return _lastPosition;
            }
        }
        /// <summary>
        /// After Update, this is the current sample minus the previous one.
        /// </summary>
        public Vector2 delta => position - _lastPosition;
        public Vector2 lastDelta => _lastDelta;

        /// <summary>
        /// The first call after construction or Reset seeds the position, last position and delta
        /// from the same sample, so the first delta is zero rather than a jump from the origin. The
        /// time argument is kept as deltaTime for the blend in Begin.
        /// </summary>
        public void Update(float time)
        {
            Vector2 newMousePosition = useFullMouse ? new Vector2(_controllerInput.padHorizontal, _controllerInput.padVertical) : (Vector2)InputUtils.mousePosition;

            if (!_initialized)
            {
                _position = newMousePosition;
                _lastPosition = _position;
                _lastDelta = Vector3.zero;
                _initialized = true;
            }

            deltaTime = time;

            _lastPosition = _position;
            _position = newMousePosition;
        }

        public bool Begin(float time, float smooth)
        {
            Update(time);

            // The blend factor is smooth * deltaTime, clamped to 1 by Vector3.Lerp. Example:
            // smooth 10 at 0.016 s gives 0.16, so a jump from (0,0) to (10,0) comes out as
            // (1.6,0).
            _smoothDelta = Vector3.Lerp(lastDelta, delta, smooth * deltaTime);

            return smoothing;
        }

        public void End(float smoothEpsilon)
        {
            // Once the blended delta is within smoothEpsilon of the previous one, smoothing is
            // switched off.
            if (Vector3.Distance(_smoothDelta, lastDelta) < smoothEpsilon)
            {
                StopSmoothing();
            }

            // Saves this frame's blended delta and position as the baseline for the next Begin.
            Store(_smoothDelta, position);
        }

        public void StopSmoothing()
        {
            smoothing = false;
        }

        public void Store(Vector3 delta, Vector3 position)
        {
            _lastDelta = delta;
            _lastPosition = position;
        }
    }
}
