/*
 * Animates an HTC Vive controller model and owns one DOTween sequence that turns the trackpad
 * over. Init runs the base setup and then caches the renderers of the four directional pad
 * buttons. It also builds a raised and a lowered local position for each of those buttons.
 * PadAltAnimation stores its sequence in _currentSequence, and that sequence's OnComplete and
 * OnKill callbacks set the field back to null. While the field is non-null, the scroll wheel
 * update returns at once. Kill and Complete forward to that sequence, which is how the class meets
 * ISequence.
 */
using System;

using ZALRAZO.Unity.XR.Swapping;

using DG.Tweening;

using UnityEngine;

using Random = UnityEngine.Random;

using Validator = ZALRAZO.Core.Unity.Validator;



namespace ZALRAZO.Unity.XR {

    /// <summary>
    /// The ISequence members Kill and Complete act on _currentSequence, the only tween this class
    /// creates.
    /// </summary>
    public class HTCViveController : ControllerModelBase, ZALRAZO.Core.Unity.Interfaces.ISequence {

        public override UserBase.ControllerType controllerType => UserBase.ControllerType.HTCVive;



        /* variables exposed to editor */

        [SerializeField] private bool _scrollPadAutoSwitch = true;



        [SerializeField, Validator.Required] private Transform _pip;

        [SerializeField, Validator.Required] private Transform _padVive;

        [SerializeField, Validator.Required] private Transform _scrollPad;

        [SerializeField, Validator.Required] private Transform _scrollWheel;

        [SerializeField, Validator.Required] private Transform _left, _right, _up, _down;



        /* private members */

        private Sequence _currentSequence;



        #region inits

        /// <summary>
        /// Backing value for scrollPadState. It reads false whenever auto switching is off, because
        /// the setter then overwrites it with false.
        /// </summary>
        private bool _scrollPadState;



        private Vector3 _padPosUp = new(0.0f, 0.0009795019f, -0.0487285f);

        private Vector3 _padPosDown = new(0.0f, -0.0007f, -0.0485f);



        private MeshRenderer _lrenderer, _rrenderer, _urenderer, _drenderer;



        private Vector3 _altBtnLeft_Down, _altBtnLeft_Up;



        /// <summary>
        /// Z depths used by Init: each directional button keeps its own authored x and y, and takes
        /// this z when raised or _altBtnDown_z when lowered.
        /// </summary>
        private readonly float _altBtnUp_z = 0.002158492f;

        private readonly float _altBtnDown_z = 0.00093f;



        private Vector3 _altBtnRight_Down, _altBtnRight_Up;

        private Vector3 _altBtnUp_Down, _altBtnUp_Up;

        private Vector3 _altBtnDown_Down, _altBtnDown_Up;



        [Space(20)]

        [SerializeField, Validator.Required] private Transform _menu;

        private Vector3 _menuDown = new(0.0f, 0.005f, -0.0199185f);

        private Vector3 _menuUp = new(0.0f, 0.0056f, -0.0199185f);



        [SerializeField, Validator.Required] private Transform _lgrip;

        private Vector3 _lgripDown = new(-0.0164f, -0.014f, -0.0871f);

        private Vector3 _lgripUp = new(-0.01720699f, -0.014324f, -0.087144f);



        [SerializeField, Validator.Required] private Transform _rgrip;

        private Vector3 _rgripDown = new(0.0164f, -0.014f, -0.0871f);

        private Vector3 _rgripUp = new(0.01720699f, -0.014324f, -0.087144f);



        private Swapper _axisSwap;



        [SerializeField, Validator.Required] private Transform _triggerVive;

        #endregion inits



        #region Getters

        public Transform padVive => _padVive;

        public Transform left => _left;

        public Transform right => _right;

        public Transform up => _up;

        public Transform down => _down;

        /// <summary>
        /// When _scrollPadAutoSwitch is false, every assignment stores false, so setting true with
        /// the flag off still reads back false.
        /// </summary>
        public bool scrollPadState {

            get => _scrollPadState;

            set {

                if (_scrollPadAutoSwitch == false) {

                    _scrollPadState = false;

                    return;

                }



                if (value != _scrollPadState)

                    _scrollPadState = value;

            }

        }

