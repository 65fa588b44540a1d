/*
 * Routes user-input debug messages to a logger obtained lazily from Implementator under the
 * "UnityLogger" name and the "USER_INPUT" category. Every logging method carries
 * Conditional("DEBUG_USER_INPUT"), so without that symbol the calls, including their argument
 * expressions, are removed at compile time.
 */
using System;
using ZALRAZO.Core.Utils.Log;
using ZALRAZO.Core.Utils;

namespace ZALRAZO.Unity.XR
{
    public static class InputLogger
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
                        _logger = logsOpt.Get("UnityLogger", "USER_INPUT");
                }
                return _logger;
            }
        }

        [System.Diagnostics.Conditional("DEBUG_USER_INPUT")]
        public static void Log(string format, params object[] paramList)
        {
            logger?.Info(format, paramList);
        }

        [System.Diagnostics.Conditional("DEBUG_USER_INPUT")]
        public static void LogWarning(string format, params object[] paramList)
        {
            logger?.Warn(format, paramList);
        }

        [System.Diagnostics.Conditional("DEBUG_USER_INPUT")]
        public static void LogError(string format, params object[] paramList)
        {
            logger?.Error(format, paramList);
        }

        [System.Diagnostics.Conditional("DEBUG_USER_INPUT")]
        public static void LogException(Exception ex, string format, params object[] paramList)
        {
            logger?.Exception(ex, format, paramList);
        }
    }
}
