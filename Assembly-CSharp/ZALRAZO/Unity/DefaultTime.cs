/*
 * Relays Unity's MonoBehaviour lifecycle messages to two sets of listeners: C# events in
 * DelegateEvents and Inspector-serializable UnityEvents in UnityEvents. Each message first runs
 * any subclass hook, then the delegate listeners, then the matching UnityEvent, and each dispatch
 * is wrapped so a thrown exception is logged instead of escaping the message. Update, FixedUpdate
 * and the focus and pause messages copy Unity's clock or status into fields before dispatch, so
 * listeners read the current value through time, unscaledTime, fixedTime, applicationFocus and
 * applicationPause. Subclasses must supply the abstract awake, destroy and quit hooks.
 */
using System.Diagnostics;
using ZALRAZO.Core;
using ZALRAZO.Core.Utils.Log;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

using Implementator = ZALRAZO.Core.Utils.Implementator;
using ILogging = ZALRAZO.Core.Utils.Log.ILogging;
using ILogger = ZALRAZO.Core.Utils.Log.ILogger;
using Debug = UnityEngine.Debug;

namespace ZALRAZO.Unity
{
	public abstract class DefaultTime : MonoBehaviour
	{
		#region Properties
		/// <summary>
		/// Copied from UnityEngine.Time.time in each Update, after the one-time InitUpdate
		/// dispatch, so it holds its default 0 until the first Update has run.
		/// </summary>
		public float time
		{
			get
			{
				return _time;
			}
		}

		/// <summary>
		/// Refreshed together with time, but unlike time it is not scaled by Time.timeScale.
		/// </summary>
		public float unscaledTime
		{
			get
			{
				return _unscaledTime;
			}
		}

		/// <summary>
		/// Refreshed only in FixedUpdate, so between physics steps it can lag behind time.
		/// </summary>
		public float fixedTime
		{
			get
			{
				return _fixedTime;
			}
		}

		/// <summary>
		/// Last status Unity passed to OnApplicationFocus; false until that message first arrives.
		/// </summary>
		public bool applicationFocus
		{
			get
			{
				return _applicationFocus;
			}
		}

		public bool applicationPause
		{
			get
			{
				return _applicationPause;
			}
		}
		#endregion Properties

		#region Internal Data
		/// <summary>
		/// DefaultTime itself writes these only in Update, FixedUpdate, OnApplicationFocus and
		/// OnApplicationPause; being protected, subclasses may also overwrite them.
		/// </summary>
		protected float _time;
		protected float _unscaledTime;
		protected float _fixedTime;

		protected bool _applicationFocus;
		protected bool _applicationPause;
		#endregion Internal Data

		#region Delegate Events

		/// <summary>
		/// Keeps private multicast delegates behind public add/remove accessors, so outside code
		/// can subscribe and unsubscribe but only the Invoke methods below can raise them.
		/// </summary>
		public class DelegateEvents
		{
			/// <summary>
			/// Set by the DefaultTime constructor and read only by the Start and InitUpdate log
			/// lines to report the owner's clock.
			/// </summary>
			public DefaultTime owner = null;

			private event EmptyEvent _OnAwake;
			private event EmptyEvent _OnEnable;
			private event EmptyEvent _OnStart;
			private event EmptyEvent _OnDisable;

			private event EmptyEvent _OnUpdate;
			private event EmptyEvent _OnInitUpdate;
			private event EmptyEvent _OnLateUpdate;
			private event EmptyEvent _OnFixedUpdate;

			private event EmptyEvent _OnDestroy;
			private event EmptyEvent _OnSceneLoaded;
			private event EmptyEvent _OnApplicationQuit;
			/// <summary>
			/// BoolEvent here is not UnityEvents.BoolEvent, which is only in scope inside
			/// UnityEvents; its handlers receive the focus or pause status as a bool.
			/// </summary>
			private event BoolEvent _OnApplicationFocus;
			private event BoolEvent _OnApplicationPause;

			public event EmptyEvent OnAwake
			{
				add
				{
					// Because Log is conditional, this string, including value.Method.Name, is
					// only built when DEBUG_DEFAULT_TIME is defined.
					DefaultTime.Log($"Adding {value.Method.Name} to OnAwake");
					_OnAwake += value;
				}
				remove
				{
					DefaultTime.Log($"Removing {value.Method.Name} from OnAwake");
					_OnAwake -= value;
				}
			}

