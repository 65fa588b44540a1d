using ZALRAZO.Unity.XR;
using UnityEngine;
using UnityEngine.EventSystems;


namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Event create by the XR InputModule
    /// </summary>
    public class WorldEventData : PointerEventData
    {                
        /// <summary>
        /// Is raycaster enabled and active
        /// </summary>
        public bool raycastIsActiveAndEnabled;

        /// <summary>
        /// Active user who generate the Events
        /// </summary>
        public IUser activeUser;

        /// <summary>
        /// Controller who generate the events
        /// </summary>
        public IControllerInput input;

        /// <summary>
        /// The PointerUp event since-initial-selected state.
        /// </summary>
        public bool isPointerUp { get; private set; }

        /// <summary>
        /// The PointerDown event since-initial-selected state.
        /// </summary>
        public bool isPointerDown { get; private set; }

        /// <summary>
        /// The PointerPressed event (between-down-up) since-initial-selected state.
        /// </summary>
        public bool isPointerPressed { get; private set; }

        /// <summary>
        /// Empty (no) input buttons state checker. 
        /// </summary>
        /// <returns>Result of checking input buttons state.</returns>
        public bool IsInputCleared()
        {
            // True only when no pointer state is set, so a fresh or never-updated instance counts
            // as cleared.
            return !isPointerUp && !isPointerDown && !isPointerPressed;
        }

        /// <summary>
        /// Raycast from the previous frame, kept beside the current one so enter/exit can be
        /// detected by comparing the two.
        /// </summary>
        public RaycastResult pointerPreviousRaycast { get; set; }

        /// <summary>
        /// Constructor from the super-class.
        /// </summary>
        /// <param name="eventSystem">The EventSystem instance to get its controllers.</param>
        public WorldEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        /// <summary>
        /// Success: Reset this class to its default values.
        /// </summary>
        public override void Reset()
        {
            // The pointer flags are not cleared here; they keep their last values until
            // UpdatePointerStates is called again.
            base.Reset();

            raycastIsActiveAndEnabled = false;
            activeUser = null;
            // Clearing user and controller stops a pooled instance from carrying a stale owner
            // into the next event.
            input = null;
        }

        /// <summary>
        /// Update the current pointer state.
        /// </summary>
        /// <param name="isUp">Set if PointerUp event was catch.</param>
        /// <param name="isDown">Set if PointerDown event was catch.</param>
        /// <param name="isPressed">Set if PointerPressed event was catch.</param>
        public void UpdatePointerStates(bool isUp, bool isDown, bool isPressed)
        {
            // All three flags are overwritten together, so a caller must pass every state each
            // time, not only the one that changed.
            this.isPointerUp = isUp;
            this.isPointerDown = isDown;
            this.isPointerPressed = isPressed;
        }
    }
}
