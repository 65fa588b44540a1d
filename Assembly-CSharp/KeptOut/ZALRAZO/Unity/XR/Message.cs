/*
 * Defines the shared message vocabulary for the XR layer. It has a record type for one message,
 * which gets a process-wide increasing id, the sender, a name, parameters and delivery timing. It
 * also has delegate signatures for message handlers, an exception type, a delivery-time enum, and
 * string constants used as message names. Combine builds dotted compound names from several parts.
 * Combine refuses any part that would hide or add a separator, so each part can later be recovered
 * by splitting on it.
 */
using ZALRAZO.Unity.Validator;
using System;
using System.Diagnostics;
using UnityEngine;

/// <summary>
/// Use static class for messages freeze, and can be used by all releases
/// </summary>
namespace ZALRAZO.Unity.XR
{
	public static class Message
	{
		/// <summary>
		/// Holds one message. All fields except the id are public and freely writable after
		/// construction. The id is fixed when the object is created and cannot be changed
		/// afterwards.
		/// </summary>
		public class Data
		{
            /// <summary>
            /// Shared by every Data instance, not one per instance. Each constructor call advances
            /// it by one, so ids follow creation order across all messages.
            /// </summary>
            private static ulong counter = 0;

            private ulong _id = 0;

			/// <summary>
			/// After a reset the next Data created gets id 1 again. Instances created before the
			/// reset keep their ids, so ids are unique only within one run between resets.
			/// </summary>
			static public void Reset()
			{
                counter = 0;
			}

            /// <summary>
            /// Read-only view of the id assigned in the constructor. Nothing else in the shown code
            /// writes the backing field.
            /// </summary>
            public ulong id { get { return this._id; } }

			public Data()
			{
                // Unity component creation is always from main thread
                // No need for a lock
                counter++;
                // The counter is incremented before it is copied, so the first message after
                // startup or Reset gets id 1, and 0 is never assigned by the constructor.
                this._id = counter;
            }

            /// <summary>
            /// Sender of this message, null if sender is not a gameObject
            /// </summary>
            public GameObject gameObject
            {
                get
                {
                    GameObject retVal = null;
                    // Uses Unity's boolean conversion of UnityEngine.Object, which is false both
                    // for null and for destroyed objects. A sender that was destroyed therefore
                    // yields null here instead of a dead reference.
                    if (this.sender && this.sender.gameObject)
                    {
                        retVal = this.sender.gameObject;
                    }
                    return retVal;
                }
            }

			/// <summary>
			/// Game object or MonoBehavior used for sending the message.
			/// </summary>
			public MonoBehaviour sender;

			/// <summary>
			/// Message identifier
			/// </summary>
			public string message;

            /// <summary>
            /// Optional parameters of message
            /// </summary>
            public object[] parameters;

			/// <summary>
			/// If negative, message will be sent in another frame.
			/// If positive, message will be sent after a time, in another frame.
			/// If null, message will be delivered in current frame.
			/// </summary>
			public float time;

			/// <summary>
			/// Define when the message is sent
			/// </summary>
			public Type type;

            /// <summary>
            /// current frame from Time.frameCount
            /// </summary>
            public int frame;

			/// <summary>
			/// Builds a log-friendly description. Parameter lines are appended only when the
			/// parameters array exists, and the message name is upper-cased with ToUpper, so
			/// message must be set before calling it.
			/// </summary>
			public override string ToString ()
			{
                // Collects one line per parameter. A newline comes before the first entry and
                // between entries, never after the last. For two parameters "a" and 5 the text is
                // "\n  - a (System.String)\n  - 5 (System.Int32)".
                string extraText = "";
                if (this.parameters != null)
                {
                    for (int i = 0; i < this.parameters.Length; i++)
                    {
                        if (i == 0)
                            extraText += "\n";
                        if (this.parameters[i] == null)
                        {
                            extraText += string.Format("  - null");
                        }
                        else
                        {
                            String textparameter = this.parameters[i].ToString();

                            // Unity objects are shown by their name instead of their default
                            // ToString text. The type in brackets still comes from GetType on the
                            // original parameter.
                            if (this.parameters[i] is UnityEngine.Object)
                            {
                                UnityEngine.Object o = this.parameters[i] as UnityEngine.Object;
                                // This uses Unity's overloaded equality, so a destroyed object
                                // fails the check and keeps the ToString text from above.
                                if (o != null)
                                    textparameter = o.name;
                            }
                            extraText += string.Format("  - {0} ({1})", textparameter, this.parameters[i].GetType());
                        }
                        if (i < this.parameters.Length - 1)
                            extraText += "\n";
                    }
                    // Arguments are ordered id, name, sender, count, type, extra text, while the
                    // format places count ({3}) before sender ({2}) in the bracket. An empty but
                    // non-null parameters array takes this branch and reports "0 parameter(s)".
                    return string.Format("Message ID:{0} > {1} [{3} parameter(s) sent by {2}] {4} {5}", this.id, this.message.ToUpper(), this.sender, this.parameters.Length, this.type, extraText);
                }
                
                // Reached only when parameters is null.
                return string.Format("Message ID:{0} > {1} [No parameters sent by {2}] {3}", this.id, this.message.ToUpper(), this.sender, this.type);
			}
		}

