/*
 * Keeps one PreDefaultTime component reachable through the static instance property, adding a
 * GameObject named PreDefaultTime on demand when the scene has none. The base class's Awake hook
 * records the component in _instance, and its destroy hook clears _instance only if it still
 * points at the destroyed one. Once the quit flag is set during application quit, requests no
 * longer create objects.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using ZALRAZO.Core;
using static ZALRAZO.Core.Unity.PlayMode;

namespace ZALRAZO.Unity
{
	public class PreDefaultTime : DefaultTime
	{
		#region Static Data
		private static PreDefaultTime _instance;
		#endregion Static Data

		#region Static Methods
		/// <summary>
		/// Finds an existing component before creating one; while quitting it only returns
		/// _instance, which may be null.
		/// </summary>
		private static PreDefaultTime GetOrCreateInstance()
		{
			if (_instance == null && applicationQuit == false)
			{
				var preDefaultTime = FindObjectOfType<PreDefaultTime>();
				if (preDefaultTime == null)
				{
					var gameobject = new GameObject("PreDefaultTime");
					return gameobject.AddComponent<PreDefaultTime>();
				}
				else
				{
					return preDefaultTime;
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

		public static PreDefaultTime instance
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
				// Outside play and the stopping phase this reports false whatever the stored flag
				// holds.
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
		/// Resets the quit flag at play start, before the first scene loads, so a value left from
		/// an earlier session cannot block creation.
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
			// A second copy being destroyed leaves the recorded instance untouched.
			if (_instance == this)
			{
				_instance = null;
			}
		}
		#endregion Unity-destroy
	}
}
