/*
 * Routes XR debug messages to a logger obtained lazily from Implementator under the "UnityLogger"
 * name and the "XR" category. Every logging method carries Conditional("DEBUG_XR"), so without
 * that symbol the calls, including their argument expressions, are removed at compile time.
 */
using System;
using Debug = UnityEngine.Debug;
using ZALRAZO.Core.Utils.Log;
using ZALRAZO.Core.Utils;

namespace ZALRAZO.Unity.XR
{
    public static class XRLogger
    {
        private static ILogger _logger;
        public static ILogger logger
        {
            get
            {
                // The lookup is retried on each access until ILogging is available; until then the
                // getter returns null and the ?. calls below do nothing.
                if (_logger == null)
                {
                    var logsOpt = Implementator.Get<ILogging>();
                    if (logsOpt != null)
                        _logger = logsOpt.Get("UnityLogger", "XR");
                }
                return _logger;
            }
        }

        [System.Diagnostics.Conditional("DEBUG_XR")]
        public static void Log(string format, params object[] paramList)
        {
            logger?.Info(format, paramList);
        }

        [System.Diagnostics.Conditional("DEBUG_XR")]
        public static void LogWarning(string format, params object[] paramList)
        {
            logger?.Warn(format, paramList);
        }

        [System.Diagnostics.Conditional("DEBUG_XR")]
        public static void LogError(string format, params object[] paramList)
        {
            logger?.Error(format, paramList);
        }

        [System.Diagnostics.Conditional("DEBUG_XR")]
        public static void LogException(Exception ex, string format, params object[] paramList)
        {
            logger?.Exception(ex, format, paramList);
        }
    }
}