		/// <summary>
		/// Use this constructor to define a message with additional parameters.
		/// </summary>
		public delegate void OnMessageDelegate(MonoBehaviour sender, string message, params object[] parameters);

        /// <summary>
		/// Use this constructor to define a message with additional parameters.
		/// </summary>
		public delegate object[] OnMessageWithResultDelegate(MonoBehaviour sender, string message, params object[] parameters);

		/// <summary>
		/// This exception is launched in case of wrong message parameters
		/// </summary>
		public class MessageException : Exception
		{
			public MessageException(string message) : base(message){}
		}

		/// <summary>
		/// Time of message delivery
		/// </summary>
		public enum Type
		{
			/// <summary>
			/// The numeric values mirror the IMMEDIATE, NEXT_UPDATE, LATE_UPDATE and
			/// NEXT_LATE_UPDATE int constants below, so either form can be compared after a cast.
			/// Time is the only positive member and has no matching constant.
			/// </summary>
			Immediate = 0,
			NextUpdate = -1,
			LateUpdate = -2,
			NextLateUpdate = -3,
			Time = 1
		}

        #region ----------------------------- MESSAGE DEFINITION

        // Immediate
        public const int IMMEDIATE              = 0;
        // Send message next update
        public const int NEXT_UPDATE            = -1;
        // Send message late update
        public const int LATE_UPDATE            = -2;
        // Send message next late update
        public const int NEXT_LATE_UPDATE       = -3;

        // Licence state changed
        public const string LICENSE_STATE_CHANGED = "license_state_changed";

        // User change
        public const string USER_CHANGE                 = "user_change";
        public const string USER_IN_RANGE               = "user_in_range";
        public const string USER_OUT_OF_RANGE           = "user_out_of_range";
        public const string ACTIVE_USER_CHANGE          = "active_user_change";
        public const string ASSIST_USER_CHANGE          = "assist_user_change";
        public const string ASSIST_VIEW_STATE_CHANGE    = "assist_view_state_change";
        public const string USER_TELEPORT_CALL          = "user_teleport_call";
        public const string USER_TELEPORT               = "user_teleport";
        public const string USER_TELEPORT_INIT          = "user_teleport_init";
        public const string USER_TELEPORT_PRE           = "user_teleport_pre";
        public const string USER_TELEPORT_PERI          = "user_teleport_peri";
        public const string USER_TELEPORT_POST          = "user_teleport_post";
        public const string USER_HAND_SWITCH            = "user_hand_switch";

        // Data Updated
        public const string UPDATED = "updated";

        // Enable / Disable
        public const string ENABLED     = "enabled";
        public const string DISABLED    = "disabled";

        // Load / save
        public const string LOAD = "load";

        // TTS 
        public const string TTS_STATE_CHANGED = "tts_state_changed";
		
		// Save system
		public const string SAVE_SYSTEM_SHOW_SAVE_UI 	= "save_system_show_save_ui";
		public const string SAVE_SYSTEM_SHOW_LOAD_UI 	= "save_system_show_load_ui";
		public const string SAVE_SYSTEM_SAVE			= "save_system_save";
		public const string SAVE_SYSTEM_LOAD			= "save_system_load";
		public const string SAVE_SYSTEM_LOAD_OVER		= "save_system_load_over";
		public const string SAVE_SYSTEM_ADD_ACTIVITY	= "save_system_add_activity";
		public const string SAVE_SYSTEM_DISABLE_SAVE	= "save_system_disable_save";
		public const string SAVE_SYSTEM_ENABLE_SAVE		= "save_system_enable_save";
		public const string SAVE_SYSTEM_DISABLE_LOAD	= "save_system_disable_load";
		public const string SAVE_SYSTEM_ENABLE_LOAD		= "save_system_enable_load";
		
