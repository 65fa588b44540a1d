/*
 * Extends Unity's PointerEventData with world-pointer state: whether the raycast source is active,
 * the user and controller input behind the pointer, the previous raycast result and three button
 * flags. UpdatePointerStates writes the three flags together, and the getters read them. Reset
 * clears the user, the input and the raycast flag but leaves the button flags as they were.
 */
using ZALRAZO.Unity.XR;

namespace UnityEngine.EventSystems
{
    public class WorldEventData : PointerEventData
    {
        public bool raycastIsActiveAndEnabled = false;
        public IUser activeUser = null;
        public IControllerInput input = null;

        public RaycastResult pointerPreviousRaycast { get; set; }

        private bool _isPointerUp;
        private bool _isPointerDown;
        private bool _isPointerPressed;

        public bool isPointerUp { get { return _isPointerUp; } }

        public bool isPointerDown { get { return _isPointerDown; } }

        public bool isPointerPressed { get { return _isPointerPressed; } }

        /// <summary>
        /// True only when none of the three flags is set.
        /// </summary>
        public bool IsInputCleared() { return !_isPointerUp && !_isPointerDown && !_isPointerPressed; }

        public WorldEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public override void Reset()
        {
            base.Reset();
            raycastIsActiveAndEnabled = false;
            activeUser = null;
            input = null;
        }

        public void UpdatePointerStates(bool isUp, bool isDown, bool isPressed)
        {
            _isPointerUp = isUp;
            _isPointerDown = isDown;
            _isPointerPressed = isPressed;
        }
    }
}
