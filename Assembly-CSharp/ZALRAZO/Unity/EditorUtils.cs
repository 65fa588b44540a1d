/*
 * Reaches Unity editor features by reflection: the current prefab stage and its root object,
 * prefab save and close events, marking objects dirty, the main Game view size and editor time.
 * Each reflected member is found by name on first use and cached in a static field. Most accessors
 * return null, zero or false when a lookup fails. Prefab stage lookup, SetDirty and
 * timeSinceStartup act only in the editor outside play mode. A shared logger is also created
 * lazily from the registered logging implementation.
 */
using System;
using System.IO;
using System.Reflection;
using ZALRAZO.Core.Utils;
using ZALRAZO.Core.Utils.Log;
using ZALRAZO.Core.Unity;
using UnityEngine;

namespace ZALRAZO.Unity
{
	public class EditorUtils
    {
        #region Accessors

        /// <summary>
        /// The parent of the Assets data folder, which in the editor is the project root; for
        /// example, Project/Assets gives Project.
        /// </summary>
        public static string projectPath
        {
			get
            {
                return Directory.GetParent(Application.dataPath).FullName;
            }
        }

        #endregion

        #region Prefab Stage
        /// <summary>
        /// Reflection handles stay null until a lookup succeeds, so a failed lookup is retried on
        /// the next access rather than remembered.
        /// </summary>
        private static MethodInfo getCurrentPrefabStage;
        private static EventInfo _prefabStageSaving;
		private static EventInfo prefabStageSaving
        {
            get
            {
                if(_prefabStageSaving == null)
                {
                    // If TypeCache finds no such type, the event stays null.
                    _prefabStageSaving = TypeCache.GetType("UnityEditor.Experimental.SceneManagement.PrefabStage")?.GetEvent("prefabSaving");
                }
                return _prefabStageSaving;
            }
        }
		private static EventInfo _prefabStageClosing;
        private static EventInfo prefabStageClosing
        {
            get
            {
                if (_prefabStageClosing == null)
                {
                    _prefabStageClosing = TypeCache.GetType("UnityEditor.Experimental.SceneManagement.PrefabStage")?.GetEvent("prefabStageClosing");
                }
                return _prefabStageClosing;
            }
        }
        private static PropertyInfo prefabStageRootObject;

        /// <summary>
        /// False under the same conditions in which getPrefabStage returns null.
        /// </summary>
        public static bool prefabStageActive
        {
            get
            {
                return getPrefabStage != null;
            }
        }

        /// <summary>
        /// Returns the PrefabStage as a plain object because its type is reached only by
        /// reflection. It returns null in play mode, when PlayMode.isEditor is false, when the
        /// utility type or method is not found, or when no prefab is open.
        /// </summary>
        public static object getPrefabStage
        {
            get
            {
                object prefabStage = null;

                if (PlayMode.isEditor && !Application.isPlaying)
                {
                    if (getCurrentPrefabStage == null)
                    {
                        var type = TypeCache.GetType("UnityEditor.Experimental.SceneManagement.PrefabStageUtility");
                        if (type != null)
                        {
                            getCurrentPrefabStage = type.GetMethod("GetCurrentPrefabStage", BindingFlags.Public | BindingFlags.Static);
                        }
                    }

                    if (getCurrentPrefabStage != null)
                    {
                        // A static method is invoked with no target and no arguments.
                        prefabStage = getCurrentPrefabStage.Invoke(null, null);
                    }
                }

                return prefabStage;
            }
        }

        /// <summary>
        /// Reads prefabContentsRoot from the current stage. It returns null when the property is
        /// not found, no stage is open, or the value is null.
        /// </summary>
        public static GameObject getPrefabStageRootObject
        {
            get
            {
                GameObject rootObject = null;

                if(prefabStageRootObject == null)
                {
                    prefabStageRootObject = TypeCache.GetType("UnityEditor.Experimental.SceneManagement.PrefabStage")?.GetProperty("prefabContentsRoot", BindingFlags.Instance | BindingFlags.Public);
                }

                if(prefabStageRootObject != null)
                {
                    // The stage can be null here, in which case no value is read.
                    object stage = getPrefabStage;
                    object value = stage != null ? prefabStageRootObject.GetValue(stage) : null;

                    if(value != null)
                    {
                        rootObject = (GameObject)value;
                    }
                }
                return rootObject;
            }
        }

        /// <summary>
        /// These four wrappers add or remove a handler on the reflected prefab stage events and
        /// return false when the event or the handler is missing.
        /// </summary>
        public static bool RegisterToPrefabStageSavingEvent(MethodInfo handlerMethodInfo)
        {
            return RegisterEvent(prefabStageSaving, handlerMethodInfo);
        }

        public static bool UnregisterToPrefabStageSavingEvent(MethodInfo handlerMethodInfo)
        {
            return UnregisterEvent(prefabStageSaving, handlerMethodInfo);
        }

