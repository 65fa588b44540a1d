/*
 * Rotates an object such as a door or lid between two stored local rotations, either by DOTween
 * animation or by dragging it with a tracked hand. Every rotation read or write goes through
 * GetPivotRotation/SetPivotRotation, which measure the pivot in root's space and swing this object
 * around the pivot's position. OnInteract is the entry point: a trigger press either toggles
 * open/close by state, or, while the device holds the target, locks it and builds a drag plane
 * that GrabMover follows on each call. On release the drag plane is dropped and the pose may snap
 * to the nearer limit. Open and Close keep _currentSequence and state in step with the running
 * tween.
 */
using System.Collections;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Core.Utils;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Utils.JSON;
using ZALRAZO.Core.Utils.Log;
using DG.Tweening;
using DG.Tweening.CustomPlugins;
using UnityEngine;
using Plane = ZALRAZO.Unity.Utils.Plane;

namespace ZALRAZO.Unity.XR {
    /// <summary>
    /// Component for a hinged part: open and close poses are whole Euler rotations, and the axis
    /// only shapes the hand drag.
    /// </summary>
    [AddComponentMenu("ZALRAZO/Target/Rotator (Mover) [ITargetDefault]")]
    public class RotatorMover : MoverBase {
        /// <summary>
        /// Only picks the drag plane normal in OnInteract; Open and Close tween to the full stored
        /// Euler rotations, not just this axis.
        /// </summary>
        [Tooltip("The rotation will occur aroud this local axis.")]
        public Axis axis = Axis.Y;

        /// <summary>
        /// Pivot rotation in root space (see GetPivotRotation) for the open pose; SetAsOpen
        /// captures it from the current pose.
        /// </summary>
        public Vector3 openedRotation;
        public Vector3 closedRotation;

        /// <summary>
        /// Reference space for the pivot rotation; Reset defaults it to the parent, and if it is
        /// null the pivot is measured in world space, since SetParent(null) makes it a root object.
        /// </summary>
        [Optional]
        public Transform root;

        /// <summary>
        /// The part that rotates, will generate a virtual one if left void.
        /// </summary>
        [Optional]
        public Transform pivot;

        public bool useQuaternions;

        /// <summary>
        /// Snap to the closest position when angle of movement falls below this value.
        /// </summary>
        public float snapAngle;
        /// <summary>
        /// Flips the grab arrow in GrabMover from grabTransform.right to its negative, which
        /// reverses which way the hand pulls the part.
        /// </summary>
        public bool inverseDirection;
        public bool inverseLimitsDirection;

        // Object grabbed by player to rotate, so it can be the parent or child of rotating object.
        private Transform grabTransform;
        /// <summary>
        /// Drag plane, created on trigger down while grabbed and cleared on trigger up; GrabMover
        /// moves nothing while it is null.
        /// </summary>
        private Plane plane;

        /// <summary>
        /// Unity calls Reset in the editor when the component is added or reset, so root starts as
        /// the direct parent.
        /// </summary>
        protected override void Reset() {
            root = this.transform.parent;
        }

        /// <summary>
        /// Applies onStart after base setup: the Immediate cases write the rotation and state
        /// directly, the Animate cases tween with Spring.None so there is no bounce back.
        /// </summary>
        public override IEnumerator AsyncInit() {
            yield return base.AsyncInit();

            switch (onStart) {
                case Init.ImmediateClose: {
                        pivotRotation = Quaternion.Euler(this.closedRotation);
                        state = State.Closed;
                    }
                    break;
                case Init.AnimateClose: {
                        Close(Spring.None);
                    }
                    break;
                case Init.ImmediateOpen: {
                        pivotRotation = Quaternion.Euler(this.openedRotation);
                        state = State.Opened;
                    }
                    break;
                case Init.AnimateOpen: {
                        Open(Spring.None);
                    }
                    break;
            }
        }

        protected void OnDrawGizmos() {
            if (plane != null)
                plane.DrawNormal();
        }

        private float BindAngle(float angle) {
            angle %= 360.0f;
            angle = angle > 0 ? angle : 360f + angle;
            return (angle) % 360.0f;
        }

        private float AngleBetween(float angle, float limit) {
            float between;
            float rotAngle = limit - angle;
            if (rotAngle < -180f)
                between = 360 + rotAngle;
            else if (rotAngle > 180)
                between = rotAngle - 360;
            else
                between = rotAngle;

            return between;
        }

