/*
 * Lazily creates one hidden host object and, for each user, a pair of ClickDelay objects cloned
 * from a pooled prefab, one per device side. GetClickDelay fills the per-user cache the first time
 * a user is requested, creating both sides at once; later calls index the cached array by the
 * side's integer value. ForceHideClickDelay reads the same cache but never adds to it, so it does
 * nothing for a user who has never been requested. Every created ClickDelay is parented under the
 * host, and the static instance property builds the host on first access.
 */
using System.Collections.Generic;
using UnityEngine;
using ZALRAZO.Core.Unity;

namespace ZALRAZO.Unity.XR
{
    public class ClickDelayInstances : CoreMonoBehaviour
    {
        #region Public Fields

        /// <summary>
        /// Get the ClickDelay instance monobehaviour.
        /// </summary>
        public static ClickDelayInstances instance {
            get {
                return GetOrCreateInstance();
            }
        }

        #endregion

        #region Private Fields

        /// <summary>
        /// Cache of all ClickDelays instanied per users
        /// </summary>
        private readonly Dictionary<IUser, ClickDelay[]> _clickDelays = new Dictionary<IUser, ClickDelay[]>();

        /// <summary>
        /// Single instance holder of the ClickDelayInstance.
        /// </summary>
        private static ClickDelayInstances _instance;

        #endregion

        #region API

        /// <summary>
        /// Force ClickDelay to hide on user device.
        /// </summary>
        public void ForceHideClickDelay(IUserDevice userDevice)
        {
            IUser _activeUser = userDevice.activeUser;
            // Destroyed users and users with no cached pair are skipped, so this never creates
            // ClickDelays.
            if (!_activeUser.IsDestroyed() && _clickDelays.ContainsKey(_activeUser))
            {
                // Relies on (int)side being 0 or 1, because each cached array holds exactly two
                // entries.
                ClickDelay _clickDelay = _clickDelays[_activeUser][(int)userDevice.side];
                if (!_clickDelay.IsDestroyed())
                {
                    _clickDelay.SetActive(false, ClickDelay.DisplayType.hand);
                }
            }
        }

        /// <summary>
        /// Get ClickDelay component of user device.
        /// </summary>
        public ClickDelay GetClickDelay(IUserDevice userDevice)
        {
            return GetClickDelay(userDevice.activeUser, userDevice.side);
        }

        public ClickDelay GetClickDelay(IUser user, Side side)
        {
            if (user != null)
            {
                if (!_clickDelays.ContainsKey(user))
                {
                    // Both entries are built at once, so array index i lines up with the side's
                    // integer value. For example, for a user whose transform is named "Head", i =
                    // 1 gives the replay id "_012_clickDelay_Head_1".
                    ClickDelay[] _clickDelayAllUserDevices = new ClickDelay[2];
                    for (int i = 0; i < _clickDelayAllUserDevices.Length; ++i)
                    {
                        _clickDelayAllUserDevices[i] = CreateClickDelay(string.Format("_012_clickDelay_{0}_{1}", user.transform.name, i.ToString()), user);
                    }
                    _clickDelays.Add(user, _clickDelayAllUserDevices);
                }
                // The entry can be null if CreateClickDelay could not get the pooled prefab for
                // that side.
                return _clickDelays[user][(int)side];
            }
            // A null user gets no ClickDelay, and nothing is cached.
            return null;
        }

        /// <summary>
        /// Create a new clickdelay instance.
        /// </summary>
        private static ClickDelay CreateClickDelay(string replayID, IUser user)
        {
            GameObject _clickDelayInstance;
            ClickDelay _newClickDelay = null;
            // Gets the pooled prefab. Instantiate below works on a clone, so the pooled object
            // itself is left unchanged.
            _clickDelayInstance = Pool<GameObject>.Get("ClickDelay", typeof(PrefabPool));

            if (!_clickDelayInstance.IsComponentDestroyed())
            {
                _newClickDelay = Instantiate(_clickDelayInstance).GetComponent<ClickDelay>();
                _newClickDelay.name = string.Format("__DYNAMIC_{0}", replayID);
                _newClickDelay.GetComponent<IReplayable>().replayId = replayID;

                // New ClickDelays start inactive and at 0.001 scale under the host; showing them
                // is left to the ClickDelay itself.
                _newClickDelay.gameObject.SetActive(false);
                // Reading instance here creates the host if it does not exist yet.
                _newClickDelay.transform.SetParent(instance.transform);
                _newClickDelay.transform.localScale = Vector3.one * 0.001f;
                _newClickDelay.activeUser = user;
            }
            return _newClickDelay;
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// Return the single instance of the ClickDelayInstance monobehaviour
        /// </summary>
        private static ClickDelayInstances GetOrCreateInstance()
        {
            // Equals(null) also catches a Unity object that was destroyed while this C# reference
            // still points to it, so a destroyed host is rebuilt.
            if (_instance == null || _instance.Equals(null))
            {
                _instance = new GameObject("__DYNAMIC_ClickDelayInstance", typeof(ClickDelayInstances)).GetComponent<ClickDelayInstances>();
                DynamicParent.SetParent(_instance.transform, "ClickDelay");
            }
            return _instance;
        }

        #endregion
    }
}