        public static bool RegisterToPrefabStageExitEvent(MethodInfo handlerMethodInfo)
        {
            return RegisterEvent(prefabStageClosing, handlerMethodInfo);
        }

        public static bool UnregisterToPrefabStageExitEvent(MethodInfo handlerMethodInfo)
        {
            return UnregisterEvent(prefabStageClosing, handlerMethodInfo);
        }

        private static bool RegisterEvent(EventInfo eventInfo, MethodInfo handlerMethodInfo)
        {
            var registered = false;

            if (eventInfo != null && handlerMethodInfo != null)
            {
                // The handler must be a static method whose signature matches the event's delegate
                // type, or CreateDelegate throws.
                var handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, handlerMethodInfo);
                if (handler != null)
                {
                    // A null target binds to a static event.
                    eventInfo.AddEventHandler(null, handler);
                    registered = true;
                }
            }

            return registered;
        }

        private static bool UnregisterEvent(EventInfo eventInfo, MethodInfo handlerMethodInfo)
        {
            var unregistered = false;

            if (eventInfo != null && handlerMethodInfo != null)
            {
                // A new delegate over the same static method equals the one added, so removal
                // finds it. Registering twice adds two entries, and each unregister removes one.
                var handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, handlerMethodInfo);
                if (handler != null)
                {
                    eventInfo.RemoveEventHandler(null, handler);
                    unregistered = true;
                }
            }

            return unregistered;
        }
        #endregion

        #region Set dirty

        private static MethodInfo setDirty;

        /// <summary>
        /// Marks the object as changed through UnityEditor.EditorUtility.SetDirty so editor saves
        /// include it. It does nothing in a player or in play mode.
        /// </summary>
        public static void SetDirty(UnityEngine.Object target)
        {
            if (Application.isEditor && !Application.isPlaying)
            {
                if (setDirty == null)
                {
                    setDirty = TypeCache.GetType("UnityEditor.EditorUtility").GetMethod("SetDirty", BindingFlags.Public | BindingFlags.Static);
                }
                if (setDirty != null)
                {
                    setDirty.Invoke(null, new object[] { target });
                }
            }
        }
        #endregion

        #region GameView

        private static MethodInfo getSizeOfMainGameView;

        /// <summary>
        /// Calls the non-public static GameView.GetSizeOfMainGameView, whose type is loaded by
        /// assembly-qualified name. It returns Vector2.zero when the type or method is not found,
        /// and unlike the other editor calls it is not limited to edit mode.
        /// </summary>
        public static Vector2 GetMainGameViewSize()
        {
            Vector2 size = Vector2.zero;

            if (getSizeOfMainGameView == null)
            {
                Type type = Type.GetType("UnityEditor.GameView,UnityEditor");
                if (type != null)
                {
                    getSizeOfMainGameView = type.GetMethod("GetSizeOfMainGameView", BindingFlags.NonPublic | BindingFlags.Static);
                }
            }

            if (getSizeOfMainGameView != null)
            {
                // The result comes back boxed and is unboxed to Vector2.
                size = (Vector2)getSizeOfMainGameView.Invoke(null, null);
            }

            return size;
        }
        #endregion

        #region Time
        private static PropertyInfo pTimeSinceStartup;

        /// <summary>
        /// Editor time in seconds, read from EditorApplication.timeSinceStartup through its getter.
        /// It is 0 in a player, in play mode, or when the lookup fails.
        /// </summary>
        public static double timeSinceStartup
        {
            get
            {
                double d = 0;

                if (Application.isEditor && !Application.isPlaying)
                {
                    if (pTimeSinceStartup == null)
                    {
                        var type = TypeCache.GetType("UnityEditor.EditorApplication");
                        if (type != null)
                        {
                            pTimeSinceStartup = type.GetProperty("timeSinceStartup");
                        }
                    }
                    if (pTimeSinceStartup != null)
                    {
                        // The getter returns a boxed double, so the unboxing cast must be exactly
                        // to double.
                        d = (double)pTimeSinceStartup.GetGetMethod().Invoke(null, null);
                    }
                }

                return d;
            }
        }
        #endregion

        #region Logger
        /// <summary>
        /// Created on first access from the ILogging found by Implementator. It stays null, and is
        /// requested again on each access, while that lookup returns null.
        /// </summary>
        private static ZALRAZO.Core.Utils.Log.ILogger _logger = null; //default
        public static ZALRAZO.Core.Utils.Log.ILogger logger
		{
			get
			{
				if(_logger == null)
				{
					ILogging logging = Implementator.Get<ILogging>();
					if (logging != null)
					{
						_logger = logging.Get("UnityLogger", "UNITY_EDITOR");
					}
				}
				return _logger;
			}
		}
        #endregion
    }
}
