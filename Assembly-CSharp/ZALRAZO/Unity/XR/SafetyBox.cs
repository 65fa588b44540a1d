/*
 * Container that moves each added item into the slot whose reference is that item's GameObject.
 * Add reparents the item under the slot and tweens its rotation, scale and position there along a
 * curved path. Only the most recent tween is kept in currentSequence, and Remove and Kill act on
 * it. AsyncInit sets the slot parent default and a MainAnchor child before reporting done.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using ZALRAZO.Core.Utils;
using ZALRAZO.Core.Utils.JSON;
using ZALRAZO.Core.Utils.Log;
using DG.Tweening;
using UnityEngine;

namespace ZALRAZO.Unity.XR {

    // USING LOG #define DEBUG_SAFETYBOX to compile this class with debug features

    [AddComponentMenu("ZALRAZO/Target/SafetyBox (Container) [ITargetDefault]")]
    public class SafetyBox : Container, ITargetDefault {
        public enum Mode {
            Filling,
            Using
        }

        [Header("Safety Box Settings")]
        public bool allowPicking = true;

        public Mode mode;

        public enum State {
            Ready,
        }

        public State state {
            get { return _state; }
        }
        [Tooltip("Parent of the SafetyBoxSlots, will take this transform if left void.")]
        public Transform slotParent;

        GameObject mainAnchor;
        private Sequence currentSequence;

        private State _state;

        /// <summary>
        /// Waits one frame, then sets asyncInitDone only after the defaults and anchor exist.
        /// </summary>
        public override IEnumerator AsyncInit() {
            yield return null;

            if (!slotParent)
                slotParent = this.transform;

            mainAnchor = new GameObject();
            mainAnchor.name = "MainAnchor";
            mainAnchor.transform.parent = this.transform;
            mainAnchor.transform.localPosition = Vector3.zero;

            asyncInitDone = true;
        }

        /// <summary>
        /// The item is reparented first, so the waypoints are in slot space and the path ends at
        /// the slot origin. The midpoint lies 80 to 100 percent of the way and 0.2 higher: from
        /// local (1,0,0) with offset 0.9 it is (0.1,0.2,0). The distance is clamped to 0.5 to 4
        /// before the item turns it into a duration.
        /// </summary>
        private Sequence MoveToSlot(ContainerItem item, SafetyBoxSlot slot) {
            item.transform.parent = slot.transform;

            float offset = UnityEngine.Random.Range(0.8f, 1f);
            Vector3 midPoint = Vector3.Lerp(item.transform.localPosition, Vector3.zero, offset);
            midPoint.y += 0.2f;
            Vector3[] waypoints = { item.transform.localPosition, midPoint, Vector3.zero };

            float distance = Vector3.Distance(item.transform.position, slot.transform.position);
            distance = Mathf.Clamp(distance, 0.5f, 4f);
            float duration = item.ComputeDurationAndResetSpeed(distance);

            Sequence sequence = DOTween.Sequence();
            sequence.Append(item.transform.DOLocalRotate(Vector3.zero, duration).SetEase(Ease.OutBounce));
            // Targets a unit localScale, so the item's world scale matches the slot's, as it now sits
            // under the slot's scale.
            sequence.Join(item.transform.DOScale(Vector3.one, duration).SetEase(Ease.OutBounce));
            sequence.Join(item.transform.DOLocalPath(waypoints, duration, PathType.CatmullRom, PathMode.TopDown2D, 10).SetEase(Ease.Linear));

            currentSequence = sequence;
            return sequence;
        }

        /// <summary>
        /// Stops any tween on the item before placing it. Only the first matching slot is used; if
        /// none matches, the item still counts as added but is not moved.
        /// </summary>
        public override bool Add(ContainerItem item) {
            bool added = false;
            if (base.Add(item)) {

                item.transform.DOKill();

                SafetyBoxSlot[] slots = slotParent.GetComponentsInChildren<SafetyBoxSlot>();
                for (int i = 0; i < slots.Length; i++) {
                    if (slots[i].reference == item.gameObject) {
                        MoveToSlot(item, slots[i]);
                        break;
                    }
                }
                added = true;
            }
            return added;
        }

        /// <summary>
        /// Drops the item from the list without calling the base, stops whichever placement tween
        /// started last, and always returns true.
        /// </summary>
        public override bool Remove(ContainerItem item) {
            items.Remove(item);
            this.Kill();

            return true;
        }

        /// <summary>
        /// With complete true the sequence jumps to its end pose before being killed.
        /// </summary>
        public void Kill(bool complete = false) {
            if (currentSequence != null)
                currentSequence.Kill(complete);
        }

        public void Complete(bool withCallbacks = true) {
            if (currentSequence != null)
                currentSequence.Complete(withCallbacks);
        }

        #region Interactions

        /// <summary>
        /// The non-short-circuit | runs both validations even when the first passes.
        /// </summary>
        public override bool OnPointer(PointerEvent pointer, IUserDevice userDevice = null) {
            return Target.ValidateInteraction(pointer, this, typeof(ITargetDefault), userDevice) |
                Target.ValidateInteraction(pointer, this, typeof(ITargetInteractive), userDevice);
        }

        protected override bool DoInteract(IUserDevice userDevice) {
            if (Target.ValidateDevice(this, typeof(ITargetDefault), userDevice)) {
                if (userDevice.input.IsButtonDown(ButtonID.Trigger)) {

                }
            }
            if (Target.ValidateDevice(this, typeof(ITargetInteractive), userDevice)) {
                if (userDevice.input.IsButtonDown(ButtonID.Trigger)) {

                }
            }
            return false;
        }

        private static ZALRAZO.Core.Utils.Log.ILogger _logger;
        /// <summary>
        /// Created lazily and retried on each access while no ILogging is found, so it can return
        /// null.
        /// </summary>
        public static ZALRAZO.Core.Utils.Log.ILogger logger {
            get {
                if (_logger == null) {
                    var logging = Implementator.Get<ILogging>();
                    if (logging != null)
                        _logger = logging.Get("UnityLogger",    "SAFETYBOX");
                }

                return _logger;
            }
        }

        [Conditional("DEBUG_SAFETYBOX")]
        private static void Log(string format, params object[] paramList) {
            logger.Info(format, paramList);
        }

        #endregion
    }
}
