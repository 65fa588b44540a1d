using ZALRAZO.Core;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Extensions;
using ZALRAZO.Unity.XR.Highlight;
using ZALRAZO.Unity.XR.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using ZALRAZO.Core.Utils.Log;


namespace ZALRAZO.Unity.XR
{
    [AddComponentMenu("ZALRAZO/Manager/Notify Manager")]
    public class NotifyManager : CoreMonoBehaviour
    {
        public class NotifyManagerException : Exception
        {
            public NotifyManagerException(string message): base(string.Format("{0} needs a NotifyManager instance", message)) { }
        }

        /// <summary>
        /// Highlighter d'objets en 3D.
        /// </summary>
        private Highlighter _highlight;

        /// <summary>
        /// Obtient le highlighter d'objets en 3D.
        /// </summary>
        public static Highlighter highlight
        {
            get
            {
                if (_instance)
                {
                    return _instance._highlight;
                }
                return null;
            }
        }

        #region Instance
        /// <summary>
        /// Instance.
        /// </summary>
        [NonSerialized] protected static NotifyManager _instance;
        #endregion Instance


        #region UserManagement

        /// <summary>
        /// L'utilisateur actif.
        /// </summary>
        protected IUser _activeUser;

        /// <summary>
        /// L'utilisateur collaboratife.
        /// </summary>
        protected IUser _collaborativeUser;
        #endregion UserManagement

        #region Variables
        /// <summary>
        /// Nom de la scène principale de l'environnement.
        /// </summary>
        private static string _mainScene;

        /// <summary>
        /// Compte de frame internal recalculé au début de chaque frame.
        /// </summary>
        protected static int frameCount = 0;

        /// <summary>
        /// L'herrage des messages
        /// </summary>
        protected bool _deferred;
        #endregion Variables

        #region MessagesManagement
        /// <summary>
        /// Cache de message en attente de transmission.
        /// </summary>
        private List<Message.Data> messagePool;

        /// <summary>
        /// Données associés au message en cours.
        /// </summary>
        private static Message.Data currentMessageData = null;

        /// <summary>
        /// Données associés au message en cours.
        /// </summary>
        private static Message.Data currentMessageWithResultData = null;

        /// <summary>
        /// Identifiant du message que l'on souhaite interrompre.
        /// </summary>
        private static ulong stopMessageId = 0;

        /// <summary>
        /// Évènement accompagné de MonoBehaviour distinct pour chaque abonnement.
        /// </summary>
        private event Message.OnMessageDelegate _OnMessage = null;
        /// <summary>
        /// Évènement principal.
        /// </summary>
        [Obsolete("Please use events now")]
        public event Message.OnMessageDelegate OnMessage { add { _OnMessage += value; } remove { _OnMessage -= value; } }

        private string GetDelegateTargetName(System.Delegate method)
        {
            string result = "(null)";
            // Equals(null) also reports a destroyed Unity object as "(null)".
            if (method.Target != null && !method.Target.Equals(null))
            {
                result= method.Target.ToString();
            }
            return result;
        }

        /// <summary>
        /// Évènement accompagné de MonoBehaviour distinct pour chaque abonnement.
        /// </summary>
        private event Message.OnMessageWithResultDelegate _OnMessageWithResult = null;
        /// <summary>
        /// Évènement principal.
        /// </summary>
        public event Message.OnMessageWithResultDelegate OnMessageWithResult { add { _OnMessageWithResult += value; } remove { _OnMessageWithResult -= value; } }

