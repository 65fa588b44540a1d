/*
 * Tracks, for each interactive target, which user device holds each kind of interaction on each
 * controller input, so one device per input drives a target interface at a time. _mapping nests
 * target, then interface type, then controller input, then holding device. The static
 * ValidateInteraction creates missing entries and clears destroyed holders; the pointer event then
 * decides whether the device takes, keeps or releases the slot. DestroyTarget sends Exit and drops
 * a target's whole entry.
 */
namespace ZALRAZO.Unity.XR {
    using System;
    using System.Collections.Generic;
    using ZALRAZO.Core.Unity;
    using ZALRAZO.Core.Utils;
    using UnityEngine;
    using ZALRAZO.Core.Utils.Log;
    using System.Diagnostics;
    using ILogger = ZALRAZO.Core.Utils.Log.ILogger;

    public static class Target {
        static Dictionary<ITargetInteractive, TypeDeviceTuple> _mapping = new Dictionary<ITargetInteractive, TypeDeviceTuple>(50);
        internal static Dictionary<Type, Type[]> targetCache { get; private set; } = new Dictionary<Type, Type[]>(50);

        public static void ResetMapping() {
            // Drops every holder for every target at once.
            _mapping = new Dictionary<ITargetInteractive, TypeDeviceTuple>(50);
        }

        public static void DestroyTarget(ITargetInteractive target, IUserDevice userDevice) {
            // Only a target the device has active gets an Exit callback. After that, the target's
            // entire entry, for all types and inputs, is removed.
            if (userDevice != null && userDevice.activeTargets.Contains(target)) {
                target.OnPointer(PointerEvent.Exit, userDevice);
                if (_mapping.ContainsKey(target)) {
                    _mapping.Remove(target);
                }
                if (userDevice.activeTargets.Contains(target)) {
                    userDevice.activeTargets.Remove(target);
                }
            }
        }

        /// <summary>
        /// Computed once per type. For example, a class implementing IDisposable and an interface
        /// that extends ITargetInteractive caches just that interface, because ITargetInteractive
        /// itself and unrelated interfaces are skipped.
        /// </summary>
        internal static void CacheTargetTypes(Type type) {
            if (!targetCache.ContainsKey(type)) {
                var types = type.GetInterfaces();
                var iTargetType = typeof(ITargetInteractive);
                var foundTypes = new List<Type>();
                for (var i = 0; i < types.Length; i++) {
                    if (iTargetType.IsAssignableFrom(types[i]) && types[i] != iTargetType) {
                        foundTypes.Add(types[i]);
                    }
                }

                targetCache.Add(type, foundTypes.ToArray());
            }
        }

        /// <summary>
        /// Maps a controller input to the device holding it, with null meaning free;
        /// _lastAssignationFrame remembers, per device, the frame of its last take or release.
        /// </summary>
        class ControllerDeviceTuple : Dictionary<IControllerInput, IUserDevice> {
            readonly Dictionary<IUserDevice, float> _lastAssignationFrame = new Dictionary<IUserDevice, float>();

            public void CheckIsDestroyed(IControllerInput controllerInput) {
                if (ContainsKey(controllerInput) && this[controllerInput].IsDestroyed()) {
                    this[controllerInput] = null;
                }
            }

            public bool ValidateInteraction(PointerEvent pointer, Type wantedType, IUserDevice userDevice) {
                bool validated = false;
                var blockingDevice = this[userDevice.input];
                if (userDevice.targetTypes.Contains(wantedType)) {
                    int currentFrame = Time.frameCount;
                    switch (pointer) {
                        case PointerEvent.Enter:
                            // A device may also take the slot again in the same frame it last took
                            // or released it.
                            if (blockingDevice == null || currentFrame == _lastAssignationFrame[userDevice]) {
                                this[userDevice.input] = userDevice;
                                _lastAssignationFrame[userDevice] = currentFrame;
                                validated = true;
                            }

                            break;
                        case PointerEvent.Stay:
                            validated = ValidateDevice(userDevice, blockingDevice);
                            break;
                        case PointerEvent.Exit:
                            // Release needs the holder to be this device, or a take or release by
                            // this device earlier in the same frame.
                            if (blockingDevice != null || currentFrame == _lastAssignationFrame[userDevice]) {
                                if (blockingDevice == userDevice || currentFrame == _lastAssignationFrame[userDevice]) {
                                    this.Remove(userDevice.input);
                                    _lastAssignationFrame[userDevice] = currentFrame;
                                    validated = true;
                                }
                            }

                            break;
                    }
                }

                return validated;
            }

            public bool ValidateDevice(IUserDevice userDevice, IUserDevice interactWith) {
                bool final = false;
                if (!userDevice.IsDestroyed() && !interactWith.IsDestroyed()) {
                    final = userDevice == interactWith;
                }
                return final;
            }
        }

