/*
 * Base for XR interactable items that belong to a container. Each item registers for asynchronous
 * initialization in Awake, then waits one frame, optionally attaches itself to the nearest enabled
 * active container, spawns a pooled tooltip and flags itself initialized. Pointer enter and exit
 * events are checked through Target.ValidateInteraction; when accepted, they show the trimmed
 * message on the tooltip or hide it. An animation speed setting scales one dispensing duration and
 * then reverts to normal. Diagnostic logging goes through a lazily created shared logger whose
 * calls compile away unless DEBUG_CONTAINER_ITEM is defined.
 */
using System.Diagnostics;
using ZALRAZO.Unity.XR;
using UnityEngine;
using System.Collections;
using ZALRAZO.Core.Utils;
using ZALRAZO.Core.Utils.Log;
using ZALRAZO.Unity;
using ILogger = ZALRAZO.Core.Utils.Log.ILogger;
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Extensions;

namespace ZALRAZO.Unity.XR
{
    public abstract class ContainerItem : TargetBase, ITargetDefault, ITargetInteractive, IUserTarget, IAsyncInitable
    {
        #region Fields
        [Header("Container item settings")]

        /* If true, tooltip will be automatically created for this item during initialization. */
        [SerializeField]
        [Tooltip("If true, tooltip will be automatically created for this item during initialization.")]
        protected bool _autoCreateTooltip = true;

        /* Container associated to this item */
        [ZALRAZO.Core.Unity.Validator.Optional]
        [Tooltip("Container associated to this item.")]
        public Container container;

        public bool bypassContainer;

        /* This message will be displayed on the tooltip. */
        [Tooltip("This message will be displayed on the tooltip.")]
        public string message = string.Empty;

        /* Tooltip associated to this item */
        public ITooltip tooltip;

        /* If true, container will be assigned with the nearest container in range */
        [Tooltip("If true, container will be assigned with the nearest container in range.")]
        public bool pickNearestContainer = true;

        /* Can be used to increase or decrease duration when dispensing items */
        public AnimationSpeed animationSpeed = AnimationSpeed.Normal;

        /// <summary>
        /// Shared by every ContainerItem. It is filled on first access of logger and stays null
        /// while no ILogging implementation can be found.
        /// </summary>
        private static ILogger _logger;
        #endregion

