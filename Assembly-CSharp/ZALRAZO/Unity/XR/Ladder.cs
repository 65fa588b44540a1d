/*
 * Lets a user climb: a user is attached when it collides with the ladder or grabs it with a hand
 * whose targetGrabbed flag is set. While attached and no detaching teleport is pending, Update
 * runs LadderUpdate, which moves a ClassicUser along the chosen local axis from its right stick
 * and moves other users by the vertical offset of the grabbing hand, then DetachUserUpdate checks
 * exit input, the bottom, the top and distance. Detaching at an end teleports the user and waits
 * for a teleport-finished message before clearing attachedUser, with _operationDone holding off
 * updates and re-attachment meanwhile.
 */
using ZALRAZO.Core.Unity.Validator;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Unity;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// A climbable ladder.<br></br>
    /// <br></br>
    /// 
    /// - a classic user climbs along <see cref="direction"/> with its input<br></br>
    /// - other users climb by grabbing the ladder with a hand<br></br>
    /// - the user is detached at the top, at the bottom, when too far or on release<br></br>
    /// </summary>
    public class Ladder : TargetBase, ITargetDefault, IUserWall, ISequence
    {
        public bool visible { get; set; }
        public enum Direction
        {
            Forward,
            Back,
            Left,
            Right,
            Up,
            Down
        }


        /// <summary>
        /// When true, non-classic users may also leave with the back button; classic users always
        /// can.
        /// </summary>
        public bool useRelease = false;

        /// <summary>
        /// When false, the top check is skipped and only the distance check can detach the user at
        /// the upper end.
        /// </summary>
        public bool autoDetachOnTop = true;
        /// <summary>
        /// Used to set the 'climbing' speed if this ladder has direction.
        /// </summary>
        [Range(0.1f, 2.0f)]
        public float climbingSpeedMultiplier = 1f;
        /// <summary>
        /// The max distance before the user detach itself.<br></br>
        /// Distance is calculated between the closest point on bounds from the user's position (footPosition).
        /// </summary>
        [Range(0.1f, 2.0f)]
        public float detachRange = 0.5f;


        [Header("Classic settings")]

        /// <summary>
        /// Choose a direction if you want to move in a specific direction.<br></br>
        /// <br></br>
        /// Use the <see cref="Ladder.direction"/> with the <see cref="ClassicUser"/>'s user.
        /// </summary>
        public Direction direction = Direction.Up;
        /// <summary>
        /// Teleport target when the user climbs past the top of the box; also drawn as a gizmo.
        /// </summary>
        [Required]
        public Transform defaultTopPosition;
        /// <summary>
        /// Teleport target when the user's feet drop below this height; the bottom check reads its
        /// position directly.
        /// </summary>
        [Required]
        public Transform defaultBottomPosition;

        public bool alwaysDrawGizmos = false;

        /// <summary>
        /// Read and written only through attachedUser, whose setter applies the flying and
        /// navigation side effects.
        /// </summary>
        private IUser _attachedUser;
        /// <summary>
        /// The hand device that grabbed the ladder; cleared when its grab button is released, which
        /// stops hand-driven climbing but leaves the user attached.
        /// </summary>
        private IUserDevice _grabingDevice;
        private Sequence _currentSequence;
        private BoxCollider _boxCollider;
        /// <summary>
        /// Hand position captured in DoInteract and assigned nowhere else, so the hand offset is
        /// measured from the grab point every frame.
        /// </summary>
        private Vector3 _positionPointA;
        private Vector3 _positionPointB;
        private Vector3 _vectorBetweenAAndB;
        /// <summary>
        /// Closest point on the box bounds to the user's feet, kept for the gizmo sphere.
        /// </summary>
        private Vector3 _ptOnBounds;
        /// <summary>
        /// The user's direction when attached; exit input steps the user 0.5 units opposite to it.
        /// </summary>
        private Vector3 _initialDirection;
        /// <summary>
        /// Last movement axis for a classic user, also drawn as a gizmo line.
        /// </summary>
        private Vector3 _translationDir;


        /// <summary>
        /// Park the operation when not done.
        /// </summary>
        private bool _operationDone = true;


        /// <summary>
        /// Unity events.
        /// </summary>
        private void Start()
        {
            // Without a BoxCollider, classic movement and the top and distance checks are skipped.
            _boxCollider = GetComponent<BoxCollider>();
        }
        private void Update()
        {
            // Paused while a detaching teleport runs so the user is not moved against it.
            if (active && attachedUser != null && _operationDone)
            {
                LadderUpdate();
            }
        }
        private void OnDrawGizmosSelected()
        {
            // Exactly one of the two gizmo callbacks draws, depending on alwaysDrawGizmos.
            if (alwaysDrawGizmos == false)
            {
                CustomDrawGizmos();
            }
        }
        private void OnDrawGizmos()
        {
            if (alwaysDrawGizmos)
            {
                CustomDrawGizmos();
            }
        }


        public void MoveToDefaultTopPosition()
        {
            // Acts only in play mode with a user attached; otherwise does nothing.
            if (PlayMode.application.isPlaying)
            {
                if (attachedUser != null)
                {
                    TeleportAndDetachUser(defaultTopPosition.position);

                }
            }
        }
        public void MoveToDefaultBottomPosition()
        {
            if (PlayMode.application.isPlaying)
            {
                if (attachedUser != null)
                {
                    TeleportAndDetachUser(defaultBottomPosition.position);
                }
            }
        }


        /// <summary>
        /// Update every frame user ladder climbing.
        /// </summary>
        private void LadderUpdate()
        {
            if (attachedUser is ClassicUser)
            {
                if (_boxCollider != null)
                {
                    // Find the direction of the movement.
                    _translationDir = Vector3.zero;
                    // Maps the enum to this object's local axes, so rotating the ladder rotates
                    // the climb direction.
                    switch (direction)
                    {
                        case Direction.Forward:
                            _translationDir = transform.forward;
                            break;
                        case Direction.Back:
                            _translationDir = -transform.forward;
                            break;
                        case Direction.Left:
                            _translationDir = -transform.right;
                            break;
                        case Direction.Right:
                            _translationDir = transform.right;
                            break;
                        case Direction.Up:
                            _translationDir = transform.up;
                            break;
                        case Direction.Down:
                            _translationDir = -transform.up;
                            break;
                    }

                    //Compute the effect of the angle on the speed movement (the more it's vertical, the slower).
                    float angle = 0;
                    float speedModified = climbingSpeedMultiplier;
                    if (angle > 0 && angle < 90)
                    {
                        var t = Mathf.InverseLerp(90, 0, angle);
                        speedModified *= Mathf.Sqrt(t);
                    }
                    else if (angle > 90 && angle < 180)
                    {
                        var t = Mathf.InverseLerp(90, 180, angle);
                        speedModified *= -Mathf.Sqrt(t);
                    }

                    // Get the desire factor of the movement from the user
                    float vertAxis = attachedUser.input.right.axisVertical * GlobalClassicUserSettings.translateSpeed;

                    // Compute actual offset of user position.
                    float offsetDelta = speedModified * vertAxis;
                    // Speed is multiplier times stick axis times the global translate speed: with
                    // 1, 0.5 and 2 the user moves 1 unit/s along the axis, or 0.02 units in a 0.02
                    // s frame; pulling the stick back reverses it.
                    Vector3 translation = offsetDelta * _translationDir;

                    // Apply translation.
                    attachedUser.transform.Translate(translation * Time.deltaTime, Space.World);
                }
            }
            else // Virtual hand user.
            {
                if (_grabingDevice != null)
                {
                    // The hand's current position minus its position at grab time gives the
                    // offset.
                    _positionPointB = attachedUser.GetHand(_grabingDevice.side).transform.position;
                    _vectorBetweenAAndB = _positionPointB - _positionPointA;
                    float newOffsetUpOrDown = _vectorBetweenAAndB.y * climbingSpeedMultiplier;
                    // Only height changes: raising the hand 0.1 above the grab point with
                    // multiplier 1 lowers the user by 0.1, and lowering the hand raises the user.
                    attachedUser.transform.position = new Vector3(attachedUser.transform.position.x, attachedUser.transform.position.y - newOffsetUpOrDown, attachedUser.transform.position.z);
                    // Letting go ends hand climbing but not attachment; detachment still comes
                    // from DetachUserUpdate.
                    if (_grabingDevice.input.IsButtonUp(ButtonID.Grab))
                    {
                        _grabingDevice = null;
                    }
                }
            }

            // Runs every frame for both user kinds, after any movement.
            DetachUserUpdate();
        }
        private void DetachUserUpdate()
        {
            // Only when use release
            if (useRelease || attachedUser is ClassicUser)
            {
                // Detach user with input.
                bool exitLadderRight = attachedUser.input.right.IsButtonDown(ButtonID.ui_back); // Confirm ? B
                bool exitLadderLeft = attachedUser.input.left.IsButtonDown(ButtonID.ui_back);    // Confirm ? Y
                if (exitLadderRight || exitLadderLeft)
                {
                    // Set next position a bit in front of the user.
                    // Needed to help grounded movement comparer to avoid a status mismatch.
                    Vector3 position = attachedUser.transform.position - _initialDirection.normalized * 0.5f;
                    // Leaves through a teleport to a point 0.5 units back along the initial
                    // facing, so detachment happens only once the teleport completes.
                    TeleportAndDetachUser(position);
                    return;
                }
            }
            // End ladder movement, we are at the end of the ladder.
            if (attachedUser.footPosition.y - defaultBottomPosition.position.y < 0)
            {
                if (defaultBottomPosition)
                {
                    // Feet below the bottom transform's height send the user to that transform.
                    MoveToDefaultBottomPosition();
                    return;
                }
                Vector3 position = attachedUser.transform.position;
                position.y += attachedUser.stepHeight;
                TeleportAndDetachUser(position);
                return;
            }

            // Detach users by distance, whatever the orientation of the ladder.
            if (_boxCollider == null)
            {
                return;
            }
            // ClosestPointOnBounds works on the axis-aligned world bounds of the box, so on a
            // tilted ladder the tested volume is larger than the box itself.
            _ptOnBounds = _boxCollider.ClosestPointOnBounds(attachedUser.footPosition);
            // Top test: the closest bounds point sits lower than the feet minus the radius, i.e.
            // the feet are above the box top by more than the radius; top 3, radius 0.3 and feet
            // at 3.4 give 3 < 3.1.
            if (autoDetachOnTop && (_ptOnBounds.y < attachedUser.footPosition.y - attachedUser.radius))
            {
                // With no top transform set, nothing happens this frame and the distance check is
                // not reached either.
                if (defaultTopPosition)
                {
                    MoveToDefaultTopPosition();
                    return;
                }
            }
            else if (Vector3.Distance(attachedUser.footPosition, _ptOnBounds) > detachRange)
            {
                // Detaches in place without a teleport; the setter clears flying and unlocks
                // navigation.
                attachedUser = null;
            }
        }

        private void CustomDrawGizmos()
        {
            if (attachedUser != null)
            {
                Color color = Color.red;
                color.a = 0.8f;
                float radius = 1.05f;
                Gizmos.color = color;
                Gizmos.DrawSphere(_ptOnBounds, radius);
            }
            if (_translationDir != Vector3.zero)
            {
                Gizmos.color = Color.green;
                Gizmos.DrawLine(transform.position, _translationDir * 10);
            }
            if (defaultTopPosition)
            {
                Color color = Color.red;
                color.a = 0.8f;
                float size = 0.05f;

                Gizmos.color = color;
                Vector3 position = defaultTopPosition.position;
                position.y += size / 2;
                // The cube sits on top of the marker and the label just above it.
                Gizmos.DrawCube(position, Vector3.one * size);

                position.y += size;
                GizmosUtils.DrawText("Ladder top", position);
            }
            if (defaultBottomPosition)
            {
                Color color = Color.red;
                color.a = 0.8f;
                float size = 0.05f;

                Gizmos.color = color;
                Vector3 position = defaultBottomPosition.position;
                position.y += size / 2;
                Gizmos.DrawCube(position, Vector3.one * size);

                position.y += size;
                GizmosUtils.DrawText("Ladder bottom", position);
            }
        }


        private void TeleportAndDetachUser(Vector3 newPosition)
        {
            // Ignores requests while a previous detaching teleport is still pending.
            if (!_operationDone)
                return;

            attachedUser.TeleportTo(newPosition, 2f, null, Teleport.Type.straight, transform.position);
            attachedUser.activeNavigation.locked = true; // Avoid navigation getting better of the teleport and undoing it
            // From here until the teleport-finished message, Update, OnCollision and further
            // detaches are held off.
            _operationDone = false;
            Message.OnMessageDelegate messageDelegate = null;
            messageDelegate = (MonoBehaviour sender, string message, object[] parameters) =>
            {
                // Reacts to the first such message from any sender, then removes itself.
                if (message == "user_teleport_post")
                {
                    NotifyManager.instance.OnMessage -= messageDelegate;
                    attachedUser.activeNavigation.locked = false;
                    // Clearing the user through the setter also turns its flying off.
                    attachedUser = null;
                    _operationDone = true;
                }
            };
            NotifyManager.instance.OnMessage += messageDelegate;
        }


        public IUser attachedUser
        {
            get
            {
                return _attachedUser;
            }
            set
            {
                // Assigning the user already attached does nothing.
                if (_attachedUser != value)
                {
                    if (_attachedUser != null)
                    {
                        // The previous user gets flying off and navigation unlocked before the new
                        // one is set up.
                        _attachedUser.flying = false;
                        _attachedUser.activeNavigation.locked = false;
                    }

                    _attachedUser = value;
                    if (_attachedUser != null)
                    {
                        _initialDirection = _attachedUser.direction;

                        _attachedUser.flying = true;
                        // Navigation is locked only for a ClassicUser, whose movement then comes
                        // from LadderUpdate; other users keep their navigation.
                        _attachedUser.activeNavigation.locked = _attachedUser is ClassicUser;
                    }
                }
            }
        }

        public bool OnCollision(IUser user, RaycastHit hit)
        {
            if (_operationDone)
            {
                // Touching the ladder attaches the user unless a detaching teleport is pending.
                attachedUser = user;
            }
            return false; //Indication on "whatever we need to passthrough"
        }

        public float friction
        {
            get
            {
                return 0f;
            }
        }
        public void Kill(bool complete = false)
        {
            // Forwards to _currentSequence only when one is set.
            if (_currentSequence != null)
            {
                _currentSequence.Kill(complete);
            }
        }
        public void Complete(bool withCallbacks = true)
        {
            if (_currentSequence != null)
            {
                _currentSequence.Complete(withCallbacks);
            }
        }


        #region ITargetDefault Functions
        public override bool OnPointer(PointerEvent pointer, IUserDevice userDevice)
        {
            bool allowed = false;
            // Stay is always allowed; values other than Enter, Stay and Exit return false.
            switch (pointer)
            {
                case PointerEvent.Enter:
                    {
                        allowed = OnPointerEnter(userDevice);
                        break;
                    }
                case PointerEvent.Stay:
                    {
                        allowed = true;
                        break;
                    }
                case PointerEvent.Exit:
                    {
                        allowed = OnPointerExit(userDevice);
                        break;
                    }
            }
            return allowed;
        }
        private bool OnPointerEnter(IUserDevice userDevice = null)
        {
            bool enabled = false;
            if (Target.ValidateInteraction(PointerEvent.Enter, this, typeof(ITargetDefault), userDevice))
            {
                // Enter is accepted only when the device's targetGrabbed flag is set.
                if (userDevice.targetGrabbed)
                {
                    enabled = true;
                }
            }
            return enabled;
        }
        private bool OnPointerExit(IUserDevice userDevice = null)
        {
            bool enabled = false;
            if (Target.ValidateInteraction(PointerEvent.Exit, this, typeof(ITargetDefault), userDevice))
            {
                enabled = true;
            }
            return enabled;
        }
        protected override bool DoInteract(IUserDevice userDevice)
        {
            if (Target.ValidateDevice(this, typeof(ITargetDefault), userDevice))
            {
                // Attaches only on the frame the grab button goes down with targetGrabbed set;
                // this path does not check _operationDone.
                if (userDevice.input.IsButtonDown(ButtonID.Grab))
                {
                    if (userDevice.targetGrabbed)
                    {
                        _grabingDevice = userDevice;
                        attachedUser = _grabingDevice.activeUser;

                        // Stores the hand position that LadderUpdate measures climbing offsets
                        // from.
                        _positionPointA = attachedUser.GetHand(_grabingDevice.side).transform.position;
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion

        #region Logger
        private static Core.Utils.Log.ILogger _logger;
        public static Core.Utils.Log.ILogger logger
        {
            get
            {
                // Fetched lazily on first use; if no ILogging is available it stays null and is
                // looked up again next time.
                if (_logger == null)
                {
                    var logging = Core.Utils.Implementator.Get<Core.Utils.Log.ILogging>();
                    if (logging != null)
                    {
                        _logger = logging.Get("UnityLogger", "LADDER");
                    }
                }
                return _logger;
            }
        }
        /// <summary>
        /// Calls to these three methods, argument evaluation included, are removed from builds that
        /// do not define DEBUG_LADDER.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG_LADDER")]
        public static void Log(string format, params object[] paramList)
        {
            logger.Info(format, paramList);
        }
        [System.Diagnostics.Conditional("DEBUG_LADDER")]
        public static void LogWarning(string format, params object[] paramList)
        {
            logger.Warn(format, paramList);
        }
        [System.Diagnostics.Conditional("DEBUG_LADDER")]
        public static void LogError(string format, params object[] paramList)
        {
            logger.Error(format, paramList);
        }
        #endregion
    }
}
