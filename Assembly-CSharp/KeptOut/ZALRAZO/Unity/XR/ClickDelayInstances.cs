/*
 * Keeps one hidden host object, created on first use and recreated if destroyed, that owns a pair
 * of ClickDelay objects for each user. GetClickDelay takes a user directly or the active user of a
 * device. On a user's first request it builds both objects of the pair and caches them by user.
 * Later calls return the cached object for the requested side, and a null user yields null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    public class ClickDelayInstances : MonoBehaviour
    {
        public static ClickDelayInstances instance
        {
            get
            {
                return GetOrCreateInstance();
            }
        }

        static ClickDelayInstances _instance;
        static ClickDelayInstances GetOrCreateInstance()
        {
            // Recreates the host when it was never made or when the earlier one has been
            // destroyed.
            if (_instance == null || _instance.Equals(null))
            {
                var go = new GameObject("__DYNAMIC_ClickDelayInstance", typeof(ClickDelayInstances));

                _instance = go.GetComponent<ClickDelayInstances>();
                _instance.transform.SetParent(DynamicParent.root);
            }

            return _instance;
        }

        Dictionary<IUser, ClickDelay[]> _clickDelays = new Dictionary<IUser, ClickDelay[]>();

        public ClickDelay GetClickDelay(IUserDevice userDevice)
        {
            return GetClickDelay(userDevice.activeUser, userDevice.side);
        }

        public ClickDelay GetClickDelay(IUser user, Side side)
        {
            if (user != null)
            {
                if (! _clickDelays.ContainsKey(user))
                {
                    // One slot per side; the index i is also the suffix of each object's name and
                    // replay id.
                    ClickDelay[] clickDelays = new ClickDelay[2];
                    for (int i = 0; i < clickDelays.Length; i++)
                    {
                        clickDelays[i] = CreateClickDelay($"_012_clickDelay_{user.transform.name}_{i.ToString()}", user);
                    }

                    _clickDelays.Add(user, clickDelays);
                }

                // Indexes the pair by the side's enum value, so Side must cast to 0 or 1 or this
                // throws.
                return _clickDelays[user][(int)side];
            }
            else
            {
                return null;
            }
        }

        private static ClickDelay CreateClickDelay(string replayID, IUser user)
        {
            ClickDelay clickDelay = Instantiate(Pool<GameObject>.Get("ClickDelay", typeof(PrefabPool))).GetComponent<ClickDelay>();
            clickDelay.name = $"__DYNAMIC_{replayID}";
            clickDelay.GetComponent<IReplayable>().replayId = replayID;
            clickDelay.gameObject.SetActive(false);
            // Reading instance here can create the host, so this static helper works before
            // anything else has touched it.
            clickDelay.transform.SetParent(instance.transform);
            clickDelay.transform.localScale = Vector3.one * 0.001f;
            // The object is created inactive, and callers show it later through
            // ClickDelay.SetActive.
            clickDelay.activeUser = user;

            return clickDelay;
        }
    }
}
