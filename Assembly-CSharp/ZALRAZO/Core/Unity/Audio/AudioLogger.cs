/*
 * Gives the audio code a logger, fetched lazily from the registered ILogging implementation under
 * "UnityLogger" and "AUDIO". It also provides three logging helpers that exist in builds only when
 * DEBUG_AUDIO is defined.
 */
using ZALRAZO.Core.Utils.Log;
using System.Diagnostics;

namespace ZALRAZO.Core.Unity.Audio
{
    public static class AudioLogger
    {
        static ILogger _logger;
        public static ILogger logger
        {
            get
            {
                if (_logger == null)
                {
                    ILogging loggingSystem = ZALRAZO.Core.Utils.Implementator.Get<ILogging>();
                    // If no ILogging is registered, _logger stays null and the lookup is repeated
                    // on the next access.
                    if (loggingSystem != null)
                    {
                        _logger = loggingSystem.Get("UnityLogger", "AUDIO");
                    }
                }
                return _logger;
            }
        }

        /// <summary>
        /// Conditional strips both the call and the evaluation of its arguments from callers
        /// compiled without DEBUG_AUDIO.
        /// </summary>
        [Conditional("DEBUG_AUDIO")]
        public static void Log(string format, params object[] paramList)
        {
            logger.Info(format, paramList);
        }

        [Conditional("DEBUG_AUDIO")]
        public static void LogWarning(string format, params object[] paramList)
        {
            logger.Warn(format, paramList);
        }

        [Conditional("DEBUG_AUDIO")]
        public static void LogError(string format, params object[] paramList)
        {
            logger.Error(format, paramList);
        }
    }
}