        #region Properties
        public abstract string asyncInitFamily
        {
            get;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Returns the base Container type; subclasses can override it to report a more specific
        /// one.
        /// </summary>
        public virtual System.Type GetContainerType()
        {
            return typeof(Container);
        }

        /**
        * <summary>Calculate the associated duration for animation speed and reset it to normal.</summary>
        * <param name="duration">The duration in seconds</param>
        */
        public float ComputeDurationAndResetSpeed(float duration)
        {
            // Slower doubles and Faster halves the duration, so 3 s becomes 6 s or 1.5 s; an enum
            // value not listed here would return 0. Because the speed is reset afterwards, a speed
            // set by a caller applies to a single computed duration only.
            float newDuration = 0;
            switch(animationSpeed)
            {
            case AnimationSpeed.Slower: { newDuration = (2.0f * duration); break; }
            case AnimationSpeed.Normal: { newDuration = (1.0f * duration); break; }
            case AnimationSpeed.Faster: { newDuration = (0.5f * duration); break; }
            }
                
            // Reset to normal
            animationSpeed = AnimationSpeed.Normal;

            return newDuration;
        }
            
        #region Executions
        /// <summary>
        /// Set to true at the end of AsyncInit, after container and tooltip are resolved;
        /// subclasses can also set it through the protected setter.
        /// </summary>
        public bool asyncInitDone
        {
            get;
            protected set;
        }

        /// <summary>
        /// Registration here is paired with Unregister in OnDestroy, so overrides should call base
        /// to keep the item registered.
        /// </summary>
        public virtual void Awake()
        {
            AsyncInitializerManager.Register(this);
        }

        // Used to initialize a container item
        public virtual IEnumerator AsyncInit()
        {
            // Delay necessary for the assignment of variables from inherited classes
            yield return null;

            // A container set in the Inspector or by a subclass is kept; the search runs only when
            // none is assigned and pickNearestContainer is on.
            if (!container && pickNearestContainer)
            {
                // Squared distances give the same ordering as real distances without a square
                // root. Containers 3 and 5 units away give 9 and 25, so the first wins, and the
                // strict less-than keeps the earlier container on a tie.
                float nearestDistance = Mathf.Infinity;
                if (Container.activeContainers != null)
                {
                    for (int i = 0; i < Container.activeContainers.Count; i++)
                    {
                        // Disabled containers are skipped, so the item stays without a container
                        // when none in the list is enabled.
                        if (!Container.activeContainers[i].enabled)
                            continue;

                        float sqrDistance = (Container.activeContainers[i].gameObject.transform.position - transform.position).sqrMagnitude;
                        if (sqrDistance < nearestDistance)
                        {
                            container = Container.activeContainers[i];
                            nearestDistance = sqrDistance;
                        }
                    }
                }
            }

            // Create tooltip if none is assigned
            if (_autoCreateTooltip)
            {
                // This runs whenever _autoCreateTooltip is set. The prototype comes from the
                // prefab pool under the key Tooltip; when the pool returns nothing, tooltip keeps
                // its previous value.
                GameObject prototype = Pool<GameObject>.Get("Tooltip", typeof(PrefabPool));
                if (prototype)
                {
                    // The copy is placed under this item's transform and the ITooltip is searched
                    // in its children, so tooltip ends up null if the prefab has none.
                    GameObject instance = prototype.InstantiateTo(transform, prototype.name, true, true);
                    tooltip = instance.GetComponentInChildren<ITooltip>();
                }
            }

            // Set last so anything waiting on asyncInitDone sees container and tooltip already
            // resolved.
            asyncInitDone = true;
        }

        /// <summary>
        /// Calls base first, then removes the item from AsyncInitializerManager.
        /// </summary>
        public override void OnDestroy()
        {
            base.OnDestroy();
            AsyncInitializerManager.Unregister(this);
        }
        #endregion

        #region XR iteractions
        /* Handle pointer event for XR system */
        public override bool OnPointer(PointerEvent pointer, IUserDevice userDevice = null)
        {
            bool changeState = false;
            // Stay always reports a state change without validation; any PointerEvent other than
            // these three returns false.
            switch (pointer)
            {
                case PointerEvent.Enter:  { changeState = OnPointerEnter(userDevice);  break; }
                case PointerEvent.Stay:   { changeState = true;                        break; }
                case PointerEvent.Exit:   { changeState = OnPointerExit(userDevice);   break; }
            }
            return changeState;
        }

        private bool OnPointerEnter(IUserDevice userDevice = null)
        {
            bool changeState = false;
            // Neither validation nor the tooltip happens when the device's active user is
            // destroyed.
            if (!userDevice.activeUser.IsDestroyed())
            {
                changeState |= Target.ValidateInteraction(PointerEvent.Enter, this, typeof(ITargetDefault), userDevice);
                if (changeState)
                {
                    // Show the tooltip if it exists.
                    if (tooltip != null && message != null)
                    {
                        tooltip.text = message.Trim();
                        // Whitespace is trimmed first and at least two characters are needed, so a
                        // message of " A " trims to "A" and no tooltip appears.
                        if (tooltip.text.Length > 1)
                            tooltip.Show(transform.position, transform);
                    }
                }

            }

            return changeState;
        }

        private bool OnPointerExit(IUserDevice userDevice = null)
        {
            bool changeState = false;

            // Unlike Enter, Exit is validated without checking the active user, so the tooltip is
            // still hidden after that user is gone.
            changeState |= Target.ValidateInteraction(PointerEvent.Exit, this, typeof(ITargetDefault), userDevice);
            if (changeState) 
            {
                // Hide the tooltip if it exists.
                if (tooltip != null)
                {
                    tooltip.Hide();
                }
            }

            return changeState;
        }
        #endregion

        protected override bool DoInteract(IUserDevice userDevice)
        {
            return Target.ValidateDevice(this, typeof(ITargetDefault), userDevice);
        }

        #region Debug Logger
        public static ILogger logger
        {
            get
            {
                // The lookup repeats on each access until an ILogging implementation is found;
                // after that the same logger is reused.
                if (_logger == null)
                {
                    ILogging loggingImpl = ZALRAZO.Core.Utils.Implementator.Get<ILogging>();
                    if (loggingImpl != null)
                    {
                        _logger = loggingImpl.Get("UnityLogger", "CONTAINER_ITEM");
                    }
                }
                return _logger;
            }
        }

        /// <summary>
        /// Because of Conditional, calls to these methods, including evaluation of their arguments,
        /// are removed unless DEBUG_CONTAINER_ITEM is defined.
        /// </summary>
        [Conditional("DEBUG_CONTAINER_ITEM")]
        public static void Log(string format, params object[] paramList)
        {
            logger.Info(format, paramList);
        }

        [Conditional("DEBUG_CONTAINER_ITEM")]
        public static void LogWarning(string format, params object[] paramList)
        {
            logger.Warn(format, paramList);
        }

        [Conditional("DEBUG_CONTAINER_ITEM")]
        public static void LogError(string format, params object[] paramList)
        {
            logger.Error(format, paramList);
        }
        #endregion
        #endregion
    }
}