        private void ClampToLimits(Axis axis) {
            int index = (int)axis;
            float angle = BindAngle(pivotRotation.eulerAngles[index]);
            float closedAngle = BindAngle(closedRotation[index]);
            float openedAngle = BindAngle(openedRotation[index]);

            float closedDelta = 0f;
            float openedDelta = 0f;

            closedDelta = AngleBetween(angle, closedAngle);
            openedDelta = AngleBetween(angle, openedAngle);

            float dir = 1f;
            if (inverseLimitsDirection)
                dir = -1f;

            if (Mathf.Abs(closedDelta) < Mathf.Abs(openedDelta)) {
                if (Mathf.Sign(closedDelta) == dir)
                    pivotRotation = Quaternion.Euler(closedRotation);
            } else {
                if (Mathf.Sign(openedDelta) == -dir)
                    pivotRotation = Quaternion.Euler(openedRotation);
            }
        }

        [ContextMenu("Snap")]
        private void Snap() {
            // Sums the signed per-axis Euler differences to each limit and takes the absolute
            // value; e.g. current (0,80,0), open (0,90,0), closed (0,0,0) gives 10 and 80, so with
            // snapAngle 15 it opens. In play mode it animates with spring, in the editor it sets
            // the pose at once.
            Vector3 currentAngles = GetPivotRotation().eulerAngles;
            float aToOpen = openedRotation.x - currentAngles.x +
                (openedRotation.y - currentAngles.y) +
                (openedRotation.z - currentAngles.z);
            float aToClosed = closedRotation.x - currentAngles.x +
                (closedRotation.y - currentAngles.y) +
                (closedRotation.z - currentAngles.z);

            aToOpen = Mathf.Abs(aToOpen);
            aToClosed = Mathf.Abs(aToClosed);

            if (aToOpen <= snapAngle && aToOpen <= aToClosed) {
                if (PlayMode.application.isPlaying)
                    Open(spring);
                else
                    ManualOpen();
            }

            if (aToClosed <= snapAngle && aToClosed <= aToOpen) {
                if (PlayMode.application.isPlaying)
                    Close(spring);
                else
                    ManualClose();
            }
        }

        /// <summary>
        /// Tweens through the getter and setter so each frame goes through the reparenting in
        /// SetPivotRotation; the target is the pivot, or this transform without one, so the tween
        /// can be found by that transform.
        /// </summary>
        private Tweener DOInternalRotate(Quaternion rotation, float duration) {
            var tween = DOTween.To(PureQuaternionPlugin.Plug(), () => GetPivotRotation(), x => SetPivotRotation(x), rotation, duration);
            if (pivot)
                tween.SetTarget(pivot);
            else
                tween.SetTarget(this.transform);
            return tween;
        }

        /// <summary>
        /// Temporarily parents the pivot under root so its localRotation is the rotation relative
        /// to root, then restores the old parent; SetParent keeps world pose by default, so nothing
        /// visibly moves. Without a pivot this is the plain local rotation.
        /// </summary>
        private Quaternion GetPivotRotation() {
            if (pivot) {
                Transform parent = pivot.parent;
                pivot.SetParent(root);
                Quaternion rotation = pivot.localRotation;
                pivot.SetParent(parent);
                return rotation;
            } else {
                return this.transform.localRotation;
            }
        }

        /// <summary>
        /// Parents the pivot under root, then this object under the pivot, so setting the pivot's
        /// rotation swings this object around the pivot's position. The pivot must leave this
        /// object first, as CreatePivot makes it a child, and the two cannot parent each other.
        /// Local scales are restored because reparenting recomputes them and can drift them.
        /// </summary>
        private void SetPivotRotation(Quaternion rotation) {
            if (pivot) {
                Transform parent = this.transform.parent;
                Transform pivotParent = pivot.parent;
                var scale = this.transform.localScale;
                var pivotScale = pivot.localScale;
                pivot.SetParent(root);
                this.transform.SetParent(pivot);
                pivot.localRotation = rotation;
                this.transform.SetParent(parent);
                this.transform.localScale = scale;
                pivot.SetParent(pivotParent);
                pivot.localScale = pivotScale;
            } else {
                // The tween setter can still fire after the transform is destroyed, so the write
                // is guarded.
                if (!this.transform.IsComponentDestroyed())
                    this.transform.localRotation = rotation;
            }
        }

        /// <summary>
        /// Every get and set runs the reparenting above, so reading this in a loop is not a plain
        /// field access.
        /// </summary>
        public Quaternion pivotRotation {
            get { return GetPivotRotation(); }
            set { SetPivotRotation(value); }
        }