        class TypeDeviceTuple : Dictionary<Type, ControllerDeviceTuple> {
            /// <summary>
            /// Any exception, including a device with no recorded frame, is swallowed and yields
            /// false.
            /// </summary>
            public bool ValidateInteraction(PointerEvent pointer, IUserDevice userDevice, Type wantedType) {
                bool validated = false;
                try {
                    if (userDevice.input != null && TryGetValue(wantedType, out var typeTuple)) {
                        if (typeTuple.ContainsKey(userDevice.input)) {
                            validated = typeTuple.ValidateInteraction(pointer, wantedType, userDevice);
                        }
                    }
                } catch (Exception) {
                }
                return validated;
            }

            public bool ValidateDevice(Type wantedType, IUserDevice userDevice) {
                bool validated = false;
                try {
                    if (userDevice.input != null && TryGetValue(wantedType, out var typeTuple)) {
                        if (typeTuple.ContainsKey(userDevice.input)) {
                            validated = typeTuple.ValidateDevice(userDevice, typeTuple[userDevice.input]);
                        }
                    }
                } catch (Exception) {
                }
                return validated;
            }
        }

        /// <summary>
        /// Entries are created before validating: a new target gets an empty type map, a new type
        /// gets the device's input with no holder, and a destroyed holder is replaced with null so
        /// the slot frees up. A device without input creates no slot and validates as false.
        /// </summary>
        internal static bool ValidateInteraction(PointerEvent pointer, ITargetInteractive target, Type wantedType, IUserDevice userDevice) {
            TypeDeviceTuple typeTuple = null;
            try {
                if (!_mapping.TryGetValue(target, out typeTuple)) {
                    typeTuple = new TypeDeviceTuple();
                    _mapping.Add(target, typeTuple);
                }

                if (typeTuple.TryGetValue(wantedType, out var controllerTuple)) {
                    if (controllerTuple != null && userDevice.input != null) {
                        if (controllerTuple.ContainsKey(userDevice.input)) {
                            controllerTuple.CheckIsDestroyed(userDevice.input);
                        }
                        else {
                            controllerTuple.Add(userDevice.input, null);
                        }
                    }
                }
                else if (userDevice.input != null) {
                    controllerTuple = new ControllerDeviceTuple { { userDevice.input, null } };
                    typeTuple[wantedType] = controllerTuple;
                }
            } catch (Exception) {
            }
            return typeTuple == null ? false : typeTuple.ValidateInteraction(pointer, userDevice, wantedType);
        }

        /// <summary>
        /// Read-only check: true only if the mapping already names this device, alive, as holder
        /// for the type on its input.
        /// </summary>
        internal static bool ValidateDevice(ITargetInteractive target, Type wantedType, IUserDevice device) {
            bool valid = false;
            if (_mapping.ContainsKey(target)) {
                valid = _mapping[target].ValidateDevice(wantedType, device);
            }
            return valid;
        }

        public static void GenericDestroyTarget(ITargetInteractive target) {
            // Clears the target for both hands of the active user and of the collaborative user,
            // whichever are assigned.
            if (NotifyManager.isActiveUserAssigned) {
                DestroyTarget(target, NotifyManager.instance.activeUser.leftDevice);
                DestroyTarget(target, NotifyManager.instance.activeUser.rightDevice);
            }

            if (NotifyManager.isCollaborativeUserAssigned) {
                DestroyTarget(target, NotifyManager.instance.collaborativeUser.leftDevice);
                DestroyTarget(target, NotifyManager.instance.collaborativeUser.rightDevice);
            }
        }

        static ILogger _logger;
        /// <summary>
        /// Same lazy lookup as the device logger, on the "TARGET" channel; null until an ILogging
        /// implementation is registered.
        /// </summary>
        public static ILogger logger {
            get {
                if (_logger == null) {
                    ILogging logging = Implementator.Get<ILogging>();
                    if (logging != null) {
                        _logger = logging.Get("UnityLogger", "TARGET");
                    }
                }
                return _logger;
            }
        }

        /// <summary>
        /// Calls compile away unless DEBUG_TARGET is defined.
        /// </summary>
        [Conditional("DEBUG_TARGET")]
        public static void Log(string format, params object[] paramList) {
            logger.Info(format, paramList);
        }

        [Conditional("DEBUG_TARGET")]
        public static void LogWarning(string format, params object[] paramList) {
            logger.Warn(format, paramList);
        }

        [Conditional("DEBUG_TARGET")]
        public static void LogError(string format, params object[] paramList) {
            logger.Error(format, paramList);
        }
    }
}
