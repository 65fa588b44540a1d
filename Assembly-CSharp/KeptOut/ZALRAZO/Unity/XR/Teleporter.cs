/*
 * Each frame, traces a ballistic arc from this object's transform, clips it against scene
 * colliders or against the user's foot plane, and decides where the user would land and whether
 * that landing is allowed. It then animates marker objects and progress items along the arc.
 * Setting active builds the markers and resets the timing. An outside caller then runs DoUpdate
 * every frame, which computes the range, then the arc, then the target, then the animation timing,
 * then the markers, and finally DrawProgress. These steps share _trajectoryPositions, which each
 * of them rebuilds, truncates or reads in turn, along with the timing fields activeTime and
 * adaptiveDuration.
 */
using ZALRAZO.XR;
using System.Collections.Generic;
using UnityEngine;
using ZALRAZO.Unity;
using System;
using System.Linq;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.Validation;
using ZALRAZO.Utils.Log;
using System.Diagnostics;
using DG.Tweening;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// This class displays a beam that locates the position where the user's feet would be is he was teleported.
    /// </summary>
    [AddComponentMenu("ZALRAZO/Navigation/Teleporter")]
    public class Teleporter : MonoBehaviour, ITeleporter, IGameObject, IActivable
    {
        /// <summary>
        /// Time in seconds to calculate the time window within which to calculate new teleportations before waiting for the next one.
        /// </summary>
        public float minWaitTime = 0.2f;
        /// <summary>
        /// Maximum time in seconds to wait while keeping the active trail between new teleportations.
        /// </summary>
        public float maxWaitTime = 0.8f;
        /// <summary>
        /// Damper for transitions between each segment of the active trail. 1 will be immediate, decrease to get smoother transitions.
        /// </summary>
        public float damper = 0.5f;
        /// <summary>
        /// Refresh freqeuncy for calculationgs in ms.
        /// </summary>
        [Range(15, 500)]
        public float deltaStepInMs = 60f;

        /// <summary>
        /// Launch speed along transform.forward. It also sets the range cap: 8 gives 8·8/19.62 ≈
        /// 3.26, doubled to about 6.52 before the distance to the feet is added.
        /// </summary>
        [Range(1, 20)]
        public float initialSpeed = 8f;
        /// <summary>
        /// When false, DoUpdate skips DrawProgress and the progress items keep whatever state they
        /// were last given.
        /// </summary>
        [Header("Progress")]
        public bool displayProgress = true;
        /// <summary>
        /// Multiplier applied to progressScale (the user's diameter) to size each progress item.
        /// </summary>
        public float progressItemSize = 1f;
        /// <summary>
        /// Default seconds each segment takes in the sweep. The whole arc takes this times the
        /// number of points unless a wait-time clamp applies.
        /// </summary>
        [Range(0.01f, 5)]
        public float progressSegmentLoopDuration = 0.35f;
        /// <summary>
        /// When true, items turn to follow the arc's direction and grow or shrink at the
        /// half-segment points. When false, they keep identity rotation.
        /// </summary>
        public bool orientProgressItem = true;

        /// <summary>
        /// Passed to every AllowTeleportation call as the steepest surface those checks are given.
        /// </summary>
        [Header("Use collider settings")]
        [Range(0f, 180f)]
        public float maximumSlopeAngle = 30f;


        /// <summary>
        /// Holds the result of the last UpdateTargetNone or UpdateTargetFloor call. For any other
        /// target type it keeps its previous value.
        /// </summary>
        public bool allowed { get; protected set; } = true;
        /// <summary>
        /// True once the sweep has run past the last arc point. While false, the None marker is
        /// shown instead of Ok or Bad.
        /// </summary>
        public bool hit { get; private set; } = true;

        /// <summary>
        /// The normal of the surface where the teleportation target lies.
        /// </summary>
        public Vector3 targetNormal
        {
            get
            {
                return _targetNormal;
            }
            private set { _targetNormal = value; }
        }

        /// <summary>
        /// The position of the teleportation target.
        /// </summary>
        public Vector3 targetPosition
        {
            get
            {
                return _targetPosition;
            }
            private set { _targetPosition = value; }
        }

        /// <summary>
        /// Size of the target object to display when allowing the user to teleport himself.
        /// </summary>
        private Vector3 targetScale
        {
            get
            {
                // A diameter on every axis: a user radius of 0.3 gives a marker scale of (0.6,
                // 0.6, 0.6).
                return _user.radius * 2 * Vector3.one;
            }
        }

        /// <summary>
        /// Size of the target objects elements.
        /// </summary>
        private float progressScale
        {
            get
            {
                return _user.radius * 2;
            }
        }

        /// <summary>
        /// Arc samples rebuilt every frame. UpdateTargetFloor truncates the list and appends the
        /// target, and UpdateTargetNone can replace the list object itself, so any caller holding
        /// an older reference from trajectoryPositions will not see later frames.
        /// </summary>
        private List<Vector3> _trajectoryPositions = new List<Vector3>();
        private Vector3 _targetNormal;
        private Vector3 _targetPosition;

        /// <summary>
        /// The currently active trail.
        /// </summary>
        public List<Vector3> trajectoryPositions { get { return _trajectoryPositions; } }

        /// <summary>
        /// Set to the anchor, stairs or surface component that allowed the landing, and to null
        /// when that component refused it or on Clear.
        /// </summary>
        private IUserTeleportation _target;
        /// <summary>
        /// The destination where the user teleports as a movable object that implements <see cref="IUserTeleportation"/>.
        /// </summary>
        public IUserTeleportation target { get { return _target; } }

        /// <summary>
        /// Parented under DynamicParent.root rather than this transform, so the markers stay at
        /// world positions instead of moving with the controller.
        /// </summary>
        private GameObject _targetContainer;

        /// <summary>
        /// Smoothed seconds per segment. A value of -1 tells DoUpdate to take the first computed
        /// duration directly instead of easing toward it.
        /// </summary>
        private float adaptiveDuration;
        /// <summary>
        /// Straight-line distance from the origin beyond which CalculateTrajectoryPositions stops
        /// adding samples.
        /// </summary>
        private float _maximalRange;
        private RaycastHit[] _raycastColliders;

        /// <summary>
        /// Grows to one item per segment and never shrinks. Items beyond the current segment count
        /// are deactivated instead of destroyed.
        /// </summary>
        private List<ProgressElement> _progressItems = new List<ProgressElement>();

        /// <summary>
        /// Three markers: Ok for an allowed landing, Bad for a refused one, and None while the
        /// sweep is still travelling the arc.
        /// </summary>
        private Target _targetOk;
        private Target _targetBad;
        private Target _targetNone;

        private TargetOutlineAnimation _targetOkAnimation;
        private GameObject _progressContainer;
        /// <summary>
        /// Taken from whichever marker is visible and copied to every progress item so the trail
        /// matches the marker. Reading Renderer.material gives that renderer's own material
        /// instance.
        /// </summary>
        private Material _material;
        private IUser _user;
        private GameObject _progressPrefab;

        /// <summary>
        /// Time the sweep is measured from. DoUpdate can ease it backward to jump the sweep ahead.
        /// newActiveTime holds that eased-to value, and 0 means it has not been computed yet.
        /// </summary>
        private float activeTime;
        private float newActiveTime;
        private float diffTime
        {
            get
            {
                // Seconds since the sweep start. Every progress and hit calculation in DoUpdate is
                // derived from this.
                return Time.time - activeTime;
            }
        }

        private void Start()
        {
            // An IUser must be on this object or a parent. DoUpdate, the scale properties and the
            // gizmos all read _user, so Start has to have run before the teleporter is used.
            _user = GetComponentInParent<IUser>();
            // Prefab that DrawProgress clones for each progress item.
            _progressPrefab = Pool<GameObject>.Get("ProgressRectangle", typeof(PrefabPool));
        }

        private bool _locked = false;

        /// <summary>
        /// Is the teleporter locked?
        /// </summary>
        public bool locked
        {
            get
            {
                return _locked;
            }

            set
            {
                // Clear runs before the flag changes, both when locking and when unlocking, so the
                // teleporter always resumes from an empty arc with hidden markers. DoUpdate does
                // nothing while locked.
                if (_locked != value)
                {
                    Clear();
                    _locked = value;
                }
            }
        }

        private bool _active = false;

        /// <summary>
        /// Is the teleporter visible?. Triggers <see cref="OnActiveStateChange"/>.
        /// </summary>
        public bool active
        {
            get
            {
                return _active;
            }

            set
            {
                // Acts only on a real change, so assigning the same value again neither restarts
                // the timing nor raises OnActiveStateChange.
                if (value != active)
                {
                    _active = value;
                    if (_active)
                    {
                        // Resets the sweep so it starts again from the first point.
                        // adaptiveDuration = -1 makes the first DoUpdate adopt its duration
                        // without easing, and newActiveTime = 0 means no catch-up target has been
                        // computed yet.
                        activeTime = Time.time;
                        adaptiveDuration = -1;
                        newActiveTime = 0;
                        reassignActiveTime = false;

                        _active = true;

                        // The container and markers are created once and kept across
                        // deactivations. The container starts inactive so nothing shows until
                        // DoUpdate turns it on.
                        if (_targetContainer == null)
                        {
                            _targetContainer = new GameObject("TargetContainer");
                            _targetContainer.SetActive(false);
                            _targetContainer.transform.SetParent(DynamicParent.root);
                        }

                        if (_targetNone == null)
                        {
                            _targetNone = new Target();
                            var noneModel = Pool<GameObject>.Get("TargetNone", typeof(PrefabPool));

                            _targetNone.gameObject = noneModel.InstantiateTo(_targetContainer.transform, "None");
                        }

                        if (_targetOk == null)
                        {
                            _targetOk = new Target();
                            var okModel = Pool<GameObject>.Get("TargetOK", typeof(PrefabPool));

                            _targetOk.gameObject = okModel.InstantiateTo(_targetContainer.transform, "Ok");

                            // The outline animation exists only if the Ok prefab has a child named
                            // "Outline". Otherwise _targetOkAnimation stays null and DoUpdate
                            // skips it.
                            var outline = _targetOk.gameObject.FindInChildren("Outline");
                            if (outline)
                            {
                                _targetOkAnimation = new TargetOutlineAnimation(outline.transform);
                            }
                        }

                        if (_targetBad == null)
                        {
                            _targetBad = new Target();
                            var wrongModel = Pool<GameObject>.Get("TargetWrong", typeof(PrefabPool));

                            _targetBad.gameObject = wrongModel.InstantiateTo(_targetContainer.transform, "Bad");
                        }

                        if (_progressContainer == null)
                        {
                            _progressContainer = new GameObject("ProgressContainer");
                            _progressContainer.transform.parent = transform;
                        }

                        // Each marker starts at zero scale and inactive. SetActive(false) also
                        // sets its state to HIDDEN, so the next Show call is accepted and tweens
                        // it up from zero.
                        _targetNone.transform.localScale = Vector3.zero;
                        _targetNone.SetActive(false);

                        _targetOk.transform.localScale = Vector3.zero;
                        _targetOk.SetActive(false);

                        _targetBad.transform.localScale = Vector3.zero;
                        _targetBad.SetActive(false);
                    }
                    else
                    {
                        Clear();
                    }

                    // Both containers are hidden on either transition. DoUpdate turns them back on
                    // during the next active frame.
                    _progressContainer.SetActive(false);
                    _targetContainer.SetActive(false);

                    if (_targetOkAnimation != null && _targetOkAnimation.started)
                    {
                        _targetOkAnimation.Stop();
                    }

                    // Exceptions thrown by handlers are logged instead of propagated, so a faulty
                    // subscriber cannot interrupt the state change that has already been applied.
                    try
                    {
                        OnActiveStateChange?.Invoke(this, _active);
                    }
                    catch (Exception e)
                    {
                        UnityEngine.Debug.LogException(e);
                    }
                }
            }
        }

        /// <summary>
        /// Triggers when <see cref="Teleporter.active"/> changes.
        /// </summary>
        public event BoolObjectEvent OnActiveStateChange;

        /// <summary>
        /// Set while a wait-time clamp is stretching or compressing the sweep. Once the clamp
        /// window has passed, it lets DoUpdate ease activeTime toward newActiveTime.
        /// </summary>
        private bool reassignActiveTime;

        /// <summary>
        /// Call this every frame.
        /// </summary>
        internal void DoUpdate()
        {
            // The range must be computed before the arc, and the arc before the target logic,
            // because each step reads what the previous one produced.
            if (_active && !locked)
            {
                CalcultateMaximalRange();
                CalculateTrajectoryPositions(initialSpeed);

                // For target types other than these two, the arc is left unclipped and allowed
                // keeps its previous value.
                switch (_user.teleportTargetType)
                {
                    case Teleport.Target.NONE:
                        allowed = UpdateTargetNone();
                        break;
                    case Teleport.Target.FLOOR:
                        allowed = UpdateTargetFloor();
                        break;
                }

                // Example with the defaults: 20 points × 0.35 s gives total = 7 s. Because
                // diffTime < 0.8 and 7 > 0.8, each segment gets 0.8 / 20 = 0.04 s, so the first
                // sweep finishes within maxWaitTime. With a 0.05 s loop and 3 points, total = 0.15
                // < 0.2, so each segment is stretched to 0.2 / 3 ≈ 0.067 s.
                var duration = progressSegmentLoopDuration;
                var total = progressSegmentLoopDuration * _trajectoryPositions.Count;

                if (diffTime < maxWaitTime && total > maxWaitTime)
                {
                    duration = maxWaitTime / _trajectoryPositions.Count;

                    reassignActiveTime = true;
                }
                else if (diffTime < minWaitTime && total < minWaitTime)
                {
                    duration = minWaitTime / _trajectoryPositions.Count;

                    reassignActiveTime = true;
                }
                else if (reassignActiveTime)
                {
                    // newActiveTime is fixed once, at the moment the clamp window ends, to now
                    // minus the full sweep length. Easing activeTime toward it raises diffTime
                    // toward the end of the sweep. With the default damper at 60 fps, the ease
                    // moves about 0.8% of the gap per frame.
                    if (newActiveTime == 0)
                    {
                        newActiveTime = Time.time - total;
                    }

                    activeTime = Mathf.Lerp(activeTime, newActiveTime, Time.deltaTime * damper);

                    // The ease is clamped so the sweep start is never set before time zero.
                    if (activeTime < 0)
                    {
                        activeTime = 0;
                    }
                }

                // On the first active frame the duration is taken as it is. After that it eases at
                // Time.deltaTime × damper per frame, so changing the arc length does not make the
                // progress items jump.
                if (adaptiveDuration < 0)
                {
                    adaptiveDuration = duration;
                }
                else
                {
                    adaptiveDuration = Mathf.Lerp(adaptiveDuration, duration, Time.deltaTime * damper);
                }

               
                // progress is the fraction through the current segment, timeProgress counts
                // segments elapsed, and progressIndex rounds that count up. Example: diffTime 0.5
                // s and adaptiveDuration 0.2 s give progress 0.5, timeProgress 2.5 and
                // progressIndex 3, so items 0 to 2 are drawn.
                float progress = diffTime % adaptiveDuration / adaptiveDuration;
                float timeProgress = diffTime / adaptiveDuration;
                int progressIndex = Mathf.CeilToInt(timeProgress);

                // hit becomes true only after the rounded-up index passes the point count. With 10
                // points, timeProgress 10.2 gives index 11 > 10, so the landing marker appears.
                hit = progressIndex > _trajectoryPositions.Count;

                _targetNone.SetActive(!hit);

                // Ok and Bad cross-fade with a 0.2 s scale tween after a 0.05 s delay. Show and
                // Hide ignore a call when the marker is already in or heading to that state, so
                // calling them every frame does not restart the tweens.
                if (hit)
                {
                    float delay = 0.05f;

                    if (allowed)
                    {
                        if (_targetOkAnimation != null)
                        {
                            if (!_targetOkAnimation.started)
                            {
                                _targetOkAnimation.Start(delay);
                            }
                        }

                        _targetOk.Show(targetScale, 0.2f, delay);
                        _targetBad.Hide(0.2f, delay);
                    }
                    else
                    {
                        _targetOk.Hide(0.2f, delay);
                        _targetBad.Show(targetScale, 0.2f, delay);
                    }

                    // Ok eases its up axis toward the surface normal. Bad eases its forward axis
                    // to face back toward the user's head. Both use Time.deltaTime × 20 per frame.
                    if (_targetOk.visible)
                    {
                        _targetOk.transform.position = targetPosition;
                        _targetOk.transform.up = Vector3.Lerp(_targetOk.transform.up, targetNormal, Time.deltaTime * 20);
                    }

                    if (_targetBad.visible)
                    {
                        _targetBad.transform.position = targetPosition;
                        _targetBad.transform.forward = Vector3.Lerp(_targetBad.transform.forward, -_user.head.transform.forward, Time.deltaTime * 20);
                    }
                }
                else
                {
                    // The None marker snaps to the target without easing, and DrawProgress grows
                    // its scale as the sweep advances.
                    _targetNone.transform.position = targetPosition;
                    _targetNone.transform.up = targetNormal;
                }



                // Priority order is Ok, then Bad, then None. If none of them applies, the previous
                // material is kept, and DrawProgress falls back to None's material when the field
                // is null.
                if (_targetOk.visible)
                {
                    _material = _targetOk.gameObject.GetComponent<Renderer>().material;
                }
                else if (_targetBad.visible)
                {
                    _material = _targetBad.gameObject.GetComponent<Renderer>().material;
                }
                else if (_targetNone.activeInHierarchy)
                {
                    _material = _targetNone.gameObject.GetComponent<Renderer>().material;
                }

                _progressContainer.SetActive(displayProgress);

                if (displayProgress)
                {
                    // Receives the three sweep values computed above so that the progress items
                    // and the None marker advance together.
                    DrawProgress(progress, timeProgress, progressIndex);
                }

                _progressContainer.SetActive(true);
                _targetContainer.SetActive(true);
            }
        }

        /// <summary>
        /// Last contact details. OnDrawGizmos draws them, and raycastHitFeedback is also passed by
        /// ref into the AllowTeleportation calls, which may change it.
        /// </summary>
        private RaycastHit raycastHitFeedback;
        private Vector3 sphereHitCenter;
        private float radiusFeedback;

        /// <summary>
        /// UpdateTargetFloor scans the arc twice. Redirection bends the arc straight down at active
        /// walls, and Teleportation then looks for a landing on that bent arc.
        /// </summary>
        private enum RaycastPass
        {
            Redirection = 0,
            Teleportation = 1
        }

        private bool UpdateTargetFloor()
        {
            // Defaults give a refused landing at the last arc sample with an up normal. These are
            // returned if no collider decides otherwise.
            bool allowed = false;
            bool colliderFound = false;

            targetPosition = _trajectoryPositions.Last();
            targetNormal = Vector3.up;

            // Index of the segment where an active wall bent the arc, or -1 if no wall did. Used
            // after both passes to trim the arc.
            int lastActiveTrajectoryIndex = -1;
            

            for (int pass = (int)RaycastPass.Redirection; pass <= (int)RaycastPass.Teleportation; pass++)
            {
                // Each segment is swept with a sphere of the user's radius, from sample i toward
                // sample i+1, over that segment's length.
                for (int i = 0; i < _trajectoryPositions.Count - 1; i++)
                {
                    Vector3 s0 = _trajectoryPositions[i];
                    Vector3 deltaS = (_trajectoryPositions[i + 1] - _trajectoryPositions[i]);
                    float deltaSMagnitude = deltaS.magnitude;

                    if (!colliderFound)
                    {
                        // Test si une collision s'est produite
                        _raycastColliders = Physics.SphereCastAll(s0, _user.radius, deltaS.normalized, deltaSMagnitude).OrderBy(h => h.distance).ToArray();

                        // Hits are ordered nearest first, so the earliest qualifying collider
                        // along the segment decides the result.
                        if (_raycastColliders != null && _raycastColliders.Length != 0)
                        {
                            radiusFeedback = _user.radius;

                            foreach (var raycastHit in _raycastColliders)
                            {
                                // An active anchor is checked before any blocking rules in both
                                // passes. If it allows the landing, the target snaps to the
                                // anchor's own position and up axis rather than to the hit point.
                                var userTeleportAnchor = raycastHit.collider.GetComponent<ITeleportationAnchorTarget>();
                                if (userTeleportAnchor != null && userTeleportAnchor.active)
                                {
                                    allowed = userTeleportAnchor.AllowTeleportation(_user, ref raycastHitFeedback, maximumSlopeAngle);

                                    if (allowed)
                                    {
                                        targetPosition = userTeleportAnchor.transform.position;
                                        targetNormal = userTeleportAnchor.transform.up;

                                        _target = userTeleportAnchor;
                                        colliderFound = true;
                                        break;
                                    }
                                }

                                var passthrough = raycastHit.collider.GetComponent<ITeleporterPassThrough>();


                                // Only solid colliders stop the scan. A trigger, or a collider
                                // whose pass-through is active, is skipped so the next hit or
                                // segment is examined.
                                if (!raycastHit.collider.isTrigger && (passthrough == null || (passthrough != null && !passthrough.passThroughActive)))
                                {
                                    raycastHitFeedback = raycastHit;
                                    // Centre of the swept sphere at the moment of contact,
                                    // measured along the segment's direction.
                                    sphereHitCenter = s0 + deltaS.normalized * raycastHit.distance;

                                    var wall = raycastHit.collider.GetComponent<IUserWall>();

                                    // In the Teleportation pass an active wall gives a refused
                                    // landing at the contact sphere. The stairs or surface checks
                                    // below then run on the same hit and can override that result.
                                    if (pass == (int)RaycastPass.Teleportation)
                                    {
                                        if (wall != null && wall.active)
                                        {
                                            allowed = false;
                                            targetPosition = sphereHitCenter;
                                            targetNormal = raycastHitFeedback.normal;

                                            colliderFound = true;
                                        }
                                        

                                        // Stairs are recast with a sphere of the stairs' depth and
                                        // count only if that cast hits the same collider. The
                                        // target is pulled back from the hit point along the
                                        // stairs' direction by the user's radius. Example: radius
                                        // 0.3, direction (0,0,1) and hit (2,1,5) give (2,1,4.7).
                                        var userStairs = raycastHit.collider.GetComponent<IUserStairs>();
                                        if (userStairs != null)
                                        {
                                            var warpHit = new RaycastHit();

                                            if (Physics.SphereCast(s0, userStairs.depth, deltaS.normalized, out warpHit, deltaSMagnitude))
                                            {
                                                if (warpHit.collider == raycastHit.collider)
                                                {
                                                    raycastHitFeedback = warpHit;
                                                    radiusFeedback = userStairs.depth;

                                                    allowed = userStairs.AllowTeleportation(_user, ref warpHit, maximumSlopeAngle);

                                                    targetPosition = warpHit.point - userStairs.direction * _user.radius;
                                                    targetNormal = warpHit.normal;

                                                    if (allowed)
                                                    {
                                                        _target = userStairs;
                                                    }
                                                    else
                                                    {
                                                        _target = null;
                                                    }

                                                    colliderFound = true;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            var userTeleportation = raycastHit.collider.GetComponent<IUserTeleportation>();
                                            if (userTeleportation != null)
                                            {
                                                allowed = userTeleportation.AllowTeleportation(_user, ref raycastHitFeedback, maximumSlopeAngle);
                                                // The contact sphere centre is lowered or raised to
                                                // the contact point's height, so the marker sits on
                                                // the surface beneath the sphere.
                                                targetPosition = sphereHitCenter.Y(raycastHitFeedback.point.y);
                                                targetNormal = raycastHitFeedback.normal;

                                                if (allowed)
                                                {
                                                    _target = userTeleportation;
                                                }
                                                else
                                                {
                                                    _target = null;
                                                }

                                                colliderFound = true;
                                            }
                                        }

                                        // Stops reading further hits once a landing has been
                                        // decided for this segment.
                                        if (colliderFound)
                                        {
                                            break;
                                        }
                                    }

                                    if (pass == (int)RaycastPass.Redirection)
                                    {
                                        // An active wall truncates the flight. From this segment
                                        // on, samples are replaced by a vertical drop that starts
                                        // 0.01 short of the contact and is spaced by this
                                        // segment's length. Example: segment length 0.5, wall at
                                        // index 4, so samples 4, 5 and 6 sit at y, y−0.5 and
                                        // y−1.0.
                                        if (wall != null && wall.active)
                                        {
                                            allowed = false;
                                            targetPosition = sphereHitCenter;
                                            targetNormal = raycastHitFeedback.normal;

                                            lastActiveTrajectoryIndex = i;
                                            var lastActiveTrajectoryPosition = s0 + deltaS.normalized * (raycastHit.distance - 0.01f);

                                            for (int j = lastActiveTrajectoryIndex; j <= _trajectoryPositions.Count - 1; j++)
                                            {
                                                var Sj = lastActiveTrajectoryPosition;
                                                Sj.y = lastActiveTrajectoryPosition.y - deltaSMagnitude * (j - lastActiveTrajectoryIndex);

                                                _trajectoryPositions[j] = Sj;
                                            }
                                        }

                                    }
                                }

                                if (colliderFound)
                                {
                                    break;
                                }
                            }
                        }
                    }

                    // The arc is cut at the segment that found the target and ends exactly on the
                    // target. The break leaves this pass, and the next pass then skips all casts
                    // because colliderFound is set.
                    if (colliderFound)
                    {
                        _trajectoryPositions.RemoveRange(i, _trajectoryPositions.Count - i);
                        _trajectoryPositions.Add(targetPosition);

                        break;
                    }
                }
            }

            // If a wall bent the arc but nothing in the second pass accepted a landing, the arc is
            // trimmed at the wall and ends at the refused contact point set during redirection.
            if (!colliderFound && lastActiveTrajectoryIndex >= 0)
            {
                _trajectoryPositions.RemoveRange(lastActiveTrajectoryIndex, _trajectoryPositions.Count - lastActiveTrajectoryIndex);
                _trajectoryPositions.Add(targetPosition);
            }

            return allowed;
        }

        private bool UpdateTargetNone()
        {
            bool allowed = false;

            // Only an origin above the feet can produce a landing. The last two samples, both
            // above the feet, define the segment that is intersected with the plane through the
            // foot position, facing the user's up axis.
            if (transform.position.y > _user.footPosition.y)
            {
                // With fewer than two samples, the landing is refused and the target keeps its
                // previous value.
                if (_trajectoryPositions.Count > 1)
                {
                    Vector3 S = Vector3.zero;

                    Math3d.PlaneSegmentIntersection(out S, _trajectoryPositions[_trajectoryPositions.Count - 2], _trajectoryPositions[_trajectoryPositions.Count - 1], _user.transform.up, _user.footPosition);

                    targetPosition = S;
                    targetNormal = Vector3.up;

                    _trajectoryPositions.Add(targetPosition);
                    allowed = true;
                }
            }
            else
            {
                // With the origin at or below the feet, the arc collapses to the single foot point
                // and the landing is refused. A new list object replaces the old one here.
                _trajectoryPositions = new List<Vector3>() { _user.footPosition };

                targetPosition = _user.footPosition;
                targetNormal = Vector3.up;
            }

            return allowed;
        }

        private void CalcultateMaximalRange()
        {
            // 19.62 is twice 9.81, a fixed figure that is not read from Physics.gravity. For speed
            // 8 this gives 3.26, doubled to 6.52. Adding an origin-to-feet distance of 1.2 gives a
            // range of 7.72.
            float fallTime = initialSpeed * initialSpeed / 19.62f;
            float totalDuration = 2 * fallTime;

            _maximalRange = totalDuration + Vector3.Distance(transform.position, _user.footPosition);
        }

        private void CalculateTrajectoryPositions(float initialSpeed)
        {
            // Milliseconds to seconds: 60 becomes 0.06.
            float dt = deltaStepInMs / 1000;

            _trajectoryPositions.Clear();

            Vector3 s = transform.position;
            Vector3 v = transform.forward * initialSpeed;

            // The bound grows with every Add, so the loop runs until the first pass that adds no
            // sample. That happens when the range is exceeded or, for NONE, when a sample reaches
            // the feet. If the target type matches neither case, the list stays empty.
            for (int i = 0; i <= _trajectoryPositions.Count; i++)
            {
                // The cap is a straight-line distance from the origin, not the length travelled
                // along the arc.
                if (Vector3.Distance(transform.position, s) < _maximalRange)
                {
                    switch (_user.teleportTargetType)
                    {
                        case Teleport.Target.NONE:
                            // The first sample at or below foot height is not added, so every
                            // stored NONE sample lies above the feet.
                            if (s.y > _user.footPosition.y)
                            {
                                _trajectoryPositions.Add(s);

                                // Constant-acceleration step: position advances by v·dt + ½·g·dt²,
                                // then velocity gains g·dt.
                                s = s + v * dt + 0.5f * dt * dt * Physics.gravity;
                                v += Physics.gravity * dt;
                            }
                            break;
                        case Teleport.Target.FLOOR:
                            _trajectoryPositions.Add(s);

                            s = s + v * dt + 0.5f * dt * dt * Physics.gravity;
                            v += Physics.gravity * dt;
                            break;
                    }
                }
            }
        }

        // Display progress
        private void DrawProgress(float progress, float timeProgress, int progressIndex)
        {
            // Add missing progress items
            while (_progressItems.Count < _trajectoryPositions.Count - 1)
            {
                // One item per segment, so a list of n points needs n−1 items. New items start
                // inactive and are named by their index.
                var itemGameObject = _progressPrefab.InstantiateTo(_progressContainer.transform, $"Item {_progressItems.Count}");

                itemGameObject.SetActive(false);

                _progressItems.Add(new ProgressElement(itemGameObject));
            }

            if (_trajectoryPositions.Count > 0)
            {
                // Items beyond the current segment count are hidden but kept for later frames.
                for (int i = _trajectoryPositions.Count - 1; i < _progressItems.Count; i++)
                {
                    _progressItems[i].SetActive(false);
                }
            }

            if (!hit && _trajectoryPositions.Count > 0)
            {
                // Before the hit, the None marker grows with the sweep. For example, 5 of 10
                // segments elapsed gives half the target scale.
                _targetNone.transform.localScale = Vector3.Lerp(Vector3.zero, targetScale, timeProgress / _trajectoryPositions.Count);
            }

            if (_material == null)
            {
                // Fallback when no marker supplied a material this frame. The search includes
                // inactive children, since the None marker itself may be hidden.
                _material = _targetNone.gameObject.GetComponentInChildren<Renderer>(true).material;
            }

            for (int j = 0; j < _trajectoryPositions.Count - 1; j++)
            {
                // Only the segments the sweep has reached get an item. All visible items sit at
                // the same fraction along their own segments, so they move in step.
                if (j >= progressIndex)
                {
                    _progressItems[j].SetActive(false);
                }
                else
                {
                    if (!_progressItems[j].gameObject.activeSelf)
                    {
                        _progressItems[j].SetActive(true);
                    }

                    _progressItems[j].renderer.material = _material;
                    var size = progressItemSize * progressScale * Vector3.one;
                    _progressItems[j].transform.localScale = size;

                    _progressItems[j].transform.position = Vector3.Lerp(_trajectoryPositions[j], _trajectoryPositions[j + 1], progress);

                    if (orientProgressItem)
                    {
                        Vector3 direction = (_trajectoryPositions[j + 1] - _trajectoryPositions[j]).normalized;

                        // In the first half of a segment, the heading blends from the previous
                        // segment's direction at weight 0.5 to this segment's direction at 1.0,
                        // and the first item grows. For example, progress 0.25 gives it half size.
                        if (progress <= 0.5f)
                        {
                            if (j == 0)
                            {
                                _progressItems[j].transform.forward = direction;
                                _progressItems[j].transform.localScale = Vector3.Lerp(Vector3.zero, size, progress * 2);
                            }
                            else
                            {
                                var prevDirection = (_trajectoryPositions[j] - _trajectoryPositions[j - 1]).normalized;
                                _progressItems[j].transform.forward = Vector3.Lerp(prevDirection, direction, progress + 0.5f);
                            }

                        }
                        else
                        {
                            // In the second half, the heading blends toward the next segment's
                            // direction, and the last item shrinks. For example, progress 0.75
                            // gives it half size.
                            if (j == _trajectoryPositions.Count - 2)
                            {
                                _progressItems[j].transform.forward = direction;
                                _progressItems[j].transform.localScale = Vector3.Lerp(size, Vector3.zero, (progress - 0.5f) * 2);
                            }
                            else
                            {
                                var nextDirection = (_trajectoryPositions[j + 2] - _trajectoryPositions[j + 1]).normalized;
                                _progressItems[j].transform.forward = Vector3.Lerp(direction, nextDirection, progress - 0.5f);
                            }
                        }
                    }
                    else
                    {
                        // Without orientation, the first item grows and the last item shrinks over
                        // the whole segment. With a single segment both branches run, and the
                        // shrink is assigned last, so it wins.
                        if (j == 0)
                        {
                            _progressItems[j].transform.localScale = Vector3.Lerp(Vector3.zero, size, progress);
                        }

                        if (j == _trajectoryPositions.Count - 2)
                        {
                            _progressItems[j].transform.localScale = Vector3.Lerp(size, Vector3.zero, progress);
                        }

                        _progressItems[j].transform.rotation = Quaternion.identity;
                    }
                }
            }
        }

        void OnDrawGizmos()
        {
            // Shown only in play mode with a user. Red marks the target normal, translucent red
            // the contact sphere, and magenta the contact point at a radius of at most 0.01. Blue
            // marks each arc sample at the last cast radius.
            if (PlayMode.application.isPlaying && _user != null)
            {
                Color color = Color.red;

                Gizmos.color = color;
                Gizmos.DrawLine(targetPosition, targetPosition + targetNormal);

                color.a = 0.6f;

                Gizmos.color = color;

                Gizmos.DrawSphere(sphereHitCenter, radiusFeedback);

                color = Color.magenta;
                color.a = 0.9f;
                Gizmos.color = color;
                Gizmos.DrawSphere(raycastHitFeedback.point, Mathf.Min(radiusFeedback, 0.01f));

                color = Color.blue;
                color.a = 0.4f;
                Gizmos.color = color;

                for (int i = 0; i < _trajectoryPositions.Count; i++)
                {
                    Gizmos.DrawSphere(_trajectoryPositions[i], radiusFeedback);
                }
            }
        }

        /// <summary>
        /// Hides markers and items immediately, without tweens, and sets each marker to HIDDEN. It
        /// also empties the arc and resets the sweep start, material and target. The containers and
        /// adaptiveDuration are left unchanged.
        /// </summary>
        public void Clear()
        {
            if (_targetNone != null)
            {
                _targetNone.transform.localScale = Vector3.zero;
                _targetNone.SetActive(false);
            }

            if (_targetOk != null)
            {
                _targetOk.transform.localScale = Vector3.zero;
                _targetOk.SetActive(false);
            }

            if (_targetBad != null)
            {
                _targetBad.transform.localScale = Vector3.zero;
                _targetBad.SetActive(false);
            }

            for (int i = 0; i < _progressItems.Count; i++)
            {
                _progressItems[i].SetActive(false);
            }

            activeTime = 0;
            _trajectoryPositions.Clear();

            _material = null;
            _target = null;
        }

        /// <summary>
        /// Caches the transform and renderer of a pooled progress item so DrawProgress avoids
        /// repeated component lookups.
        /// </summary>
        private class ProgressElement
        {
            public GameObject gameObject { get; private set; }
            public Transform transform { get; private set; }
            public Renderer renderer { get; private set; }

            public ProgressElement(GameObject gameObject)
            {
                this.gameObject = gameObject;
                this.transform = gameObject.transform;
                this.renderer = gameObject.GetComponent<Renderer>();
            }

            public void SetActive(bool value)
            {
                gameObject.SetActive(value);
            }
        }

        /// <summary>
        /// Marker with a small visibility state machine: HIDDEN, SHOWING, VISIBLE, HIDING, then
        /// HIDDEN again. Only Show and Hide move it through the tweened states, while SetActive
        /// jumps straight to VISIBLE or HIDDEN.
        /// </summary>
        public class Target : ISequence
        {
            public GameObject gameObject;
            public VisibilityState state;

            private DG.Tweening.Sequence currentSequence;

            public Transform transform
            {
                get
                {
                    return gameObject.transform;
                }
            }

            /// <summary>
            /// Bypasses the tweens, so any running Show or Hide sequence keeps going and may later
            /// change state again.
            /// </summary>
            public void SetActive(bool value)
            {
                gameObject.SetActive(value);

                if (value)
                {
                    state = VisibilityState.VISIBLE;
                }
                else
                {
                    state = VisibilityState.HIDDEN;
                }
            }

            public bool activeInHierarchy
            {
                get
                {
                    return gameObject.activeInHierarchy;
                }
            }

            public bool visible
            {
                get
                {
                    // SHOWING counts as visible, so DoUpdate starts positioning and orienting the
                    // marker while it is still growing.
                    return state == VisibilityState.VISIBLE || state == VisibilityState.SHOWING;
                }
            }


            public bool Show(Vector3 scale, float duration, float delay = 0)
            {
                bool changed = false;

                // Accepted only from HIDDEN or HIDING. The object is reactivated when the tween
                // starts after its delay and becomes VISIBLE when the scale finishes. Returns true
                // only if a new tween was started.
                if (state == VisibilityState.HIDDEN || state == VisibilityState.HIDING)
                {
                    Kill();

                    state = VisibilityState.SHOWING;
                    currentSequence = DG.Tweening.DOTween.Sequence().SetDelay(delay).Append(gameObject.transform.DOScale(scale, duration))
                        .OnStart(() =>
                        {
                            gameObject.SetActive(true);
                        })
                        .OnComplete(() =>
                        {
                            state = VisibilityState.VISIBLE;
                        });

                    changed = true;
                }

                return changed;
            }

            public bool Hide(float duration, float delay = 0)
            {
                bool changed = false;

                // Accepted only from VISIBLE or SHOWING. The marker shrinks to zero, then becomes
                // HIDDEN and is deactivated on completion.
                if (state == VisibilityState.VISIBLE || state == VisibilityState.SHOWING)
                {
                    Kill();

                    state = VisibilityState.HIDING;
                    currentSequence = DG.Tweening.DOTween.Sequence().SetDelay(delay).Append(gameObject.transform.DOScale(Vector3.zero, duration))
                        .OnStart(() =>
                        {

                        })
                        .OnComplete(() =>
                        {
                            state = VisibilityState.HIDDEN;

                            gameObject.SetActive(false);
                        });

                    changed = true;
                }

                return changed;
            }

            /// <summary>
            /// Stops the current sequence, and with complete = true jumps it to its end.
            /// </summary>
            public void Kill(bool complete = false)
            {
                if (currentSequence != null)
                {
                    currentSequence.Kill(complete);
                }
            }

            public void Complete(bool withCallbacks = true)
            {
                if (currentSequence != null)
                {
                    currentSequence.Complete(withCallbacks);
                }
            }
        }

        /// <summary>
        /// Drives the Ok marker's outline height. It drops to 0, rises to 4 over a quarter of
        /// duration, and settles to 1 over a sixth of it. It then loops between 1 and 0.2 each
        /// duration, back and forth.
        /// </summary>
        public class TargetOutlineAnimation : ISequence
        {
            public float duration = 1;
            private DG.Tweening.Sequence currentSequence;

            private Transform outline;
            private bool _started;

            public bool started
            {
                get
                {
                    return _started;
                }

                private set
                {
                    _started = value;
                }
            }

            public TargetOutlineAnimation(Transform outline)
            {
                this.outline = outline;
            }

            public void Start(float delay)
            {
                // Set before any tween runs so DoUpdate, which checks started each frame, does not
                // restart the animation.
                started = true;

                Kill();



                DG.Tweening.DOTween.Sequence()
                    .SetDelay(delay)
                    .OnStart(() =>
                    {
                        outline.transform.localScale = outline.transform.localScale.Y(0);
                    })
                    .Append(outline.DOScaleY(4, duration / 4))
                    .Append(outline.DOScaleY(1, duration/6))
                    .OnComplete(() =>
                    {

                        // The looping sequence is created only after the intro finishes and is the
                        // one held in currentSequence.
                        Kill();

                        currentSequence = DG.Tweening.DOTween.Sequence()
                        .Append(outline.DOScaleY(0.2f, duration))
                        .SetLoops(-1, DG.Tweening.LoopType.Yoyo);
                    });
            }

            public void Stop()
            {
                // Clears the flag so that the next allowed landing in DoUpdate starts the
                // animation again.
                started = false;
                Kill();
            }

            public void Kill(bool complete = false)
            {
                if (currentSequence != null)
                {
                    currentSequence.Kill(complete);
                }
            }

            public void Complete(bool withCallbacks = true)
            {
                if (currentSequence != null)
                {
                    currentSequence.Complete(withCallbacks);
                }
            }
        }
        #region Logger
        private static ZALRAZO.Utils.Log.ILogger _logger;

        /// <summary>
        /// Debug logger
        /// </summary>
        public static ZALRAZO.Utils.Log.ILogger logger
        {
            get
            {
                // Fetched on first use from the registered ILogging provider. If none is
                // registered, the field stays null and the lookup is retried on every access.
                if (_logger == null)
                {
                    var loggingProvider = ZALRAZO.Utils.Implementator.Get<ILogging>();

                    if (loggingProvider != null)
                    {
                        _logger = loggingProvider.Get("UnityLogger", "TELEPORTER");
                    }
                }

                return _logger;
            }
        }

        #region Common
        #region Logging

        /// <summary>
        /// Because of the Conditional attribute, calls and their arguments are removed from builds
        /// unless DEBUG_TELEPORTER is defined. Raycast logging uses its own symbol.
        /// </summary>
        [Conditional("DEBUG_TELEPORTER")]
        public static void Log(string format, params object[] paramList)
        {
            logger.Info(format, paramList);
        }

        [Conditional("DEBUG_TELEPORTER_RAYCAST")]
        public static void LogRaycast(string format, params object[] paramList)
        {
            logger.Info(format, paramList);
        }

        [Conditional("DEBUG_TELEPORTER")]
        public static void LogWarning(string format, params object[] paramList)
        {
            logger.Warn(format, paramList);
        }

        [Conditional("DEBUG_TELEPORTER")]
        public static void LogError(string format, params object[] paramList)
        {
            logger.Error(format, paramList);
        }
        #endregion

        #endregion

        #endregion


        #region IGameObject

        /// <summary>
        /// Explicit IGameObject members forward to the MonoBehaviour's own transform, gameObject
        /// and enabled.
        /// </summary>
        Transform IGameObject.transform
        {
            get
            {
                return base.transform;
            }
        }

        GameObject IGameObject.gameObject
        {
            get
            {
                return base.gameObject;
            }
        }

        bool IGameObject.enabled
        {
            get
            {
                return base.enabled;
            }

            set
            {
                base.enabled = value;
            }
        }
        #endregion
    }
}
