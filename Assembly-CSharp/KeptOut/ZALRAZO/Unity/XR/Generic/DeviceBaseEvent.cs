/*
 * Drives a pointing device that targets objects of type T. Each recording update raycasts for a T
 * and assigns it to target, whose setter sends Enter, Exit or Over pointer events and switches
 * highlighting on or off. ReplayUpdate then sends the current target OnInteract and raises the
 * Action and Release UnityEvents from the device input. SaveData stores the target as a replay
 * unique id for each tick. During replay, ReplayUpdateReplaying resolves that id back to a
 * component, so the same setter drives events both live and in replay.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace ZALRAZO.Unity.XR.Generic
{
    public abstract class DeviceBaseEvent<T> : DeviceBase where T : ITargetInteractive
    {
        [Header("Attributes")]
        [SerializeField]
        private Highlight.Color _highlightColor = Highlight.Color.red;

        [Header("Unity Events")]
        public UnityEvents.OnInteractType OnActionDown;
        public UnityEvents.OnInteractType OnReleaseDown;

        protected override void ClearTargets()
        {
            // Assigning through the setter sends Exit to the old target and removes its highlight,
            // rather than just dropping the reference.
            target = default(T);
        }

        public override List<Type> targetTypes { get {
                // Built lazily on first read; the same list, holding T alone, is returned on every
                // later read.
                if(_targetTypes == null)
                {
                    _targetTypes = new List<Type>();
                    _targetTypes.Add(typeof(T));
                }

                return _targetTypes;
            } }

        private T _target;
        public T target
        {
            get { return _target; }
            set
            {
                // Identity comparison: assigning the same object again sends Over instead of Exit
                // and Enter, so a raycast that hits the same target every frame produces a stream
                // of Over events.
                if (!ReferenceEquals(_target, value))
                {
                    if (!IGameObjectHelper.IsDestroyed(_target))
                    {
                        // The target's answer to Exit decides whether it was tracked, mirroring
                        // Enter below: only a true reply removes it from activeTargets and turns
                        // its highlight off.
                        if (_target.OnPointer(PointerEvent.Exit, this))
                        {
                            activeTargets.Remove(_target);
                            NotifyManager.highlight.Off(_target.gameObject);
                        }
                    }

                    // The old target has already had its Exit, so during the Enter call the device
                    // reports the new target.
                    _target = value;

                    if (!IGameObjectHelper.IsDestroyed(_target))
                    {
                        if (_target.OnPointer(PointerEvent.Enter, this))
                        {
                            activeTargets.Add(_target);
                            NotifyManager.highlight.On(_target.gameObject, highlightColor, true, true);
                        }
                    }
                }
                else
                {
                    if (!IGameObjectHelper.IsDestroyed(_target))
                    {
                        _target.OnPointer(PointerEvent.Over, this);
                    }
                }
            }
        }

        public override Highlight.Color highlightColor
        {
            get
            {
                return _highlightColor;
            }
            set
            {
                _highlightColor = value;
            }
        }

        #region Replay

        public override void ReplayUpdateRecording()
        {
            if (targeterReady)
            {
                // While locked, target is not reassigned, so the current target is kept and
                // receives no Over events.
                if (!targetLocked)
                {
                    target = this.RaycastWith<T>();
                }
            }
            else
            {
                target = default(T);
            }
        }

        public override void ReplayUpdateReplaying()
        {
            // Target changes only when a frame was actually loaded; otherwise the previous target
            // stays.
            if (data.lastFrameLoaded)
            {
                target = ReplayManager.instance.GetReplayObjectComponent<T>(data.fd1.target);
            }
        }

        public override void ReplayUpdate()
        {
            if (targeterReady)
            {
                if (target != null)
                {
                    target.OnInteract(this);
                }

                bool buttonDown = input.buttonDown.Contains(ButtonID.Action);
                // Release is read from the same buttonDown set as Action, so both events can fire
                // in one update.
                bool buttonUp = input.buttonDown.Contains(ButtonID.Release);
                if (buttonDown)
                {
                    // Listener exceptions are logged and swallowed, so a failing Action handler
                    // still lets the Release event and the rest of the update run.
                    try
                    {
                        if (OnActionDown != null) OnActionDown.Invoke(this);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }

                if (buttonUp)
                {
                    try
                    {
                        if (OnReleaseDown != null) OnReleaseDown.Invoke(this);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }

        #endregion

        protected class FrameData
        {
            public string target;

            public override bool Equals(object obj)
            {
                bool equals = obj is FrameData;

                if (equals)
                {
                    // String comparison by value: two frames naming the same unique id are equal.
                    if (target != (obj as FrameData).target) equals = false;
                }

                return equals;
            }

            public override int GetHashCode()
            {
                // Derived from target alone, matching Equals, so equal frames hash alike.
                return 13 * 7 + target.GetHashCode();
            }

            public override string ToString()
            {
                return string.Format("{0} {1}: {2}", ReplayManager.prefix, typeof(T).Name, target);
            }
        }

        private ReplayData<FrameData> data = new ReplayData<FrameData>();
        private FrameData _frameDataCache;
        public override void SaveData(long tick, long subtick)
        {
            // The cache is refilled in place when the previous frame was not kept, which avoids an
            // allocation on each tick.
            if (_frameDataCache == null)
            {
                _frameDataCache = new FrameData();
            }
            _frameDataCache.target = ReplayManager.instance.GetReplayUniqueId(target);
            bool added = data.SaveFrame(tick, subtick, _frameDataCache);

            // Once SaveFrame keeps the instance, it belongs to data, so the next call must build a
            // fresh one instead of overwriting the stored frame.
            if(added)
            {
                _frameDataCache = null;
            }
        }

        public override void LoadData(long tick, long subtick, float ratio)
        {
            data.LoadFrame(tick, subtick, ratio);
        }

        public override IReplayData replayData
        {
            get
            {
                return data;
            }

            set
            {
                // A value of any other replay data type becomes null through the as cast.
                data = value as ReplayData<FrameData>;
            }
        }

    }
}
