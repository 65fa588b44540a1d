/*
 * Lazily caches a logger named LICENSE from the ILogging implementation; returns null, and retries
 * on each access, until one is registered.
 */
using ZALRAZO.Utils.Log;

namespace ZALRAZO.Unity.License
{
	public static class Environment
	{
		static ILogger _logger;
		public static ILogger logger
		{
			get
			{
				if(_logger == null)
				{
					var logging = Utils.Implementator.Get<ILogging>();
					if(logging != null)
					{
						_logger = logging.Get("UnityLogger", "LICENSE");
					}
				}
				return _logger;
			}
		}
	}
}
