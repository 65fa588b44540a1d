/*
 * Defines the vocabulary and the data carrier for a message system in which a MonoBehaviour sender
 * posts a named string message with optional parameters. The two delegates give handler shapes,
 * with and without a returned array of results. The Type enum and its matching int constants
 * choose when a message is delivered. Data records one message with a process-wide increasing id,
 * and its ToString builds a readable dump for logs. Combine builds dotted message names from parts
 * that may not themselves contain the separator.
 */
using System;
using UnityEngine;

namespace ZALRAZO.Unity.XR
{
    public static class Message
    {
        /// <summary>
        /// Handler shape for messages that need no answer; the params array lets a sender pass any
        /// number of extra values, including none.
        /// </summary>
        public delegate void OnMessageDelegate(MonoBehaviour sender, string message, params object[] parameters);

        /// <summary>
        /// Handler shape for messages that produce an answer; ReplayManager's handler returns null
        /// for every message it does not handle.
        /// </summary>
        public delegate object[] OnMessageWithResultDelegate(MonoBehaviour sender, string message, params object[] parameters);

        /// <summary>
        /// These constants hold the same values as the Type members, so an int and a Type convert
        /// into each other by casting. Zero and the negative values have names, and no constant
        /// here matches Time.
        /// </summary>
        public const int IMMEDIATE = 0;
        public const int NEXT_UPDATE = -1;
        public const int LATE_UPDATE = -2;
        public const int NEXT_LATE_UPDATE = -3;

        public enum Type
        {
            Immediate = IMMEDIATE,
            NextUpdate = NEXT_UPDATE,
            LateUpdate = LATE_UPDATE,
            NextLateUpdate = NEXT_LATE_UPDATE,
            /// <summary>
            /// Time is the only positive member, so casting the int 1 to Type gives Time.
            /// </summary>
            Time = 1,
        }

        public class Data
        {
            /// <summary>
            /// Shared by every Data instance; only the constructor and Reset change it.
            /// </summary>
            static private UInt64 _counter = 0;

            public UInt64 id { get; }
            public MonoBehaviour sender;
            public string message;
            public object[] parameters;
            public float time;
            public Type type;
            public int frame;

            /// <summary>
            /// After Reset the next Data gets id 1, so ids issued before and after a reset can
            /// repeat.
            /// </summary>
            static public void Reset()
            {
                _counter = 0;
            }

            /// <summary>
            /// The counter is incremented before it is read, so the first id is 1. For example,
            /// after Reset, three new Data objects get ids 1, 2 and 3.
            /// </summary>
            public Data()
            {
                ++_counter;
                id = _counter;
            }

            /// <summary>
            /// The checks use Unity's overloaded bool conversion, so a sender that is null or
            /// destroyed yields null here instead of throwing on access.
            /// </summary>
            public GameObject gameObject
            {
                get
                {
                    GameObject senderObject = null;
                    if (sender && sender.gameObject)
                    {
                        senderObject = sender.gameObject;
                    }
                    return senderObject;
                }
            }

            /// <summary>
            /// Lists each parameter on its own indented line after the header. For example, a
            /// Transform named Cube followed by a null gives "\n  - Cube (UnityEngine.Transform)\n
            /// - null".
            /// </summary>
            public override string ToString()
            {
                string s = string.Empty;
                if (parameters != null)
                {
                    for (int i = 0; i < parameters.Length; i++)
                    {
                        if (i == 0)
                        {
                            s += "\n";
                        }
                        if (parameters[i] == null)
                        {
                            s += string.Format("  - null");
                        }
                        else
                        {
                            string paramName = parameters[i].ToString();
                            if (parameters[i] is UnityEngine.Object)
                            {
                                UnityEngine.Object unityObj = parameters[i] as UnityEngine.Object;
                                // This second check uses Unity's overloaded comparison, so a
                                // destroyed object keeps its ToString text and its name is never
                                // read.
                                if (unityObj != null)
                                    paramName = unityObj.name;
                            }
                            s += string.Format("  - {0} ({1})", paramName, parameters[i].GetType());
                        }
                        // A newline goes only between entries, so the dump never ends with a
                        // newline.
                        if (i < parameters.Length - 1)
                        {
                            s += "\n";
                        }
                    }
                    // The arguments are not in placeholder order: {2} is the sender and {3} is the
                    // parameter count.
                    return string.Format("Message ID:{0} > {1} [{3} parameter(s) sent by {2}] {4} {5}", id, message.ToUpper(), sender, parameters.Length, type, s);
                }
                else
                {
                    // With a null array the header says there are no parameters. An empty array
                    // takes the branch above instead and reports 0 parameters.
                    return string.Format("Message ID:{0} > {1} [No parameters sent by {2}] {3}", id, message.ToUpper(), sender, type);
                }
            }
        }

