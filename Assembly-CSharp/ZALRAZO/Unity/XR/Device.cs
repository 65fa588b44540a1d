/*
 * Gives device code one shared logger, fetched lazily from the registered ILogging under the
 * DEVICE tag. Its three helpers are compiled only where DEBUG_DEVICE is defined, so in other
 * builds their calls and argument evaluation disappear.
 */
using System.Diagnostics;
using ZALRAZO.Core.Utils;
using ZALRAZO.Core.Utils.Log;

namespace ZALRAZO.Unity.XR
{
    public static class Device
    {
        #region Logger

        private static ILogger _logger;
        public static ILogger logger
        {
            get
            {
                // Retried on every access until an ILogging is registered; until then the property
                // returns null.
                if (_logger == null)
                {
                    var logging = Implementator.Get<ILogging>();
                    if (logging != null)
                        _logger = logging.Get("UnityLogger", "DEVICE");
                }
                return _logger;
            }
        }

        [Conditional("DEBUG_DEVICE")]
        public static void Log(string format, params object[] paramList)
        {
            logger.Info(format, paramList);
        }

        [Conditional("DEBUG_DEVICE")]
        public static void LogWarning(string format, params object[] paramList)
        {
            logger.Warn(format, paramList);
        }

        [Conditional("DEBUG_DEVICE")]
        public static void LogError(string format, params object[] paramList)
        {
            logger.Error(format, paramList);
        }

        #endregion
    }
}
