using System.Collections;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Utils.JSON;
using DG.Tweening;
using UnityEngine;

namespace ZALRAZO.Unity.XR {
    /// <summary>
    /// Mover that slides its transform between a closed and an opened local position (counterpart of RotatorMover).
    /// </summary>
    [AddComponentMenu("ZALRAZO/Target/Translator (Mover) [ITargetDefault]")]
    public class TranslatorMover : MoverBase {
        public Vector3 openedPosition;
        public Vector3 closedPosition;

        public override IEnumerator AsyncInit() {
            // Base init runs first, then the transform is put in its start state.
            yield return base.AsyncInit();

            switch (onStart) {
                // The immediate cases set the position and state without a tween. Values not
                // listed leave the transform as it is.
                case Init.ImmediateClose: transform.localPosition = closedPosition; state = State.Closed; break;
                case Init.AnimateClose: Close(Spring.None); break;
                case Init.ImmediateOpen: transform.localPosition = openedPosition; state = State.Opened; break;
                case Init.AnimateOpen: Open(Spring.None); break;
            }
        }

        /// <summary>
        /// With a Close spring, a completed opening closes again.
        /// </summary>
        public override Sequence Open(Spring spring) => Move(base.Open(spring), openedPosition, openingSpeed, openingEase, State.Opening, State.Opened, spring == Spring.Close ? (System.Action)(() => Close(spring)) : null);

        /// <summary>
        /// With an Open spring, a completed closing opens again.
        /// </summary>
        public override Sequence Close(Spring spring) => Move(base.Close(spring), closedPosition, closingSpeed, closingEase, State.Closing, State.Closed, spring == Spring.Open ? (System.Action)(() => Open(spring)) : null);

        Sequence Move(Sequence sequence, Vector3 position, float duration, Ease ease, State moving, State reached, System.Action then) {
            // When base returns null, a new sequence is created and the move is joined. Otherwise
            // the move is appended after base's steps.
            bool created = sequence == null;
            if (created) sequence = DOTween.Sequence();
            // The speed field is passed as the tween duration, in seconds.
            var tw = transform.DOLocalMove(position, duration).SetEase(ease);
            if (created) sequence.Join(tw); else sequence.Append(tw);
            // Completion sets the reached state and then runs the spring. A kill only clears
            // _currentSequence, leaving the state at Opening or Closing.
            sequence.OnComplete(() => { state = reached; _currentSequence = null; then?.Invoke(); });
            sequence.OnKill(() => { _currentSequence = null; });
            _currentSequence = sequence;
            // The moving state is set once the sequence is built.
            state = moving;
            return sequence;
        }

        public override void ManualOpen() {
            // In play mode, the running move is killed first so two tweens never drive the
            // position. In edit mode, the position is set at once.
            if (PlayMode.application.isPlaying) { Kill(); Open(Spring.None); }
            else { transform.localPosition = openedPosition; state = State.Opened; }
        }

        public override void ManualClose() {
            if (PlayMode.application.isPlaying) { Kill(); Close(Spring.None); }
            else { transform.localPosition = closedPosition; state = State.Closed; }
        }

        /// <summary>
        /// Captures the current local position as the opened position.
        /// </summary>
        public override void SetAsOpen() => openedPosition = transform.localPosition;

        public override void SetAsClosed() => closedPosition = transform.localPosition;

        public override bool OnInteract(IUserDevice userDevice) {
            bool validate = Target.ValidateDevice(this, typeof(ITargetDefault), userDevice);
            // The validation result is returned even without a press. A press closes from Opened
            // or Opening and opens from any other state.
            if (validate && userDevice.input.IsButtonDown(ButtonID.Action)) {
                Kill();
                if (state == State.Opened || state == State.Opening) Close(spring); else Open(spring);
            }
            return validate;
        }

        public override JSONNode SaveToJSON() {
            JSONNode node = CreateDummySaveNode();
            // The state is saved as an int.
            node["state"].AsInt = (int)state;
            return node;
        }

        public override void LoadFromJSON(JSONNode node) {
            base.LoadFromJSON(node);
            var nodeState = (State)node["state"].AsInt;
            // Only Opened and Closed are restored; any other saved state leaves the transform as
            // it is.
            if (nodeState == State.Opened) ManualOpen(); else if (nodeState == State.Closed) ManualClose();
        }
    }
}