			public event EmptyEvent OnEnable
			{
				add
				{
					DefaultTime.Log($"Adding {value.Method.Name} to OnEnable");
					_OnEnable += value;
				}
				remove
				{
					DefaultTime.Log($"Removing {value.Method.Name} from OnEnable");
					_OnEnable -= value;
				}
			}

			public event EmptyEvent OnStart
			{
				add
				{
					DefaultTime.Log($"Adding {value.Method.Name} to OnStart");
					_OnStart += value;
				}
				remove
				{
					DefaultTime.Log($"Removing {value.Method.Name} from OnStart");
					_OnStart -= value;
				}
			}

			public event EmptyEvent OnDisable
			{
				add
				{
					DefaultTime.Log($"Adding {value.Method.Name} to OnDisable");
					_OnDisable += value;
				}
				remove
				{
					DefaultTime.Log($"Removing {value.Method.Name} from OnDisable");
					_OnDisable -= value;
				}
			}

			public event EmptyEvent OnUpdate
			{
				add
				{
					DefaultTime.Log($"Adding {value.Method.Name} to OnUpdate");
					_OnUpdate += value;
				}
				remove
				{
					DefaultTime.Log($"Removing {value.Method.Name} from OnUpdate");
					_OnUpdate -= value;
				}
			}

			public event EmptyEvent OnInitUpdate
			{
				add
				{
					DefaultTime.Log($"Adding {value.Method.Name} to OnInitUpdate");
					_OnInitUpdate += value;
				}
				remove
				{
					DefaultTime.Log($"Removing {value.Method.Name} from OnInitUpdate");
					_OnInitUpdate -= value;
				}
			}

			public event EmptyEvent OnLateUpdate
			{
				add
				{
					DefaultTime.Log($"Adding {value.Method.Name} to OnLateUpdate");
					_OnLateUpdate += value;
				}
				remove
				{
					DefaultTime.Log($"Removing {value.Method.Name} from OnLateUpdate");
					_OnLateUpdate -= value;
				}
			}

			public event EmptyEvent OnFixedUpdate
			{
				add
				{
					DefaultTime.Log($"Adding {value.Method.Name} to OnFixedUpdate");
					_OnFixedUpdate += value;
				}
				remove
				{
					DefaultTime.Log($"Removing {value.Method.Name} from OnFixedUpdate");
					_OnFixedUpdate -= value;
				}
			}

			public event EmptyEvent OnDestroy
			{
				add
				{
					DefaultTime.Log($"Adding {value.Method.Name} to OnDestroy");
					_OnDestroy += value;
				}
				remove
				{
					DefaultTime.Log($"Removing {value.Method.Name} from OnDestroy");
					_OnDestroy -= value;
				}
			}

			public event EmptyEvent OnSceneLoaded
			{
				add
				{
					DefaultTime.Log($"Adding {value.Method.Name} to OnSceneLoaded");
					_OnSceneLoaded += value;
				}
				remove
				{
					DefaultTime.Log($"Removing {value.Method.Name} from OnSceneLoaded");
					_OnSceneLoaded -= value;
				}
			}

			public event EmptyEvent OnApplicationQuit
			{
				add
				{
					DefaultTime.Log($"Adding {value.Method.Name} to OnApplicationQuit");
					_OnApplicationQuit += value;
				}
				remove
				{
					DefaultTime.Log($"Removing {value.Method.Name} from OnApplicationQuit");
					_OnApplicationQuit -= value;
				}
			}

			public event BoolEvent OnApplicationFocus
			{
				add
				{
					DefaultTime.Log($"Adding {value.Method.Name} to OnApplicationFocus");
					_OnApplicationFocus += value;
				}
				remove
				{
					DefaultTime.Log($"Removing {value.Method.Name} from OnApplicationFocus");
					_OnApplicationFocus -= value;
				}
			}

			public event BoolEvent OnApplicationPause
			{
				add
				{
					DefaultTime.Log($"Adding {value.Method.Name} to OnApplicationPause");
					_OnApplicationPause += value;
				}
				remove
				{
					DefaultTime.Log($"Removing {value.Method.Name} from OnApplicationPause");
					_OnApplicationPause -= value;
				}
			}

