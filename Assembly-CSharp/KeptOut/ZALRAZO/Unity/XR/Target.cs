/*
 * Tracks which user device currently holds an interaction on each interactive target, for each
 * wanted type and controller input. ValidateInteraction first creates any missing entries and
 * registers the device's input with no holder, then lets the nested dictionaries decide. A
 * pointer-down claims a free slot, a pointer-up succeeds only for the holding device, and a cancel
 * releases the slot that device holds. ValidateDevice checks whether a device holds a target
 * without changing anything, and DestroyTarget cancels and forgets a target for a device. All
 * state lives in one static dictionary, which ResetMapping replaces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALRAZO.Unity;
using ZALRAZO.Utils.Log;
using UnityEngine;

namespace ZALRAZO.Unity.XR {
    public static class Target {
        /// <summary>
        /// Keyed by target, then wanted type, then controller input, and ending at the holding
        /// device, or null when the slot is free.
        /// </summary>
        static Dictionary<ITargetInteractive, TypeDeviceTuple> mapping = new Dictionary<ITargetInteractive, TypeDeviceTuple>(50);
        public static void ResetMapping() {
            mapping = new Dictionary<ITargetInteractive, TypeDeviceTuple>(50);
        }

        public static void DestroyTarget(ITargetInteractive target, IUserDevice userDevice) {
            if(userDevice == null) {
                return;
            }

            // Only targets in the device's active set are cancelled; any other target keeps its
            // mapping.
            if(userDevice.activeTargets.Contains(target)) {
                // The target is sent a cancel first. Removing its mapping entry then drops the
                // claims of every type and input on it, not only this device's.
                target.OnPointer(PointerEvent.OnPointerCancel, userDevice);

                if(mapping.ContainsKey(target)) {
                    mapping.Remove(target);
                }

                // Checked again because the collection is read after the target's OnPointer
                // callback has run.
                if(userDevice.activeTargets.Contains(target)) {
                    userDevice.activeTargets.Remove(target);
                }
            }
        }

        /// <summary>
        /// Any exception while preparing entries is swallowed and the existing entry, if there is
        /// one, is still validated. A null userDevice, for instance, ends in false.
        /// </summary>
        public static bool ValidateInteraction(PointerEvent pointer, ITargetInteractive target, Type wantedType, IUserDevice userDevice) {
            TypeDeviceTuple typeDeviceTuple = null;
            try {
                if(!mapping.TryGetValue(target, out typeDeviceTuple)) {
                    typeDeviceTuple = new TypeDeviceTuple();
                    mapping.Add(target, typeDeviceTuple);
                }

                ControllerDeviceTuple interactionBindings;
                if(typeDeviceTuple.TryGetValue(wantedType, out interactionBindings)) {
                    if(interactionBindings != null && userDevice.input != null) {
                        if(interactionBindings.ContainsKey(userDevice.input)) {
                            // A known input whose holder has been destroyed is reset to free, so
                            // another pointer-down can claim it.
                            interactionBindings.CheckIsDestroyed(userDevice.input);
                        } else {
                            interactionBindings.Add(userDevice.input, null);
                        }
                    }
                } else if(userDevice.input != null) {
                    interactionBindings = new ControllerDeviceTuple() { { userDevice.input, null} };
                    typeDeviceTuple.Add(wantedType, interactionBindings);
                }
            } catch(Exception) {
            }

            bool validated = false;
            if(typeDeviceTuple != null) {
                validated = typeDeviceTuple.ValidateInteraction(pointer, userDevice, wantedType);
            }

            return validated;
        }

        public static bool ValidateDevice(ITargetInteractive target, Type wantedType, IUserDevice device) {
            bool validated = false;
            // Read-only: a target that was never validated returns false and no entry is created.
            if(mapping.ContainsKey(target)) {
                validated = mapping[target].ValidateDevice(wantedType, device);
            }

            return validated;
        }

        #region ZALRAZO.Unity
        private static ZALRAZO.Utils.Log.ILogger _logger = null;
        public static ZALRAZO.Utils.Log.ILogger logger {
            get {
                // Fetched lazily. If no ILogging implementation is available, it stays null and is
                // looked up again on the next access.
                if(_logger == null) {
                    ILogging logging = ZALRAZO.Utils.Implementator.Get<ILogging>();
                    if(logging != null) {
                        _logger = logging.Get("UnityLogger", "TARGET");
                    }
                }
                return _logger;
            }
        }

        /// <summary>
        /// Calls to these methods, including the evaluation of their arguments, are removed at
        /// compile time unless DEBUG_TARGET is defined.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG_TARGET")]
        public static void Log(string format, params object[] paramList) {
            logger.Info(format, paramList);
        }

        [System.Diagnostics.Conditional("DEBUG_TARGET")]
        public static void LogWarning(string format, params object[] paramList) {
            logger.Warn(format, paramList);
        }

        [System.Diagnostics.Conditional("DEBUG_TARGET")]
        public static void LogError(string format, params object[] paramList) {
            logger.Error(format, paramList);
        }
        #endregion

        #region Subclasses
        /// <summary>
        /// Maps each controller input to the device holding it, or null when free.
        /// </summary>
        class ControllerDeviceTuple : Dictionary<IControllerInput, IUserDevice> {
            public void CheckIsDestroyed(IControllerInput controllerInput) {
                if(this.ContainsKey(controllerInput) && this[controllerInput].IsDestroyed()) {
                    this[controllerInput] = null;
                }
            }

            /// <summary>
            /// Nothing validates unless the device lists wantedType among its target types. Down
            /// succeeds only on a free slot, up only for the device that claimed it, and cancel
            /// removes the input's entry when that device holds it, so the next ValidateInteraction
            /// adds it back as free. Other pointer events return false.
            /// </summary>
            public bool ValidateInteraction(PointerEvent pointer, Type wantedType, IUserDevice userDevice) {
                bool validated = false;
                // The indexer throws when the input has no entry; both callers check ContainsKey
                // first.
                IUserDevice interactWith = this[userDevice.input];
                if(userDevice.targetTypes.Contains(wantedType)) {
                    switch(pointer) {
                        case PointerEvent.OnPointerDown: {
                            if(interactWith == null) {
                                this[userDevice.input] = userDevice;
                                validated = true;
                            }
                            break;
                        }
                        case PointerEvent.OnPointerUp: {
                            validated = ValidateDevice(userDevice, interactWith);
                            break;
                        }
                        case PointerEvent.OnPointerCancel: {
                            if(interactWith != null && interactWith == userDevice) {
                                this.Remove(userDevice.input);
                                validated = true;
                            }
                            break;
                        }
                    }
                }

                return validated;
            }

            public bool ValidateDevice(IUserDevice userDevice, IUserDevice interactWith) {
                bool validated = false;
                // Both devices must be alive and be the same reference, so a pointer-up from B on
                // a slot held by A returns false.
                if(!userDevice.IsDestroyed() && !interactWith.IsDestroyed()) {
                    validated = userDevice == interactWith;
                }

                return validated;
            }
        }

        class TypeDeviceTuple : Dictionary<Type, ControllerDeviceTuple> {
            public bool ValidateInteraction(PointerEvent pointer, IUserDevice userDevice, Type wantedType) {
                bool validated = false;
                try {
                    ControllerDeviceTuple interactionBuilders;
                    // A missing input, type or input entry gives false, and an exception from the
                    // nested check is swallowed and also gives false.
                    if(userDevice.input != null && this.TryGetValue(wantedType, out interactionBuilders) && interactionBuilders.ContainsKey(userDevice.input)) {
                        validated = interactionBuilders.ValidateInteraction(pointer, wantedType, userDevice);
                    }
                } catch(Exception) {
                }
                return validated;
            }

            public bool ValidateDevice(Type wantedType, IUserDevice userDevice) {
                bool validated = false;
                try {
                    ControllerDeviceTuple interactionBuilders;
                    if(userDevice.input != null && this.TryGetValue(wantedType, out interactionBuilders) && interactionBuilders.ContainsKey(userDevice.input)) {
                        validated = interactionBuilders.ValidateDevice(userDevice, interactionBuilders[userDevice.input]);
                    }
                } catch(Exception) {
                }
                return validated;
            }
        }
        #endregion
    }
}
