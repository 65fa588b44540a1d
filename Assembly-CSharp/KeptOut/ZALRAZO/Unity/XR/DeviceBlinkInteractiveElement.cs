using ZALRAZO.Unity.XR.Highlight;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZALRAZO.Unity.XR {

    /// <summary>
    /// A device for XR is in charge of allowing an interaction with the world for a XRUser. It does not take care of the input.
    /// 
    /// 	•	Device: x, y, z, distance, item, hand, *input, *output, highlighting material.
    /// 
    /// 	•	Events: Activate (button X), Enter (enter item), Leave (leave item), OnInput ...
    /// 
    /// A Device is in charge of providing a way to interact with the world.
    /// We shall keep the x, y, z, distance, item, hand, highlighting material.
    /// input and output might be kept into a sub-device (input device controler, image visualization device (on-screen or 3D?)) - for now not clear.
    /// </summary>
    [AddComponentMenu("ZALRAZO/Devices/Blink (DeviceBlinkInteractiveElement)")]
    public class DeviceBlinkInteractiveElement : DeviceBase {

        /// <summary>
        /// BlinkingElements are reused: an inactive one is cleared and refilled before a new one is
        /// allocated.
        /// </summary>
        private List<BlinkingElements> _pool = new List<BlinkingElements>();

        public override List<Type> targetTypes {
            get {
                if (_targetTypes == null) {
                    _targetTypes = new List<Type> { typeof(ITargetInteractive) };
                }
                return _targetTypes;
            }
        }

        private ITargetInteractive _target = null;
        /// <summary>
        /// Nothing to release: the base clear has already emptied activeTargets.
        /// </summary>
        protected override void ClearTargets() {
        }

        public override Highlight.Color highlightColor { get { return Highlight.Color.Blue; } set {
                Debug.Log("Not implemented");
            } }
        public ITargetInteractive target {
            get {
                //IGameObjectHelper.IsDestroyed is inconrporated in the operator `==` of the unity object
                return _target;
            }
            set {
                // Highlight moves only on a change of target, so re-assigning the same target each
                // frame does not flicker.
                if (_target != value) {
                    // The old target is unhighlighted only if it still exists; a destroyed one is
                    // not removed from activeTargets.
                    if (!IGameObjectHelper.IsDestroyed(_target)) {
                        activeTargets.Remove(_target);
                        // remove highlight
                        NotifyManager.highlight.Off(_target.gameObject);
                    }
                    _target = value;
                    if (!IGameObjectHelper.IsDestroyed(_target)) {
                        activeTargets.Add(_target);
                        // add highlight
                        NotifyManager.highlight.On(_target.gameObject, highlightColor, true, true, Outline.Mode.OutlineAll);
                    }
                }
            }
        }

        void Update() {
            if (asyncInitDone) {
                // uptate existing ones
                for (int i = 0; i < _pool.Count; i++) {
                    _pool[i].Blink();

                    if (!_pool[i].active) {
                        _pool[i].Clear();
                        continue;
                    }
                }

                // Setting -1 makes the activeUser getter hand back the user on the same tick it
                // was assigned.
                activeTick = -1;

                if (!IGameObjectHelper.IsDestroyed(activeUser) && !activeUser.locked) {
                    // Raycast every frame keeps the hover highlight current even without a press.
                    target = RaycastWith<ITargetInteractive>();
                    if (input.buttonDown.Contains(ButtonID.Trigger)) {
                        // Dropping the hover target first removes its steady highlight so the
                        // blink is visible.
                        target = null;
                        // a ray cast hit has been detected
                        RaycastHit hit = activeHit;
                        // despite the things should be activeHit, having the same collider does not mean, they are the same object.
                        // for instance, for button and push collider
                        if (hit.collider) {
                            // search in the already existing pool
                            bool userFound = false;
                            for (int i = 0; i < _pool.Count; i++) {
                                if (!_pool[i].active) {
                                    // attach this collider object
                                    _pool[i].Clear();
                                    // Reused entries take the current global blink settings; newly
                                    // created ones below keep their own defaults.
                                    _pool[i].maxBlinkTime = GlobalXRSettings.blinkMaxTime;
                                    _pool[i].blinkRate = GlobalXRSettings.blinkFrequency;
                                    _pool[i].AddElement(hit.collider.gameObject, highlightColor, true, Outline.Mode.OutlineAll);
                                    userFound = true;
                                    break;
                                }
                            }
                            if (userFound == false) {
                                BlinkingElements b = new BlinkingElements();
                                b.AddElement(hit.collider.gameObject, highlightColor, true, Outline.Mode.OutlineAll);
                                _pool.Add(b);
                            }
                        }
                    }

                } else {
                    // reset
                    if (_pool != null && _pool.Count > 0) {
                        // Any blinks still running stop when the user is gone or locked.
                        for (int i = 0; i < _pool.Count; i++) {
                            if (_pool[i].active) {
                                _pool[i].Clear();
                            }
                        }
                    }
                }

            }
        }

        
        #region Record and Replay
        public override IReplayData replayData { get; set; } = null;
        #endregion
    }
}
