/*
 * Sets which channels of the "UnityLogger" logger are enabled before the first scene loads. Unity
 * calls RuntimeInitialize automatically because of its RuntimeInitializeOnLoadMethod attribute.
 * RuntimeInitialize wraps Initialize in start and finish messages, so a crash inside Initialize
 * shows as a start message with no finish. Initialize fetches the registered ILogging and sets
 * enabled on each channel it names. Every named channel is turned off except XR, which is turned
 * on. The Get calls are independent, so their order does not matter.
 */
using UnityEngine;

namespace ZALRAZO.Core.Utils.Log
{
    public class UnityLoggerControl
    {
        /// <summary>
        /// BeforeSceneLoad runs before the first scene's objects Awake, so components that log at
        /// startup already see these switches.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void RuntimeInitialize()
        {
            Debug.LogFormat("★ Initializing UnityLogger using DEBUG defines from Runtime...");
            Initialize();
            Debug.LogFormat("★ Initializing UnityLogger using DEBUG defines from Runtime... done!");
        }

        private static void Initialize()
        {
            // Unlike Pool.logger, there is no null check: if no ILogging is registered, the first
            // Get throws and none of the following switches are applied.
            var unityLogging = Implementator.Get<ILogging>(); //❗❗️IMPORTANT the logging instance MUST be first thing instanced in the entire project to make sure all ILogger automatically created bind to it
            // Each call passes the logger name and a channel; a switch has effect only on callers
            // that use exactly the same pair of strings.
            unityLogging.Get("UnityLogger", "NPC").enabled = false;
            unityLogging.Get("UnityLogger", "CONTAINER_ITEM").enabled = false;
            unityLogging.Get("UnityLogger", "ELECTRICAL_SYSTEM").enabled = false;
            unityLogging.Get("UnityLogger", "GUIDANCE").enabled = false;
            unityLogging.Get("UnityLogger", "NOTIFY_MANAGER").enabled = false;
            unityLogging.Get("UnityLogger", "USER_NAVIGATION").enabled = false;
            unityLogging.Get("UnityLogger", "CONSOLE_PRO_MANAGER").enabled = false;
            unityLogging.Get("UnityLogger", "POST_PROCESSOR").enabled = false;
            unityLogging.Get("UnityLogger", "BEHAVIOUR").enabled = false;
            unityLogging.Get("UnityLogger", "ODOO").enabled = false;
            unityLogging.Get("UnityLogger", "NETWORK").enabled = false;
            unityLogging.Get("UnityLogger", "UTILS").enabled = false;
            unityLogging.Get("UnityLogger", "GIT").enabled = false;
            unityLogging.Get("UnityLogger", "INIT").enabled = false;
            // The only channel switched on.
            unityLogging.Get("UnityLogger", "XR").enabled = true;
            // "NOTIFYMANAGER" and "NOTIFY_MANAGER" are different strings, so each is set
            // separately.
            unityLogging.Get("UnityLogger", "NOTIFYMANAGER").enabled = false;
            unityLogging.Get("UnityLogger", "CAVE").enabled = false;
            unityLogging.Get("UnityLogger", "USER").enabled = false;
            unityLogging.Get("UnityLogger", "USER_INPUT").enabled = false;
            unityLogging.Get("UnityLogger", "NAVIGATION").enabled = false;
            unityLogging.Get("UnityLogger", "REPLAYMANAGER").enabled = false;
            unityLogging.Get("UnityLogger", "SERIALIZATION").enabled = false;
            unityLogging.Get("UnityLogger", "PLAYMODE").enabled = false;
            // Pool.logger requests this same "UnityLogger"/"POOL" pair.
            unityLogging.Get("UnityLogger", "POOL").enabled = false;
            unityLogging.Get("UnityLogger", "DEVICE").enabled = false;
            unityLogging.Get("UnityLogger", "TARGET").enabled = false;
            unityLogging.Get("UnityLogger", "MOVER").enabled = false;
            unityLogging.Get("UnityLogger", "HIGHLIGHT").enabled = false;
            unityLogging.Get("UnityLogger", "ACTIVITY").enabled = false;
            unityLogging.Get("UnityLogger", "UI").enabled = false;
            unityLogging.Get("UnityLogger", "DIALOG").enabled = false;
            unityLogging.Get("UnityLogger", "REPORT").enabled = false;
            unityLogging.Get("UnityLogger", "RECTEC").enabled = false;
            unityLogging.Get("UnityLogger", "CAD").enabled = false;
            unityLogging.Get("UnityLogger", "THREAD").enabled = false;
            unityLogging.Get("UnityLogger", "LICENSE").enabled = false;
            unityLogging.Get("UnityLogger", "BUILD").enabled = false;
            unityLogging.Get("UnityLogger", "BUILD_POSTPROCESSOR").enabled = false;
            unityLogging.Get("UnityLogger", "PACKAGE").enabled = false;
            unityLogging.Get("UnityLogger", "CLEANER").enabled = false;
            unityLogging.Get("UnityLogger", "TREEVIEW").enabled = false;
            unityLogging.Get("UnityLogger", "SNAPPING").enabled = false;
            unityLogging.Get("UnityLogger", "TABLET").enabled = false;
            unityLogging.Get("UnityLogger", "EXTERNAL_PROCESS").enabled = false;
            unityLogging.Get("UnityLogger", "AVATAR").enabled = false;
            unityLogging.Get("UnityLogger", "AUDIO").enabled = false;
            unityLogging.Get("UnityLogger", "JSON").enabled = false;
            unityLogging.Get("UnityLogger", "LOGIC").enabled = false;
        }
    }
}