        public Transform menu => _menu;

        public Transform lgrip => _lgrip;

        public Transform rgrip => _rgrip;

        public Transform trigger => _triggerVive;



        #endregion Getters



        /* public methods */

        #region Inits

        public override void Init(IControllerInput controllerInput) {

            base.Init(controllerInput);



            _axisSwap = new Swapper();



            _lrenderer = _left.GetComponent<MeshRenderer>();

            // Poses come from the button's local position at the moment Init runs. For example,
            // left at (0.01, 0.02, 0.0015) gives up (0.01, 0.02, 0.002158492) and down (0.01,
            // 0.02, 0.00093).
            _altBtnLeft_Up = new Vector3(_left.localPosition.x, _left.localPosition.y, _altBtnUp_z);

            _altBtnLeft_Down = new Vector3(_left.localPosition.x, _left.localPosition.y, _altBtnDown_z);



            _rrenderer = _right.GetComponent<MeshRenderer>();

            _altBtnRight_Up = new Vector3(_right.localPosition.x, _right.localPosition.y, _altBtnUp_z);

            _altBtnRight_Down = new Vector3(_right.localPosition.x, _right.localPosition.y, _altBtnDown_z);



            _urenderer = _up.GetComponent<MeshRenderer>();

            _altBtnUp_Up = new Vector3(_up.localPosition.x, _up.localPosition.y, _altBtnUp_z);

            _altBtnUp_Down = new Vector3(_up.localPosition.x, _up.localPosition.y, _altBtnDown_z);



            _drenderer = _down.GetComponent<MeshRenderer>();

            _altBtnDown_Up = new Vector3(_down.localPosition.x, _down.localPosition.y, _altBtnUp_z);

            _altBtnDown_Down = new Vector3(_down.localPosition.x, _down.localPosition.y, _altBtnDown_z);

        }

        #endregion Inits



        public override Transform GetButton(ButtonID buttonID) {

            Transform button = null;



            switch (buttonID) {

                case ButtonID.Pad:

                    break;

                case ButtonID.Menu:

                    break;

                case ButtonID.LGrip:

                    break;

                case ButtonID.Trigger:

                    break;

                case ButtonID.RGrip:

                    break;

                case ButtonID.Trackpad:

                    break;

                case ButtonID.None:

                    break;

                case ButtonID.Trackpad_LeftClick:

                    break;

                case ButtonID.Trackpad_RightClick:

                    break;

                case ButtonID.Trackpad_TopClick:

                    break;

                case ButtonID.Trackpad_BottomClick:

                    break;

                case ButtonID.Trackpad_LeftTouch:

                    break;

                case ButtonID.Trackpad_RightTouch:

                    break;

                case ButtonID.Trackpad_TopTouch:

                    break;

                case ButtonID.Trackpad_BottomTouch:

                    break;

                case ButtonID.PinchTrigger:

                    break;

                default:

                    break;

            }



            return button;

        }



        protected override void AnimateController() {

            MovePip();

            MoveButtons();

            MoveTriggers();

            MoveJoystick();

        }



        private void MoveButtons() {

        }



        private void MoveTriggers() {

        }



        private void MoveJoystick() {

        }



        private void MovePip() {

        }



        private void MovePad() {

            if (_currentSequence != null) ;

        }

        /// <summary>
        /// Exactly one pad model is active: the scroll pad when the flag is true, the standard Vive
        /// pad otherwise.
        /// </summary>
        private void SwitchPadType(bool scrollPadState) {

            _scrollPad.gameObject.SetActive(scrollPadState);

            _padVive.gameObject.SetActive(!scrollPadState);

        }



