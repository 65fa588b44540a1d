/*
 * Drives a clickable XR button or switch through four states, optionally moving and rotating it
 * with DOTween sequences and announcing each state with a sound, a notify message, an optional
 * tooltip label and the StateChanged event. AsyncInit waits one frame, fixes the start state for
 * push buttons, derives the rotation axis and the start and end positions, and may insert an
 * offset parent so moves run in a zero-rotation local frame. A primary-button press in DoInteract
 * calls Animate, which picks a behaviour from the button type. PrepareSequence builds the tween
 * whose start and completion callbacks walk the state setter through Opening or Closing to Opened
 * or Closed, and _currentSequence holds that tween until it completes or is killed. Pointer exit
 * restarts a closed push button, and the state is written to and replayed from JSON.
 */
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Audio;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Utils.JSON;
using ZALRAZO.Unity;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// A component that can be used to interact with a real button or a real switch.<br/>
    /// <remarks>
    /// This <see cref="XRTarget"/> <b>cannot be grabbed</b>. This behaviour can't have
    /// <see cref="XRTarget"/>'s other behaviours.
    /// </remarks>
    /// </summary>
    [DisallowMultipleComponent]
    public class ControlButton : TargetDefault, ISequence
    {
        #region Constants and static
        /// <summary>
        /// A constant used to set the Save Version of this <see cref="XRTarget"/>.
        /// </summary>
        protected const int __CONTROL_BUTTON_SAVE_VERSION = 1;

        /// <summary>
        /// Tooltip label for each of the four states; the setter and AsyncInit look labels up by
        /// key, so a state missing from this table would throw KeyNotFoundException while tooltip
        /// state display is on.
        /// </summary>
        private static readonly Dictionary<MoverState, string> _stateLabels = new()
        {
            {    MoverState.Opened,"Ouvert" },
            { MoverState.Opening, "Ouverture" },
            {    MoverState.Closed, "Fermé" },
            { MoverState.Closing, "Fermeture" }
        };
        #endregion

        #region Fields
        /// <summary>
        /// The current state of the controlButton
        /// </summary>
        [SerializeField, Tooltip("The current state of the controlButton")]
        private MoverState _state = MoverState.Closed;

        /// <summary>
        /// Will the state be displayed on tooltip?
        /// </summary>
        [SerializeField, Tooltip("Will the state be displayed on tooltip?")]
        private bool _useTooltipState = true;

        /// <summary>
        /// Will a DOTween animation be used?
        /// </summary>
        [SerializeField, Tooltip("Will a DOTween animation be used?")]
        private bool _useAnimation = true;

        /// <summary>
        /// The animation duration
        /// </summary>
        [SerializeField, Range(0.05f, 5f), Tooltip("The animation duration")]
        private float _animationDuration = 0.2f;

        /// <summary>
        /// The type of movement
        /// </summary>
        [SerializeField, Tooltip("The type of movement")]
        private Type _type = Type.NoMovement;

        private bool _longPress = false;

        /// <summary>
        /// Translation settings: AsyncInit turns the axis and distance into _startPosition and
        /// _endPosition, and the ease is applied to each DOLocalMove.
        /// </summary>
        [SerializeField] private bool _allowTranslation;
        [SerializeField] private MoverAxis _translationAxis = MoverAxis.Forward;
        [SerializeField, Range(0.0001f, 2f)] private float _translationValue = 0.05f;
        [SerializeField] private Ease _translationEase = Ease.Linear;

        /// <summary>
        /// Local positions at rest and at full travel, computed once in AsyncInit after any offset
        /// parent is inserted; the animations tween between these two points.
        /// </summary>
        private Vector3 _startPosition, _endPosition;

        /// <summary>
        /// Rotation settings: AsyncInit turns the axis into a unit vector, and the angle times that
        /// vector becomes the target local Euler angles passed to DOLocalRotate.
        /// </summary>
        [SerializeField] private bool _allowRotation;
        [SerializeField] private MoverAxis _rotationAxis = MoverAxis.Forward;
        [SerializeField] private float _rotationAngle;
        [SerializeField] private RotateMode _rotateMode;
        [SerializeField] private Ease _rotationEase = Ease.Linear;

        /// <summary>
        /// Unsigned unit axis set in AsyncInit; opposite directions such as Left and Right give the
        /// same vector, and the sign comes from the animation methods instead.
        /// </summary>
        private Vector3 _currentRotationAxis = Vector3.zero;

        /// <summary>
        /// One clip set per state; the state setter plays a random clip from the matching array at
        /// this transform each time that state is entered.
        /// </summary>
        [SerializeField] private AdvancedAudioClipID[] _openingClips, _openedClips, _closingClips, _closedClips;

        /// <summary>
        /// A <see cref="DOTween.Sequence"/> of the current animation.
        /// </summary>
        protected Sequence _currentSequence;
        #endregion

        #region Properties
        /// <summary> The type of the button. </summary>
        public Type type { get { return _type; } }

        /// <summary> The current state of this button. </summary>
        public MoverState state
        {
            get { return _state; }
            // Side effects run only on a real change, so assigning the current value again plays
            // no sound and raises no message or event.
            private set
            {
                if (_state != value)
                {
                    _state = value;

                    if (_useTooltipState)
                        tooltipData.tooltipText = _stateLabels[value];

                    // Each state has its own clip set and notify message, e.g. entering Opening
                    // plays an _openingClips clip and sends SWITCHING_ON.
                    switch (value)
                    {
                        case MoverState.Opened:
                            AudioManager.instance.PlayRandom(_openedClips, this.transform);
                            NotifyManager.SendMessage(this, Message.SWITCHED_ON);
                            break;
                        case MoverState.Opening:
                            AudioManager.instance.PlayRandom(_openingClips, this.transform);
                            NotifyManager.SendMessage(this, Message.SWITCHING_ON);
                            break;
                        case MoverState.Closed:
                            AudioManager.instance.PlayRandom(_closedClips, this.transform);
                            NotifyManager.SendMessage(this, Message.SWITCHED_OFF);
                            break;
                        case MoverState.Closing:
                            AudioManager.instance.PlayRandom(_closingClips, this.transform);
                            NotifyManager.SendMessage(this, Message.SWITCHING_OFF);
                            break;
                    }

                    // Subscriber exceptions are logged instead of thrown, so the DOTween callbacks
                    // that assign state still finish their remaining steps, such as clearing
                    // _currentSequence.
                    try
                    {
                        StateChanged?.Invoke(value);
                    }
                    catch (Exception exception)
                    {
                        Debug.LogException(exception);
                    }
                }
            }
        }

        public MoverAxis translationAxis { get { return _translationAxis; } }
        public Ease translationEase { get { return _translationEase; } }

        public MoverAxis rotationAxis { get { return _rotationAxis; } }
        public Ease rotationEase { get { return _rotationEase; } }
        #endregion

        #region Events
        /// <summary>
        /// The event called when the state is changed.
        /// </summary>
        public event MoverStateEvent StateChanged;

        /// <summary>
        /// The event invoked then the target recieve a long press
        /// </summary>
        public event TargetEvent LongPress;
        #endregion

        #region XRTarget
        /// <inheritdoc/>
        public override string asyncInitFamily
        {
            get { return "105_GENERAL_BEHAVIOURS"; }
        }
        /// <inheritdoc/>
        public override IEnumerator AsyncInit()
        {
            //This is lame but we must wait the full frame so the init
            //of the Movement target is called after and we can then override the state.
            yield return null;

            // Push buttons rest in Opened. The field is written directly, bypassing the setter, so
            // no sound, message or StateChanged event fires at startup.
            if (_type == Type.PushButton)
            {
                _state = MoverState.Opened;
            }

            // Only the axis line matters for rotation, so each pair of opposite axes maps to the
            // same positive unit vector.
            switch (rotationAxis)
            {
                case MoverAxis.Right:
                case MoverAxis.Left:
                    _currentRotationAxis = Vector3.right;
                    break;
                case MoverAxis.Up:
                case MoverAxis.Down:
                    _currentRotationAxis = Vector3.up;
                    break;
                case MoverAxis.Forward:
                case MoverAxis.Back:
                    _currentRotationAxis = Vector3.forward;
                    break;
            }

            // Translation keeps the sign of the axis, e.g. Back gives (0,0,-1). Vector3.one
            // remains only if the axis matches no case.
            Vector3 moveAxis = Vector3.one;
            switch (_translationAxis)
            {
                case MoverAxis.Right:
                    moveAxis = Vector3.right;
                    break;
                case MoverAxis.Up:
                    moveAxis = Vector3.up;
                    break;
                case MoverAxis.Forward:
                    moveAxis = Vector3.forward;
                    break;
                case MoverAxis.Left:
                    moveAxis = Vector3.left;
                    break;
                case MoverAxis.Down:
                    moveAxis = Vector3.down;
                    break;
                case MoverAxis.Back:
                    moveAxis = Vector3.back;
                    break;
            }
            // With a non-zero local rotation, a new parent named after this object takes over its
            // local position and rotation, and this object is reset to zero under it. The world
            // pose is unchanged, but later local moves along unit axes now follow the original
            // orientation, and the start position becomes zero.
            if (this.transform.localEulerAngles != Vector3.zero)
            {
                GameObject go = new(this.gameObject.name + "_offset");
                go.transform.SetParent(this.transform.parent);
                go.transform.SetLocalPositionAndRotation(this.transform.localPosition, this.transform.localRotation);
                this.transform.SetParent(go.transform);
                this.transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.Euler(Vector3.zero));
            }

            // Example: a start of (0,0,0) with Forward and _translationValue 0.05 gives an end of
            // (0,0,0.05).
            _startPosition = this.transform.localPosition;
            _endPosition = _startPosition + moveAxis * _translationValue;

            // The label is refreshed here because the push-button start state above did not pass
            // through the setter.
            if (_useTooltipState) { tooltipData.tooltipText = _stateLabels[_state]; }

            // Base initialisation runs last, once positions and axes are ready.
            yield return base.AsyncInit();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Perform animation
        /// </summary>
        public void Animate()
        {
            // Types with no case here, such as Translation, return without animating or changing
            // state. For the tweened types the state changes only when the sequence starts and
            // completes, not inside this call.
            switch (type)
            {
                case Type.NoMovement:
                    AnimateNoMovement();
                    break;
                case Type.Switch:
                    AnimateSwitch();
                    break;
                case Type.PushButton:
                    AnimatePushButton();
                    break;
            }
        }

        private void AnimateNoMovement()
        {
            // Toggles at once with no tween, e.g. Closed becomes Opened and any other state
            // becomes Closed, so the sound and message fire immediately.
            state = (state == MoverState.Closed) ? MoverState.Opened : MoverState.Closed;
        }

        private void AnimateSwitch()
        {
            Sequence seq = PrepareSequence();
            if (_allowTranslation)
            {
                // The target is chosen from the state before the sequence starts. A button that is
                // not Opened moves to its end, and an Opened one moves back to its start.
                if (state != MoverState.Opened)
                {
                    seq.Append(this.transform.DOLocalMove(_endPosition, _animationDuration).SetEase(_translationEase));
                }
                else
                {
                    seq.Append(this.transform.DOLocalMove(_startPosition, _animationDuration).SetEase(_translationEase));
                }
            }
            // Join makes the rotation play alongside the translation. The target is an absolute
            // local Euler angle, e.g. 30 degrees about forward rotates to (0,0,30) from a
            // non-Opened state and to (0,0,-30) from Opened, so the two positions mirror each
            // other around zero.
            if (_allowRotation)
            {

                if (state != MoverState.Opened)
                {
                    seq.Join(this.transform.DOLocalRotate(_currentRotationAxis * _rotationAngle, _animationDuration, _rotateMode).SetEase(_rotationEase));
                }
                else
                {
                    seq.Join(this.transform.DOLocalRotate(-_currentRotationAxis * _rotationAngle, _animationDuration, _rotateMode).SetEase(_rotationEase));
                }
            }
        }

        /// <summary>
        /// Push buttons rest in Opened at _startPosition. From Opened the sequence drives to the
        /// pressed end and its completion calls Animate again to start the return, while from any
        /// other state it drives back to the start.
        /// </summary>
        private void AnimatePushButton()
        {
            Sequence seq = PrepareSequence();

            if (_allowTranslation)
            {
                if (state != MoverState.Opened)
                {
                    seq.Append(this.transform.DOLocalMove(_startPosition, _animationDuration).SetEase(_translationEase));
                }
                else
                {
                    seq.Append(this.transform.DOLocalMove(_endPosition, _animationDuration).SetEase(_translationEase)).OnComplete(() => Animate());
                }
            }
            // Here rotation is appended, so it plays after the translation rather than with it,
            // and the angle signs are the reverse of AnimateSwitch.
            if (_allowRotation)
            {

                if (state != MoverState.Opened)
                {
                    seq.Append(this.transform.DOLocalRotate(-_currentRotationAxis * _rotationAngle, _animationDuration, _rotateMode).SetEase(_rotationEase));
                }
                else
                {
                    seq.Append(this.transform.DOLocalRotate(_currentRotationAxis * _rotationAngle, _animationDuration, _rotateMode).SetEase(_rotationEase)).OnComplete(() => Animate());
                }
            }
        }

        /// <summary>
        /// Builds the tween that each moving type fills in. DOTween plays it on a later update
        /// rather than inside this call, and its callbacks drive the state setter.
        /// </summary>
        private Sequence PrepareSequence()
        {
            // An unfinished tween is killed without completing, so its OnComplete never runs and
            // the Opening or Closing state it left behind is what OnStart flips next.
            if (state == MoverState.Opening || state == MoverState.Closing)
                this.Kill();

            Sequence sequence = DOTween.Sequence();
            sequence.OnStart(() =>
            {
                // Example: Opened or Opening becomes Closing; Closed or Closing becomes Opening.
                state = (state == MoverState.Opened || state == MoverState.Opening) ? MoverState.Closing : MoverState.Opening;
            });
            sequence.OnComplete(() =>
            {
                // Re-enables the collider that DoInteract disabled, then settles the state:
                // Opening ends in Opened, anything else in Closed.
                this.SetColliderActive(true, false);
                state = (state == MoverState.Opening) ? MoverState.Opened : MoverState.Closed;
                _currentSequence = null;
            });
            // Clears the reference when DOTween kills the sequence, so Kill, Complete and
            // OnPointerExit never act on a dead tween.
            sequence.OnKill(() =>
            {
                _currentSequence = null;
            });

            // Kept so that Kill, Complete, DoInteract and OnPointerExit can tell whether a tween
            // is running.
            _currentSequence = sequence;
            return sequence;
        }

        /// <summary>
        /// Kill the sequence.
        /// </summary>
        public void Kill(bool complete = false)
        {
            // With complete true, DOTween completes the sequence before killing it, so its
            // OnComplete settles the state; with false, the state stays in Opening or Closing.
            if (_currentSequence != null)
            {
                _currentSequence.Kill(complete);
                _currentSequence = null;
            }
        }

        /// <summary>
        /// Complete the sequence.
        /// </summary>
        public void Complete(bool withCallbacks = true)
        {
            if (_currentSequence != null)
            {
                // Jumps the tween to its end; with callbacks, the OnComplete from PrepareSequence
                // sets Opened or Closed and re-enables the collider.
                _currentSequence.Complete(withCallbacks);
                _currentSequence = null;
            }
        }
        #endregion

        #region Callbacks
        /// <inheritdoc/>
        protected override bool OnPointerExit(IUserDevice userDevice)
        {
            bool result = base.OnPointerExit(userDevice);
            // A push button left Closed is sent back when the pointer leaves: after the running
            // tween if there is one, otherwise at once.
            if (type == Type.PushButton && state == MoverState.Closed)
            {
                if (_currentSequence != null)
                {
                    _currentSequence.OnComplete(() => Animate());
                }
                else
                {
                    Animate();
                }
            }
            return result;
        }

        /// <inheritdoc/>
        protected override bool DoInteract(IUserDevice userDevice)
        {
            bool result = false;

            // Only a primary-button press counts; any other input returns false.
            if (userDevice.input.IsButtonDown(ButtonID.PrimaryButton))
            {
                // The collider stays off while a tween plays, blocking repeat presses until
                // OnComplete turns it back on. NoMovement and unhandled types create no sequence,
                // so for them the collider is restored straight away.
                this.SetColliderActive(false, false);
                this.Animate();
                if (_currentSequence == null)
                    this.SetColliderActive(true, false);
                result = true;
            }

            return result;
        }
        #endregion

        #region Save / Load
        /// <summary>
        /// Load a Control Button from save.
        /// </summary>
        public override void LoadFromJSON(JSONNode node)
        {
            base.LoadFromJSON(node);

            // A saved state that differs from the current one triggers a single Animate call
            // rather than an assignment, so the change plays with its tween, sounds and messages.
            // The comparison uses the enum's integer value as written by SaveToJSON.
            if (!string.IsNullOrEmpty(node["replayID"]))
            {
                if (node["state"].AsInt != (int)state)
                {
                    this.Animate();
                }
            }
            else
            {
                Debug.LogErrorFormat(base.gameObject, "The replayID of object {0} is empty", node["name"]);
            }
        }

        /// <summary>
        /// Save this button to a JSONNode.
        /// </summary>
        public override JSONNode SaveToJSON()
        {
            // Falls back to a new JSONClass when the base save returns null. The state is stored
            // as its integer value, including Opening or Closing if a tween is running.
            JSONNode node = base.SaveToJSON() ?? new JSONClass();
            node["name"] = this.name;
            node["state"].AsInt = (int)state;
            return node;
        }
        #endregion

        #region Replay
        /// <summary>
        /// Generate a Replay Id.
        /// </summary>
        public override void GenerateReplayId()
        {
            // A fixed prefix is prepended to an id from ReplayManager.
            ApplyNewReplayId(string.Format("@_023_{0}", ReplayManager.GenerateReplayId()));
        }
        #endregion

        #region Miscellaneous
        /// <summary>
        /// Unity calls this in the editor when the component loads or an inspector value changes,
        /// so every instance gets a replay id without a manual step.
        /// </summary>
        void OnValidate()
        {
            if (string.IsNullOrEmpty(_replayId))
            {
                GenerateReplayId();
            }
        }
        #endregion

        /// <summary>
        /// The type of a <see cref="ControlButton"/>.
        /// </summary>
        public enum Type
        {
            /// <summary> Useful if the button need to simulate a click but without a transform change / animation. </summary>
            NoMovement,
            /// <summary> The simplest transform change (more a move than a switch). </summary>
            Switch,
            /// <summary> A transform change using <see cref="DOTween"/> animation. </summary>
            PushButton,
            /// <summary> Use if you need a special <see cref="ControlButton"/> transform change. </summary>
            Translation = 10
        }

    }
}
