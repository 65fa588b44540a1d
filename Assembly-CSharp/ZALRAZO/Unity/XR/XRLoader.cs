/*
 * Keeps its object pinned at the origin and holds static references to the replay manager and the
 * pre- and post-default time singletons, fetching each again whenever it is null or destroyed.
 * Update runs in edit mode as well as play mode: it refreshes the statics, then copies them into
 * serialized instance fields so they show on the component. OnApplicationQuit disables the
 * component and drops the static references.
 */
#define DEBUG_XR

using ZALRAZO.Unity;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Utils;
using ZALRAZO.Core.Utils.IO;
using ZALRAZO.Core.Utils.Log;
using System;
using System.Diagnostics;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    [ExecuteInEditMode]
    [AddComponentMenu("ZALRAZO/XR/Loader (XRLoader)")]
    public class XRLoader : MonoBehaviour
    {
        [ReadOnly]
        public ReplayManager replayManagerInstance;

        [ReadOnly]
        public ZALRAZO.Unity.PreDefaultTime preDefaultTimeInstance;

        [ReadOnly]
        public ZALRAZO.Unity.PostDefaultTime postDefaultTimeInstance;

        [NonSerialized]
        private static ReplayManager replayManager;

        [NonSerialized]
        private static ZALRAZO.Unity.PreDefaultTime preDefaultTime;

        [NonSerialized]
        private static ZALRAZO.Unity.PostDefaultTime postDefaultTime;

        /// <summary>
        /// Taking a System.Object makes Equals dispatch to UnityEngine.Object's override, which
        /// treats a destroyed object as equal to null; a plain null reference also counts as
        /// destroyed.
        /// </summary>
        public static bool IsDestroyed(System.Object obj)
        {
            if (obj != null && !obj.Equals(null))
                return false;

            return true;
        }

        private static ZALRAZO.Core.Utils.Log.ILogger _logger;
        public static ZALRAZO.Core.Utils.Log.ILogger logger
        {
            get
            {
                if (_logger == null)
                {
                    var loggingImp = Implementator.Get<ZALRAZO.Core.Utils.Log.ILogging>();
                    if (loggingImp != null)
                    {
                        _logger = loggingImp.Get("UnityLogger", "XR");
                    }
                }
                return _logger;
            }
        }


        [Conditional("DEBUG_XR")]
        new private static void Log(string format, params object[] paramList)
        {
            // The null-conditional call makes logging a silent no-op when no ILogging
            // implementation is registered.
            logger?.Info(format, paramList);
        }

        [Conditional("DEBUG_XR")]
        new private static void LogWarning(string format, params object[] paramList)
        {
            logger?.Warn(format, paramList);
        }

        [Conditional("DEBUG_XR")]
        new public static void LogError(string format, params object[] paramList)
        {
            logger?.Error(format, paramList);
        }

        private void Update()
        {
            // Position and rotation are forced back to the origin every frame, in the editor too
            // because of ExecuteInEditMode.
            if (transform.position != Vector3.zero)
            {
                transform.position = Vector3.zero;
            }

            if (transform.rotation != Quaternion.identity)
            {
                transform.rotation = Quaternion.identity;
            }

            // Each static is fetched from its singleton again only when missing or destroyed, so a
            // live reference is kept across frames.
            if (IsDestroyed(replayManager))
            {
                Log("Re-assign replayManager static isInstantiated={0}", ReplayManager.isInstantiated);
                replayManager = ReplayManager.instance;
            }

            if (IsDestroyed(preDefaultTime))
            {
                Log("Re-assign preDefaultTime static");
                preDefaultTime = PreDefaultTime.instance;
            }

            if (IsDestroyed(postDefaultTime))
            {
                Log("Re-assign preDefaultTime static");
                postDefaultTime = PostDefaultTime.instance;
            }

            // Copied every frame so the serialized fields mirror the statics, whatever each
            // singleton accessor returned.
            replayManagerInstance = replayManager;
            preDefaultTimeInstance = preDefaultTime;
            postDefaultTimeInstance = postDefaultTime;
        }

        private void OnApplicationQuit()
        {
            // Disabling first stops Update from fetching the singletons again after they are
            // cleared.
            this.enabled = false;
            replayManager = null;
            preDefaultTime = null;
            postDefaultTime = null;
        }
    }
}
