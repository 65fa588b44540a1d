/*
 * Makes one PostDefaultTime component reachable through the static instance property, creating a
 * GameObject named PostDefaultTime on demand when the scene has none. The static _instance is
 * claimed through the base Awake hook and released through the OnDestroy hook. A quit flag, set
 * when the application quits and cleared before the first scene loads, stops new objects from
 * being created during shutdown.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using ZALRAZO.Core;
using static ZALRAZO.Core.Unity.PlayMode;

namespace ZALRAZO.Unity
{
	public class PostDefaultTime : DefaultTime
	{
		#region Static Data
		private static PostDefaultTime _instance;
		#endregion Static Data

		#region Static Methods
		/// <summary>
		/// While quitting this returns _instance, possibly null, without searching or creating;
		/// AddComponent runs Awake at once, which records the new component in _instance.
		/// </summary>
		private static PostDefaultTime GetOrCreateInstance()
		{
			if (_instance == null && applicationQuit == false)
			{
				var postDefaultTime = FindObjectOfType<PostDefaultTime>();
				if (postDefaultTime == null)
				{
					var gameobject = new GameObject("PostDefaultTime");
					return gameobject.AddComponent<PostDefaultTime>();
				}
				else
				{
					return postDefaultTime;
				}
			}
			else
			{
				return _instance;
			}
		}
		#endregion Static Methods

		#region Instance Properties
		public static bool isInstantiated
		{
			get
			{
				return _instance != null;
			}
		}

		public static PostDefaultTime instance
		{
			get
			{
				return GetOrCreateInstance();
			}
		}
		#endregion Instance Properties

		#region Application-quit
		[System.NonSerialized]
		private static bool _applicationQuit = false;

		public static bool applicationQuit
		{
			get
			{
				return application.isPlaying || application.isAboutToStop ? _applicationQuit : false;
			}
		}

		protected override void InstancePreOnApplicationQuit()
		{
			_applicationQuit = true;
		}

		protected override void InstancePostOnApplicationQuit()
		{
		}
		#endregion Application-quit

		#region Unity-awake
		/// <summary>
		/// Clears a quit flag that can remain set from an earlier play session when static fields
		/// are not reset between sessions.
		/// </summary>
		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
		private static void BeforeGameLoad()
		{
			_applicationQuit = false;
		}

		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
		private static void AfterGameLoad()
		{
		}

		protected override void InstancePreOnAwake()
		{
			// Only the first Awake, or one that finds the recorded holder's GameObject failing
			// IsDestroyed, claims the slot; any other copy keeps running its lifecycle events, but
			// instance won't return it.
			if (_instance == null || _instance.gameObject.IsDestroyed())
			{
				_instance = this;
				return;
			}
		}
		#endregion Unity-awake

		#region Unity-destroy
		protected override void InstancePreOnDestroy()
		{
			if (_instance == this)
			{
				_instance = null;
			}
		}
		#endregion Unity-destroy
	}
}
