/*
 * Lets callers pick the parent user's left-side device by partial name among this object's
 * children, and read back the selected device's name in lower case, or "---" when none is set.
 */
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Utils;
using ZALRAZO.Core.Utils.Log;
using System.Diagnostics;

namespace ZALRAZO.Unity.XR
{
	public class SelectDevice : CoreMonoBehaviour
	{
		private readonly Side _side = Side.LEFT;

		private IUser _user;

		public void ByName(string name)
		{
			IUserDevice device = null;

			if (_user.IsDestroyed())
				_user = GetComponentInParent<IUser>();

			foreach (var d in GetComponentsInChildren<IUserDevice>())
			{
				// Case-insensitive substring match; the first matching child wins, and with no
				// match null is passed to SetDevice.
				if (d.gameObject.name.ToLower().Contains(name.ToLower()))
				{
					device = d;
					break;
				}
			}

			_user.SetDevice(_side, device);
		}

		public string GetDeviceSelected()
		{
			var result = "---";

			if (_user.IsDestroyed())
				_user = GetComponentInParent<IUser>();

			var hand = _user.GetDevice(_side);
			if (hand != null)
				result = hand.gameObject.name.ToLower();

			return result;
		}

		private static ILogger _logger;

		public static ILogger logger
		{
			get
			{
				if (_logger == null)
				{
					ILogging logging = Implementator.Get<ILogging>();
					if (logging != null)
						_logger = logging.Get("UnityLogger", "DEVICE");
				}

				return _logger;
			}
		}

		/// <summary>
		/// Calls are compiled out unless DEBUG_DEVICE is defined.
		/// </summary>
		[Conditional("DEBUG_DEVICE")]
		public static void Log(string format, params object[] paramList)
		{
			logger.Info(format, paramList);
		}
	}
}
