/*
 * Keeps one logger per filter name in a lazily created static dictionary. On first request it
 * looks up the ILogger type named by loggerName and constructs it with the filter name as the only
 * argument.
 */
using System;
using System.Collections.Generic;

using ZALRAZO.Utils;

namespace ZALRAZO.Utils.Log
{
  public class Logging : ILogging
  {
    static private Dictionary<string, ILogger> _loggers;

    static private Dictionary<string, ILogger> loggers
    {
      get
      {
        if (_loggers == null)
        {
          _loggers = new Dictionary<string, ILogger>();
        }
        return _loggers;
      }
    }

    static public ILogger Get(string loggerName, string filterName)
    {
      ILogger logger = null;
      // The cache is keyed by filterName alone, so a later request with a different loggerName
      // returns the logger created first.
      if (loggers.TryGetValue(filterName, out logger) == false)
      {
        Type type = Implementator.GetTypeImplementing(typeof(ILogger), loggerName);

        logger = Activator.CreateInstance(type, filterName) as ILogger;
        loggers.Add(filterName, logger);
      }
      return logger;
    }

    static public ILogger Get(string filterName)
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