        /// <summary>
        /// Nettoie la liste d'abonnés de l'évènement principal.
        /// </summary>
        [Obsolete]
        void ClearOnMessage()
        {
            if (_OnMessage != null)
            {
                // We want to clean up messages list when we load a new scene
                // _OnMessage is not managed with UnityEngine.Object.Destroy
                // thus it causes null reference exceptions DECX-1970

                Delegate[] delegates = _OnMessage.GetInvocationList();
                // Walks the invocation list from the end. Unsubscribing a delegate removes its
                // last occurrence, so duplicate subscriptions are dropped one at a time.
                for (int delegateIndex = delegates.Length - 1; delegateIndex >= 0; delegateIndex--)
                {
                    // An exception from one listener is logged so the remaining listeners are
                    // still examined.
                    try
                    {
                        Message.OnMessageDelegate listener = delegates[delegateIndex] as Message.OnMessageDelegate;
                        if (listener != null)
                        {
                            // The Equals(null) check uses Unity's overloaded equality to catch a
                            // destroyed MonoBehaviour whose C# reference is still non-null.
                            if (listener.Target == null || listener.Target.Equals(null))
                            {
                                _OnMessage -= listener;
                            }
                            else if (listener.Target is MonoBehaviour)
                            {
                                GameObject go = (listener.Target as MonoBehaviour).gameObject;
                            }
                            else
                            {
                                Type targetType = listener.Target.GetType();
                                // Closures from lambdas compile to generated classes. Only those
                                // whose type name contains "AnonStore" are pruned; other lambdas
                                // and static methods stay subscribed.
                                bool isCompilerGenerated = targetType.GetCustomAttributes(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute), false).Length > 0;
                                bool isLambdaType = targetType.FullName.Contains("AnonStore");
                                if (isCompilerGenerated && isLambdaType)
                                {
                                    _OnMessage -= listener;
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }
        /// <summary>
        /// Nettoie la liste d'abonnés de l'évènement principal.
        /// </summary>
        void ClearOnMessageWithResult()
        {
            if (_OnMessageWithResult != null)
            {
                // We want to clean up messages list when we load a new scene
                // _OnMessage is not managed with UnityEngine.Object.Destroy
                // thus it causes null refrerence exceptions DECX-1970

                Delegate[] delegates = _OnMessageWithResult.GetInvocationList();
                for (int delegateIndex = delegates.Length - 1; delegateIndex >= 0; delegateIndex--)
                {
                    try
                    {
                        Message.OnMessageWithResultDelegate listener = delegates[delegateIndex] as Message.OnMessageWithResultDelegate;
                        if (listener != null)
                        {
                            if (listener.Target == null || listener.Target.Equals(null))
                            {
                                _OnMessageWithResult -= listener;
                            }
                            else if (listener.Target is MonoBehaviour)
                            {
                                GameObject go = (listener.Target as MonoBehaviour).gameObject;
                            }
                            else
                            {
                                Type targetType = listener.Target.GetType();
                                bool isCompilerGenerated = targetType.GetCustomAttributes(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute), false).Length > 0;
                                bool isLambdaType = targetType.FullName.Contains("AnonStore");
                                if (isCompilerGenerated && isLambdaType)
                                {
                                    _OnMessageWithResult -= listener;
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }
        #endregion MessagesManagement

        #region Utils Events

        /// <summary>
        /// Évènement déclanché à la demande pour refaire un chargement des paramètres.
        /// </summary>
        public event EmptyEvent OnReloadSettings;

        /// <summary>
        /// Déclenche l'évènement OnReloadSettings.
        /// </summary>
        public void DoReloadSettings()
        {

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
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        #endregion Reload Event

        #region API
        /// <summary>
        /// Obtient ou définit le nom de la scène principale.
        /// </summary>
        public static string mainScene
        {
            get
            {
                return _mainScene;
            }
            set
            {
                _mainScene = value;
            }
        }
        /// <summary>
        /// Obtient ou définit la valeur de différement.
        /// </summary>
        public bool deferred
        {
            get
            {
                return _deferred;
            }
            set
            {
                _deferred = value;
            }
        }
        /// <summary>
        /// Retourne l'instance en demandant s'il doit en créer une si elle n'existe pas.
        /// </summary>
        /// <param name="create"><see langword="true"/> pour crée un instance si elle n'existe pas encore.</param>
        /// <returns>L'instance du singleton.</returns>
        public static NotifyManager GetOrCreateInstance(bool create = true)
        {
            // With create set to false this returns the cached _instance, which may be null or a
            // destroyed object.
            if (create)
            {
                if (_instance == null || _instance.IsDestroyed())
                {
                    // A NotifyManager already in the scene is returned even if its Awake has not
                    // run yet, so _instance is not set here. Callers can get a usable object
                    // before it has registered itself.
                    NotifyManager instance = FindObjectOfType<NotifyManager>();
                    if (instance == null)
                    {
                        GameObject notifyManager = new GameObject("NotifyManager");
                        // AddComponent runs Awake at once, and Awake sets _instance and the
                        // DontDestroyOnLoad persistence.
                        instance = notifyManager.AddComponent<NotifyManager>();
                        return instance;
                    }
                    else
                    {
                        return instance;
                    }
                }
            }
            return _instance;
        }

        /// <summary>
        /// Obtient si le singleton est instancié.
        /// </summary>
        public static bool isInstantiated {
            get
            {
                // Depends on IsDestroyed treating a null _instance as destroyed. Unlike the
                // instance property, this never creates the singleton.
                return _instance.IsDestroyed() == false;
            }
        }
        /// <summary>
        /// Obtient le singleton.
        /// </summary>
        public static NotifyManager instance
        {
            get
            {
                return GetOrCreateInstance(true);
            }
        }

        /// <summary>
        /// Obtient le chemin de sauvegarde de la session.
        /// </summary>
        public static string sessionPath
        {
            get
            {
                // Falls back to the local path when there is no instance or no active user
                // assigned.
                if (_instance != null && isActiveUserAssigned)
                {
                    return instance.activeUser.GetSessionPath(true);
                }
                return Path.Combine(XREnvironment.appExePath, "local_session");
            }
        }

        /// <summary>
        /// Enregistre un utilisateur.
        /// </summary>
        /// <param name="user">Utilisateur à enregistrer</param>
        /// <param name="enabled">Etat: Vrai si l'utilisateur est actif, sinon, Faux.</param>
        void UserChange(IUser user, bool enabled)
        {
            // Users are split by type: a CollaborativeUser goes into the assist slot and
            // everything else into the active slot. The change message is sent even when the slot
            // did not change.
            if (user is CollaborativeUser)
            {
                InternalUserChange(user, enabled, ref _collaborativeUser);
                SendMessage(this, Message.ASSIST_USER_CHANGE, user);
            }
            else
            {
                InternalUserChange(user, enabled, ref _activeUser);
                XREnvironment.IsCAVE();
                SendMessage(this, Message.ACTIVE_USER_CHANGE, user);
            }
        }

        void InternalUserChange(IUser user, bool enabled, ref IUser userReference)
        {
            // Disabling a user clears the slot only if that user is the one assigned. Enabling a
            // new user replaces the old one and triggers its Load through a "load" message.
            // Re-enabling the same user does nothing.
            if (userReference == user && !enabled)
            {
                userReference = null;
            }
            else if (userReference != user && enabled)
            {
                userReference = user;

                SendMessage(this, Message.LOAD, userReference);
            }
        }

        /// <summary>
        /// Évènement principal de reception des messages.
        /// </summary>
        /// <param name="sender">MonoBehaviour qui émet le message.</param>
        /// <param name="message">Message qui indique le type d'action.</param>
        /// <param name="parameters">Paramêtres optionnels.</param>
        void InternalOnMessage(MonoBehaviour sender, string message, params object[] parameters)
        {
            if(message == Message.USER_CHANGE)
            {
                if(sender is IUser)
                {
                    // parameters[0] must be the bool enabled flag; any other payload throws here.
                    _instance.UserChange(sender as IUser, (bool)parameters[0]);
                }
            }
            else if(message == Message.LOAD)
            {
                // Only a "load" sent by the manager itself is acted on, so other components can
                // use the same message name without triggering a load.
                if(sender == this)
                {
                    (parameters[0] as IUser).Load();
                }
            }
        }

        /// <summary>Gets a value indicating whether the active user is assigned.</summary>
        /// <value><see langword="true" /> if the active user is assigned; otherwise, <see langword="false" />.</value>
        public static bool isActiveUserAssigned
        {
            get
            {
                return isInstantiated && _instance._activeUser.IsDestroyed() == false;
            }
        }
        /// <summary>
        /// Obtient si l'utilisateur collaboratif est assigné.
        /// </summary>
        public static bool isCollaborativeUserAssigned
        {
            get
            {
                return isInstantiated && _instance._collaborativeUser.IsDestroyed() == false;
            }
        }
        /// <summary>
        /// Obtient l'utilisateur actif.
        /// </summary>
        public IUser activeUser
        {
            get
            {
                return _activeUser;
            }
        }
        /// <summary>
        /// Obtient l'utilisateur collaboratif.
        /// </summary>
        public IUser collaborativeUser
        {
            get
            {
                return _collaborativeUser;
            }
        }

        /// <summary>
        /// Try to get a collaborative user giving the type T.
        /// </summary>
        /// <typeparam name="T">The type of collaborative user requested.</typeparam>
        /// <param name="user">The cast generic typed, valid user. Null otherwise.</param>
        /// <returns><see langword="true"/> if the requested type was found.</returns>
        public bool TryGetCollaborativeUser<T>(out T user) where T : IUser
        {
            bool success = false;
            user = default;
            // If the collaborative user is not of type T, this returns false.
            if (!collaborativeUser.IsDestroyed() && collaborativeUser is T typedUser)
            {
                user = typedUser;
                success = true;
            }
            return success;
        }
        #endregion API

        #region MonoBehaviour

        /// <summary>
        /// Demarre ce MonoBehaviour.
        /// </summary>
        [Obsolete]
        void Awake()
        {
            // Only the first NotifyManager becomes the singleton. Later copies, such as one in a
            // reloaded main scene, destroy their whole GameObject at once so no second copy
            // receives messages.
            if (_instance.IsDestroyed())
            {
                _instance = this;
                DontDestroyOnLoad(gameObject);
                // The main scene is remembered from whatever scene is active when the singleton
                // first wakes, unless it was set beforehand. Restarts reload this scene.
                if (string.IsNullOrEmpty(mainScene))
                {
                    mainScene = SceneManager.GetActiveScene().name;
                }
                messagePool = new List<Message.Data>();
                // The manager subscribes to its own event to handle "user_change" and "load". Its
                // target is this object, so pruning on scene load keeps it.
                OnMessage += InternalOnMessage;

                SceneManager.sceneLoaded += OnSceneLoaded;
                _highlight = _instance.gameObject.AddComponent<Highlighter>();
                TTS.Init();
            }
            else
            {
                DestroyImmediate(gameObject);
            }
        }

        void OnDestroy()
        {
            // Only the live singleton tears down the shared state. A rejected duplicate that is
            // destroyed in Awake must not clear it.
            if (_instance == this)
            {
                SceneManager.sceneLoaded -= OnSceneLoaded;
                _instance = null;
                TTS.Dispose();
                Message.Data.Reset();
            }
        }

        /// <summary>
        /// Sauvegarde l'état des utilisateurs.
        /// </summary>
        private void Save()
        {
            if(isActiveUserAssigned)
            {
                activeUser.Save();
            }
            if(isCollaborativeUserAssigned)
            {
                collaborativeUser.Save();
            }
        }

        void OnApplicationQuit()
        {
            Quit();
        }

        /// <summary>
        /// Obtient si l'application est en cours de fermeture.
        /// </summary>
        public bool isQuitting { get; private set; } = false;
        /// <summary>
        /// Ferme l'application.
        /// </summary>
        public void Quit()
        {
            Debug.LogFormat("_internalQuit={0} | isRestarting={1}", isQuitting, isRestarting);
            // Quit and restart exclude each other, and only the first request counts. The "quit"
            // message goes out before saving so listeners can write their state into the users
            // first. The actual exit happens on a later Update.
            if (isQuitting == false && isRestarting == false)
            {
                SendMessage(this, Message.QUIT);
                Save();
                isQuitting = true;
            }
        }


        /// <summary>
        /// Obtient si l'application est en cours de redemarage.
        /// </summary>
        public bool isRestarting { get; private set; } = false;
        /// <summary>
        /// Obtient si l'application est en cours de redemarage.
        /// </summary>
        public bool isRestartingAsync { get; private set; } = false;
        /// <summary>
        /// Autorise l'attente avant le redémarage.
        /// </summary>
        public bool restartAsyncWait { get; set; } = false;
        /// <summary>
        /// Redémarre la scène principale de l'application.
        /// </summary>
        public void Restart()
        {
            if (isRestarting == false && isQuitting == false)
            {
                // The loading screen is shown before the "restart" message and the save. The scene
                // load itself happens in Update once deferred is false.
                DisplayLoadingScreen();
                SendMessage(this, Message.RESTART);
                Save();
                isRestarting = true;
            }
        }

        /// <summary>
        /// Redémarre la scène principale de l'application.
        /// </summary>
        public void RestartAsync(bool doWait = false)
        {
            // An async restart cannot overlap another restart or a quit. It saves at once but
            // sends "restart" only after the optional wait.
            if (isRestarting == false && isQuitting == false && isRestartingAsync == false)
            {
                Save();
                isRestartingAsync = true;
                restartAsyncWait = doWait;
                StartCoroutine(ReloadSceneAsync_Internal());
            }
        }

        /// <summary>
        /// Relance l'execution de la scène principale en asynchrone.
        /// </summary>
        /// <returns></returns>
        private IEnumerator ReloadSceneAsync_Internal()
        {
            // User input is locked so nothing is changed during the frames between the save and
            // the reload.
            if (isActiveUserAssigned)
            {
                activeUser.input.locked = true;
            }
            if (isCollaborativeUserAssigned)
            {
                collaborativeUser.input.locked = true;
            }

            // A frame is yielded before and after showing the loading screen so it gets rendered
            // before the load starts.
            yield return null;

            DisplayLoadingScreen();
            yield return null;


            // When doWait is true, the coroutine stays here until restartAsyncWait is set back to
            // false from outside.
            yield return new WaitUntil(() => restartAsyncWait == false);
            SendMessage(this, Message.RESTART);
            if (!string.IsNullOrEmpty(mainScene))
            {
                AsyncOperation loadingOperation = SceneManager.LoadSceneAsync(mainScene);
                if (loadingOperation != null)
                {
                    yield return new WaitUntil(() => loadingOperation.isDone);
                }

            }
            else
            {
                // With no main scene name, the fallback is build index 0 in the editor and build
                // index 1 in a player build.
                if (Application.isEditor)
                {
                    AsyncOperation loadingOperation = SceneManager.LoadSceneAsync(0);
                    if (loadingOperation != null)
                    {
                        yield return new WaitUntil(() => loadingOperation.isDone);
                    }

                }
                else
                {
                    AsyncOperation loadingOperation = SceneManager.LoadSceneAsync(1);
                    if (loadingOperation != null)
                    {
                        yield return new WaitUntil(() => loadingOperation.isDone);
                    }

                }
            }
            XREnvironment.ResetSessionID(false);

        }
        /// <summary>
        /// Affiche un écran de chargement XR lors du rechargement de scene.
        /// </summary>
        public void DisplayLoadingScreen()
        {
            GameObject prefab_LoadingScreen = Pool<GameObject>.Get("LoadingScreens", typeof(PrefabPool));
            // Nothing happens without a registered "LoadingScreens" prefab and a live active user.
            if (prefab_LoadingScreen != null && activeUser.IsDestroyed() == false)
            {
                LoadingScreen screen = Instantiate(prefab_LoadingScreen).GetComponent<LoadingScreen>();
                screen.transform.position = ZALRAZO.Core.Unity.AsyncInit.AsyncSceneLoaderBase.defaultLoadingScreenPosition;
                screen.Init();
                screen.ParentToXR(activeUser, null);

                var canvas = screen.GetComponentInChildren<InteractiveCanvas>(true);
                var helio_helper = canvas.transform.GetChild(0).gameObject;
                Transform UI_Root = null;
                if (helio_helper != null)
                {
                    // This expects the active user to sit two levels below the rig root, and looks
                    // for the UI screen under that root.
                    var uiscreen = activeUser.transform.parent.parent.gameObject.GetComponentInChildren<ZALRAZO.Unity.UI.UIScreen>(true);
                    if (uiscreen)
                    {
                        helio_helper.transform.SetParentResetLocals(uiscreen.transform);
                    }

                    screen.XR_loadingText.text = "Finalisation de l'activité...";
                }

                screen.WORLD_loadingText.text = "Finalisation de l'activité...";

                // The rig and the user are moved to the loading screen's spot so the user sees it.
                // The collaborative user's filters are turned off below so it does not smooth its
                // way towards the new position.
                activeUser.transform.parent.SetPositionAndRotation(ZALRAZO.Core.Unity.AsyncInit.AsyncSceneLoaderBase.defaultLoadingScreenPosition, Quaternion.identity);
                activeUser.transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);

                if (collaborativeUser.IsDestroyed() == false)
                {
                    CollaborativeNavigation nav = collaborativeUser.activeNavigation as CollaborativeNavigation;
                    nav.positionFilter.active = false;
                    nav.rotationFilter.active = false;
                }

                if (helio_helper != null)
                {
                    UIStretchToParent.PropagateToChildren(helio_helper.transform, UI_Root);
                }

                UIStretchToParent.PropagateToChildren(screen.transform, UI_Root);
            }
        }
        #endregion MonoBehaviour

        #region Unity Event Helper
        /// <summary>
        /// Transmet les message à chaque mise à jour de frame.
        /// </summary>
        void Update()
        {
            // The cached frame number is refreshed here so CreateMessageData stamps messages with
            // the frame they were posted in, which the NextUpdate and LateUpdate checks compare
            // against.
            frameCount = Time.frameCount;

            // Due messages are sent before quit or restart is acted on, so the "quit" and
            // "restart" messages and anything queued this frame still reach their listeners.
            MessageUpdate(false);
            // While deferred is true, a pending quit or restart stays pending. Messages keep
            // flowing, and the pending action runs on the first Update after deferred is set back
            // to false.
            if (deferred == false)
            {
                if (isQuitting)
                {
                    // The flag is reset before quitting so later Update calls do not quit again.
                    // Quit can then run a second time, for example from OnApplicationQuit.
                    isQuitting = false;
                    ZALRAZO.Core.Unity.PlayMode.Quit();
                }
                // isRestarting is left set here. OnSceneLoaded resets it once the load finishes,
                // and until then Quit, Restart and RestartAsync are refused.
                if (isRestarting)
                {
                    XREnvironment.ResetSessionID(false);
                    SceneManager.LoadScene(NotifyManager.mainScene);
                }
            }
        }

        void LateUpdate()
        {
            MessageUpdate(true);
        }

        /// <summary>
        /// Transmet les messages en attente.
        /// </summary>
        /// <param name="late"></param>
        private void MessageUpdate(bool late)
        {
            // Guards against Update running before Awake has created the pool.
            if (messagePool == null)
            {
                messagePool = new List<Message.Data>();
            }
            // Walks backwards because entries are removed while the loop runs; going forwards
            // would skip the element that slides into a removed slot.
            for (int i = messagePool.Count - 1; i >= 0; i--)
            {
                // Because SendDelayedMessage inserts at index 0, walking from the end delivers due
                // messages oldest first.
                Message.Data md = messagePool[i];

                bool send = false;
                if (!late)
                {
                    if (md.type == Message.Type.Time)
                    {
                        if (Time.time >= md.time)
                            send = true;
                    }
                    else if (md.type == Message.Type.NextUpdate && Time.frameCount > md.frame)
                    {
                        send = true;
                    }
                }
                else
                {
                    if (md.type == Message.Type.LateUpdate)
                    {
                        // Greater than or equal, so a LateUpdate message posted during Update of
                        // frame N still goes out in that same frame's LateUpdate.
                        if (Time.frameCount >= md.frame)
                            send = true;
                    }
                    else if (md.type == Message.Type.NextLateUpdate && Time.frameCount > md.frame)
                    {
                        send = true;
                    }
                }
                if (send)
                {
                    // The entry is removed before it is sent, so a listener that posts new delayed
                    // messages cannot cause this one to be sent twice. New entries go in at index
                    // 0, below the current index, so they are not visited in this pass.
                    messagePool.RemoveAt(i);
                    SendMessage(md);
                }
            }
        }
        #endregion Unity Event Helper

        #region Static Message
        /// <summary>
        /// Crée un nouveau message avec contexte temporel.
        /// </summary>
        /// <param name="sender">MonoBehaviour émetteur du message.</param>
        /// <param name="message">Type d'action du message.</param>
        /// <param name="parameters">Paramètres optionnels.</param>
        /// <returns></returns>
        static Message.Data CreateMessageData(MonoBehaviour sender, string message, params object[] parameters)
        {
            return new Message.Data()
            {
                sender = sender,
                message = message,
                parameters = parameters,
                frame = frameCount,
            };
        }
        /// <summary>
        /// Envoi un message avec un delai optionel.
        /// </summary>
        /// <param name="sender">MonoBehaviour émetteur du message.</param>
        /// <param name="message">Type d'action du message.</param>
        /// <param name="delay">Delai avant l'envoi du message.</param>
        /// <param name="parameters">Paramètres optionnels.</param>
        public static void SendDelayedMessage(MonoBehaviour sender, string message, int delay, params object[] parameters)
        {
            try
            {
                Message.Data messageData = CreateMessageData(sender, message, parameters);
                // With no live instance the message is created and then dropped; delayed messages
                // never create the singleton.
                if(_instance != null)
                {
                    // The delay is in milliseconds, with negative values used as modes: 0 sends at
                    // once, -1 sends on the next Update, -2 sends in this frame's LateUpdate, -3
                    // sends on the next LateUpdate, and a positive value schedules by time.
                    if (delay == Message.IMMEDIATE)
                    {
                        messageData.type = Message.Type.Immediate;
                        SendMessage(messageData);
                    }
                    else
                    {
                        if (delay < 0)
                        {
                            // Any other negative value leaves the type at its default and the
                            // message is still pooled. Whether it is ever sent depends on that
                            // default, which MessageUpdate may not match.
                            switch (delay)
                            {
                                case Message.NEXT_UPDATE:
                                    messageData.type = Message.Type.NextUpdate;
                                    break;
                                case Message.LATE_UPDATE:
                                    messageData.type = Message.Type.LateUpdate;
                                    break;
                                case Message.NEXT_LATE_UPDATE:
                                    messageData.type = Message.Type.NextLateUpdate;
                                    break;
                            }
                        }
                        else if (delay > 0)
                        {
                            messageData.type = Message.Type.Time;
                            // Milliseconds are converted to seconds against game time. For
                            // example, a delay of 1500 at Time.time 10 gives a send time of 11.5.
                            // Because Time.time is scaled, a timeScale of 0 holds these messages
                            // back.
                            messageData.time = Time.time + delay / 1000f;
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
        /// Envoi un message de façon immédiate.
        /// </summary>
        /// <param name="sender">MonoBehaviour émetteur du message.</param>
        /// <param name="message">Type d'action du message.</param>
        /// <param name="parameters">Paramètres optionnels.</param>
        public static void SendMessage(MonoBehaviour sender, string message, params object[] parameters)
        {
            try
            {
                Message.Data messageData = CreateMessageData(sender, message, parameters);                
                messageData.type = Message.Type.Immediate;
                SendMessage(messageData);
            }
            catch(Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Transmet un message spécifique.
        /// </summary>
        /// <param name="messageData">Données du message.</param>
        public static void SendMessage(Message.Data messageData)
        {
            // Every message passes through here: it records the message as current so StopMessage
            // can target it, then calls each listener in subscription order. If there is no
            // instance, the message is dropped silently.
            if (_instance != null)
            {
                currentMessageData = messageData;
                if (_instance._OnMessage != null)
                {
                    // The invocation list is copied before the loop, so a listener that subscribes
                    // or unsubscribes during dispatch does not change who receives this message.
                    foreach (Delegate invocation in _instance._OnMessage.GetInvocationList())
                    {
                        (invocation as Message.OnMessageDelegate).Invoke(messageData.sender, messageData.message, messageData.parameters);
                        // A listener that called StopMessage has set stopMessageId to this
                        // message's id, so the remaining listeners are skipped and the flag is
                        // cleared for the next message. Ids are compared as plain numbers, so a
                        // message whose id equals a stop request left over from an earlier message
                        // is also cut short.
                        if (stopMessageId == messageData.id)
                        {
                            stopMessageId = 0;
                            break;
                        }
                    }
                }
                // Cleared after dispatch so that a StopMessage call made outside of any dispatch
                // does nothing.
                currentMessageData = null;
            }
        }

        /// <summary>
        /// Indique s'il faut interrompre un message déjà planifié.
        /// </summary>
        /// <param name="sender">MonoBehaviour émetteur.</param>
        public static void StopMessage(object sender)
        {
            if (currentMessageData != null)
            {
                MonoBehaviour mb = sender as MonoBehaviour;
                if (mb)
                {
                    GameObject go = mb.gameObject;
                }
                stopMessageId = currentMessageData.id;
            }
        }
        #endregion Static Message

        #region MessageWithResult

        /// <summary>
        /// Crée un nouveau message avec contexte temporel.
        /// </summary>
        /// <param name="sender">MonoBehaviour émetteur du message.</param>
        /// <param name="message">Type d'action du message.</param>
        /// <param name="parameters">Paramètres optionnels.</param>
        /// <returns></returns>
        static Message.Data CreateMessageWithResultData(MonoBehaviour sender, string message, params object[] parameters)
        {
            return new Message.Data()
            {
                sender = sender,
                message = message,
                parameters = parameters,
                frame = frameCount,
            };
        }

        /// <summary>
        /// Envoi un message de façon immédiate.
        /// </summary>
        /// <param name="sender">MonoBehaviour émetteur du message.</param>
        /// <param name="message">Type d'action du message.</param>
        /// <param name="parameters">Paramètres optionnels.</param>
        public static object[] SendMessageWithResult(MonoBehaviour sender, string message, params object[] parameters)
        {
            object[] results;
            try
            {
                Message.Data messageData = CreateMessageWithResultData(sender, message, parameters);
                messageData.type = Message.Type.Immediate;
                results= SendMessageWithResult(messageData);
            }
            catch (Exception e)
            {
                results = Array.Empty<object>();
                Debug.LogException(e);
                
            }
            return results;
        }

        /// <summary>
        /// Transmet un message spécifique.
        /// </summary>
        /// <param name="messageData">Données du message.</param>
        public static object[] SendMessageWithResult(Message.Data messageData)
        {
            var results = new List<object>();
            if (_instance != null)
            {
                currentMessageWithResultData = messageData;
                if (_instance._OnMessageWithResult != null)
                {
                    foreach (Delegate invocation in _instance._OnMessageWithResult.GetInvocationList())
                    {
                        var result = (invocation as Message.OnMessageWithResultDelegate).Invoke(messageData.sender, messageData.message, messageData.parameters);
                        if (result != null)
                            results.AddRange(result);
                        if (stopMessageId == messageData.id)
                        {
                            stopMessageId = 0;
                            break;
                        }
                    }
                }
                currentMessageWithResultData = null;

            }
            return results.ToArray();
        }
        /// <summary>
        /// Indique s'il faut interrompre un message déjà planifié.
        /// </summary>
        /// <param name="sender">MonoBehaviour émetteur.</param>
        public static void StopMessageWithResult(object sender)
        {
            if (currentMessageWithResultData != null)
            {
                MonoBehaviour mb = sender as MonoBehaviour;
                if (mb)
                {
                    GameObject go = mb.gameObject;
                }
                stopMessageId = currentMessageWithResultData.id;
            }
        }
        #endregion MessageWithResult

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // A finished scene load ends any restart in progress, whether synchronous or
            // asynchronous.
            isRestarting = false;
            isRestartingAsync = false;
            // Listeners whose owners were destroyed by the scene change are pruned here, because a
            // plain C# event does not drop them when a Unity object is destroyed.
            ClearOnMessage();
            ClearOnMessageWithResult();
            Target.ResetMapping();
        }

        #region Logger

        private static ZALRAZO.Core.Utils.Log.ILogger _logger;
        public static ZALRAZO.Core.Utils.Log.ILogger logger
        {
            get
            {
                // Created lazily on first use. If no ILogging is registered, this returns null and
                // the Log methods below would throw. Those methods are compiled only when
                // DEBUG_NOTIFY_MANAGER is defined.
                if(_logger is null)
                {
                    var lib = ZALRAZO.Core.Utils.Implementator.Get<ILogging>();

                    if (lib != null)
                    {
                        //Get a new instance for this singleton and forward the context used to ourLogger object.
                        _logger = lib.Get("UnityLogger", "NOTIFY_MANAGER");
                    }
                }
                return _logger;
            }
        }
        [System.Diagnostics.Conditional("DEBUG_NOTIFY_MANAGER")]
        public static void Log(string format, params object[] paramList)
        {
            logger.Info(format, paramList);
        }

        [System.Diagnostics.Conditional("DEBUG_NOTIFY_MANAGER")]
        public static void LogWarning(string format, params object[] paramList)
        {
            logger.Warn(format, paramList);
        }

        [System.Diagnostics.Conditional("DEBUG_NOTIFY_MANAGER")]
        public static void LogError(string format, params object[] paramList)
        {
            logger.Error(format, paramList);
        }

        #endregion Logger
    }
}
