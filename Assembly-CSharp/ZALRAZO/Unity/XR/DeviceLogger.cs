/*
 * Gives device code a logger on the "DEVICE" channel, fetched from the registered ILogging
 * implementation, with Info, Warn and Error wrappers that exist only in builds defining
 * DEBUG_DEVICE.
 */
namespace ZALRAZO.Unity.XR {
    using ZALRAZO.Core.Utils;
    using ZALRAZO.Core.Utils.Log;
    using System.Diagnostics;

    public static class DeviceLogger {
        static ILogger _logger;
        public static ILogger logger {
            get {
                // Cached after the first successful lookup; while no ILogging is registered it
                // stays null and the lookup repeats on each read.
                if (_logger == null) {
                    ILogging logging = Implementator.Get<ILogging>();
                    if (logging != null) {
                        _logger = logging.Get("UnityLogger", "DEVICE");
                    }
                }
                return _logger;
            }
        }

        /// <summary>
        /// Without DEBUG_DEVICE the compiler removes every call to these methods, argument
        /// evaluation included.
        /// </summary>
        [Conditional("DEBUG_DEVICE")]
        public static void Log(string format, params object[] paramList) {
            logger.Info(format, paramList);
        }

        [Conditional("DEBUG_DEVICE")]
        public static void LogWarning(string format, params object[] paramList) {
            logger.Warn(format, paramList);
        }

        [Conditional("DEBUG_DEVICE")]
        public static void LogError(string format, params object[] paramList) {
            logger.Error(format, paramList);
        }
    }
}
