/*
 * Registry of Unity asset lists that finds an asset by name across every live pool of the same
 * element type. Each instance adds itself to a static list in Awake and removes itself in
 * OnDestroy, so Get only sees registered pools. The one exception is the editor outside play mode:
 * there, an empty list is first filled from the loaded scene. Get searches pools in registration
 * order, optionally limited to one exact pool class. It tries exact names first, using a per-pool
 * cache, and substrings second, then caches whatever it finds under the requested name. The log
 * helpers compile away unless DEBUG_POOL is defined.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using ZALRAZO.Core.Utils;
using ZALRAZO.Core.Utils.Log;
using UnityEngine;

namespace ZALRAZO.Core.Unity
{
    [ExecuteInEditMode]
    public class Pool<T> : CoreMonoBehaviour where T : UnityEngine.Object
    {
        /// <summary>
        /// Public so the inspector can fill it; Get scans it in list order.
        /// </summary>
        public List<T> items = new List<T>();

        /// <summary>
        /// Maps requested names to found items; Get fills it lazily and nothing here clears it, so
        /// a renamed or removed item keeps its old mapping.
        /// </summary>
        protected Dictionary<string, T> _cachedObjects = new Dictionary<string, T>();

        /// <summary>
        /// Static in a generic class, so every SpritePool shares one list and every MaterialPool
        /// shares another.
        /// </summary>
        protected static List<Pool<T>> instances = new List<Pool<T>>();

        public virtual void Awake()
        {
            instances.Add(this);
        }

        public virtual void OnDestroy()
        {
            instances.Remove(this);
        }

        /// <summary>
        /// Null or destroyed entries give an empty string, which fails both the exact and the
        /// substring test for any non-empty name.
        /// </summary>
        private static string GetName(T obj)
        {
            if (!obj) return string.Empty;

            return obj.name;
        }

        public static T Get(string name, System.Type poolType)
        {
            bool found = false;
            T returnObj = default;

            // When nothing has registered and the editor is not playing, scene pools, subclasses
            // included, are collected so lookups still work in edit mode.
            if (instances.Count == 0 && PlayMode.isEditor && !PlayMode.application.isPlaying)
            {
                var poolInstances = UnityEngine.Object.FindObjectsOfType(typeof(Pool<T>));
                for (int i = 0; i < poolInstances.Length; i++)
                {
                    instances.Add(poolInstances[i] as Pool<T>);
                }
            }

            foreach (var pool in instances)
            {
                // Compares the exact runtime type, so passing a base class matches none of its
                // subclasses; null searches every pool.
                if (poolType != null && pool.GetType() != poolType)
                    continue;

                if (pool._cachedObjects.ContainsKey(name))
                {
                    returnObj = pool._cachedObjects[name];
                    found = true;
                }
                else
                {
                    foreach (var o in pool.items)
                    {
                        if (GetName(o) == name)
                        {
                            returnObj = o;
                            found = true;
                            // Caching the exact hit lets later calls skip the scan.
                            pool._cachedObjects.Add(name, o);
                            break;
                        }
                    }
                }

                if (found)
                    break;
            }

            // Substring fallback: asking for "Door" can return "Door_Red" when no exact "Door"
            // exists, and the match is cached under "Door", so later calls keep returning it even
            // if an exact "Door" is added.
            if (!found)
            {
                foreach (var pool in instances)
                {
                    if (poolType != null && pool.GetType() != poolType)
                        continue;

                    foreach (var o in pool.items)
                    {
                        if (GetName(o).Contains(name))
                        {
                            returnObj = o;
                            found = true;
                            // Add cannot throw on a duplicate key here, because the first pass
                            // already found no cached entry under this name in any searched pool.
                            pool._cachedObjects.Add(name, o);
                            break;
                        }
                    }

                    if (found)
                        break;
                }
            }

            if (!found)
            {
                // Logged straight to Unity, not through the DEBUG_POOL helpers, so a miss is
                // reported in every build; the result is then null.
                UnityEngine.Debug.LogWarning($"Object {name} not found in any pool");
            }

            return returnObj;
        }

        /// <summary>
        /// Every item of type U in the registered pools, in registration order; poolType limits the search to one pool class.
        /// </summary>
        public static List<U> GetObjectsOfType<U>(System.Type poolType) where U : T
        {
            List<U> result = new List<U>();
            foreach (var pool in instances)
            {
                if (poolType != null && pool.GetType() != poolType)
                    continue;
                // Null entries fail the type test and are skipped.
                foreach (var o in pool.items)
                    if (o is U u)
                        result.Add(u);
            }
            return result;
        }

        private static ZALRAZO.Core.Utils.Log.ILogger _logger;
        public static ZALRAZO.Core.Utils.Log.ILogger logger
        {
            get
            {
                // Created on first access from the registered ILogging; if none is available it
                // stays null and is tried again on the next access.
                if (_logger == null)
                {
                    var logging = Implementator.Get<ILogging>();
                    if (logging != null)
                        _logger = logging.Get("UnityLogger", "POOL");
                }
                return _logger;
            }
        }

        /// <summary>
        /// Conditional removes both the call and its argument evaluation unless DEBUG_POOL is
        /// defined where the call is compiled.
        /// </summary>
        [Conditional("DEBUG_POOL")]
        private static void Log(string format, params object[] paramList)
        {
            logger.Info(format, paramList);
        }

        [Conditional("DEBUG_POOL")]
        private static void LogWarning(string format, params object[] paramList)
        {
            logger.Warn(format, paramList);
        }

        [Conditional("DEBUG_POOL")]
        public static void LogError(string format, params object[] paramList)
        {
            logger.Error(format, paramList);
        }
    }
}