        private void PadAltAnimation(bool state) {

            // Completing the running sequence with callbacks fires its OnComplete, which nulls
            // _currentSequence before the new sequence is stored below. The old tween is then at
            // its end pose instead of competing with the new one for the same transform.
            Complete();

            var sequence = DG.Tweening.DOTween.Sequence();



            // Both branches take 2 seconds in three appended steps: lift to the same raised point
            // over 0.5 s, turn over 1 s, then settle over 0.5 s. Their target x rotations, 96.5332
            // and -83.4668, differ by exactly 180 degrees.
            if (state) {

                var pos = new Vector3(0.0f, 0.03f, -0.0544f);

                sequence.Append(_padVive.transform.DOLocalMove(pos, 0.5f).SetEase(Ease.OutExpo));



                var rot = new Vector3(96.5332f, -180.0f, 0.0f);

                sequence.Append(_padVive.transform.DOLocalRotate(rot, 1.0f).SetEase(Ease.OutExpo));



                pos = new Vector3(0f, -0.0076f, -0.0477f);

                sequence.Append(_padVive.transform.DOLocalMove(pos, 0.5f).SetEase(Ease.OutExpo));

            } else {

                var pos = new Vector3(0.0f, 0.03f, -0.0544f);

                sequence.Append(_padVive.transform.DOLocalMove(pos, 0.5f).SetEase(Ease.OutExpo));



                var rot = new Vector3(-83.4668f, -180.0f, 0.0f);

                sequence.Append(_padVive.transform.DOLocalRotate(rot, 1.0f).SetEase(Ease.OutExpo));



                pos = new Vector3(0f, 0.0009795019f, -0.0485f);

                sequence.Append(_padVive.transform.DOLocalMove(pos, 0.5f).SetEase(Ease.OutExpo));

            }



            // Both callbacks clear the field, so it is null again whether the sequence ends
            // normally or is killed early.
            sequence.OnComplete(() => { _currentSequence = null; });

            sequence.OnKill(() => { _currentSequence = null; });



            _currentSequence = sequence;

        }



        private void PressPadButtons(ZALRAZO.Unity.XR.ButtonID button) {

        }



        private void MoveScrollWheel() {

            if (_currentSequence != null) return;



            var info = default(Info);



            if (info.inProgress == false) {

                scrollPadState = false;



                return;

            }



            scrollPadState = true;



            // Axis.X selects one fixed scroll pad orientation and any other axis the second one;
            // each assignment replaces the whole rotation.
            _scrollPad.transform.localEulerAngles = info.selectedAxis == Axis.X ? new Vector3(276.5323f, 180.0f, 270.0f) : new Vector3(-83.4668f, 180.0f, 0.0f);



            switch (info.result) {

                case Result.None:

                    break;

                case Result.Aborting:

                    break;

                case Result.Ongoing:

                    // The step is 15 degrees per call, and its sign flips between axes. On X,
                    // direction 1 gives +15 and anything else gives -15; on the other axis,
                    // direction 1 gives -15. Rotating in Space.Self adds to the wheel's current
                    // angle, so repeated calls keep turning it.
                    var horizontalResult = info.selectedAxis == Axis.X ? (info.direction == 1 ? 15.0f : -15.0f) : (info.direction == 1 ? -15.0f : 15.0f);

                    _scrollWheel.Rotate(horizontalResult, 0.0f, 0.0f, Space.Self);



                    break;

                case Result.Horizontal:

                    if (info.selectedAxis == Axis.X) {

                        var toward = info.direction;

                    } else {

                        var toward = info.direction;

                    }



                    break;

                case Result.Invalidated:

                    break;

                default:

                    break;

            }

        }



        public void Kill(bool complete = false) {

            // Does nothing when no sequence is stored; otherwise DOTween's Kill fires OnKill,
            // which clears _currentSequence. With complete set to true, the tween is first sent to
            // its end pose.
            _currentSequence?.Kill(complete);

        }



        /// <summary>
        /// Sends the running sequence to its end pose; with callbacks, its OnComplete clears
        /// _currentSequence. PadAltAnimation calls this before building a new sequence.
        /// </summary>
        public void Complete(bool withCallbacks = true) {

            _currentSequence?.Complete(withCallbacks);

        }

    }

}
