/*
 * Base for user input sources. It owns the two ControllerInput objects, runs the input system
 * update ahead of replay processing, and supplies static helpers that subclasses use to attach
 * callbacks, enable actions and retarget InputActionReferences to another actions asset. AsyncInit
 * runs once: it creates both controllers, then calls the subclass's hook and enable steps in that
 * order.
 */
using System;
using System.Collections;
using ZALRAZO.Unity.Types;
using ZALRAZO.Unity.XR;
using UnityEngine;
using UnityEngine.InputSystem;

namespace ZALRAZO.Unity.XR
{
    public abstract class UserInputsBase : ReplayableBase, IUserInput
    {
        [SerializeField] protected InputActionAsset _actionsAsset;
        [NonSerialized] protected bool _actionsHooked;

        protected ControllerInput _left;
        protected ControllerInput _right;

        protected abstract bool doInputModuleUpdate { get; }
        public abstract InputActionAsset actionsAsset { get; set; }

        protected abstract void HookActions();
        protected abstract void EnableAllActions();
        protected abstract void SetActionCallbacks(bool install);

        public IControllerInput left => _left;
        public IControllerInput right => _right;

        public bool locked { get; set; } = false;

        public override OrderingLevel orderingLevel => OrderingLevel.BEFORE_NORMAL;
        public override string asyncInitFamily => ZALRAZOAssetsAsyncInitFamiliesData.CORE;

        public override void GenerateReplayId()
        {
            ApplyNewReplayId("_0000__main-input");
        }
        
        public override IEnumerator AsyncInit()
        {
            if (!asyncInitDone)
            {
                // The controllers are created before HookActions because subclasses capture these
                // instances in their callbacks.
                _right = new ControllerInput("Right", Side.Right);
                _left = new ControllerInput("Left", Side.Left);

                HookActions();
                EnableAllActions();
                
                // Reset and disable non-background devices when the application loses focus
                if (!Application.isEditor)
                {
                    InputSystem.settings.backgroundBehavior = InputSettings.BackgroundBehavior.ResetAndDisableNonBackgroundDevices;
                }

                yield return base.AsyncInit();
            }
        }

        public override void ReplayPreUpdate()
        {
            // Flushing queued input events here, before the base pre-update runs, makes the action
            // callbacks update controller state first.
            if (doInputModuleUpdate)
            {
                InputSystem.Update();
            }
            
            base.ReplayPreUpdate();
        }

        public IControllerInput Get(Side side)
        {
            // Any side other than Left yields the right controller.
            return side == Side.Left ? _left : _right;
        }

        protected void UnhookActions()
        {
            // Guarded by the hooked flag, so callbacks are removed only after they were installed.
            if (_actionsHooked)
            {
                SetActionCallbacks(false);
            }
        }
        
        protected void UpdateButton(ButtonID buttonID, bool isDown, bool isPressed, bool isUp, ControllerInput controller)
        {
            controller.UpdateButtonValues(buttonID, isDown, isPressed, isUp);
        }
        
        internal static void SetActionCallback(InputActionReference actionReference, Action<InputAction.CallbackContext> callback, bool install)
        {
            // Uninstalling with no callback has nothing to remove, so the method returns early.
            if (!install && callback == null)
            {
                return;
            }
            
            if (actionReference != null)
            {
                var action = actionReference.action;

                if (action != null)
                {
                    if (install)
                    {
                        // Both performed and canceled are subscribed, so a callback also sees the
                        // release or the return to rest, not just the press.
                        action.performed += callback;
                        action.canceled += callback;
                    }
                    else
                    {
                        action.performed -= callback;
                        action.canceled -= callback;
                    }
                }
            }
        }

        internal static void SwapAction(ref InputActionReference property, InputActionReference newValue, bool actionsHooked,
            Action<InputAction.CallbackContext> actionCallback)
        {
            // Returns when nothing changes, including when two different references resolve to the
            // same action, so that action is neither disabled nor subscribed again.
            if (property == newValue || (property != null && newValue != null && property.action == newValue.action))
            {
                return;
            }

            // Old callbacks are detached only while hooked; when not hooked, none were attached.
            if (property != null && actionCallback != null && actionsHooked)
            {
                property.action.performed -= actionCallback;
                property.action.canceled -= actionCallback;
            }

            bool hadActionBeforeReset = false, wasEnabledBeforeReset = false;

            if (property != null)
            {
                hadActionBeforeReset = property.action == null;
                wasEnabledBeforeReset = property.action != null && property.action.enabled;
            }
            
            // The outgoing action is disabled before the field is replaced so that it stops
            // firing.
            TryDisableInputAction(property);

            property = newValue;

            if (newValue != null)
            {
                if (newValue.action != null && actionCallback != null && actionsHooked)
                {
                    property.action.performed += actionCallback;
                    property.action.canceled += actionCallback;
                }

                // The new action is enabled when the old one was enabled, so a swap keeps a live
                // binding live.
                if (newValue.action != null && (wasEnabledBeforeReset || hadActionBeforeReset))
                {
                    EnableInputAction(property);
                }
            }
        }

        internal static InputActionReference UpdateReferenceForNewAsset(InputActionAsset actionsAsset, InputActionReference actionReference)
        {
            // The result stays null unless the old action, its map in the new asset and a
            // same-named action there all exist. For example, an action Grip in map Left maps to
            // Left/Grip of the new asset, and a missing map yields null.
            InputActionReference newReference = null;

            if (actionReference != null)
            {
                var action = actionReference.action;

                if (action != null)
                {
                    var oldActionMap = action.actionMap;

                    if (actionsAsset != null)
                    {
                        var newActionMap = actionsAsset.FindActionMap(oldActionMap.name, false);

                        if (newActionMap != null)
                        {
                            var newAction = newActionMap.FindAction(action.name);
                            newReference = newAction == null ? null : InputActionReference.Create(newAction);
                        }
                    }
                }
            }

            return newReference;
        }
        
        internal static void EnableInputAction(InputActionReference inputActionReference)
        {
            if (inputActionReference != null)
            {
                // The null-conditional skips a reference whose action does not resolve.
                inputActionReference.action?.Enable();
            }
        }

        private static void TryDisableInputAction(InputActionReference inputActionReference)
        {
            if (inputActionReference != null)
            {
                inputActionReference.action?.Disable();
            }
        }
    }
}