		// Save system
		public const string SAVE_SYSTEM_SETUP_SAVE_FOLDER 				= "save_system_setup_save_folder";
		public const string SAVE_SYSTEM_TRY_LOAD_FROM_OTHER_SCENE		= "save_system_try_load_from_other_scene";


		// Clip played
		public const string AUDIOCLIP_PLAYED = "audioclip_played";
		
        //user genre
        public const string USER_GENDER_CHANGED = "user_gender_changed";

        // Restart
        public const string RESTART = "restart";

        // Quit
        public const string QUIT = "quit";

        // Default values
		public const string DEFAULT_RAY_LENGTH_CHANGED		= "default_ray_length_changed";
		public const string DEFAULT_GRAB_RADIUS_CHANGED		= "default_grab_radius_changed";

		// Grab state changed
		public const string GRAB_STATE_CHANGED				= "grab_state_changed";
		public const string CLICK_STATE_CHANGED				= "click_state_changed";
		public const string CLICK_GRAB_STATE_CHANGED		= "click_grab_state_changed";
		public const string CHANGE_MIXER_VOLUME				= "change_mixer_volume";
		
		// Openable
		public const string CLOSING="closing";
		public const string CLOSED="closed";
		public const string OPENING="opening";
		public const string OPENED="opened";

		// Lockable
		public const string LOCKING="locking";
		public const string LOCKED="locked";
		public const string UNLOCKING="unlocking";
		public const string UNLOCKED="unlocked";

		// Tools
		public const string TOOL_CREATED = "tool_created";
		public const string TOOL_DESTROYED = "tool_destroyed";

		// Inventory
		public const string GRAB = "grab";
		public const string RELEASE = "release";
		public const string DROP = "drop";
		public const string ADDED = "added";
		public const string REMOVED = "removed";
		public const string REMOVED_FROM_MOUNTPOINT = "removed_from_mountpoint";
		public const string PLACED_ON_MOUNTPOINT = "placed_on_mountpoint";
		public const string UPDATE_INVENTORY_QUANTITY = "update_inventory_quantity";

		// Generic click event
		public const string CLICKED="clicked";

        // Generic validate event
        public const string VALIDATE = "validate";

        // Generic cancel event
        public const string CANCEL = "cancel";

        // Generic Previous event
        public const string PREVIOUS = "previous";
        
        // Generic repeat event
        public const string REPEAT = "repeat";

		// Vulcan synchro
		public const string VULCAN_UPDATE_SENSOR 	= "vulcan_update_sensor";
		
		// Measure
		public const string MEASURE_DONE = "measure_done";
		
		// Device events
		public const string SWITCHED_OFF 	= "switched_off";
		public const string SWITCHED_ON 	= "switched_on";
		public const string CONNECTED 		= "connected";
		public const string DISCONNECTED 	= "disconnected";
		public const string TESTED 			= "tested";
		
		// Tablet events

		public const string TABLET_LOCK = "tablet_lock";
		public const string TABLET_UNLOCK 				= "tablet_unlock";
		public const string TABLET_UPDATE_DIRECTIONS 	= "tablet_update_directions";
		public const string UIAPPLICATION_CHANGED 		= "ui_application_changed";

		// Tracker events

		public const string TRACKER_REQUEST_STEP_BACK = "tracker_back";
		/// <summary>
		/// As with the step-back constant above, the value is shorter than the constant name, so
		/// searching for the stored string will not find the constant's name.
		/// </summary>
		public const string TRACKER_FORCE_EVALUATE_CALL = "tracker_evaluate";

		// Activity System
		public const string ACTIVITY_INITIALIZED = "activity_system_initialized";
		/// <summary>
		/// The stored text is "activity_system_initialized" for ACTIVITY_INITIALIZED but has no
		/// "system" for the others in this group. Compare against the constants, not against
		/// guessed strings.
		/// </summary>
		public const string ACTIVITY_STARTED = "activity_started";
		public const string ACTIVITY_FINISHED = "activity_finished";
        public const string ACTIVITY_FOLDERS_READY = "activity_folders_ready";

		// Player events
		public const string PLAYER_AREA_CHANGED = "player_area_changed";
		