        /// <summary>
        /// Projects the hand onto the drag plane and finds the rotation that turns the grab arrow
        /// toward that point, applied on top of the current pose. Slerp by deltaTime*speed moves
        /// part way each frame: speed 10 at 60 fps gives t of about 0.17, a sixth of the remaining
        /// turn.
        /// </summary>
        protected override void GrabMover(IUserDevice userDevice) {
            base.GrabMover(userDevice);

            if (plane != null) {
                var rayEnd = Math3d.ProjectPointOnPlane(plane.planeNormal, plane.planePoint, userDevice.activeUser.GetHand(userDevice.side).transform.position);
                var arrowDir = grabTransform.right;
                if (inverseDirection)
                    arrowDir = -arrowDir;

                var dirA = (rayEnd - grabTransform.position).normalized;

                Quaternion desiredRotation = Quaternion.FromToRotation(arrowDir, dirA) * pivotRotation;
                pivotRotation = Quaternion.Slerp(pivotRotation, desiredRotation, Time.deltaTime * speed);
                if (portal != null && portal.open == false)
                    portal.open = true;
            }
        }

        /// <summary>
        /// Creates an empty pivot at this object's pose as its child and returns it; returns null
        /// and changes nothing when a pivot already exists.
        /// </summary>
        public GameObject CreatePivot() {
            if (pivot == null) {
                pivot = new GameObject().transform;
                pivot.SetPositionAndRotation(this.transform.position, this.transform.rotation);
                pivot.name = "[AUTOGEN] Pivot@" + this.name;
                pivot.parent = this.transform;
                return pivot.gameObject;
            }
            return null;
        }

        /// <summary>
        /// DestroyImmediate lets this run from editor tooling outside play mode.
        /// </summary>
        public void DeletePivot() {
            GameObject.DestroyImmediate(pivot.gameObject);
            pivot = null;
        }

        /// <summary>
        /// If the base gives no sequence, the rotation is joined into a fresh one; otherwise it is
        /// appended after the base's steps. State is Opening until completion sets Opened, and
        /// Spring.Close makes it close again right away. Killing the sequence only clears
        /// _currentSequence and leaves state as Opening.
        /// </summary>
        public override Sequence Open(Spring spring) {
            bool created = false;
            Sequence sequence = base.Open(spring);
            if (sequence == null) {
                sequence = DOTween.Sequence();
                created = true;
            }

            var tw = DOInternalRotate(Quaternion.Euler(openedRotation), openingSpeed).SetEase(openingEase);
            if (created)
                sequence.Join(tw);
            else
                sequence.Append(tw);
            sequence.OnComplete(() => {
                this.state = State.Opened;
                _currentSequence = null;

                if (spring == Spring.Close)
                    Close(spring);
            });
            sequence.OnKill(() => { _currentSequence = null; });
            _currentSequence = sequence;
            this.state = State.Opening;
            return sequence;
        }

        /// <summary>
        /// Mirror of Open: ends in Closed, and Spring.Open makes it open again once closed.
        /// </summary>
        public override Sequence Close(Spring spring) {
            bool created = false;
            Sequence sequence = base.Close(spring);
            if (sequence == null) {
                sequence = DOTween.Sequence();
                created = true;
            }

            var tw = DOInternalRotate(Quaternion.Euler(closedRotation), closingSpeed).SetEase(closingEase);
            if (created)
                sequence.Join(tw);
            else
                sequence.Append(tw);

            sequence.OnComplete(() => {
                this.state = State.Closed;
                _currentSequence = null;

                if (spring == Spring.Open)
                    Open(spring);
            });
            sequence.OnKill(() => { _currentSequence = null; });
            _currentSequence = sequence;
            this.state = State.Closing;
            return sequence;
        }

        /// <summary>
        /// In play mode any running tween is killed before animating; outside play mode the pose
        /// and state are set at once instead of animated.
        /// </summary>
        public override void ManualOpen() {
            if (PlayMode.application.isPlaying) {
                this.Kill();
                this.Open(Spring.None);
            } else {
                pivotRotation = Quaternion.Euler(openedRotation);
                this.state = State.Opened;
            }
        }

        public override void ManualClose() {
            if (PlayMode.application.isPlaying) {
                this.Kill();
                this.Close(Spring.None);
            } else {
                pivotRotation = Quaternion.Euler(closedRotation);
                this.state = State.Closed;
            }
        }

