/*
 * Declares the TargetEvent delegate and a grab contract extending ISequence. It covers grab and
 * release events, release timing, visibility and transform-restore options, per-side override grab
 * position and rotation, and grab and release audio clips. It also exposes the current device and
 * DOTween Sequence, and grab, release-update and store-or-release calls.
 */
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Events;
using ZALRAZO.Core.Unity.Audio;
using DG.Tweening;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    public delegate void TargetEvent(ITargetInteractive target, IUserDevice device);

    public interface IGrabable : ISequence
    {
        event TargetEvent OnGrab;
        event TargetEvent OnRelease;

        bool useRelease { get; set; }
        float releaseTime { get; }
        bool releaseTimerRunning { get; }

        bool hideControllerOnGrab { get; set; }
        bool hideRayOnGrab { get; set; }

        bool restoreTransformAfterRelease { get; set; }

        /// <summary>
        /// These flags are read-only. The per-side override values are read and written through the
        /// Get and Set methods below.
        /// </summary>
        bool overrideGrabPosition { get; }
        bool overrideGrabRotation { get; }

        Vector3 GetOverrideGrabPosition(Side side);
        Vector3 GetOverrideGrabRotation(Side side);
        void SetOverrideGrabPosition(Side side, Vector3 value);
        void SetOverrideGrabRotation(Side side, Vector3 value);

        AdvancedAudioClipID grabClip { get; set; }

        AdvancedAudioClipID releaseClip { get; set; }

        // Current tween
        IUserDevice currentDevice { get; }

        Sequence currentSequence { get; }

        /// <summary>
        /// clickDelayPosition is nullable and defaults to null.
        /// </summary>
        bool DoReleaseUpdate(ITargetInteractive target, Vector3? clickDelayPosition = null);

        bool Grab(ITargetInteractive target, IUserDevice device, bool animate);

        /// <summary>
        /// This overload identifies the hand by side and user instead of a device. newDevice
        /// defaults to null.
        /// </summary>
        bool Grab(ITargetInteractive target, Side side, IUser user, bool animate, IUserDevice newDevice = null);


        bool StoreOrRelease(ITargetInteractive target);
    }
}
