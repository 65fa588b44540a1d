/*
 * Caches loggers in a lazily created static dictionary keyed by filter name. The first request for
 * a name looks up a type through Implementator and constructs it with the filter name as its only
 * argument.
 */
using System.Collections.Generic;

namespace ZALRAZO.Core.Utils.Log
{
    public class Logging : ILogging
    {
        private static Dictionary<string, ILogger> _loggers;
        private static Dictionary<string, ILogger> loggers => _loggers ?? (_loggers = new Dictionary<string, ILogger>());

        public static ILogger Get(string loggerName, string filterName)
        {
            // The key ignores loggerName, so a later request with another logger name returns the
            // instance created first.
            if (!loggers.TryGetValue(filterName, out var logger))
            {
                var toInstantiate = Implementator.GetTypeImplementing(typeof(ILogger), loggerName);

                logger = System.Activator.CreateInstance(toInstantiate, filterName) as ILogger;
                loggers.Add(filterName, logger);
            }

            return logger;
        }

        public static ILogger Get(string filterName)
        {
            return Get(null, filterName);
        }

        ILogger ILogging.Get(string filterName)
        {
            return Get(filterName);
        }

        ILogger ILogging.Get(string loggerName, string filterName)
        {
            return Get(loggerName, filterName);
        }
    }
}
