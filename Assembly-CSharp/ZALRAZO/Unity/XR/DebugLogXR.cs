/*
 * Logs a user's or device's game object with this component as context; calls compile away unless
 * DEBUG_LEVEL_LOG is defined.
 */
namespace ZALRAZO.Unity.XR
{
	using UnityEngine;
	using System.Diagnostics;
	using Debug = UnityEngine.Debug;

	public class DebugLogXR : MonoBehaviour
	{
		[Conditional("DEBUG_LEVEL_LOG")]
		public void User(IUser user)
		{
			Debug.Log(user.gameObject, this);
		}

		[Conditional("DEBUG_LEVEL_LOG")]
		public void Device(IUserDevice device)
		{
			Debug.Log(device.gameObject, this);
		}
	}
}