        /// <summary>
        /// A message is identified only by its string value and compared with exact, case-sensitive
        /// equality. ReplayManager, for example, tests incoming names against SAVE_SYSTEM_SAVE and
        /// SAVE_SYSTEM_LOAD with ==.
        /// </summary>
        public const string LICENSE_STATE_CHANGED = "license_state_changed";
        public const string USER_CHANGE = "user_change";
        public const string USER_IN_RANGE = "user_in_range";
        public const string USER_OUT_OF_RANGE = "user_out_of_range";
        public const string ACTIVE_USER_CHANGE = "active_user_change";
        public const string ASSIST_USER_CHANGE = "assist_user_change";
        public const string ASSIST_VIEW_STATE_CHANGE = "assist_view_state_change";
        public const string USER_TRANSLATE = "user_translate";
        public const string UPDATED = "updated";
        public const string ENABLED = "enabled";
        public const string DISABLED = "disabled";
        public const string LOAD = "load";
        public const string TTS_STATE_CHANGED = "tts_state_changed";

        #region SaveSystem

        public const string SAVE_SYSTEM_SHOW_SAVE_UI = "save_system_show_save_ui";
        public const string SAVE_SYSTEM_SHOW_LOAD_UI = "save_system_show_load_ui";
        public const string SAVE_SYSTEM_SAVE = "save_system_save";
        public const string SAVE_SYSTEM_LOAD = "save_system_load";
        public const string SAVE_SYSTEM_LOAD_OVER = "save_system_load_over";
        public const string SAVE_SYSTEM_ADD_ACTIVITY = "save_system_add_activity";
        public const string SAVE_SYSTEM_DISABLE_SAVE = "save_system_disable_save";
        public const string SAVE_SYSTEM_ENABLE_SAVE = "save_system_enable_save";
        public const string SAVE_SYSTEM_DISABLE_LOAD = "save_system_disable_load";
        public const string SAVE_SYSTEM_ENABLE_LOAD = "save_system_enable_load";
        public const string SAVE_SYSTEM_SETUP_SAVE_FOLDER = "save_system_setup_save_folder";
        public const string SAVE_SYSTEM_TRY_LOAD_FROM_OTHER_SCENE = "save_system_try_load_from_other_scene";
        public const string SAVE_SYSTEM_ADD_VERSION = "save_system_add_version";

        #endregion SaveSystem

        #region AvatarSystem

        public const string USER_GENDER_CHANGED = "user_gender_changed";

        #endregion

        public const string RESTART = "restart";
        public const string QUIT = "quit";
        public const string GRAB_STATE_CHANGED = "grab_state_changed";
        public const string CLICK_STATE_CHANGED = "click_state_changed";
        public const string CLICK_GRAB_STATE_CHANGED = "click_grab_state_changed";
        public const string CHANGE_MIXER_VOLUME = "change_mixer_volume";

        #region WalkUnlockableDoor

        public const string CLOSING = "closing";
        public const string CLOSED = "closed";
        public const string OPENING = "opening";
        public const string OPENED = "opened";
        public const string LOCKING = "locking";
        public const string LOCKED = "locked";
        public const string UNLOCKING = "unlocking";
        public const string UNLOCKED = "unlocked";

        #endregion

        #region InventoryPickable

        public const string DROP = "drop";

        #endregion

        #region InventoryContainer

        public const string ADDED = "added";
        public const string REMOVED = "removed";
        public const string UPDATE_INVENTORY_QUANTITY = "update_inventory_quantity";

        #endregion

        public const string CLICKED = "clicked";
        public const string VALIDATE = "validate";
        public const string CANCEL = "cancel";
        public const string PREVIOUS = "previous";
        public const string REPEAT = "repeat";

        #region Vulcan6000

        public const string VULCAN_UPDATE_SENSOR = "vulcan_update_sensor";
        public const string MEASURE_DONE = "measure_done";

        #endregion

        #region Switchable

        public const string SWITCHED_OFF = "switched_off";
        public const string SWITCHING_OFF = "switching_off";
        public const string SWITCHED_ON = "switched_on";
        public const string SWITCHING_ON = "switching_on";
        public const string CONNECTED = "connected";
        public const string DISCONNECTED = "disconnected";
        public const string TESTED = "tested";

        #endregion

        #region UI

