/*
 * Tracks a locked or unlocked state driven by license messages and forwards changes to linked
 * callbacks. It subscribes to NotifyManager messages in Awake. On "license_state_changed", a
 * Validated state unlocks when the pass argument equals a compatible pass or the feature list
 * shares an entry with the compatible features; any other state locks. Link adds callbacks and
 * immediately fires the one that matches the current state, while Lock and Unlock fire only on a
 * real transition. lockState starts false, so a new object counts as unlocked until a
 * non-validated message arrives.
 */
using ZALRAZO.Core;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.License;
using System;
using System.Linq;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    /// <summary>
    /// Lock an element in scene if current user doesn't hold correct license
    /// </summary>
    public class PassLockable : CoreMonoBehaviour, IPassLockable, IGameObject
    {
        public bool lockState
        {
            get; private set;
        }

        /// <summary>
        /// Lockable elements are unlocked if player hold one of this license pass
        /// </summary>
        [SerializeField] private string[] _compatiblePasses = {"Premium"};
        public string[] compatiblePasses
        {
            get
            {
                return _compatiblePasses;
            }
        }

        /// <summary>
        /// Lockable element are unlocked if player hold one of this license feature
        /// </summary>
        [SerializeField] private string[] _compatibleFeatures = new string[0];
        public string[] compatibleFeatures
        {
            get
            {
                return _compatibleFeatures;
            }
        }

        #region Unity
        private void Awake()
        {
            NotifyManager.instance.OnMessage += OnMessage;
        }

        private void OnDestroy()
        {
            if (NotifyManager.isInstantiated)
            {
                NotifyManager.instance.OnMessage -= OnMessage;
            }
        }

        private void OnMessage(MonoBehaviour sender, string message, params object[] arguments)
        {
            if (message == "license_state_changed")
            {
                // The message arguments are read by position: [0] the LicenseState, [1] the pass
                // compared below, and [2] the feature array.
                LicenseState _licenseState = (LicenseState)arguments[0];
                if (_licenseState == LicenseState.Validated)
                {
                    bool _lockState = false;
                    //compatible pass
                    if (_compatiblePasses.Length != 0)
                    {
                        // string.Equals(object) is true only when arguments[1] is a string with
                        // the same content.
                        _lockState = _compatiblePasses.Any(x => x.Equals(arguments[1]));
                    }
                    // Despite its name, _lockState here means a matching pass or feature was
                    // found.
                    if (!_lockState)
                    {
                        //compatible feature
                        var compoundFeatures = arguments[2] as string[];
                        // arguments[2] must be a string[]. Otherwise the as cast yields null, and
                        // Intersect throws on a null sequence.
                        _lockState = _compatibleFeatures.Intersect(compoundFeatures).Any();
                    }
                    // A Validated license with no match leaves the current state as it is; it does
                    // not lock.
                    if (_lockState)
                    {
                        Unlock();
                    }

                }
                else
                {
                    // Every non-Validated state locks, including states that arrive before any
                    // validation.
                    Lock();
                }
            }
        }
        #endregion
        
        private EmptyEvent _onLock;
        private EmptyEvent _onUnlock;

        /// <summary>
        /// Link event to lock state.
        /// On event is immediately called after the link action.
        /// </summary>
        /// <param name="onLockEvent"></param>
        /// <param name="onUnlockEvent"></param>
        public void Link(EmptyEvent onLockEvent, EmptyEvent onUnlockEvent)
        {
            // An exception thrown by the immediately invoked callback is logged, and the
            // subscriptions made above stay in place.
            try
            {
                _onUnlock += onUnlockEvent;
                _onLock += onLockEvent;

                if (lockState)
                {
                    onLockEvent?.Invoke();
                }
                else
                {
                    onUnlockEvent?.Invoke();
                }
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }
        }

        public void Unlink(EmptyEvent onLockEvent, EmptyEvent onUnlockEvent)
        {
            try
            {
                // Removing a delegate that was never added leaves the event unchanged.
                _onUnlock -= onUnlockEvent;
                _onLock -= onLockEvent;
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }
        }

        private void Lock()
        {
            // The guard means callbacks fire once per transition, not on every message.
            if (!lockState)
            {
                lockState = true;
                try
                {
                    _onLock?.Invoke();
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                }
            }
        }
        private void Unlock()
        {
            if (lockState)
            {
                lockState = false;
                try
                {
                    _onUnlock?.Invoke();
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                }
            }
        }
    }
}
