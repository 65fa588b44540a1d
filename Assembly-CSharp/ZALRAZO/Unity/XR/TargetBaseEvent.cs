/*
 * An abstract target that forwards pointer and interaction events to UnityEvents assigned in the
 * inspector. OnPointer raises the generic pointer event, then the one for Enter, Stay or Exit, and
 * always reports false. DoInteract raises the generic interact event, then the action and release
 * events according to the device's button state, and reports whether either fired. Every event
 * call is wrapped so an exception from a listener is logged and the remaining events still fire.
 * Grab and Release pass the work to the device's active user for the device's side.
 */
using UnityEngine;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Unity;

namespace ZALRAZO.Unity.XR
{
    // This class has been created to use with targets built with the Unity Editor GUI, through UnityEvents.
    // Inherit from this if you want to create a target component that contains UnityEvents accessible in the Editor and works with the ZALRAZO Toolkit Event System.
    // To use this script :
    // - Inherit your target component from it
    // - Fill up the exposed UnityEvents into ZALRAZO Toolkit Target component it is attached to
    public abstract class TargetBaseEvent : TargetBase, IActivable
    {
        /// <summary>
        /// Raised from DoInteract when Action or Release respectively reads as down on the device.
        /// </summary>
        public UnityEvents.OnInteractType OnActionDown, OnReleaseDown;
        /// <summary>
        /// Raised from OnPointer for the matching pointer phase, with no arguments.
        /// </summary>
        public UnityEngine.Events.UnityEvent OnEnter, OnExit, OnStay;
        /// <summary>
        /// Raised on every pointer event before the phase-specific one, with the event and the
        /// device.
        /// </summary>
        public UnityEvents.OnPointerType _OnPointer;
        /// <summary>
        /// Raised on every interaction that has a live user, before any button check.
        /// </summary>
        public UnityEvents.OnInteractType _OnInteract;

        public virtual void Grab(IUserDevice sender)
        {
            sender.activeUser.Grab(sender.side, gameObject);
        }

        public virtual void Release(IUserDevice sender)
        {
            sender.activeUser.Release(sender.side, sender);
        }

        public override bool OnPointer(PointerEvent pointer, IUserDevice userDevice = null)
        {
            try
            {
                _OnPointer?.Invoke(pointer, userDevice);
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }

            switch (pointer)
            {
                case PointerEvent.Enter:
                    try
                    {
                        OnEnter?.Invoke();
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogException(e);
                    }

                    break;

                case PointerEvent.Stay:
                    try
                    {
                        OnStay?.Invoke();
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogException(e);
                    }

                    break;

                case PointerEvent.Exit:
                    try
                    {
                        OnExit?.Invoke();
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogException(e);
                    }

                    break;
            }

            // Always false, whatever listeners ran; TargetDefaultEvent reports true itself after
            // its own validation.
            return false;
        }

        protected override bool DoInteract(IUserDevice userDevice)
        {
            // Needs a device whose active user still exists; otherwise no event fires and false is
            // returned.
            if (userDevice != null && !IGameObjectHelper.IsDestroyed(userDevice.activeUser))
            {
                try
                {
                    _OnInteract?.Invoke(userDevice);
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }

                // Both flags are read before any button event fires, so both events can fire in
                // one call when both buttons are down.
                var buttonDown = userDevice.input.IsButtonDown(ButtonID.Action);
                var buttonUp = userDevice.input.IsButtonDown(ButtonID.Release);

                if (buttonDown)
                {
                    try
                    {
                        OnActionDown?.Invoke(userDevice);
                    }

                    catch (System.Exception e)
                    {
                        Debug.LogException(e);
                    }
                }

                if (buttonUp)
                {
                    try
                    {
                        OnReleaseDown?.Invoke(userDevice);
                    }

                    catch (System.Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
                // For example, with only Release down, OnReleaseDown fires and the result is true;
                // with neither down, only _OnInteract fires and the result is false.
                return buttonDown || buttonUp;
            }
            return false;
        }
    }
}
