/*
 * Forwards device button presses to Unity events set in the inspector, as part of each replay
 * update. Nothing happens until the targeter is ready. After that, the base replay update runs
 * first and then Action and Release are polled. Each event fires on its own, so both can fire in
 * the same update.
 */
using UnityEngine;
using UnityEngine.Events;

namespace ZALRAZO.Unity.XR.Generic
{
    public abstract class DeviceBaseEvent<T> : DeviceBase<T>
        where T : ITargetInteractive
    {
        #region Inspector
        [Header("Unity Events")]
        [SerializeField] private OnInteractType _onActionDown;
        [SerializeField] private OnInteractType _onReleaseDown;
        #endregion

        [System.Serializable] public class OnInteractType : UnityEvent<IUserDevice> { }
        [System.Serializable] public class OnPointerType : UnityEvent<PointerEvent, IUserDevice> { }

        #region Method
        public override void ReplayUpdate()
        {
            if (targeterReady)
            {
                base.ReplayUpdate();
                bool actionDown = input.IsButtonDown(ButtonID.Action);
                bool releaseDown = input.IsButtonDown(ButtonID.Release);

                #region Event
                if (actionDown)
                {
                    try
                    {
                        // An exception thrown by a listener is logged, not rethrown, so the
                        // Release event and the rest of the update still run.
                        _onActionDown?.Invoke(this);
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogException(e);
                    }
                }

                if (releaseDown)
                {
                    try
                    {
                        _onReleaseDown?.Invoke(this);
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
                #endregion
            }
        }
        #endregion
    }
}
