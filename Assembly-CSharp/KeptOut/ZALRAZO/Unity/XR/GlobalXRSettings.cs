/*
 * Holds process-wide XR preferences for ray interaction, audio volumes and text-to-speech in
 * static fields, each exposed through a property. Most setters store the value and then broadcast
 * a named NotifyManager message carrying it, so listeners elsewhere can react. The static
 * constructor runs Reset, so the defaults are applied, and their messages sent, the first time the
 * class is touched. LoadFromJSON and SaveToJSON find the properties by reflection, so persisted
 * names must match property names exactly. Loaded values go through the setters and fire the same
 * notifications as assigning in code.
 */
using System;
using UnityEngine.EventSystems;
using ZALRAZO.Utils.JSON;
using System.Linq;
using System.Reflection;

namespace ZALRAZO.Unity.XR
{
    public static class GlobalXRSettings
    {
        #region Properties

        /// <summary>
        /// Reset uses this as the starting drag threshold, which the sensitivityDrag setter then
        /// hands to the EventSystem as 65 pixels.
        /// </summary>
        internal const int __MIN_DRAG_VALUE = 65;
        /// <summary>
        /// Reset uses this as the starting snapping rotation speed, which its setter broadcasts as
        /// a float.
        /// </summary>
        internal const int __MIN_ROTATION_VALUE = 20;

                #region Ray Settings
        static float _sensitivityDrag;
        static float _snappingRotationSpeed;
        static float _blinkFrequency;
        static float _blinkMaxTime;

        static bool _activateGrab;
        static float _grabRadius;
        static bool _activateClick;
        static float _defaultRayLength;
        #endregion

        #region Audio Settings
        static float _masterVolume;
        static float _ambientVolume;
        static float _sfxVolume;
        static float _voicesVolume;
        static float _musicVolume;
        #endregion

        #region Interactions Settings

        static bool _TTSLocked;

        #endregion
        #endregion
        #region Getters / Setters

        #region RaySettings

        public static float sensitivityDrag
        {
            get { return _sensitivityDrag; }
            // Also pushes the value to the current EventSystem, truncated to whole pixels, when
            // one exists at the time it is set.
            set { _sensitivityDrag = value; if (EventSystem.current != null) EventSystem.current.pixelDragThreshold = (int)value; }
        }

        public static float snappingRotationSpeed
        {
            get { return _snappingRotationSpeed; }
            set
            {
                _snappingRotationSpeed = value;
                NotifyManager.SendMessage(null, "snapping_change_rotation_speed", value);
            }
        }

        /// <summary>
        /// Unlike most settings here, the two blink values are stored without sending any message,
        /// so listeners must read them when they need them.
        /// </summary>
        public static float blinkFrequency
        {
            get {  return _blinkFrequency; }
            set {  _blinkFrequency = value; }
        }

        public static float blinkMaxTime
        {
            get { return _blinkMaxTime; }
            set { _blinkMaxTime = value; }
        }

        public static bool activateGrab
        {
            get { return _activateGrab; }
            set {  _activateGrab = value; NotifyManager.SendMessage(null, "grab_state_changed", value); }
        }

        public static float grabRadius
        {
            get { return _grabRadius; }
            set { _grabRadius = value; NotifyManager.SendMessage(null, "default_grab_radius_changed", value); }
        }

        public static bool activateClick
        {
            get { return _activateClick; }
            set { _activateClick = value; NotifyManager.SendMessage(null, "click_state_changed", value); }
        }

        public static float defaultRayLength
        {
            get { return _defaultRayLength; }
            set {_defaultRayLength = value;NotifyManager.SendMessage(null, "default_ray_length_changed", value); }
        }
        #endregion


        #region Audio Settings

        /// <summary>
        /// All five volume setters share one message name and tell the target apart by the
        /// AudioManager.AudioGroup passed before the value, so listeners must read both arguments.
        /// </summary>
        public static float masterVolume
        {
            get { return _masterVolume; }
            set { _masterVolume = value; NotifyManager.SendMessage(null, "change_mixer_volume", AudioManager.AudioGroup.Master, value); }
        }

        public static float ambientVolume
        {
            get { return _ambientVolume; }
            set { _ambientVolume = value; NotifyManager.SendMessage(null, "change_mixer_volume", AudioManager.AudioGroup.Ambient, value); }
        }

        public static float sfxVolume
        {
            get { return _sfxVolume; }
            set { _sfxVolume = value; NotifyManager.SendMessage(null, "change_mixer_volume", AudioManager.AudioGroup.SFX, value); }
        }

        public static float voicesVolume
        {
            get { return _voicesVolume; }
            set { _voicesVolume = value; NotifyManager.SendMessage(null, "change_mixer_volume", AudioManager.AudioGroup.Voices, value); }
        }

        public static float musicVolume
        {
            get { return _musicVolume; }
            set { _musicVolume = value; NotifyManager.SendMessage(null, "change_mixer_volume", AudioManager.AudioGroup.Music, value); }
        }

        #endregion

        /// <summary>
        /// Stores the flag, sets TTS.locked to the opposite value, then broadcasts the stored one;
        /// Reset starts it at true, which leaves TTS.locked false.
        /// </summary>
        public static bool TTSLocked
        {
            get { return _TTSLocked; }
            set { _TTSLocked = value; TTS.locked = !value; NotifyManager.SendMessage(null, "tts_state_changed", value); }
        }
        #endregion


