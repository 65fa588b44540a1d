/*
 * Runs a subclass's Execute at the Unity callback chosen by executeWhen; subclasses that override
 * these callbacks need to call the base version to keep that behaviour. In Update and LateUpdate
 * mode, the component disables itself after the first run when disableAfterUpdate is set, which
 * makes it one-shot; otherwise it runs every frame. A lazily created logger is shared by all
 * subclasses.
 */
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Utils;
using ZALRAZO.Core.Utils.Log;
using UnityEngine;
using ILogger = ZALRAZO.Core.Utils.Log.ILogger;

namespace ZALRAZO.Unity
{
    // Use this behaviour when you need a component that do something additional at a specific MonoBehaviour interaction (like Awake, Start, Update, etc.).
    public abstract class ExecuteBehaviour : CoreMonoBehaviour
    {
        public ExecuteWhen executeWhen = ExecuteWhen.Start;
        public bool disableAfterUpdate = true;
        protected virtual void Awake()
        {
            if (executeWhen == ExecuteWhen.Awake)
                Execute();
        }

        protected virtual void Start()
        {
            if (executeWhen == ExecuteWhen.Start)
                Execute();
        }
        protected virtual void OnEnable()
        {
            if (executeWhen == ExecuteWhen.OnEnable)
                Execute();
        }
        protected virtual void OnDisable()
        {
            if (executeWhen == ExecuteWhen.OnDisable)
                Execute();
        }
        protected virtual void Update()
        {
            if (executeWhen == ExecuteWhen.Update)
            {
                Execute();
                if (disableAfterUpdate)
                    enabled = false;
            }
        }
        protected virtual void LateUpdate()
        {
            if (executeWhen == ExecuteWhen.LateUpdate)
            {
                Execute();
                if (disableAfterUpdate)
                    enabled = false;
            }
        }
        public abstract void Execute();

        private static ILogger _logger;
        /// <summary>
        /// Fetched on first use. It stays null when Implementator has no ILogging, and in that case
        /// it is retried on the next access.
        /// </summary>
        public static ILogger logger => _logger ?? (_logger = Implementator.Get<ILogging>()?.Get("UnityLogger", "BEHAVIOUR"));

        /// <summary>
        /// Calls, including the evaluation of their arguments, are removed unless DEBUG_BEHAVIOUR
        /// is defined.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG_BEHAVIOUR")]
        public static void Log(string format, params object[] paramList) => logger.Info(format, paramList);
    }
}
