/*
 * Aims a VR teleport from this controller: each DoUpdate samples a ballistic arc from the
 * transform's position and forward. It then resolves a landing point, either on the plane through
 * the user's feet or by sphere-casting the arc against colliders exposing teleport, anchor, wall,
 * stairs or pass-through interfaces. The point and normal drive a TeleporterTarget marker, pending
 * until a timed progress animation of pooled items sliding along the arc passes every segment,
 * then valid or wrong. AsyncInit must finish first; activation resets the timing, and locking or
 * deactivating calls Clear.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

using UnityEngine;

using ZALRAZO.Core;
using ZALRAZO.Unity;
using ZALRAZO.Unity.Utils;

using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Utils;
using ZALRAZO.Core.Unity.Events;
using ZALRAZO.Core.Unity.Serialization;

using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Core.Unity.Interfaces;

using ZALRAZO.Core.Unity.Extensions;
using ZALRAZO.Core.Utils;
using ZALRAZO.Core.Utils.Log;

using ZALRAZO.Core.Unity.Validator;
using Vector3 = UnityEngine.Vector3;
using ILogger = ZALRAZO.Core.Utils.Log.ILogger;

#pragma warning disable 0219

namespace ZALRAZO.Unity.XR
{
    [ZALRAZOCustomEditor]
    public class Teleporter : SimpleAsyncInitable, ITeleporter
    {   
        //====================================================================================================
        // STATIC
        //====================================================================================================

        const float __TRIGGER_DELAY = 0.05f;
        /// <summary>
        /// Vibration length used for the orientation haptic pulse in SetTeleportationOrientation.
        /// </summary>
        const float __DURATION = 0.2f;

        /// <summary>
        /// Multiplied by Time.deltaTime as a lerp factor, so at 60 fps the marker covers about a
        /// third (20 / 60) of the remaining gap to its goal each frame.
        /// </summary>
        private const float __LERP_SPEED = 20.0f;
        /// <summary>
        /// Distance stepped back from a wall impact before the redirected arc drops vertically, so
        /// the new points sit just in front of the surface.
        /// </summary>
        private const float __EPSILON = 0.01f;

        /// <summary>
        /// Seconds between the repeated pulses DoUpdate fires while the marker is valid.
        /// </summary>
        private const float __HAPTIC_FREQUENCY = 0.25f;
        /// <summary>
        /// Shorter pulse spacing used while the stick is turning the landing orientation.
        /// </summary>
        private const float __HAPTIC_ORIENTATION_FREQUENCY = 0.15f;

        private const float __ORIENTATION_MIN_Y = -0.8f;

        //====================================================================================================

        [Range(1.0f, 20.0f)] public float initialSpeed = 8;

        /// <summary>
        /// Simulation step of the arc; CalculateTrajectoryPositions divides it by 1000, so 60 gives
        /// 0.06 s between sampled points.
        /// </summary>
        [Range(15.0f, 500.0f)] public float deltaStepInMs = 60;

        /// <summary>
        /// Bounds, in seconds, on how long the progress animation takes to reach the end of the
        /// arc; DoUpdate shortens or stretches the per-segment time to fit them.
        /// </summary>
        public float minWaitTime = 0.2f;
        public float maxWaitTime = 0.8f;

        /// <summary>
        /// Per-second rate, used with Time.deltaTime, at which _activeTime and _adaptiveDuration
        /// ease toward new values.
        /// </summary>
        public float damper = 0.5f;

        [Header("Progress")]
        public bool displayProgress = true;
        /// <summary>
        /// Multiplier on the user's diameter when scaling each progress item.
        /// </summary>
        public float progressItemSize = 1;
        /// <summary>
        /// Seconds one progress item takes to travel one arc segment before the wait-time limits
        /// adjust it.
        /// </summary>
        [Range(0.01f, 5.0f)] public float progressSegmentLoopDuration = 0.35f;
        /// <summary>
        /// When true, items turn to follow the arc and the first and last grow and shrink over half
        /// a loop; when false they stay unrotated and scale over the whole loop.
        /// </summary>
        public bool orientProgressItem = true;

        [Header("Use collider settings")]
        [Range(0.0f,180.0f)]
        public float maximumSlopeAngle = 30;

        /// <summary>
        /// Created once by CreateComponents and handed to the marker's Init; hidden on every active
        /// change and shown again by each DoUpdate frame.
        /// </summary>
        GameObject _targetContainer;
        Vector3 _targetNormal;
        Vector3 _targetPosition;

        /// <summary>
        /// Sampled arc points, rebuilt each frame; UpdateTargetFloor and UpdateTargetNone then
        /// bend, truncate or replace the list so it ends at targetPosition.
        /// </summary>
        List<Vector3> _trajectoryPositions = new List<Vector3>();
        /// <summary>
        /// Pool of progress objects, one per arc segment; it only grows, and surplus items are
        /// hidden.
        /// </summary>
        readonly List<ProgressElement> _progressItems = new List<ProgressElement>();

        /// <summary>
        /// Caches the transform and renderer of a pooled progress object so DrawProgress doesn't
        /// look them up every frame.
        /// </summary>
        class ProgressElement
        {
            public GameObject gameObject { get; private set; }
            public Transform transform { get; private set; }
            public Renderer renderer { get; private set; }

            public ProgressElement(GameObject gameObject)
            {
                this.gameObject = gameObject;
                transform = gameObject.transform;
                renderer = gameObject.GetComponent<Renderer>();
            }

            public void SetActive(bool value)
            {
                gameObject.SetActive(value);
            }
        }

        /// <summary>
        /// UpdateTargetFloor scans the arc twice: the first pass bends it at walls and stops at the
        /// first teleportable surface, the second resolves the landing point on the possibly bent
        /// arc.
        /// </summary>
        enum RaycastPass
        {
            Redirection,
            Teleportation
        }
        
        IUserTeleportation _target;

        public Vector3 targetNormal
        {
            get => _targetNormal;
            private set => _targetNormal = value;
        }

        public Vector3 targetPosition
        {
            get => _targetPosition;
            private set => _targetPosition = value;
        }

        Vector3 targetScale => _user.radius * 2 * Vector3.one;
        float progressScale => _user.radius * 2;

        /// <summary>
        /// Assigned by UpdateTargetFloor; when the value changes to one not reported destroyed, the
        /// controller on side gets a haptic pulse.
        /// </summary>
        public IUserTeleportation target
        {
            get => _target;
            private set
            {
                if (_target != value)
                {
                    _target = value;
                    if (!((IGameObject)_target).IsDestroyed())
                    {
                        NotifyManager.instance.activeUser.input.Get(side).HapticFeedback(0.5f, 0.75f);
                    }
                }
            }
        }

        [SerializeField, Required]
        TeleporterTarget _teleportationTarget;

        /// <summary>
        /// Result of the last target resolution in DoUpdate; it decides between valid and wrong for
        /// the marker once the progress animation completes.
        /// </summary>
        public bool allowed { get; protected set;} = true;
        /// <summary>
        /// True once the progress animation has stepped past every arc point, meaning progressIndex
        /// exceeds the point count.
        /// </summary>
        public bool hit { get; private set; } = true;


        GameObject _progressContainer;
        IUser _user;
        GameObject _progressPrefab;

        private float _nextHapticEvent;
        private float _activeTime;

        /// <summary>
        /// Seconds since the progress animation's reference start; DoUpdate may move _activeTime
        /// back, which advances the animation.
        /// </summary>
        float diffTime => Time.time- _activeTime;

        /// <summary>
        /// Start time that _activeTime eases toward; 0 means not yet computed for this activation.
        /// </summary>
        private float _newActiveTime;

        private bool _locked;

        /// <summary>
        /// SphereCastNonAlloc fills this buffer, so at most 20 hits per segment are considered.
        /// </summary>
        RaycastHit[] _cachedHits = new RaycastHit[20];

        /// <summary>
        /// Set while the progress duration is being fitted to the wait limits; once past them,
        /// DoUpdate eases _activeTime instead.
        /// </summary>
        bool _reassignActiveTime;

        public override string asyncInitFamily => XRAsyncInitFamiliesData.COMPONENTS;

        /// <summary>
        /// Waits one frame, then builds the containers, finds the IUser above this object and
        /// fetches the progress prefab from the pool; asyncInitDone gates DoUpdate, so it is set
        /// only after those steps.
        /// </summary>
        public override IEnumerator AsyncInit()
        {
            yield return null;

            CreateComponents();
            _user = GetComponentInParent<IUser>();

            _progressPrefab = Core.Unity.Pool<GameObject>.Get("ProgressRectangle", typeof(Core.Unity.PrefabPool));

            asyncInitDone = true;

            active = false;
        }


        /// <summary>
        /// Any change, locking or unlocking, calls Clear before storing the new value, so a pending
        /// aim is dropped.
        /// </summary>
        public bool locked
        {
            get => _locked;
            set
            {
                if (_locked != value)
                {
                    // Clear teleportation data on lock set
                    Clear();

                    _locked = value;
                }
            }
        }

        /// <summary>
        /// On activation, restarts the progress clock, marks _adaptiveDuration with -1 so the first
        /// frame takes its value unsmoothed, and schedules the first haptic pulse; on deactivation,
        /// Clear hides everything. Both containers are hidden either way and DoUpdate shows them
        /// again. CreateComponents must have run, which AsyncInit ensures.
        /// </summary>
        public override bool active
        {
            get => _active;
            set
            {
                if (value != active)
                {
                    _active = value;

                    if (_active)
                    {
                        _activeTime = Time.time;
                        _adaptiveDuration = -1;
                        _newActiveTime = 0;
                        _nextHapticEvent = _activeTime + __HAPTIC_FREQUENCY;
                        _reassignActiveTime = false;

                        _active = true;
                        CreateComponents();
                    }
                    else
                    {
                        Clear();
                    }

                    _progressContainer.SetActive(false);
                    _targetContainer.SetActive(false);

                    // Listener exceptions are logged so the state change above still completes.
                    try 
                    {
                        OnActiveStateChange?.Invoke(this, _active);
                    }
                    catch (System.Exception e)
                    {
                        UnityEngine.Debug.LogException(e);
                    }

                }
            }
        }

        #region common

        public Side side { get; set;}

        public event BoolObjectEvent OnActiveStateChange;

        #endregion
        /// <summary>
        /// Per-frame driver that does nothing before init, while inactive or while locked. Order
        /// matters: range, then arc, then target resolution (which may reshape the arc), then
        /// progress timing over the final point count, then marker state and progress drawing.
        /// </summary>
        public void DoUpdate()
        {
            if (asyncInitDone && _active && !locked)
            {
                _teleportationTarget.SetActive(true);

                // Repeats a short pulse every __HAPTIC_FREQUENCY seconds, but only while the
                // marker shows valid.
                if (Time.time >= _nextHapticEvent)
                {
                    if(_teleportationTarget.state == TeleporterTarget.State.valid)
                    {
                        NotifyManager.instance.activeUser.input.Get(side).HapticFeedback(0.1f, 0.35f);
                        _nextHapticEvent = Time.time + __HAPTIC_FREQUENCY;
                    }
                }

                CalculateMaximalRange();
                CalculateTrajectoryPositions(initialSpeed);

                // Only none and floor are resolved; for any other type allowed keeps its previous
                // value.
                switch (_user.teleportTargetType)
                {
                    case Teleport.Target.none:
                        allowed = UpdateTargetNone();
                        break;
                    case Teleport.Target.floor:
                        allowed = UpdateTargetFloor();
                        break;
                }

                float adaptativeTimeBetweenSegmentProgress = progressSegmentLoopDuration;
                //Resize time to this progress item if trajectory positions is smaller

                float fullProgressDuration = progressSegmentLoopDuration * _trajectoryPositions.Count;
                // Example: a 0.35 s loop over 10 points gives 3.5 s, above a maxWaitTime of 0.8,
                // so during the first 0.8 s each segment gets 0.08 s. Short arcs are stretched the
                // same way up to minWaitTime. Either case arms _reassignActiveTime.
                if (diffTime < maxWaitTime && fullProgressDuration > maxWaitTime)
                {
                    adaptativeTimeBetweenSegmentProgress = maxWaitTime / _trajectoryPositions.Count;

                    // Let's rewrite current time passed to loop all progress element to target distance
                    // Start is set to start where is current progress
                    _reassignActiveTime = true;
                }
                else if (diffTime < minWaitTime && fullProgressDuration < minWaitTime)
                {
                    adaptativeTimeBetweenSegmentProgress = minWaitTime / _trajectoryPositions.Count;

                    _reassignActiveTime = true;
                }
                else if (_reassignActiveTime)
                {
                    //Resize time to current progress if trajectory positions is more extended
                    if (_newActiveTime == 0)
                    {
                        // Computed once per activation: a start that would put diffTime at the
                        // full unadjusted duration.
                        _newActiveTime = Time.time - (fullProgressDuration);
                    }

                    // Eases the reference start toward that value at damper per second, clamped at
                    // zero below.
                    _activeTime = Mathf.Lerp(_activeTime, _newActiveTime, Time.deltaTime * damper);
                    if(_activeTime < 0)
                    {
                        _activeTime = 0;
                    }

                }

                // When we detect that the adaptive duration change,
                // we lerp the progress of distance progress item loop duration that the player get when he is starting
                // this teleportation

                if (_adaptiveDuration < 0)
                    _adaptiveDuration = adaptativeTimeBetweenSegmentProgress;
                else
                    _adaptiveDuration = Mathf.Lerp(_adaptiveDuration, adaptativeTimeBetweenSegmentProgress, Time.deltaTime * damper);

                // Example: _adaptiveDuration 0.08 and diffTime 0.2 give timeProgress 2.5,
                // progressIndex 3 (items for segments 0 to 2 shown) and progress 0.5 through the
                // current loop.
                float progress = diffTime % _adaptiveDuration / _adaptiveDuration;
                float timeProgress = diffTime / _adaptiveDuration;

                int progressIndex = Mathf.CeilToInt(timeProgress);
                // With 10 points, hit needs progressIndex 11, that is timeProgress above 10.
                hit = progressIndex > _trajectoryPositions.Count;

                _teleportationTarget.transform.position = targetPosition;
                if (hit)
                {
                    if (allowed)
                    {
                        _teleportationTarget.state = TeleporterTarget.State.valid;

                        // The up axis eases toward the surface normal, and forward is the normal
                        // crossed with the controller's right, perpendicular to the normal, so the
                        // marker lies along the surface.
                        Vector3 targetUp = Vector3.Lerp(_teleportationTarget.transform.up, targetNormal, Time.deltaTime * __LERP_SPEED);

                        Quaternion worldRot = Quaternion.LookRotation(Vector3.Cross(targetNormal, transform.right), targetUp);
                        _teleportationTarget.transform.rotation = Quaternion.Lerp(_teleportationTarget.transform.rotation, worldRot, Time.deltaTime * __LERP_SPEED);
                    }
                    else
                    {
                        _teleportationTarget.state = TeleporterTarget.State.wrong;

                        // A refused target turns its forward toward the reverse of the head's
                        // forward, facing the user.
                        _teleportationTarget.transform.forward = Vector3.Lerp(
                            _teleportationTarget.transform.forward,
                            -_user.head.transform.forward, Time.deltaTime * __LERP_SPEED);
                    }
                }
                else
                {
                    // While the animation is still running the marker is pending but already
                    // follows the surface the same way a valid one does.
                    _teleportationTarget.state = TeleporterTarget.State.pending;
                    Vector3 targetUp = Vector3.Lerp(_teleportationTarget.transform.up, targetNormal, Time.deltaTime * __LERP_SPEED);

                    Quaternion worldRot = Quaternion.LookRotation(Vector3.Cross(targetNormal, transform.right), targetUp);
                    _teleportationTarget.transform.rotation = Quaternion.Lerp(_teleportationTarget.transform.rotation, worldRot, Time.deltaTime * __LERP_SPEED);
                }


                _progressContainer.SetActive(displayProgress);
                // Items are drawn only when displayProgress is set.
                if (displayProgress)
                    DrawProgress(progress, timeProgress, progressIndex);

                _progressContainer.SetActive(true);
                _targetContainer.SetActive(true);
            }
        }

        // ORIENTATION CONTROL
        //=============================================================================================

        public Vector3 userOrientationForward => _teleportationTarget.orientationTarget.forward;
        public bool allowUserOrientation { get; private set; }

        /// <summary>
        /// Acts only while the marker is valid or pending and the stick is deflected beyond 0.95 of
        /// full; below that, the last orientation and allowUserOrientation stay as they were.
        /// </summary>
        public void SetTeleportationOrientation(Vector2 axis)
        {
            //========================================
            // Security check
            if (!_teleportationTarget.orientationTarget.IsComponentDestroyed())
            {
                if ( _teleportationTarget.state == TeleporterTarget.State.valid || _teleportationTarget.state == TeleporterTarget.State.pending)
                {
                    Vector2 normalized = axis.normalized;

                    if (axis.magnitude > 0.95f)
                    {
                        // Head forward and the user-to-marker direction are both flattened to the
                        // horizontal plane before being compared.
                        Vector3 headForwardOnFloor = new Vector3(_user.head.transform.forward.x, 0, _user.head.transform.forward.z).normalized;

                        Vector3 targetOnFloor = (_teleportationTarget.transform.position - _user.transform.position);
                        targetOnFloor = new Vector3(targetOnFloor.x, 0, targetOnFloor.z).normalized;

                        // Rotating head forward by fieldOfView degrees sets the threshold: with 60
                        // the limit dot is cos 60° = 0.5, so a marker 45° off (dot ≈ 0.71) allows
                        // orientation and one 70° off (≈ 0.34) hides the orientation child.
                        Vector3 headFieldOfViewOnFloor = Quaternion.Euler(0, _user.mainCamera.fieldOfView, 0) * headForwardOnFloor;

                        float fieldOfViewDot = Vector3.Dot(headForwardOnFloor, headFieldOfViewOnFloor);
                        float targetDot = Vector3.Dot(headForwardOnFloor, targetOnFloor);


                        allowUserOrientation = targetDot > fieldOfViewDot;
                        _teleportationTarget.orientationTarget.gameObject.SetActive(allowUserOrientation);

                        if (allowUserOrientation)
                        {
                            if (Time.time >= _nextHapticEvent)
                            {
                                NotifyManager.instance.activeUser.input.Get(side).HapticFeedback(0.1f, __DURATION);

                                _nextHapticEvent = Time.time + __HAPTIC_ORIENTATION_FREQUENCY;
                            }

                            // Stick forward (0, 1) gives atan2(0, −1) = 180°, back (0, −1) gives
                            // 0°, and right (1, 0) gives −90°; the result becomes the orientation
                            // child's local yaw.
                            float angle = Mathf.Atan2(-normalized.x, -normalized.y);

                            _teleportationTarget.orientationTarget.localEulerAngles = new Vector3(0, angle * Mathf.Rad2Deg, 0);
                        }
                    }
                }
            }
        }

        //=============================================================================================

        void CreateComponents()
        {
            // Each container is built only if missing, so repeated calls from AsyncInit and
            // activation reuse them; the marker's Init runs on every call.
            if (_targetContainer == null)
            {
                _targetContainer = new GameObject("TargetContainer");
                _targetContainer.SetActive(false);
                // The target container is handed to DynamicParent, while the progress container
                // below goes under this transform.
                DynamicParent.SetParent(_targetContainer.transform, "Teleporter");
            }

            _teleportationTarget.Init(_targetContainer.transform);

            if (_progressContainer == null)
            {
                _progressContainer = new GameObject("ProgressContainer");
                _progressContainer.transform.parent = transform;
            }
        }

        //==============================
        // FLOOR UPDATE + RAYCAST

        bool UpdateTargetFloor()
        {
            // Returns whether teleporting is allowed. The defaults land on the arc's last point
            // with an up normal; the two passes may override both and reshape
            // _trajectoryPositions.
            bool teleport = false;
            bool hasReverseFlag = false;

            bool resolved = false;

            targetPosition = _trajectoryPositions[_trajectoryPositions.Count - 1];
            targetNormal = Vector3.up;

            int redirectionCount = -1;

            // Redirection runs first, and Teleportation sees the arc it may have bent.
            for (RaycastPass currentPass = RaycastPass.Redirection; currentPass <= RaycastPass.Teleportation; currentPass++)
            {
                for (int i = 0; i < _trajectoryPositions.Count-1; i++)
                {
                    Vector3 start = _trajectoryPositions[i];
                    Vector3 rayDirection = (_trajectoryPositions[i + 1] - start);
                    float rayDistance = rayDirection.magnitude;

                    UnityEngine.Debug.DrawLine(start, _trajectoryPositions[i + 1], (currentPass == RaycastPass.Redirection ? UnityEngine.Color.blue : UnityEngine.Color.red));

                    if (!resolved)
                    {
                        // SphreCast instead of raycast
                        int hits = Physics.SphereCastNonAlloc(start, _user.radius, rayDirection.normalized, _cachedHits, rayDistance);

                        if (hits > 0)
                        {
                            // Sorted so the nearest hit on the segment is handled first.
                            PhysicsUtils.SortRaycastHitsByDistance(ref _cachedHits, hits);

                            for (int j = 0; j < hits; j++)
                            {
                                RaycastHit rayCastHit = _cachedHits[j];

                                // Distance 0 is what Unity reports for colliders already
                                // overlapping the sphere at the segment start; those hits are
                                // skipped.
                                if (rayCastHit.distance > 0)
                                {
                                    // Active anchors are checked in both passes and, when they
                                    // accept, snap the landing to the anchor's own position and
                                    // up.
                                    if (rayCastHit.collider.TryGetComponent(out ITeleportationAnchorTarget anchor) && anchor.active)
                                    {
                                        teleport = anchor.AllowTeleportation(_user, ref _raycastHitFeedback, maximumSlopeAngle);

                                        if (teleport)
                                        {
                                            targetPosition = anchor.transform.position;
                                            targetNormal = anchor.transform.up;
                                            target = anchor;

                                            resolved = true;
                                            break;
                                        }
                                    }

                                    // Check pass through flag on rayCastHit
                                    if (!rayCastHit.collider.isTrigger)
                                    {
                                        // Solid colliders flagged pass-through are ignored, and
                                        // the scan moves on to the next hit.
                                        if (rayCastHit.collider.TryGetComponent(out ITeleporterPassThrough pass) && pass.passThroughActive)
                                        {
                                            continue;
                                        }

                                        // Recorded for AllowTeleportation and the wall case; the
                                        // sphere centre at impact is the arc point where the body
                                        // would first touch.
                                        _raycastHitFeedback = rayCastHit;

                                        // Calculate the hit centre
                                        _sphereHitCenter = start + rayDirection.normalized * rayCastHit.distance;

                                        // In the second pass the nearest solid hit decides: a wall
                                        // stops the landing at the sphere centre with teleport
                                        // false.
                                        if (currentPass == RaycastPass.Teleportation)
                                        {
                                            if (rayCastHit.collider.TryGetComponent(out IUserWall wall) && wall.active)
                                            {
                                                teleport = false;
                                                targetPosition = _sphereHitCenter;
                                                targetNormal = _raycastHitFeedback.normal;

                                                resolved = true;
                                            }

                                            // Stairs need a second cast, using the stairs' depth
                                            // as radius, that hits the same collider; the landing
                                            // then backs off the hit point by one user radius
                                            // against the stairs direction.
                                            if (rayCastHit.collider.TryGetComponent(out IUserStairs stairs) && stairs.active)
                                            {
                                                if (Physics.SphereCast(start, stairs.depth, rayDirection.normalized, out RaycastHit directHit, rayDistance) && directHit.collider == (rayCastHit.collider))
                                                {
                                                    _raycastHitFeedback = directHit;

                                                    teleport = stairs.AllowTeleportation(_user, ref directHit, maximumSlopeAngle);

                                                    targetPosition = directHit.point - stairs.direction * _user.radius;
                                                    targetNormal = directHit.normal;
                                                    target = teleport ? stairs : null;

                                                    resolved = true;
                                                }
                                            }
                                            else
                                            {
                                                // Any other active teleport surface lands at the
                                                // sphere centre, moved to the hit point's height.
                                                if (rayCastHit.collider.TryGetComponent(out IUserTeleportation userTeleportationType) && userTeleportationType.active)
                                                {
                                                    teleport = userTeleportationType.AllowTeleportation(_user, ref _raycastHitFeedback, maximumSlopeAngle);

                                                    targetPosition = _sphereHitCenter.Y(_raycastHitFeedback.point.y);
                                                    targetNormal = _raycastHitFeedback.normal;
                                                    target = teleport ? userTeleportationType : null;

                                                    resolved = true;
                                                }
                                            }

                                            if (resolved)
                                                break;
                                        }

                                        // Hit a wall or a non teleportable object, refine calculation with a ray cast to search the exact impact point
                                        if (currentPass == RaycastPass.Redirection)
                                        {
                                            //If the hit was a wall do not move forward and cut the trajectory
                                            if (rayCastHit.collider.TryGetComponent(out IUserWall wall) && wall.active)
                                            {
                                                teleport = false;
                                                targetPosition = _sphereHitCenter;
                                                targetNormal = _raycastHitFeedback.normal;

                                                // Bends the arc: from segment i onward the points
                                                // become a vertical drop that starts __EPSILON
                                                // before the wall and is spaced by this segment's
                                                // length. Example: a segment length of 0.5 puts
                                                // points 0, 0.5, 1.0 and so on below the impact, and
                                                // the rest of this pass and the Teleportation pass
                                                // cast along them.
                                                redirectionCount = i;

                                                Vector3 targetVec = start + rayDirection.normalized * (rayCastHit.distance - __EPSILON);

                                                for (int indexTargetLine = redirectionCount; indexTargetLine <= _trajectoryPositions.Count - 1; indexTargetLine++)
                                                {
                                                    Vector3 newVector = targetVec;
                                                    newVector.y = targetVec.y - rayDistance * (indexTargetLine - redirectionCount);

                                                    _trajectoryPositions[indexTargetLine] = newVector;
                                                }

                                                break;
                                            }

                                            if (rayCastHit.collider.TryGetComponent(out IUserTeleportation userTeleportationType) && userTeleportationType.active)
                                            {
                                                // Reaching a teleportable surface ends the first
                                                // pass; the break below also leaves the segment
                                                // loop, so Teleportation starts from the first
                                                // segment.
                                                hasReverseFlag = true;
                                                break;
                                            }
                                        }
                                    }

                                    if (resolved)
                                        break;
                                }
                            }

                            // Reset resolve to stater over the charchter and reach a good condition to teleport
                            if (hasReverseFlag)
                            {
                                hasReverseFlag = false;
                                break;
                            }
                        }
                    }

                    // Cuts the list from index i and appends the landing point, so the drawn arc
                    // ends there.
                    if (resolved)
                    {
                        // End the trajectory here
                        _trajectoryPositions.RemoveRange(i, _trajectoryPositions.Count - i);
                        _trajectoryPositions.Add(targetPosition);
                        break;
                    }
                }
            }

            // A wall redirect without a resolved landing still cuts the arc at the redirect index
            // and ends it on the wall contact point.
            if (!resolved && redirectionCount >= 0)
            {
                // End the trajectory here
                _trajectoryPositions.RemoveRange(redirectionCount, _trajectoryPositions.Count - redirectionCount);
                _trajectoryPositions.Add(targetPosition);
            }

            // Refused or unresolved results leave no target selected.
            if (!teleport)
                target = null;

            return teleport;
        }

        //==============================
        // NONE UPDATE
        bool UpdateTargetNone()
        {
            // Lands on the plane through the user's feet, with the user's up as its normal.
            // Returns true only when the controller is above the feet and the arc has at least two
            // points; the last segment is then intersected with the plane and the result appended.
            bool resolved = false;

            if (transform.position.y > _user.footPosition.y)
            {
                if (_trajectoryPositions.Count > 1)
                {
                    Vector3 position;

                    Math3d.PlaneSegmentIntersection(out position,
                        _trajectoryPositions[_trajectoryPositions.Count - 2],
                        _trajectoryPositions[_trajectoryPositions.Count - 1],
                        _user.transform.up,
                        _user.footPosition);

                    targetPosition = position;

                    targetNormal = Vector3.up;

                    _trajectoryPositions.Add(targetPosition);

                    resolved = true;
                }
            }
            else
            {
                // With the controller at or below the feet, the arc collapses to one point at the
                // feet and the result is false.
                _trajectoryPositions = new List<Vector3> { _user.footPosition };
                targetPosition = _user.footPosition;

                targetNormal = Vector3.up;
            }

            return resolved;
        }

        // PARABOLIC UTILS
        private void CalculateMaximalRange()
        {
            // Example: initialSpeed 8 gives 64 / 19.62 ≈ 3.26, doubled to ≈ 6.52, and the range
            // then adds the controller-to-feet distance.
            float eyeHeight = initialSpeed * initialSpeed / 19.62f;
            float totalHeight = eyeHeight * 2;

            _maximalRange = totalHeight + Vector3.Distance(transform.position, _user.footPosition);
        }
        /// <summary>
        /// Integrates the arc from the controller's position and forward under Physics.gravity with
        /// constant-acceleration steps, recording each point before advancing it.
        /// </summary>
        private void CalculateTrajectoryPositions(float initialSpeed)
        {
            float step = deltaStepInMs / 1000;

            _trajectoryPositions.Clear();

            Vector3 position = transform.position;
            Vector3 velocity = transform.forward * initialSpeed;
            Vector3 gravity = Physics.gravity;

            // The bound grows as points are added, so the loop ends at the first iteration that
            // adds none: a point at or beyond _maximalRange from the controller or, in none mode,
            // a point at or below the feet.
            for (int i = 0; i <= _trajectoryPositions.Count; i++)
            {
                if( Vector3.Distance(transform.position, position) < _maximalRange)
                {
                    switch (_user.teleportTargetType)
                    {
                        case Teleport.Target.none:

                            if (position.y > _user.footPosition.y)
                            {
                                _trajectoryPositions.Add(position);

                                position = position + velocity * step + 0.5f * step * step * gravity;
                                velocity += gravity * step;
                            }

                            break;
                        case Teleport.Target.floor:
                            _trajectoryPositions.Add(position);

                            position = position + velocity * step + 0.5f * step * step * gravity;
                            velocity += gravity * step;

                            break;
                    }

                }

            }
        }

        /// <summary>
        /// Straight-line limit on arc length from the controller, set by CalculateMaximalRange each
        /// frame.
        /// </summary>
        float _maximalRange;
      
        /// <summary>
        /// Seconds per segment used by the progress animation, smoothed toward the fitted value; -1
        /// after activation means unset.
        /// </summary>
        private float _adaptiveDuration;

        /// <summary>
        /// Last solid hit examined by UpdateTargetFloor, passed by ref to AllowTeleportation.
        /// </summary>
        private RaycastHit _raycastHitFeedback;

        private Vector3 _sphereHitCenter;

        /// <summary>
        /// Grows the pool to one item per segment, hides surplus items, and shows items only for
        /// segments before progressIndex. Each item sits at the same fraction progress along its
        /// segment, so the items advance together and a new one appears each loop. Scale is
        /// progressItemSize times the user's diameter.
        /// </summary>
        private void DrawProgress(float progress, float timeProgress, int progressIndex)
        {
            while (_progressItems.Count < _trajectoryPositions.Count - 1)
            {
                var gameObject = _progressPrefab.InstantiateTo(_progressContainer.transform, "Item " + _progressItems.Count);
                gameObject.SetActive(false);

                _progressItems.Add(new ProgressElement(gameObject));
            }

            if (_trajectoryPositions.Count > 0)
            {
                for (int i = _trajectoryPositions.Count - 1; i < _progressItems.Count; i++)
                {
                    _progressItems[i].SetActive(false);
                }
            }

            Vector3 scale = progressItemSize * progressScale * Vector3.one;
            for (int i = 0; i < _trajectoryPositions.Count - 1; i++)
            {
                // Game object management
                if (i >= progressIndex)
                    _progressItems[i].SetActive(false);
                else
                {
                    if (!_progressItems[i].gameObject.activeSelf)
                        _progressItems[i].SetActive(true);

                    // The material is fetched from the marker each frame, so items pick up
                    // whatever it currently supplies.
                    _progressItems[i].renderer.material = _teleportationTarget.currentProgressMaterial;
                    _progressItems[i].transform.localScale = scale;
                    _progressItems[i].transform.position = Vector3.Lerp(_trajectoryPositions[i], _trajectoryPositions[i + 1], progress);

                    if (orientProgressItem)
                    {
                        Vector3 currentForward = (_trajectoryPositions[i + 1] - _trajectoryPositions[i]).normalized;
                        // The first half of a loop blends from the previous segment's direction,
                        // starting halfway, to this one; the second half blends toward the next.
                        // Example: progress 0.25 on a middle item uses lerp(previous, current,
                        // 0.75).
                        if (progress <= 0.5f)
                        {
                            // The first item has no previous segment, so it grows from zero over
                            // the first half instead.
                            if (i == 0)
                            {
                                _progressItems[i].transform.forward = currentForward;
                                _progressItems[i].transform.localScale = Vector3.Lerp(Vector3.zero, scale, progress * 2);
                            }
                            else
                            {
                                Vector3 nextForward = (_trajectoryPositions[i] - _trajectoryPositions[i - 1]).normalized;
                                _progressItems[i].transform.forward = Vector3.Lerp(nextForward, currentForward, progress + 0.5f);
                            }
                        }
                        else
                        {
                            // The last item (index Count − 2) has no next segment, so it shrinks
                            // to zero over the second half.
                            if (i == _trajectoryPositions.Count - 2)
                            {
                                _progressItems[i].transform.forward = currentForward;
                                _progressItems[i].transform.localScale = Vector3.Lerp(scale, Vector3.zero, (progress - 0.5f) * 2);
                            }
                            else
                            {
                                Vector3 nextForward = (_trajectoryPositions[i + 2] - _trajectoryPositions[i + 1]).normalized;
                                _progressItems[i].transform.forward = Vector3.Lerp(currentForward, nextForward, progress - 0.5f);
                            }
                        }
                    }
                    else
                    {
                        // Without orientation, the first and last items scale over the whole loop
                        // instead of half of it.
                        if (i == 0)
                            _progressItems[i].transform.localScale = Vector3.Lerp(Vector3.zero, scale, progress);
                        if (i == _trajectoryPositions.Count - 2)
                            _progressItems[i].transform.localScale = Vector3.Lerp(scale, Vector3.zero, progress);

                        _progressItems[i].transform.rotation = Quaternion.identity;
                    }
                }
            }
        }

        /// <summary>
        /// Hides the marker and every progress item, restarts the progress clock at 0 and empties
        /// the arc; lock changes and deactivation both call it.
        /// </summary>
        public void Clear()
        {
            _teleportationTarget.SetActive(false);

            if (_progressItems != null)
            {
                for (int i = 0; i < _progressItems.Count; i++)
                {
                    _progressItems[i].SetActive(false);
                }
            }

            _activeTime = 0;
            _trajectoryPositions.Clear();
            target = null;
        }

        //====================================================================================================
        // LOG
        //====================================================================================================

        private static ILogger _logger;

        /// <summary>
        /// Fetched lazily; if no ILogging is registered yet it stays null and is retried on the
        /// next access.
        /// </summary>
        public static ILogger logger
        {
            get
            {
                if (_logger == null)
                {
                    var logging = Implementator.Get<ILogging>();
                    if (logging != null)
                    {
                        _logger = logging.Get("UnityLogger", "USER_NAVIGATION");
                    }
                }
                return _logger;
            }
        }

        /// <summary>
        /// Calls to these methods, arguments included, vanish from builds that don't define
        /// DEBUG_USER_NAVIGATION.
        /// </summary>
        [Conditional("DEBUG_USER_NAVIGATION")]
        public static void Log(string format, params object[] paramList)
        {
            logger.Info(format, paramList);
        }

        [Conditional("DEBUG_USER_NAVIGATION")]
        public static void LogWarning(string format, params object[] paramList)
        {
            logger.Warn(format, paramList);
        }

        [Conditional("DEBUG_USER_NAVIGATION")]
        public static void LogError(string format, params object[] paramList)
        {
            logger.Error(format, paramList);
        }
    }
}
#pragma warning restore 0219
