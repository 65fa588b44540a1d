/*
 * Static logging facade for user code. It fetches the "USER" logger lazily through Implementator
 * on first use.
 */
using System.Diagnostics;

namespace ZALRAZO.Unity.XR
{
    public static class UserLogger
    {
        private static ZALRAZO.Core.Utils.Log.ILogger _logger;

        public static ZALRAZO.Core.Utils.Log.ILogger logger
        {
            get
            {
                // When no ILogging implementation exists, the field stays null and the lookup is
                // retried on each access.
                if (_logger == null)
                {
                    var logging = ZALRAZO.Core.Utils.Implementator.Get<ZALRAZO.Core.Utils.Log.ILogging>();
                    if (logging != null) _logger = logging.Get("UnityLogger", "USER");
                }

                return _logger;
            }
        }

        /// <summary>
        /// Calls to these methods are removed at compile time, arguments included, unless
        /// DEBUG_USER is defined.
        /// </summary>
        [Conditional("DEBUG_USER")]
        public static void Log(string format, params object[] paramList)
        {
            logger.Info(format, paramList);
        }

        [Conditional("DEBUG_USER")]
        public static void LogWarning(string format, params object[] paramList)
        {
            logger.Warn(format, paramList);
        }

        [Conditional("DEBUG_USER")]
        public static void LogError(string format, params object[] paramList)
        {
            logger.Error(format, paramList);
        }
    }
}