			/// <summary>
			/// Like every Invoke method here, this raises subscribers in order; if one throws, the
			/// rest of that invocation list is skipped, the exception is logged, and the caller
			/// carries on.
			/// </summary>
			public void OnAwakeInvoke()
			{
				DefaultTime.Log("OnAwake");
				try
				{
					_OnAwake?.Invoke();
				}
				catch (System.Exception exception)
				{
					UnityEngine.Debug.LogException(exception);
				}
			}

			public void OnEnableInvoke()
			{
				DefaultTime.Log("OnEnable");
				try
				{
					_OnEnable?.Invoke();
				}
				catch (System.Exception exception)
				{
					UnityEngine.Debug.LogException(exception);
				}
			}

			public void OnStartInvoke()
			{
				// Start runs before this component's first Update and FixedUpdate, so both values
				// logged here are still 0.
				DefaultTime.Log($"** Start -> Time: {this.owner.time}, FixedTime: {this.owner.fixedTime}");
				try
				{
					_OnStart?.Invoke();
				}
				catch (System.Exception exception)
				{
					UnityEngine.Debug.LogException(exception);
				}
			}

			public void OnDisableInvoke()
			{
				DefaultTime.Log("OnDisable");
				try
				{
					_OnDisable?.Invoke();
				}
				catch (System.Exception exception)
				{
					UnityEngine.Debug.LogException(exception);
				}
			}

			/// <summary>
			/// The per-frame dispatches (this one, LateUpdate and FixedUpdate) make no Log call, so
			/// debug builds don't log every frame.
			/// </summary>
			public void OnUpdateInvoke()
			{
				try
				{
					_OnUpdate?.Invoke();
				}
				catch (System.Exception exception)
				{
					UnityEngine.Debug.LogException(exception);
				}
			}

			public void OnInitUpdateInvoke()
			{
				// Called from Update before _time is refreshed, so the logged time is the value
				// from before this frame, 0 on the first Update, while fixedTime may already be
				// set if a FixedUpdate ran first.
				DefaultTime.Log($"** InitUpdate -> Time: {this.owner.time}, FixedTime: {this.owner.fixedTime}");
				try
				{
					_OnInitUpdate?.Invoke();
				}
				catch (System.Exception exception)
				{
					UnityEngine.Debug.LogException(exception);
				}
			}

			public void OnLateUpdateInvoke()
			{
				try
				{
					_OnLateUpdate?.Invoke();
				}
				catch (System.Exception exception)
				{
					UnityEngine.Debug.LogException(exception);
				}
			}

			public void OnFixedUpdateInvoke()
			{
				try
				{
					_OnFixedUpdate?.Invoke();
				}
				catch (System.Exception exception)
				{
					UnityEngine.Debug.LogException(exception);
				}
			}

			public void OnDestroyInvoke()
			{
				DefaultTime.Log("OnDestroy");
				try
				{
					_OnDestroy?.Invoke();
				}
				catch (System.Exception exception)
				{
					UnityEngine.Debug.LogException(exception);
				}
			}

			public void OnSceneLoadedInvoke()
			{
				DefaultTime.Log("OnSceneLoaded");
				try
				{
					_OnSceneLoaded?.Invoke();
				}
				catch (System.Exception exception)
				{
					UnityEngine.Debug.LogException(exception);
				}
			}

			public void OnApplicationQuitInvoke()
			{
				DefaultTime.Log("OnApplicationQuit");
				try
				{
					_OnApplicationQuit?.Invoke();
				}
				catch (System.Exception exception)
				{
					UnityEngine.Debug.LogException(exception);
				}
			}

			public void OnApplicationFocusInvoke(bool focusStatus)
			{
				DefaultTime.Log($"OnApplicationFocus -> {focusStatus}");
				try
				{
					_OnApplicationFocus?.Invoke(focusStatus);
				}
				catch (System.Exception exception)
				{
					UnityEngine.Debug.LogException(exception);
				}
			}

			public void OnApplicationPauseInvoke(bool pauseStatus)
			{
				DefaultTime.Log($"OnApplicationPause -> {pauseStatus}");
				try
				{
					_OnApplicationPause?.Invoke(pauseStatus);
				}
				catch (System.Exception exception)
				{
					UnityEngine.Debug.LogException(exception);
				}
			}
		}
		#endregion Delegate Events

