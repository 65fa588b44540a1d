using System.Collections.Generic;
using UnityEngine;


namespace ZALRAZO.Unity
{
	/// <summary>
	/// Singleton instance
	/// </summary>
	public partial class NavigationHistoryStorage : MonoBehaviour
	{
		/// <summary>
		/// Initialize temporary memory for this class
		/// </summary>
		private static void InitTemporaryMemory()
		{
			// This is somewhat unefficient, as we have an extra GO in the scene. This is fine as we don't keep it between sessions.
			if (_instance != null)
				return;

			// Reuses an object already in the scene under this name, so repeated calls never
			// create a second holder.
			GameObject instance = GameObject.Find("~NavigationHistoryStorage");
			if (instance == null)
			{
				instance = new GameObject("~NavigationHistoryStorage");
				_instance = instance.AddComponent<NavigationHistoryStorage>();
			}
			else
			{
				// A same-named object may lack the component; it is then added rather than
				// replacing the object.
				_instance = instance.GetComponent<NavigationHistoryStorage>();
				if (_instance == null)
				{
					_instance = instance.AddComponent<NavigationHistoryStorage>();
				}
			}
			// Flags are reapplied even to a found object, keeping it hidden and never saved with
			// the scene.
			instance.hideFlags = HIDE_FLAGS;
		}

		/// <summary>Singleton Instance of this class</summary>
		/// <value>Singleton instance</value>
		public static NavigationHistoryStorage instance
		{
			get
			{
				// create singleton if not available
				InitTemporaryMemory();

				return _instance;
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public NavigationHistoryStorage()
		{
			// reserve memory
			list = new List<Object>(100);
		}

		/// <summary>
		/// Runs once, before any instance exists, so the flags are set before first use.
		/// </summary>
		static NavigationHistoryStorage()
		{
			HIDE_FLAGS = HideFlags.HideInHierarchy | HideFlags.DontSave;
		}
	}
}