        /// <summary>
        /// Runs once, before the first access to any member, so every default is in place and
        /// announced before any caller reads a setting.
        /// </summary>
        static GlobalXRSettings()
        {
            Reset();
        }

        /// <summary>
        /// Writes every setting through its property rather than its field, so each side effect
        /// fires again: the EventSystem threshold, the NotifyManager messages and the TTS flag.
        /// Calling it later restores the defaults and re-announces them. sensitivityDrag only
        /// reaches the EventSystem if one exists at that moment.
        /// </summary>
        internal static void Reset()
        {
            activateGrab = false;
            activateClick = false;

            sensitivityDrag =  __MIN_DRAG_VALUE;
            defaultRayLength = 2;
            grabRadius = 0.1f;
            snappingRotationSpeed = __MIN_ROTATION_VALUE;
            blinkFrequency = 0.3f;
            blinkMaxTime = 5;

            masterVolume = 1;
            ambientVolume = 1;
            sfxVolume = 1;
            voicesVolume = 1;
            musicVolume = 1;

            TTSLocked = true;
        }

        #region JSON

        /// <summary>
        /// Expects node["properties"] to be an array of objects holding name, type and value
        /// strings. For each entry it finds a property of this class by exact name, parses the
        /// value with the TryParse of the named type and assigns it through the setter. Entries
        /// with an unknown name, an unlisted type string or an unparsable value are skipped without
        /// error. Example: {name: grabRadius, type: Single, value: 0.2} sets grabRadius to 0.2 and
        /// sends default_grab_radius_changed.
        /// </summary>
        public static void LoadFromJSON(JSONNode node)
        {
            // Static is the flag that matters here, since every property of this static class is
            // static.
            PropertyInfo[] props = typeof(GlobalXRSettings).GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
            JSONNode list = node["properties"].AsArray;

            for (var i = 0; i < list.count; ++i)
            {
                JSONNode propNode = list[i].AsObject;
                string name = propNode["name"], type = propNode["type"], textValue = propNode["value"];

                // Name matching is case-sensitive and the first match wins.
                var prop = props.FirstOrDefault(x => x.Name == name);
                if (prop != null)
                {
                    // The type string names a CLR type, as PropertyType.Name does in SaveToJSON.
                    // The parsed value is boxed as that type, so it has to equal the property's
                    // own type for SetValue to accept it: Boolean for the bool settings, Single
                    // for the float ones.
                    switch (type)
                    {
                        case "Boolean":
                            bool boolValue;
                            if (bool.TryParse(textValue, out boolValue))
                                prop.SetValue(null, boolValue);
                            break;

                        case "Char":
                            char charVlue;
                            if (char.TryParse(textValue, out charVlue))
                                prop.SetValue(null, charVlue);
                            break;

                        case "Byte":
                            byte byteValue;
                            if (byte.TryParse(textValue, out byteValue))
                                prop.SetValue(null, byteValue);
                            break;

                        case "SByte":
                            sbyte sByteValue;
                            if (sbyte.TryParse(textValue, out sByteValue))
                                prop.SetValue(null, sByteValue);
                            break;

                        case "Int16":
                            short int16Value;
                            if (short.TryParse(textValue, out int16Value))
                                prop.SetValue(null, int16Value);
                            break;

                        case "Int32":
                            int int32Value;
                            if (int.TryParse(textValue, out int32Value))
                                prop.SetValue(null, int32Value);
                            break;

                        case "Int64":
                            long int64Value;
                            if (long.TryParse(textValue, out int64Value))
                                prop.SetValue(null, int64Value);
                            break;

                        case "UInt16":
                            ushort uint16Value;
                            if (ushort.TryParse(textValue, out uint16Value))
                                prop.SetValue(null, uint16Value);
                            break;

                        case "UInt32":
                            uint uint32Value;
                            if (uint.TryParse(textValue, out uint32Value))
                                prop.SetValue(null, uint32Value);
                            break;

                        case "UInt64":
                            ulong uint64Value;
                            if (ulong.TryParse(textValue, out uint64Value))
                                prop.SetValue(null, uint64Value);
                            break;

                        case "Single":
                            Single singleValue;
                            if (Single.TryParse(textValue, out singleValue))
                                prop.SetValue(null, singleValue);
                            break;

                        case "Double":
                            Double doubleValue;
                            if (Double.TryParse(textValue, out doubleValue))
                                prop.SetValue(null, doubleValue);
                            break;

                        case "Decimal":
                            decimal decimalValue;
                            if (decimal.TryParse(textValue, out decimalValue))
                                prop.SetValue(null, decimalValue);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a JSONClass with a properties entry and, for each property found by reflection,
        /// writes its name, its CLR type name and its value as text from ToString. These are the
        /// same three fields LoadFromJSON reads back.
        /// </summary>
        public static JSONNode SaveToJSON()
        {
            JSONClass node = new JSONClass();
            PropertyInfo[] props = typeof(GlobalXRSettings).GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
            JSONNode list = node["properties"].AsArray;

            for (var i = 0; i < props.Length; ++i)
            {
                JSONClass n = list["prop"].AsObject;
                n["name"] = props[i].Name;
                n["type"] = props[i].PropertyType.Name;
                n["value"] = props[i].GetValue(null, null).ToString();
            }

            return node;
        }

            #endregion

    }
}