		#region UnityEvents
		/// <summary>
		/// Serializable, so its UnityEvent fields show in the Inspector and listeners assigned
		/// there are saved with the component.
		/// </summary>
		[System.Serializable]
		public class UnityEvents
		{
			/// <summary>
			/// Concrete subclass of UnityEvent&lt;bool&gt; so the focus and pause events can be
			/// serialized and edited in the Inspector.
			/// </summary>
			[System.Serializable]
			public class BoolEvent : UnityEvent<bool>
			{
			}

			public UnityEvent OnAwake = new UnityEvent();
			public UnityEvent OnEnable = new UnityEvent();
			public UnityEvent OnStart = new UnityEvent();
			public UnityEvent OnDisable = new UnityEvent();

			public UnityEvent OnUpdate = new UnityEvent();
			public UnityEvent OnInitUpdate = new UnityEvent();
			public UnityEvent OnLateUpdate = new UnityEvent();
			public UnityEvent OnFixedUpdate = new UnityEvent();

			public UnityEvent OnDestroy = new UnityEvent();
			public UnityEvent OnSceneLoaded = new UnityEvent();
			public UnityEvent OnApplicationQuit = new UnityEvent();
			public BoolEvent OnApplicationFocus = new BoolEvent();
			public BoolEvent OnApplicationPause = new BoolEvent();
		}
		#endregion UnityEvents

		#region Class-Data
		/// <summary>
		/// Field initializers run before the constructor body, so delegateEvents already exists
		/// when the constructor assigns its owner.
		/// </summary>
		public DelegateEvents delegateEvents = new DelegateEvents();
		public UnityEvents unityEvents = new UnityEvents();
		#endregion Class-Data

		#region Private
		/// <summary>
		/// Never reset after construction, so InitUpdate fires once per component lifetime even if
		/// it is disabled and re-enabled.
		/// </summary>
		private bool updateInitDone = false;
		#endregion Private

		#region Constructor
		public DefaultTime()
		{
			this.delegateEvents.owner = this;
		}
		#endregion Constructor

		#region Protected-methods
		/// <summary>
		/// Handler for SceneManager.sceneLoaded; the scene and mode are not passed on, so listeners
		/// only learn that some scene finished loading.
		/// </summary>
		protected virtual void OnSceneLoaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode)
		{
			delegateEvents.OnSceneLoadedInvoke();
			unityEvents.OnSceneLoaded.Invoke();
		}

		/// <summary>
		/// Runs first in Awake, before the sceneLoaded subscription and any OnAwake listener, so a
		/// subclass can register itself before listeners see the component.
		/// </summary>
		protected abstract void InstancePreOnAwake();

		protected virtual void Awake()
		{
			InstancePreOnAwake();
			// Subscribing to this static event ties the component to SceneManager until OnDestroy
			// removes the same handler.
			SceneManager.sceneLoaded += OnSceneLoaded;

			// Delegate listeners run before UnityEvent listeners here and in every other lifecycle
			// message; the separate try keeps a UnityEvent exception from escaping Awake.
			delegateEvents.OnAwakeInvoke();
			try
			{
				unityEvents.OnAwake?.Invoke();
			}
			catch (System.Exception exception)
			{
				Debug.LogException(exception);
			}
		}

		protected virtual void OnEnable()
		{
			delegateEvents.OnEnableInvoke();
			try
			{
				unityEvents.OnEnable?.Invoke();
			}
			catch (System.Exception exception)
			{
				Debug.LogException(exception);
			}
		}

		protected virtual void OnDisable()
		{
			delegateEvents.OnDisableInvoke();
			try
			{
				unityEvents.OnDisable?.Invoke();
			}
			catch (System.Exception exception)
			{
				Debug.LogException(exception);
			}
		}

		protected virtual void Start()
		{
			delegateEvents.OnStartInvoke();
			try
			{
				unityEvents.OnStart?.Invoke();
			}
			catch (System.Exception exception)
			{
				Debug.LogException(exception);
			}
		}

		protected virtual void Update()
		{
			// First Update only: fire InitUpdate listeners once, before the clock is refreshed and
			// before the regular OnUpdate dispatch.
			if (updateInitDone == false)
			{
				delegateEvents.OnInitUpdateInvoke();
				try
				{
					unityEvents.OnInitUpdate?.Invoke();
				}
				catch (System.Exception exception)
				{
					Debug.LogException(exception);
				}
				// Set after both dispatches; since each is wrapped, a listener exception still
				// leaves the flag set and InitUpdate is not retried.
				updateInitDone = true;
			}

			// Cache the clock before OnUpdate so listeners reading time or unscaledTime get this
			// frame's values.
			_time = UnityEngine.Time.time;
			_unscaledTime = UnityEngine.Time.unscaledTime;
			delegateEvents.OnUpdateInvoke();
			try
			{
				unityEvents.OnUpdate?.Invoke();
			}
			catch (System.Exception exception)
			{
				Debug.LogException(exception);
			}
		}

