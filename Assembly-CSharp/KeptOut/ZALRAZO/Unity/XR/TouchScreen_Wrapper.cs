/*
 * Turns screen touches, or the mouse in the editor, into two virtual pointers, left and right,
 * each with a screen position and down, pressed and up flags, and exposes the axes of the two
 * on-screen joysticks. Init must run first to create both pointers and find the canvas. Each
 * UpdateTouchPositions call caches when each finger starts and ends, skips joystick fingers and
 * pointers whose current raycast hit something, and gives new touches to a free side. IsDown,
 * IsPressed, IsUp and GetTouchPos read back the state that call left behind.
 */
using ZALRAZO.Unity.EventSystems;
using UnityEngine;
using ZALRAZO.Unity.XR.UI;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace ZALRAZO.Unity.XR {

    public class TouchScreen_Wrapper : MonoBehaviour, ITouchScreen_Wrapper {

        /// <summary>
        /// One virtual pointer: the finger id it holds (-1 when free), its last screen position,
        /// and its flags. down lasts from assignment until the next position update, pressed lasts
        /// until release, and up lasts until the next UpdateTouchPositions call clears it.
        /// </summary>
        private class TouchPointerData {
            public Side side;
            public Vector2 lastTouchPos = Vector2.zero;
            public int lastTouchID = -1;
            public bool down = false;
            public bool pressed = false;
            public bool up = false;

            public TouchPointerData(Side side) {
                this.side = side;
            }

            /// <summary>
            /// Acts only on the side holding this id; clearing down here is what limits down to a
            /// single update after Down.
            /// </summary>
            public void UpdateTouchPos(int id, Vector2 pointerPos) {
                if (lastTouchID == id) {
                    lastTouchPos = pointerPos;
                    down = false;
                }
            }

            public void Down() {
                down = true;
                pressed = true;
                up = false;
            }

            /// <summary>
            /// Ignored unless this side holds the id, so calling it on both sides releases only the
            /// owner; that side is freed and raises up.
            /// </summary>
            public void Release(int id, Vector2 pointerPos) {
                if (lastTouchID == id) {
                    lastTouchID = -1;
                    lastTouchPos = pointerPos;
                    down = false;
                    pressed = false;
                    up = true;
                }
            }
        }

        /// <summary>
        /// Maps finger id to the last start or end phase seen; Moved and Stationary touch phases
        /// are never copied in, so an entry keeps its value until the code below rewrites it to
        /// Stationary or Moved after handling it.
        /// </summary>
        private Dictionary<int, TouchPhase> _touchEvents = new Dictionary<int, TouchPhase>(5);

        private TouchPointerData _left;
        private TouchPointerData _right;

        private AndroidUser _user;

        private UIFlatAndroidCanvas _uiFlatAndroidCanvas;
        private WorldInputModule _worldInputModule;

        [SerializeField]
        private bool _isDebug;
        public bool isDebug {
            get { return _isDebug; }
        }

        public int translationJoystickCurrentPointerID {
            get { return _uiFlatAndroidCanvas.translationJoystick.currentPointerId; }
        }
        public int rotationJoystickCurrentPointerID {
            get { return _uiFlatAndroidCanvas.rotationJoystick.currentPointerId; }
        }

        /// <summary>
        /// Must run before any other member is used, because both pointers and the canvas are null
        /// until then; the canvas also stays null if the player's canvas is not a
        /// UIFlatAndroidCanvas.
        /// </summary>
        public void Init() {
            _uiFlatAndroidCanvas = GetComponentInParent<XRPlayer>().ui.canvas as UIFlatAndroidCanvas;

            _left = new TouchPointerData(Side.LEFT);
            _right = new TouchPointerData(Side.RIGHT);
        }

        /// <summary>
        /// axis is cast to Axis; any value other than HORIZONTAL or VERTICAL returns 0.
        /// </summary>
        public float GetTranslationAxis(int axis) {
            float _axis = 0.0f;

            switch ((Axis)axis) {
                case Axis.HORIZONTAL:
                    _axis = _uiFlatAndroidCanvas.translationJoystick.Horizontal;
                    break;
                case Axis.VERTICAL:
                    _axis = _uiFlatAndroidCanvas.translationJoystick.Vertical;
                    break;
            }

            return _axis;
        }

        public float GetRotationAxis(int axis) {
            float _axis = 0.0f;

            switch ((Axis)axis) {
                case Axis.HORIZONTAL:
                    _axis = _uiFlatAndroidCanvas.rotationJoystick.Horizontal;
                    break;
                case Axis.VERTICAL:
                    _axis = _uiFlatAndroidCanvas.rotationJoystick.Vertical;
                    break;
            }

            return _axis;
        }

        /// <summary>
        /// Side values other than LEFT or RIGHT return Vector2.zero.
        /// </summary>
        public Vector2 GetTouchPos(int side) {
            Vector2 _pos = Vector2.zero;

            switch ((Side)side) {
                case Side.LEFT:
                    _pos = _left.lastTouchPos;
                    break;
                case Side.RIGHT:
                    _pos = _right.lastTouchPos;
                    break;
            }

            return _pos;
        }

        public void UpdateTouchPositions() {
            if (_user == null) // On RunTime this should only be executed once
                _user = GetComponent<AndroidUser>();


            if (_worldInputModule == null)
                _worldInputModule = WorldRaycasterDataHandler.instance.inputModule;

            if (Application.isEditor) { // Since on Editor we will be using a MouseInput the approach is that should look and behave like touch
                // The mouse moves only the side whose device is active, left first, and that
                // side's flags are cleared, so no press is ever reported in the editor and the
                // touch handling below never runs.
                if (_user.IsDeviceInputActive(_user.leftDevice)) {
                    _left.lastTouchPos = Input.mousePosition;
                    _left.down = false;
                    _left.pressed = false;
                    _left.up = false;
                }
                else {
                    _right.lastTouchPos = Input.mousePosition;
                    _right.down = false;
                    _right.pressed = false;
                    _right.up = false;
                }

                return;
            }

            for (int i = 0; i < Input.touchCount; i++) {
                Touch _touch = Input.touches[i];
                TouchPhase _phase = _touch.phase;

                if (_phase == TouchPhase.Began) { // We need a cache to keep track of starting and ending touches.
                    if (_touchEvents.ContainsKey(_touch.fingerId)) {
                        _touchEvents[_touch.fingerId] = TouchPhase.Began;
                    }
                    else {
                        _touchEvents.Add(_touch.fingerId, TouchPhase.Began);
                    }
                }
                else if (_phase == TouchPhase.Ended || _phase == TouchPhase.Canceled) {
                    if (_touchEvents.ContainsKey(_touch.fingerId)) {
                        _touchEvents[_touch.fingerId] = TouchPhase.Ended;
                    }
                    else {
                        _touchEvents.Add(_touch.fingerId, TouchPhase.Ended);
                    }
                }
            }

            int _tJPointerID = this.translationJoystickCurrentPointerID;
            int _rJPointerID = this.rotationJoystickCurrentPointerID;

            // Cleared before the pointers are processed, so a release reads as up for this one
            // call only.
            _left.up = false;
            _right.up = false;

            if (_worldInputModule.pointerEventData.Count > 0) {
                
                foreach (KeyValuePair<int, PointerEventData> item in _worldInputModule.pointerEventData) {
                    if (item.Value.pointerCurrentRaycast.module == null) { // After trigger right/left condition this is the only one that matters.

                        // Joystick fingers never drive a side; marking them Moved keeps a cached
                        // Began from later being handled as a new touch.
                        if (item.Key == _tJPointerID || item.Key == _rJPointerID) {
                            _touchEvents[item.Key] = TouchPhase.Moved;
                            continue;
                        }

                        // A cached Began means not yet assigned, Ended means waiting to release,
                        // and any other phase is an ongoing touch.
                        TouchPhase _phase = _touchEvents[item.Key];
                        bool _isTouchStarting = _phase == TouchPhase.Began;
                        bool _isTouchStopping = _phase == TouchPhase.Ended;
                        Vector2 _pointerPos = item.Value.position;

                        if (_isTouchStarting) {
                            bool _left_pressed = false;
                            bool _right_pressed = false;

                            // Exactly one side is busy: a free left side wins unless its ray is
                            // locked; otherwise the touch goes right when right's ray is unlocked.
                            if (_left.lastTouchID != -1 && _right.lastTouchID == -1 || _left.lastTouchID == -1 && _right.lastTouchID != -1) {
                                if (_left.lastTouchID == -1 && !_user.leftRayLocked)
                                    _left_pressed = true;
                                else if (!_user.rightRayLocked)
                                    _right_pressed = true;

                                _touchEvents[item.Key] = TouchPhase.Stationary; // To force the next touch is stationary
                            }
                            else if (_left.lastTouchID == -1 && _right.lastTouchID == -1) {
                                float _leftDistance = Vector2.Distance(_left.lastTouchPos, _pointerPos);
                                float _rightDistance = Vector2.Distance(_right.lastTouchPos, _pointerPos);

                                if (_leftDistance < _rightDistance && !_user.leftRayLocked)
                                    _left_pressed = true;
                                else if (!_user.rightRayLocked)
                                    _right_pressed = true;

                                _touchEvents[item.Key] = TouchPhase.Stationary; // To force the next touch is stationary
                            }

                            // The id has to be set before UpdateTouchPos, which acts only on a
                            // matching id, and Down has to come after it because UpdateTouchPos
                            // clears down.
                            if (_left_pressed) {
                                _left.lastTouchID = item.Key;
                                _left.UpdateTouchPos(item.Key, _pointerPos);
                                _left.Down();
                            }

                            if (_right_pressed) {
                                _right.lastTouchID = item.Key;
                                _right.UpdateTouchPos(item.Key, _pointerPos);
                                _right.Down();
                            }
                        }
                        else if (_isTouchStopping) {
                            _left.Release(item.Key, _pointerPos);
                            _right.Release(item.Key, _pointerPos);
                            // Moved keeps this Ended entry from triggering another release on
                            // later calls.
                            _touchEvents[item.Key] = TouchPhase.Moved;
                        }
                        else {
                            // Only the side that owns this id changes; this is also where the
                            // one-update down flag ends.
                            _left.UpdateTouchPos(item.Key, _pointerPos);
                            _right.UpdateTouchPos(item.Key, _pointerPos);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True only on the update that assigned the touch; IsPressed holds until release, and IsUp
        /// holds from release until the next UpdateTouchPositions.
        /// </summary>
        public bool IsDown(int side) {
            bool _isDown = false;

            switch ((Side)side) {
                case Side.LEFT:
                    _isDown = _left.down;
                    break;
                case Side.RIGHT:
                    _isDown = _right.down;
                    break;
            }

            return _isDown;
        }
        public bool IsPressed(int side) {
            bool _isPressed = false;

            switch ((Side)side) {
                case Side.LEFT:
                    _isPressed = _left.pressed;
                    break;
                case Side.RIGHT:
                    _isPressed = _right.pressed;
                    break;
            }

            return _isPressed;
        }
        public bool IsUp(int side) {
            bool _isUp = false;

            switch ((Side)side) {
                case Side.LEFT:
                    _isUp = _left.up;
                    break;
                case Side.RIGHT:
                    _isUp = _right.up;
                    break;
            }

            return _isUp;
        }
    }
}