		// Activity Launcher events
		public const string REQUEST_MOVE_ACTIVITY_LAUNCHER = "request_move_activity_launcher";

		// Snapping events
        public const string SNAPPING_RELEASE = "snapping_release_object";
        public const string SNAPPING_PLACE = "snapping_place_object";
        public const string SNAPPING_CHANGE_ROTATION_SPEED = "snapping_change_rotation_speed";

        // Loading manager events
        public const string LOADING_EVENT               = "loading_event";
        public const string LOADING_SHOW_BUTTON         = "loading_show_button";
        public const string LOADING_HIDE_BUTTON         = "loading_hide_button";
        public const string SCENE_LOADING               = "scene_loading";

        // Navigation markers
        public const string NAVIGATION_MARK_REACHED     = "navigation_mark_reached";

        // Phone calls
        public const string CALL_STARTED                = "Call_started";
        /// <summary>
        /// These phone-call values begin with a capital letter, unlike the other names. ToString
        /// upper-cases names, so the difference does not show in its output.
        /// </summary>
        public const string CALL_ENDED                  = "Call_ended";
        public const string MESSAGE_RECEIVED            = "Message_received";
        public const string MESSAGE_SENT                = "Message_sent";

        // Rescue activity events
        public const string MEDICINE_USED               = "medicine_used";
        public const string MAIN_RESCUE_ACTION_DONE     = "main_rescue_action_done";
        public const string STEP_VALIDATED              = "step_validated";
        
        // Signalization events
        public const string SIGN_PLACED = "sign_placed";
        public const string SIGN_REMOVED = "sign_removed";
        public const string SIGN_STORED = "sign_stored";
        public const string SIGN_INSIDE_FORBIDDEN_ZONE = "sign_inside_forbidden_zone";
        public const string SIGNAGE_VALIDATED = "signage_validated";

        // Destructible objects (DestructibleObject.cs)
        public const string BREAKABLE_OBJECT_BROKEN = "breakable_object_broken";

        // Breakable object collision according to collision type
        public const string VEHICLE_COLLISION = "vehicle_collision";
        public const string VEHICLE_COLLISION_WITH_VEHICLE = "vehicle_collision_with_vehicle";
        public const string VEHICLE_COLLISION_WITH_SIGN = "vehicle_collision_with_sign";
        public const string VEHICLE_COLLISION_WITH_NPC = "vehicle_collision_with_npc";
        public const string VEHICLE_COLLISION_WITH_USER = "vehicle_collision_with_user";

        /// <summary>
        /// Combine rejects any part that contains this text. None of the constants above contains a
        /// dot, so each of them can be passed as a part.
        /// </summary>
        public const string SEPARATOR = ".";

        #endregion
        #region ------------------------- 
        /// <summary>
        /// Joins parts in order with SEPARATOR after converting non-strings with ToString and
        /// trimming each one. For example, Combine("user", 3, " grab ") returns "user.3.grab". An
        /// empty array returns String.Empty, and a null array throws ArgumentNullException.
        /// </summary>
        public static string Combine(params object[] parts)
		{
            String retVal = String.Empty;
            if (parts == null)
            {
                throw new System.ArgumentNullException("parts");
            }
            for (int i = 0; i < parts.Length; i++)
            {
                String part;
                if (parts[i] is String)
                {
                    // Trimming happens before the checks, so a whitespace-only part becomes empty
                    // and is rejected. Leading or trailing spaces never reach the result.
                    part = (parts[i] as String).Trim();
                }
                else
                {
                    // A null element, or an object whose ToString returns null, leaves part null
                    // and is rejected just below.
                    part = parts[i] == null ? null : (parts[i]).ToString().Trim();
                }

                if (String.IsNullOrEmpty(part))
                {
                    // For a null part the message shows an empty placeholder, because part itself
                    // is null at this point.
                    throw new MessageException(
                    string.Format("Invalid part {0}, is null or empty", part));
                }
                // Checked after trimming. Combine("a.b") throws, so splitting a combined name on
                // the separator always gives back the original parts.
                if (part.Contains(SEPARATOR))
                {
                    throw new MessageException(
                        string.Format("Use of separator identifier '{0}' is forbidden", SEPARATOR));
                }
                retVal += part;
                if (i < parts.Length - 1)
                    retVal += SEPARATOR;
            }

            return retVal;
		}
        #endregion
    }
}