        public const string TABLET_LOCK = "tablet_lock";
        public const string TABLET_UNLOCK = "tablet_unlock";
        public const string TABLET_UPDATE_DIRECTIONS = "tablet_update_directions";
        public const string UIAPPLICATION_CHANGED = "ui_application_changed";

        #endregion

        #region ActivitySystem

        public const string ACTIVITY_INITIALIZED = "activity_system_initialized";
        public const string ACTIVITY_STARTED = "activity_started";
        public const string ACTIVITY_FINISHED = "activity_finished";
        public const string ACTIVITY_FOLDERS_READY = "activity_folders_ready";


        #endregion

        #region PlayerSystem


        public const string PLAYER_AREA_CHANGED = "player_area_changed";

        #endregion

        #region ActivityLauncher

        public const string REQUEST_MOVE_ACTIVITY_LAUNCHER = "request_move_activity_launcher";

        #endregion

        #region SnappingPoint

        public const string SNAPPING_CHANGE_ROTATION_SPEED = "snapping_change_rotation_speed";

        #endregion

        #region LoadingSystem

        public const string LOADING_EVENT = "loading_event";
        public const string SCENE_LOADING = "scene_loading";

        #endregion

        #region VirtualNurse6000

        public const string NAVIGATION_MARK_REACHED = "navigation_mark_reached";
        /// <summary>
        /// These four values start with a capital letter, unlike the rest, and because comparison
        /// is case-sensitive a sender must use the constant rather than retyping the text.
        /// </summary>
        public const string CALL_STARTED = "Call_started";
        public const string CALL_ENDED = "Call_ended";
        public const string MESSAGE_RECEIVED = "Message_received";
        public const string MESSAGE_SENT = "Message_sent";

        public const string MEDICINE_USED = "medicine_used";
        public const string MAIN_RESCUE_ACTION_DONE = "main_rescue_action_done";

        #endregion

        public const string STEP_VALIDATED = "step_validated";
        public const string SIGN_PLACED = "sign_placed";
        public const string SIGN_REMOVED = "sign_removed";
        public const string SIGN_STORED = "sign_stored";
        public const string SIGN_INSIDE_FORBIDDEN_ZONE = "sign_inside_forbidden_zone";
        public const string SIGNAGE_VALIDATED = "signage_validated";
        public const string BREAKABLE_OBJECT_BROKEN = "breakable_object_broken";
        public const string VEHICLE_COLLISION = "vehicle_collision";
        public const string VEHICLE_COLLISION_WITH_VEHICLE = "vehicle_collision_with_vehicle";
        public const string VEHICLE_COLLISION_WITH_SIGN = "vehicle_collision_with_sign";
        public const string VEHICLE_COLLISION_WITH_NPC = "vehicle_collision_with_npc";
        public const string VEHICLE_COLLISION_WITH_USER = "vehicle_collision_with_user";

        #region Video

        public const string END_ANIMATION = "end_animation";

        #endregion

        #region Tooltip

        public const string HIDE_TOOLTIP = "hide_tooltip";

        #endregion

        /// <summary>
        /// Combine places this between parts and forbids it inside any part, so each dot in a
        /// combined name marks a boundary between two parts.
        /// </summary>
        public const string SEPARATOR = ".";

        /// <summary>
        /// Thrown by Combine when a part is empty after trimming or contains the separator.
        /// </summary>
        public class MessageException : Exception
        {
            public MessageException(string message) : base(message)
            {
            }
        }

        /// <summary>
        /// Joins parts with the separator after trimming each one. For example, Combine("door", 3,
        /// " opened ") returns "door.3.opened". An empty array returns an empty string, and a null
        /// array throws ArgumentNullException.
        /// </summary>
        public static string Combine(params object[] parts)
        {
            string combined = string.Empty;

            if (parts == null)
                throw new ArgumentNullException("parts");

            for (int i = 0; i < parts.Length; i++)
            {
                // Strings are trimmed directly and other objects are trimmed after ToString, so a
                // whitespace-only part becomes empty and is rejected below.
                string part = (parts[i] is string ? ((string)parts[i]).Trim() : parts[i].ToString().Trim());
                if (string.IsNullOrEmpty(part))
                {
                    throw new MessageException(string.Format("Invalid part {0}, is null or empty", part));
                }
                if (part.Contains(SEPARATOR))
                {
                    throw new MessageException(string.Format("Use of separator identifier '{0}' is forbidden", SEPARATOR));
                }
                combined += part;
                // The separator is added only between parts, never after the last one.
                if (i < parts.Length - 1)
                    combined += SEPARATOR;
            }
            return combined;
        }
    }
}
