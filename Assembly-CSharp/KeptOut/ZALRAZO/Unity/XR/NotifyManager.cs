/*
 * Runs a single persistent manager that carries string messages from components to subscribed
 * handlers, tracks the active and collaborative users, and drives quit and restart. A message is
 * dispatched at once or queued in messagePool, which MessageUpdate flushes from Update and
 * LateUpdate according to its type. The manager subscribes its own InternalOnMessage: a
 * "user_change" message fills or clears a user slot, and a later "load" message then calls that
 * user's Load. Quit and Restart save the users, then set flags that Update acts on when deferred
 * is false. RestartAsync instead runs a coroutine that shows a loading screen and reloads the main
 * scene asynchronously. Each scene load clears the restart flags and prunes stale handlers.
 */
using ZALRAZO.Unity;
using ZALRAZO.Unity.Events;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.XR.Highlight;
using ZALRAZO.Unity.XR.UI;
using ZALRAZO.Utils.Log;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ZALRAZO.Unity.XR
{
	[AddComponentMenu("ZALRAZO/Manager/Notify Manager")]
	public class NotifyManager : MonoBehaviour, IGameObject
	{
		private Highlighter _highlight = null;
		/// <summary>
		/// Reading this goes through instance, so it can find or create a manager; it yields null
		/// only when none can be obtained.
		/// </summary>
		public static Highlighter highlight { get { return instance ? _instance._highlight : null; } }

		#region " Messages "

		[NonSerialized]
		protected static NotifyManager _instance = null;
		protected IUser _activeUser = null;
		protected IUser _collaborativeUser = null;

		/// <summary>
		/// Name of the scene active when the singleton awoke; both restart paths reload it.
		/// </summary>
		private string _mainScene;
		/// <summary>
		/// Copy of Time.frameCount taken in this manager's Update and stamped on each message as it
		/// is created; a message created earlier in the frame than that Update carries the previous
		/// frame number.
		/// </summary>
		protected static int frameCount;
		/// <summary>
		/// While true, Update leaves pending quit and restart flags untouched.
		/// </summary>
		protected bool _deferred = false;

		/// <summary>
		/// New entries are inserted at index 0 and MessageUpdate walks backwards, so due messages
		/// go out oldest first.
		/// </summary>
		private List<Message.Data> messagePool;

		#region " Debug stuff"
		private string GetDelegateTargetName(Delegate method)
		{
			string delegateTargetName = "(null)";
			// Equals(null) also catches Unity objects that were destroyed but are still
			// referenced.
			if(method.Target != null && !method.Target.Equals(null))
			{
				delegateTargetName = method.Target.ToString();
			}
			return delegateTargetName;
		}
		#endregion

		#region " OnMessage "
		/// <summary>
		/// The backing field is kept so dispatch can call GetInvocationList on it and run handlers
		/// one by one.
		/// </summary>
		private event Message.OnMessageDelegate _OnMessage = null;
		public event Message.OnMessageDelegate OnMessage
		{
			add
			{
				_OnMessage += value;
			}
			remove
			{
				_OnMessage -= value;
			}
		}
		private event Message.OnMessageWithResultDelegate _OnMessageWithResult = null;
		public event Message.OnMessageWithResultDelegate OnMessageWithResult
		{
			add
			{
				_OnMessageWithResult += value;
			}
			remove
			{
				_OnMessageWithResult -= value;
			}

		}
		/// <summary>
		/// Runs after each scene load. It removes a handler whose target is null (a static method)
		/// or a destroyed Unity object, and a non-MonoBehaviour target whose type is
		/// compiler-generated with "AnonStore" in its name. Live MonoBehaviour targets stay,
		/// including this manager's own InternalOnMessage. The loop walks a snapshot, so removal
		/// inside it is allowed, and an exception is logged per handler without ending the loop.
		/// </summary>
		private void ClearOnMessage()
		{
			if (_OnMessage != null)
			{
				Delegate[] invocationList = _OnMessage.GetInvocationList();
				for (int i = invocationList.Length - 1; i >= 0; i--)
				{
					Message.OnMessageDelegate method = invocationList[i] as Message.OnMessageDelegate;
					try
					{
						if(method != null)
						{
							if (method.Target == null || method.Target.Equals(null))
							{
								OnMessage -= method;
							}
							else
							{
								if (method.Target is MonoBehaviour)
								{
									GameObject gameObject = (method.Target as MonoBehaviour).gameObject;
								}
								else
								{
									Type type = method.Target.GetType();
									if (
										type.GetCustomAttributes(typeof(CompilerGeneratedAttribute), false).Length > 0 &&
										type.FullName.Contains("AnonStore")
										)
									{
										OnMessage -= method;
									}
								}
							}
						}
					}
					catch(Exception e)
					{
						Debug.LogException(e);
					}
				}
			}
		}
		/// <summary>
		/// Same pruning rules as ClearOnMessage, applied to the with-result handlers.
		/// </summary>
		private void ClearOnMessageWithResult()
		{
			if (_OnMessageWithResult != null)
			{
				Delegate[] invocationList = _OnMessageWithResult.GetInvocationList();
				for (int i = invocationList.Length - 1; i >= 0; i--)
				{
					Message.OnMessageWithResultDelegate method = invocationList[i] as Message.OnMessageWithResultDelegate;
					try
					{
						if(method != null)
						{
							if (method.Target == null || method.Target.Equals(null))
							{
								OnMessageWithResult -= method;
							}
							else
							{
								if (method.Target is MonoBehaviour)
								{
									GameObject gameObject = (method.Target as MonoBehaviour).gameObject;
								}
								else
								{
									Type type = method.Target.GetType();
									if (
										type.GetCustomAttributes(typeof(CompilerGeneratedAttribute), false).Length > 0 &&
										type.FullName.Contains("AnonStore")
									)
									{
										OnMessageWithResult -= method;
									}
								}
							}
						}
					}
					catch(Exception e)
					{
						Debug.LogException(e);
					}
				}
			}
		}
		#endregion

		/// <summary>
		/// Evènement à appeler lors du rechargement des paramètres.
		/// </summary>
		public event EmptyEvent OnReloadSettings = null;

		/// <summary>
		/// Force le rechargement des paramètres.
		/// </summary>
		public void DoReloadSettings()
		{
			// The users are reloaded before the event fires, so subscribers see fresh data; an
			// exception in one subscriber is logged and skips the subscribers after it.
			if (isActiveUserAssigned)
			{
				instance.activeUser.Load();
			}
			if (isCollaborativeUserAssigned)
			{
				instance.collaborativeUser.Load();
			}

			try
            {
				OnReloadSettings?.Invoke();
            }
            catch(Exception e)
            {
				Debug.LogException(e);
            }
		}

		public string mainScene { get { return _mainScene; } set { _mainScene = value; } }

		public bool deferred { get { return _deferred; } set { _deferred = value; } }

		/// <summary>
		/// Get NotifyManager instance.
		/// </summary>
		/// <param name="create">if NotifyManager doesn't exist, create new one</param>
		public static NotifyManager GetOrCreateInstance(bool create = true)
		{
			// With create false this only returns _instance, which may be null. Otherwise, when no
			// live instance exists and the application is not quitting, an existing manager in the
			// scene is returned, or a new GameObject is made whose Awake registers it. During
			// shutdown no manager is spawned.
			if (create)
			{
				if ((_instance == null || IsDestroyed(_instance.gameObject)) && !PreDefaultTime.applicationQuit )
				{
					NotifyManager mgr = FindObjectOfType<NotifyManager>();
					if (mgr == null)
					{
						mgr = new GameObject("NotifyManager").AddComponent<NotifyManager>();
						return mgr;
					}

					return mgr;
				}
			}

			return _instance;
		}

		/// <summary>
		/// Check GameObject to destroy
		/// </summary>
		/// <param name="obj"></param>
		/// <returns>true if gameObject is destroyed, else return false</returns>
		static bool IsDestroyed(GameObject obj)
		{
			// Unity's overloaded == already reports destroyed objects as null; Equals(null) covers
			// them on references typed as object.
			if (obj == null || obj.Equals(null))
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Unlike instance, this check never creates a manager.
		/// </summary>
		public static bool isInstantiated { get { return !_instance.IsDestroyed(); } }
		/// <summary>
		/// Every read may search the scene or create a manager.
		/// </summary>
		public static NotifyManager instance { get { return GetOrCreateInstance(); } }

		public static string sessionPath
		{
			get 
			{
				if (_instance != null && isActiveUserAssigned)
				{
					// Without an active user the local path below is used.
					return instance.activeUser.GetSessionPath(true);
				}

				return System.IO.Path.Combine(XREnvironment.appExePath, "local_session"); 
			} 
		}

		#region USER

		/// <summary>
		/// A CollaborativeUser fills the collaborative slot and announces "assist_user_change"; any
		/// other IUser fills the active slot with "active_user_change". The announcement is sent
		/// even when the slot did not change.
		/// </summary>
		private void UserChange(IUser user, bool enabled)
		{
			if (user is CollaborativeUser)
			{
				InternalUserChange(user, enabled, ref _collaborativeUser);
				NotifyManager.SendMessage(this, "assist_user_change", user);
			}
			else
			{
				InternalUserChange(user, enabled, ref _activeUser);
				XREnvironment.IsCAVE();
				NotifyManager.SendMessage(this, "active_user_change", user);
			}
		}

		/// <summary>
		/// Disabling the stored user empties the slot. Enabling a different user replaces it and
		/// queues "load" with delay -3, so Load runs in a later frame's LateUpdate and not during
		/// the enable. Example: the slot holds A; B enables, so the slot becomes B and the load is
		/// queued. Disabling a user that is not stored, or enabling the one already stored, does
		/// nothing.
		/// </summary>
		private void InternalUserChange(IUser user, bool enabled, ref IUser userReference)
		{
			if (userReference == user && !enabled)
			{
				userReference = null;
				return;
			}

			if (userReference != user && enabled)
			{
				userReference = user;
				NotifyManager.SendDelayedMessage(this, "load", -3, userReference);
				return;
			}

		}

		/// <summary>
		/// Both require a live manager, so instance here does not create one, and a non-destroyed
		/// user in the slot.
		/// </summary>
		public static bool isActiveUserAssigned { get { return (!_instance.IsDestroyed() && !instance._activeUser.IsDestroyed()); } }
		public static bool isCollaborativeUserAssigned { get { return (!_instance.IsDestroyed() && !instance._collaborativeUser.IsDestroyed()); } }

		public IUser activeUser
		{
			get
			{
				return _activeUser;
			}
		}

		public IUser collaborativeUser
		{
			get
			{
				return _collaborativeUser;
			}
		}

		/// <summary>
		/// For "user_change", parameters[0] must be the bool enabled flag, or the cast throws.
		/// "load" is acted on only when the manager itself sent it, so a "load" from another
		/// component does not trigger a user load here.
		/// </summary>
		private void InternalOnMessage(MonoBehaviour sender, string message, params object[] parameters)
		{
			if (message == "user_change" && sender is IUser)
			{
				_instance.UserChange(sender as IUser, (bool)parameters[0]);
			}

			// Deferred load
			if (sender == this && message == "load")
			{
				(parameters[0] as IUser).Load();
			}
		}

		#endregion

		/// <summary>
		/// The first manager becomes the singleton and survives scene loads. Any later one destroys
		/// its whole GameObject at once, other components included.
		/// </summary>
		void Awake()
		{
			if (_instance == null)
			{
				_instance = this;
				DontDestroyOnLoad(gameObject);

				Scene mainScene = SceneManager.GetActiveScene();
				this.mainScene = mainScene.name;

				messagePool = new List<Message.Data>();

				OnMessage += InternalOnMessage;
				SceneManager.sceneLoaded += OnSceneLoaded;

				// Added to the manager's own GameObject so it persists with it.
				_highlight = _instance.gameObject.AddComponent<Highlighter>();
				TTS.Init();
			}
			else
			{
				DestroyImmediate(gameObject);
			}
		}

		/// <summary>
		/// Only the registered singleton tears down shared state; duplicates destroyed in Awake
		/// skip it.
		/// </summary>
		void OnDestroy()
		{
			if (_instance == this)
			{
				SceneManager.sceneLoaded -= OnSceneLoaded;

				_instance = null;
				TTS.Dispose();

                Message.Data.Reset();
			}
		}

		/// <summary>
		/// A recording in progress restarts from zero, then each assigned user is saved; Quit,
		/// Restart and RestartAsync call this before setting their flags.
		/// </summary>
		void Save()
		{
			if (ReplayManager.instance != null && ReplayManager.instance.state == ReplayManager.State.Recording)
			{
				Debug.Log( "ReplayManager.instance.RestartRecordFromZero" );
				ReplayManager.instance.RestartRecordFromZero();
			}
			if (isActiveUserAssigned)
			{
				activeUser.Save();
			}
			if (isCollaborativeUserAssigned)
			{
				collaborativeUser.Save();
			}
		}

		private void OnApplicationQuit()
        {
			Quit();
		}

		bool _internalQuit = false;
		public bool isQuitting { get { return _internalQuit; } }

		/// <summary>
		/// Acts once and is ignored while a restart is pending. "quit" subscribers run before Save,
		/// and the application only quits in the next Update that is not deferred.
		/// OnApplicationQuit also routes here, so closing the app saves too.
		/// </summary>
		public void Quit()
		{
			Debug.LogFormat("_internalQuit={0} | isRestarting={1}", _internalQuit, isRestarting);

			if (!(_internalQuit || isRestarting))
			{
				NotifyManager.SendMessage(this, "quit");
				Save();
				_internalQuit = true;
			}
		}

		/// <summary>
		/// Is restarting or not
		/// </summary>
		public bool isRestarting { get; private set; } = false;

		/// <summary>
		/// Is restarting async or not
		/// </summary>
		public bool isRestartingAsync { get; private set; } = false;

		/// <summary>
		/// While restarting asynchronously, the instance waits until this value is set back to false
		/// </summary>
		public bool restartAsyncWait { get; set; } = false;

		/// <summary>
		/// Synchronous path: Update sees isRestarting and calls LoadScene(mainScene), and
		/// OnSceneLoaded clears the flag. Ignored after Quit.
		/// </summary>
		public void Restart()
		{
			if (!isRestarting && !_internalQuit)
			{
				NotifyManager.SendMessage(this, "restart");
				Save();
				isRestarting = true;
			}
		}

		/// <summary>
		/// Refuses to overlap a sync restart, a quit or another async restart. With doWait true,
		/// the coroutine holds before reloading until something sets restartAsyncWait back to
		/// false.
		/// </summary>
		public void RestartAsync(bool doWait = false)
		{
			if (!isRestarting && !_internalQuit && !isRestartingAsync)
			{
				Save();
				isRestartingAsync = true;
				restartAsyncWait = doWait;

				StartCoroutine(ReloadSceneAsync_Internal());
			}
		}

		/// <summary>
		/// Sequence: lock user input, wait a frame, set up the loading screen and move the user rig
		/// onto it, wait for restartAsyncWait, send "restart", load the scene asynchronously and
		/// wait for it, then reset the session ID.
		/// </summary>
		private IEnumerator ReloadSceneAsync_Internal()
		{
			// Lock input
			{
				if (isActiveUserAssigned)
				{ 
					activeUser.input.locked = true; 
				}

				if (isCollaborativeUserAssigned)
				{ 
					collaborativeUser.input.locked = true; 
				}
			}

			yield return null;

			// Without a prefab the loading screen setup is skipped, but the reload still goes on.
			GameObject loadingScreenPrefab = Pool<GameObject>.Get("LoadingScreens", typeof(PrefabPool));

			if (loadingScreenPrefab != null)
			{
				LoadingScreen loadingScreen = GameObject.Instantiate(loadingScreenPrefab).GetComponent<LoadingScreen>();
				loadingScreen.transform.position = AsyncSceneLoaderBase.defaultLoadingScreenPosition;
				loadingScreen.Init();

				// The VR part of the screen is the first child of the InteractiveCanvas; it is
				// reparented under the UIScreen found two levels above the user so it is shown to
				// that user.
				GameObject loadingScreenVR = loadingScreen.GetComponentInChildren<InteractiveCanvas>(true).transform.GetChild(0).gameObject;

				if (loadingScreenVR != null)
				{
					UIScreen uiScreen = isActiveUserAssigned ? activeUser.transform.parent.parent.gameObject.GetComponentInChildren<UIScreen>(true) : null;
					if(uiScreen)
					{
						loadingScreenVR.transform.SetParentResetLocals(uiScreen.transform);
					}
					loadingScreen.XR_loadingText.text = "Finalisation de l'activité...";
				}

				loadingScreen.WORLD_loadingText.text = "Finalisation de l'activité...";

				if (isActiveUserAssigned)
				{
					// The rig parent is moved to the loading screen position and the user's local
					// pose is zeroed, so the user ends exactly there.
					activeUser.transform.parent.SetPositionAndRotation(AsyncSceneLoaderBase.defaultLoadingScreenPosition, Quaternion.identity);

					activeUser.transform.localPosition = Vector3.zero;
					activeUser.transform.localRotation = Quaternion.identity;
				}

				if (!collaborativeUser.IsDestroyed())
				{
					(collaborativeUser as CollaborativeUser).cameraPositionFilter.active = false;
					(collaborativeUser as CollaborativeUser).cameraRotationFilter.active = false;
				}

				if(loadingScreenVR!=null) UIStretchToParent.PropagateToChildren(loadingScreenVR.transform);
				UIStretchToParent.PropagateToChildren(loadingScreen.transform);
			}

			yield return null;

			// With doWait false this passes at once.
			yield return new WaitUntil(() => { return !restartAsyncWait; });

			NotifyManager.SendMessage(this, "restart");

			// An empty mainScene falls back to build index 0.
			if (!string.IsNullOrEmpty(mainScene))
			{
				AsyncOperation loadingOperation = SceneManager.LoadSceneAsync(mainScene);
				if (loadingOperation != null) { yield return new WaitUntil(() => { return loadingOperation.isDone; }); }
			}
			else
			{
				AsyncOperation loadingOperation = SceneManager.LoadSceneAsync(0);
				if (loadingOperation != null) { yield return new WaitUntil(() => { return loadingOperation.isDone; }); }
			}

			XREnvironment.ResetSessionID();
		}

		/// <summary>
		/// frameCount is refreshed before flushing so messages queued by handlers are stamped with
		/// this frame. A quit clears its flag before PlayMode.Quit, so it runs only once.
		/// </summary>
		private void Update()
		{
			frameCount = Time.frameCount;

			MessageUpdate();

			if (!deferred)
			{
				if (_internalQuit) { _internalQuit = false; PlayMode.Quit(); }

				if (isRestarting)
				{
					XREnvironment.ResetSessionID(false);
					SceneManager.LoadScene(mainScene);
				}
			}
		}


		void LateUpdate()
		{
			MessageUpdate(true);
		}

		/// <summary>
		/// The Update pass sends Time messages whose time has come and NextUpdate messages from an
		/// earlier frame. The LateUpdate pass sends LateUpdate messages whose frame has been
		/// reached and NextLateUpdate ones from an earlier frame. Example: queued at stamp 10, -1
		/// goes out in frame 11's Update, -2 in frame 10's LateUpdate, -3 in frame 11's LateUpdate.
		/// </summary>
		void MessageUpdate(bool late = false)
		{
			if (messagePool == null) { messagePool = new List<Message.Data>(); }

			for (int i = messagePool.Count - 1; i >= 0; i--)
			{
				Message.Data messageBuffer = messagePool[i];

				bool doSend = false;

				if (!late)
				{
					if (messageBuffer.type == Message.Type.Time)
					{
						if (Time.time >= messageBuffer.time)
						{
							doSend = true;
						}
					}
					else if (messageBuffer.type == Message.Type.NextUpdate)
					{
						if (Time.frameCount > messageBuffer.frame)
						{
							doSend = true;
						}
					}
				}
				else
				{
					if (messageBuffer.type == Message.Type.LateUpdate)
					{
						if (Time.frameCount >= messageBuffer.frame)
						{
							doSend = true;
						}
					}
					else if (messageBuffer.type == Message.Type.NextLateUpdate)
					{
						if (Time.frameCount > messageBuffer.frame)
						{
							doSend = true;
						}
					}
				}

				if (doSend)
				{
					// Removed before dispatch, so each message is sent once.
					messagePool.RemoveAt(i);
					NotifyManager.SendMessage(messageBuffer);
				}
			}
		}
		#region " Message from MonoBehaviours classes "

		private static Message.Data CreateMessageData(MonoBehaviour sender, string message, params object[] parameters)
		{
			return new Message.Data()
			{
				sender = sender,
				message = message,
				parameters = parameters,
				frame = frameCount
			};

		}

		/// <summary>
		/// 0 sends now; -1, -2 and -3 choose NextUpdate, LateUpdate and NextLateUpdate; a positive
		/// delay is in milliseconds. Example: at Time.time 5.0 with delay 250, it fires at the
		/// first Update where Time.time &gt;= 5.25. With no live manager the message is dropped and
		/// no manager is created; exceptions are logged, not thrown.
		/// </summary>
		public static void SendDelayedMessage(MonoBehaviour sender, string message, int delay, params object[] parameters)
		{
			try
			{
				Message.Data messageData = CreateMessageData(sender, message, parameters);
				if (_instance != null)
				{
					if (delay == 0)
					{
						messageData.type = Message.Type.Immediate;
						NotifyManager.SendMessage(messageData);
					}
					else if(delay != 0)
					{
						switch (delay)
						{
							case -1:
								messageData.type = Message.Type.NextUpdate;
								break;
							case -2:
								messageData.type = Message.Type.LateUpdate;
								break;
							case -3:
								messageData.type = Message.Type.NextLateUpdate;
								break;
						}

						if(delay>0)
						{
							messageData.type = Message.Type.Time;
							messageData.time = Time.time + (float)delay / 1000f;
						}

						_instance.messagePool.Insert(0, messageData);
					}
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		/// <summary>
		/// A handler's exception is logged here, and the handlers after it do not get the message.
		/// </summary>
		public static void SendMessage(MonoBehaviour sender, string message, params object[] parameters)
		{
			try
			{
				Message.Data messageData = CreateMessageData(sender, message, parameters);
				messageData.type = Message.Type.Immediate;

				NotifyManager.SendMessage(messageData);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		private static Message.Data currentMessageData = null;
		private static Message.Data currentMessageWithResultData = null;
		/// <summary>
		/// Handlers run over a snapshot, so subscriptions changed during dispatch apply from the
		/// next message. After each handler, if StopMessage marked this message's id, dispatch ends
		/// and the mark is cleared. A nested send resets currentMessageData to null, so a
		/// StopMessage issued afterwards by the outer handler has no effect.
		/// </summary>
		public static void SendMessage(Message.Data messageData)
		{
			if (_instance != null)
			{
				currentMessageData = messageData;
				if (_instance._OnMessage != null)
				{
					Delegate[] invocationList = _instance._OnMessage.GetInvocationList();
					foreach (Message.OnMessageDelegate method in invocationList)
					{
						method(messageData.sender, messageData.message, messageData.parameters);
						if (stopMessageId == messageData.id)
						{
							stopMessageId = 0UL;
							break;
						}
					}
				}
				currentMessageData = null;
			}
		}

		/// <summary>
		/// Shared by both dispatch paths; zero means no stop is requested.
		/// </summary>
		private static UInt64 stopMessageId = 0UL;
		/// <summary>
		/// Has an effect only while a message is being dispatched; it stops the handlers after the
		/// current one.
		/// </summary>
		public static void StopMessage(object sender)
		{
			if(currentMessageData != null)
			{
				MonoBehaviour mb = sender as MonoBehaviour;
				if (mb) { GameObject go = mb.gameObject; }
				stopMessageId = currentMessageData.id;
			}
		}

		private static Message.Data CreateMessageWithResultData(MonoBehaviour sender, string message, params object[] parameters)
		{
			return new Message.Data()
			{
				sender = sender,
				message = message,
				parameters = parameters,
				frame = frameCount
			};
		}

		/// <summary>
		/// Returns an empty array when dispatch throws.
		/// </summary>
		public static object[] SendMessageWithResult(MonoBehaviour sender, string message, params object[] parameters)
		{
			try
			{
				Message.Data messageData = CreateMessageWithResultData(sender, message, parameters);
				messageData.type = Message.Type.Immediate;
				return SendMessageWithResult(messageData);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				return new object[0];
			}
		}

		/// <summary>
		/// Each handler's array is appended in handler order and null results are skipped. Example:
		/// handlers returning [1,2], null and [3] give [1,2,3]. With no manager the result is
		/// empty.
		/// </summary>
		public static object[] SendMessageWithResult(Message.Data messageData)
		{
			if (_instance != null)
			{
				currentMessageWithResultData = messageData;
				List<object> results = new List<object>();
				if (_instance._OnMessageWithResult != null)
				{
					Delegate[] invocationList = _instance._OnMessageWithResult.GetInvocationList();

					foreach (Message.OnMessageWithResultDelegate method in invocationList)
					{
						object[] result = method(messageData.sender, messageData.message, messageData.parameters);
						if (result != null)
						{
							results.AddRange(result);
						}

						if (stopMessageId == messageData.id)
						{
							stopMessageId = 0UL;
							break;
						}
					}
				}
				currentMessageWithResultData = null;
				return results.ToArray();
			}
			
			return new object[0];
		}

		/// <summary>
		/// Counterpart of StopMessage for the with-result dispatch.
		/// </summary>
		public static void StopMessageWithResult(object sender)
		{
			if (currentMessageWithResultData != null)
			{
				MonoBehaviour mb = sender as MonoBehaviour;
				if (mb) { GameObject go = mb.gameObject; }
				stopMessageId = currentMessageWithResultData.id;
			}
		}

		#endregion

		#region " Scene "

		/// <summary>
		/// Fires for every load mode, additive included, clearing both restart flags and pruning
		/// handlers.
		/// </summary>
		private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
		{
			isRestarting = false;
			isRestartingAsync = false;
			ClearOnMessage();
			ClearOnMessageWithResult();
			Target.ResetMapping();
		}

		#endregion

		#endregion

		#region " Logger "

		private static ILogger _logger = null;
		public static ILogger logger
		{
			get
			{
				// Stays null when no ILogging implementation is registered, and is retried on the
				// next read.
				if (_logger == null)
				{
					ILogging Logging = Utils.Implementator.Get<ILogging>();
					if (Logging != null)
					{
						_logger = Logging.Get("UnityLogger", "NOTIFYMANAGER");
					}
				}

				return _logger;
			}
		}

		/// <summary>
		/// Calls to these three methods, including argument evaluation, are removed unless
		/// DEBUG_NOTIFYMANAGER is defined.
		/// </summary>
		[Conditional("DEBUG_NOTIFYMANAGER")]
		public static void Log(string format, params object[] paramList) { logger.Info(format, paramList); }

		[Conditional("DEBUG_NOTIFYMANAGER")]
		public static void LogWarning(string format, params object[] paramList) { logger.Warn(format, paramList); }

		[Conditional("DEBUG_NOTIFYMANAGER")]
		public static void LogError(string format, params object[] paramList) { logger.Error(format, paramList); }

		#endregion

		#region " Exceptions "

		public class NotifyManagerException : Exception
		{
			/// <summary>
			/// The message becomes "&lt;message&gt; needs a NotifyManager instance".
			/// </summary>
			public NotifyManagerException(string message) : base(string.Format("{0} needs a NotifyManager instance", message)) { }
		}
		#endregion


		/// <summary>
		/// Explicit IGameObject members forward to the component's own transform, gameObject and
		/// enabled.
		/// </summary>
		Transform IGameObject.transform { get { return base.transform; } }
		GameObject IGameObject.gameObject { get { return base.gameObject; } }
		bool IGameObject.enabled { get { return enabled; } set { enabled = value; } }

	}
}
