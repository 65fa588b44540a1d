/*
 * Holds a lazily created singleton manager with a list of registered windows; each frame it calls
 * DoUpdate on every live window whose asyncInitDone is set.
 */
using System.Collections.Generic;
using UnityEngine;
using ZALRAZO.Core.Unity;

namespace ZALRAZO.Unity.UI
{
	[ZALRAZOCustomEditor]
	public class UIWindowsManager : CoreMonoBehaviour
	{
		private static UIWindowsManager _instance;
		public static UIWindowsManager instance
		{
			get
			{
				// Recreated whenever the cached manager is missing or destroyed, so Register works
				// before any manager exists.
				if (IGameObjectHelper.IsDestroyed(_instance))
				{
					_instance = new GameObject(nameof(UIWindowsManager), typeof(UIWindowsManager)).GetComponent<UIWindowsManager>();
					DynamicParent.SetParent(_instance.transform, "");
				}

				return _instance;
			}
		}

		private readonly List<UIWindow> _registeredWindows = new (100);

		public static void Register(UIWindow uiWindow)
		{
			if (!IGameObjectHelper.IsDestroyed(uiWindow) && !instance._registeredWindows.Contains(uiWindow))
			{
				instance._registeredWindows.Add(uiWindow);
			}
		}

		public static void Unregister(UIWindow uiWindow)
		{
			// Reads _instance rather than the property so unregistering during teardown builds no
			// new manager.
			if (!IGameObjectHelper.IsDestroyed(_instance) && !IGameObjectHelper.IsDestroyed(uiWindow))
			{
				instance._registeredWindows.Remove(uiWindow);
			}
		}

		private void OnDestroy()
		{
			if (_instance == this)
			{
				_instance = null;
			}
		}

		private void Update()
		{
			for (int i = 0; i < _registeredWindows.Count; i++)
			{
				// Destroyed or uninitialized windows are skipped yet stay listed.
				if (!IGameObjectHelper.IsDestroyed(_registeredWindows[i]) && _registeredWindows[i].asyncInitDone)
				{
					_registeredWindows[i].DoUpdate();
				}
			}
		}
	}
}
