/*
 * Gives the license code a shared logger, created on first use from the registered ILogging
 * implementation under the "LICENSE" tag. Every logging method is marked Conditional, so calls to
 * it are dropped at compile time unless DEBUG_LICENSE is defined in the calling code.
 */
using System.Diagnostics;

using ZALRAZO.Core.Utils.Log;
using ZALRAZO.Core.Utils;

namespace ZALRAZO.Odoo.License
{
    public static class LicenseLogger
    {
        private static ILogger _logger;
        public static ILogger logger
        {
            get
            {
                // While no ILogging implementation is registered, the lookup is retried on each
                // access.
                if (_logger == null)
                {
                    var unityLogger = Implementator.Get<ILogging>();
                    if (unityLogger != null)
                    {
                        _logger = unityLogger.Get("UnityLogger", "LICENSE");
                    }
                }
                return _logger;
            }
        }

        [Conditional("DEBUG_LICENSE")]
        public static void Log(string format, params object[] paramList)
        {
            // If no logger could be obtained, the message is silently discarded.
            logger?.Info(format, paramList);
        }

        [Conditional("DEBUG_LICENSE")]
        public static void LogWarning(string format, params object[] paramList)
        {
            logger?.Warn(format, paramList);
        }

        [Conditional("DEBUG_LICENSE")]
        public static void LogError(string format, params object[] paramList)
        {
            logger?.Error(format, paramList);
        }

        [Conditional("DEBUG_LICENSE")]
        public static void LogException(System.Exception ex, string format, params object[] paramList)
        {
            logger?.Exception(ex, format, paramList);
        }
    }
}
