using System;
using System.Collections.Generic;
using UnityEngine;
using ZALRAZO.Unity.XR.Highlight;

namespace ZALRAZO.Unity.XR {

    /// <summary>
    /// A device is in charge of allowing an interaction with the world for a XRUser. It does not take care of the input.
    /// 
    /// 	•	Device: x, y, z, distance, item, hand, *input, *output, highlighting material.
    /// 
    /// 	•	Events: Activate (button X), Enter (enter item), Leave (leave item), OnInput ...
    /// 
    /// A Device is in charge of providing a way to interact with the world.
    /// We shall keep the x, y, z, distance, item, hand, highlighting material.
    /// input and output might be kept into a sub-device (input device controler, image visualization device (on-screen or 3D?)) - for now not clear.
    /// </summary>
    [AddComponentMenu("ZALRAZO/Devices/Default (DeviceDefault)")]
    public class DeviceDefault : DeviceBase {

        /// <summary>
        /// One target id per frame is recorded and replayed from this buffer.
        /// </summary>
        ReplayData<FrameData> data = new ReplayData<FrameData>();

        private ITargetDefault _target = null;
        [SerializeField]
        private Highlight.Color _highlightColor = Highlight.Color.White;
        /// <summary>
        /// The cache is dropped only after a successful save, so a frame the buffer rejects reuses
        /// the same object next time.
        /// </summary>
        FrameData _frameDataCache = null;

        protected override void ClearTargets () {
            target = null;
        }

        public override List<Type> targetTypes {
            get {
                if(_targetTypes == null) {
                    _targetTypes = new List<Type> { typeof(ITargetDefault) };
                }
                return _targetTypes;
            }
        }
        public ITargetDefault target {
            get {
                //IGameObjectHelper.IsDestroyed is inconrporated in the operator `==` of the unity object
                return _target;
            }
            set {
                if (_target != value) {
                    if (!IGameObjectHelper.IsDestroyed(_target)) {
                        // Highlight and list membership change only when the target accepts the
                        // pointer event by returning true.
                        if (_target.OnPointer(PointerEvent.Exit, this)) {
                            activeTargets.Remove(_target);
                            // remove highlight
                            NotifyManager.highlight.Off(_target.gameObject);
                        }
                    }
                    _target = value;
                    if (!IGameObjectHelper.IsDestroyed(_target)) {
                        if (_target.OnPointer(PointerEvent.Enter, this)) {
                            activeTargets.Add(_target);
                            // add highlight
                            NotifyManager.highlight.On(_target.gameObject, highlightColor, true, true, Outline.Mode.OutlineAll);
                        }
                    }
                } else {
                    // Re-assigning the same live target sends Within, so the setter must be called
                    // every frame to keep hover events flowing.
                    if (!IGameObjectHelper.IsDestroyed(_target)) {
                        _target.OnPointer(PointerEvent.Within, this);
                    }
                }
            }
        }

		public override Highlight.Color highlightColor {
            get { return _highlightColor; }
            set { _highlightColor = value; }
        }

        #region Record and Replay
        public override void ReplayUpdateRecording() {
            if (targeterReady) {
                // A locked target is kept as is; no new raycast replaces it.
                if (targetLocked == false) {
                    target = RaycastWith<ITargetDefault>();
                }
            } else {
                target = null;
            }
        }
        public override void ReplayUpdateReplaying() {
            if (data.lastFrameLoaded) {
                // During playback the target is rebuilt from the recorded id, triggering the same
                // Enter and Exit events as when recording.
                target = ReplayManager.instance.GetReplayObjectComponent<ITargetDefault>(data.fd1.target);
            }
        }

        public override void ReplayUpdate() {
            // Interaction runs in both recording and replay, after the target has been set for
            // this tick.
            if (targeterReady) {
                if(target != null) {
                    target.OnInteract(this);
                }
            } 
        }

        public override void SaveData (long tick, long subtick) {
            if (_frameDataCache == null) {
                _frameDataCache = new FrameData();
            }
            _frameDataCache.target = ReplayManager.instance.GetReplayUniqueId(target as IGameObject);
            if (data.SaveFrame(tick, subtick, _frameDataCache)) {
                // the data saved successfully
                _frameDataCache = null;
            }
        }

        public override void LoadData (long tick, long subtick, float ratio) {
            data.LoadFrame(tick, subtick, ratio);
        }

       public override IReplayData  replayData {
            get { return data; }
            set {
                data = value as ReplayData<FrameData>;
            }
        }
        #endregion
        class FrameData {

            public string target;

            public override bool Equals (object obj) {
                bool rtn = obj is FrameData;
                if (rtn && target != (obj as FrameData).target) {
                    rtn = false;
                }
                return rtn;
            }

            public override int GetHashCode () {
                // target must not be null here, or GetHashCode throws.
                return 13 * 7 + target.GetHashCode();
            }

            public override string ToString () {
                return String.Format("{0} ITargetDefault: {1}", ReplayManager.prefix, target);
            }
        }
    }
}