		protected virtual void LateUpdate()
		{
			delegateEvents.OnLateUpdateInvoke();
			try
			{
				unityEvents.OnLateUpdate?.Invoke();
			}
			catch (System.Exception exception)
			{
				Debug.LogException(exception);
			}
		}

		protected virtual void FixedUpdate()
		{
			// Cache fixedTime before dispatch so FixedUpdate listeners see the current physics
			// step time.
			_fixedTime = UnityEngine.Time.fixedTime;
			delegateEvents.OnFixedUpdateInvoke();
			try
			{
				unityEvents.OnFixedUpdate?.Invoke();
			}
			catch (System.Exception exception)
			{
				Debug.LogException(exception);
			}
		}

		protected abstract void InstancePreOnDestroy();

		protected virtual void OnDestroy()
		{
			// The hook runs first, so a subclass clears its static references before listeners are
			// told the component is going away.
			InstancePreOnDestroy();
			// Pairs with the subscription in Awake; removing a handler from a C# event when it is
			// not subscribed has no effect.
			SceneManager.sceneLoaded -= OnSceneLoaded;
			delegateEvents.OnDestroyInvoke();
			try
			{
				unityEvents.OnDestroy?.Invoke();
			}
			catch (System.Exception exception)
			{
				Debug.LogException(exception);
			}
		}

		protected abstract void InstancePreOnApplicationQuit();

		/// <summary>
		/// Order is pre-hook, delegate listeners, UnityEvent listeners, post-hook, so a flag set by
		/// the pre-hook is visible to every quit listener.
		/// </summary>
		protected virtual void OnApplicationQuit()
		{
			InstancePreOnApplicationQuit();
			delegateEvents.OnApplicationQuitInvoke();
			try
			{
				unityEvents.OnApplicationQuit?.Invoke();
			}
			catch (System.Exception exception)
			{
				Debug.LogException(exception);
			}
			InstancePostOnApplicationQuit();
		}

		protected abstract void InstancePostOnApplicationQuit();

		protected virtual void OnApplicationFocus(bool focusStatus)
		{
			// Store the status before dispatch so listeners reading applicationFocus agree with
			// the argument they receive; OnApplicationPause does the same for applicationPause.
			_applicationFocus = focusStatus;
			delegateEvents.OnApplicationFocusInvoke(focusStatus);
			try
			{
				unityEvents.OnApplicationFocus?.Invoke(focusStatus);
			}
			catch (System.Exception exception)
			{
				Debug.LogException(exception);
			}
		}

		protected virtual void OnApplicationPause(bool pauseStatus)
		{
			_applicationPause = pauseStatus;
			delegateEvents.OnApplicationPauseInvoke(pauseStatus);
			try
			{
				unityEvents.OnApplicationPause?.Invoke(pauseStatus);
			}
			catch (System.Exception exception)
			{
				Debug.LogException(exception);
			}
		}
		#endregion Protected-methods

		#region Logging

		/// <summary>
		/// Static, so one logger is shared by every DefaultTime subclass.
		/// </summary>
		private static ILogger _logger;
		/// <summary>
		/// Resolved lazily through Implementator on first access; if no ILogging is found, _logger
		/// stays null and the lookup is tried again on the next access.
		/// </summary>
		public static ILogger logger
		{
			get
			{
				if (_logger == null)
				{
					var logging = Implementator.Get<ILogging>();
					if (logging != null)
					{
						_logger = logging.Get("UnityLogger", "DEFAULT_TIME");
					}
				}
				return _logger;
			}
		}

		/// <summary>
		/// Calls to Log, and the evaluation of their arguments, are removed at compile time unless
		/// DEBUG_DEFAULT_TIME is defined where the call is made.
		/// </summary>
		[Conditional("DEBUG_DEFAULT_TIME")]
		protected static void Log(string format, params object[] paramList)
		{
			logger.Info(format, paramList);
		}
		#endregion Logging
	}
}
