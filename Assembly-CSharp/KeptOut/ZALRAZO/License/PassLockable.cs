/*
 * Locks or unlocks a component according to license messages broadcast by NotifyManager. Awake
 * subscribes OnMessage to the manager. Each "license_state_changed" message unlocks when the
 * license is valid and matches a compatible pass or feature, and locks in every other case. Lock
 * and Unlock change the private flag and raise the matching event only when the state actually
 * changes. Link lets other code register lock and unlock callbacks and immediately receive the
 * current state. The flag starts false, so the object reports unlocked until a message says
 * otherwise.
 */
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR;
using System;
using System.Linq;
using UnityEngine;

namespace ZALRAZO.License
{
    /// <summary>
    /// Defines the <see cref="PassLockable" />
    /// </summary>
    public class PassLockable : MonoBehaviour, IPassLockable
    {
        /// <summary>
        /// Defines the _onLock
        /// </summary>
        private EmptyEvent _onLock;

        /// <summary>
        /// Defines the _onUnlock
        /// </summary>
        private EmptyEvent _onUnlock;

        /// <summary>
        /// Defines the _lockState
        /// </summary>
        private bool _lockState;

        #region IPassLockable
        /// <summary>
        /// Gets the lockState
        /// </summary>
        public bool lockState { get { return _lockState; } }

        /// <summary>
        /// Defines the _compatiblePasses
        /// </summary>
        [SerializeField]
        string[] _compatiblePasses = { "Premium" };

        /// <summary>
        /// Gets the compatiblePasses
        /// </summary>
        public string[] compatiblePasses { get { return _compatiblePasses; } }

        /// <summary>
        /// Defines the _compatibleFeatures
        /// </summary>
        [SerializeField]
        string[] _compatibleFeatures = new string[0];

        /// <summary>
        /// Gets the compatibleFeatures
        /// </summary>
        public string[] compatibleFeatures { get { return _compatibleFeatures; } }
        #endregion

        /// <summary>
        /// The Awake
        /// </summary>
        void Awake() { NotifyManager.instance.OnMessage += OnMessage; }

        /// <summary>
        /// The OnDestroy
        /// </summary>
        void OnDestroy() { if (NotifyManager.isInstantiated) NotifyManager.instance.OnMessage -= OnMessage; }

        /// <summary>
        /// The OnMessage
        /// </summary>
        /// <param name="sender">The sender<see cref="MonoBehaviour"/></param>
        /// <param name="message">The message<see cref="string"/></param>
        /// <param name="arguments">The arguments<see cref="object[]"/></param>
        void OnMessage(MonoBehaviour sender, string message, params object[] arguments)
        {
            if (message == "license_state_changed")
            {
                // The arguments are read as [0] a LicenseState, [1] the pass compared with
                // _compatiblePasses and [2] a string array of features; any state other than valid
                // falls through to Lock.
                if ((LicenseState)arguments[0] == LicenseState.valid)
                {
                    bool isPassValid = false;

                    if (_compatiblePasses.Length > 0)
                    {
                        // Example: with the default {"Premium"}, an arguments[1] equal to
                        // "Premium" unlocks without looking at the features.
                        isPassValid = _compatiblePasses.Any(x => x.Equals(arguments[1]));
                    }

                    if (!isPassValid)
                    {
                        string[] _incomingFeatures = arguments[2] as string[];
                        // Falls back to the feature list, where one shared entry between
                        // _compatibleFeatures and the incoming array is enough; with the default
                        // empty _compatibleFeatures this never matches.
                        isPassValid = _compatibleFeatures.Intersect(_incomingFeatures).Any();
                    }

                    if (isPassValid)
                    {
                        Unlock();
                        return;
                    }
                }

                Lock();
            }
        }

        public void Link(EmptyEvent OnLockEvent, EmptyEvent OnUnlockEvent)
        {
            try
            {
                _onUnlock += OnUnlockEvent;
                _onLock += OnLockEvent;

                // Fires the callback for the current state right away, so a new subscriber starts
                // in sync instead of waiting for the next change.
                if (lockState) OnLockEvent?.Invoke();
                else OnUnlockEvent?.Invoke();
            }
            catch (Exception e) { Debug.LogException(e); }
        }

        public void Unlink(EmptyEvent OnLockEvent, EmptyEvent OnUnlockEvent)
        {
            try
            {
                _onUnlock -= OnUnlockEvent;
                _onLock -= OnLockEvent;
            }
            catch (Exception e) { Debug.LogException(e); }
        }

        /// <summary>
        /// The Lock
        /// </summary>
        void Lock()
        {
            // The guard keeps repeated lock messages silent; subscriber exceptions are logged
            // rather than propagated, so the state change still stands.
            if (!_lockState)
            {
                _lockState = true;

                try { _onLock?.Invoke(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        /// <summary>
        /// The Unlock
        /// </summary>
        void Unlock()
        {
            if (_lockState)
            {
                _lockState = false;

                try { _onUnlock?.Invoke(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