        /// <summary>
        /// Captures the current root-relative rotation as the open pose, stored as Euler angles.
        /// </summary>
        public override void SetAsOpen() {
            openedRotation = GetPivotRotation().eulerAngles;
        }

        public override void SetAsClosed() {
            closedRotation = GetPivotRotation().eulerAngles;
        }

        /// <summary>
        /// Passes if the device is valid for ITargetDefault, or for ITargetInteractive when all
        /// devices are allowed. The button-down, button-up and drag sections all run in the same
        /// call, so a press while grabbed builds the plane and already drags once; the return value
        /// is the validation result.
        /// </summary>
        public override bool OnInteract(IUserDevice userDevice) {
            #region Validate inputs
            bool validate = false;
            if (_allowAllDevices) {
                validate |= Target.ValidateDevice(this, typeof(ITargetInteractive), userDevice);
            }
            validate |= Target.ValidateDevice(this, typeof(ITargetDefault), userDevice);
            #endregion

            if (validate) {
                #region Trigger button down logic
                if (userDevice.input.IsButtonDown(ButtonID.Trigger)) {
                    if (userDevice.targetGrabbed && _useGrabHandMovement) {
                        #region Trigger button down move logic
                        userDevice.targetLocked = true;
                        Kill();
                        if (plane == null) {
                            if (pivot) {
                                grabTransform = pivot;
                            } else {
                                grabTransform = this.transform;
                            }

                            // The plane normal comes from grabTransform's world orientation at
                            // grab time and stays fixed for the whole drag.
                            Vector3 normalPlane = Vector3.zero;
                            switch (axis) {
                                case Axis.X:
                                    normalPlane = grabTransform.right;
                                    break;
                                case Axis.Y:
                                    normalPlane = grabTransform.up;
                                    break;
                                case Axis.Z:
                                    normalPlane = grabTransform.forward;
                                    break;
                            }
                            plane = new Plane(normalPlane, grabTransform.position);
                        }
                        #endregion
                    } else {
                        #region Trigger button down open/close logic    
                        // Unknown does nothing; Opened and Moving close, Closed opens, and a
                        // running tween is killed and reversed.
                        switch (state) {
                            case State.Unknown:
                                break;
                            case State.Opened:
                                this.Close(spring);
                                break;
                            case State.Opening:
                                this.Kill();
                                this.Close(spring);
                                break;
                            case State.Closed:
                                this.Open(spring);
                                break;
                            case State.Closing:
                                this.Kill();
                                this.Open(spring);
                                break;
                            case State.Moving:
                                this.Close(spring);
                                break;
                        }
                        #endregion
                    }
                }
                #endregion

                #region Trigger button up logic
                if (userDevice.input.IsButtonUp(ButtonID.Trigger)) {
                    if (userDevice.targetLocked && _useGrabHandMovement) {
                        userDevice.targetLocked = false;
                        // A snapAngle of zero or less disables snapping on release.
                        if (snapAngle > 0)
                            Snap();
                        plane = null;
                    }
                }
                #endregion

                #region Grab movement
                if (userDevice.targetLocked && _useGrabHandMovement) {
                    GrabMover(userDevice);
                }
                #endregion
            }
            return validate;
        }

        /// <summary>
        /// Stores the state as an int, whether a pivot exists, and the rotation of the pivot or,
        /// without one, of this transform.
        /// </summary>
        public override JSONNode SaveToJSON() {
            JSONNode node = base.CreateDummySaveNode();

            node["state"].AsInt = (int)state;
            node["pivot"].AsBool = this.pivot != null;
            if (pivot) {
                SaveSystem.SaveSystemHelper.SaveTransformRotation(pivot, node);
            } else {
                SaveSystem.SaveSystemHelper.SaveTransformRotation(this.transform, node);
            }

            return node;
        }

        /// <summary>
        /// This override reads only the state: it acts just when the saved state differs and is
        /// Opened or Closed, so saved transitional states leave the pose as it is.
        /// </summary>
        public override void LoadFromJSON(JSONNode node) {
            base.LoadFromJSON(node);
            var node_state = (State)node["state"].AsInt;
            if (node_state != state) {
                if (node_state == State.Opened) {
                    this.ManualOpen();
                } else if (node_state == State.Closed) {
                    this.ManualClose();
                }
            }
        }

        /// <summary>
        /// Order X, Y, Z; OnInteract maps them to right, up and forward for the drag plane.
        /// </summary>
        public enum Axis {
            X,
            Y,
            Z
        }
    }
}
