/*
 * Attaches a pictogram to the active user's hand on the chosen side, places it at a fixed local
 * offset picked by that user's type, and then turns it toward the user's head every frame.
 * AsyncInit caches the user and the first child Renderer and applies showOnStart; Update only acts
 * once asyncInitDone is set. Visibility depends on two things: the pictoVisible flag, which
 * callers set, and whether that side's controller is shown. ShowPicto, HidePicto and
 * UpdateAndShowPicto write to the cached Renderer, so they need AsyncInit to have run first.
 */
using ZALRAZO.Core.Unity.AsyncInit;
using UnityEngine;
using ZALRAZO.Unity.XR;

namespace ZALRAZO.Unity.XR {
    public class GlovesPicto : SimpleAsyncInitable {
        private IUser _activeUser;
        private Renderer _renderer;
        public Side pictoSide = Side.Right;
        public bool showOnStart = true;
        public bool hideIfRayHidden = true;

        public Vector3 classicRightPictoPosition = new Vector3(0.044f, -0.042f, -0.15f);
        public Vector3 classicLeftPictoPosition = new Vector3(-0.02f, -0.042f, -0.15f);
        public Vector3 caveRightPictoPosition = new Vector3(0.01f, -0.03f, -0.04f);
        public Vector3 caveLeftPictoPosition = new Vector3(-0.01f, -0.03f, -0.04f);
        public Vector3 riftRightPictoPosition = new Vector3(0.01f, -0.03f, -0.04f);
        public Vector3 riftLeftPictoPosition = new Vector3(-0.01f, -0.03f, -0.04f);
        public Vector3 viveRightPictoPosition = new Vector3(0, -0f, -0.047f);
        public Vector3 viveLeftPictoPosition = new Vector3(0f, 0f, -0.047f);
        public Vector3 questRightPictoPosition = new Vector3(0.01f, -0.03f, -0.04f);
        public Vector3 questLeftPictoPosition = new Vector3(-0.01f, -0.03f, -0.04f);
        private bool _pictoVisible = true;
        public override string asyncInitFamily { get { return "106_GENERAL_UIS"; } }

        public override System.Collections.IEnumerator AsyncInit () {
            yield return null;

            _activeUser = NotifyManager.instance.activeUser;
            _renderer = GetComponentInChildren<Renderer>();
            // Going through the property also switches the renderer on or off, so this must come
            // after _renderer is assigned above.
            pictoVisible = showOnStart;

            var modelHand = _activeUser.GetHand(pictoSide);
            // With no hand the parent stays as it is, but the localPosition set below still
            // applies, now relative to that old parent.
            if (modelHand != null) transform.SetParent(modelHand.transform);
            // User types not listed here, and sides other than Left and Right, leave localPosition
            // unchanged.
            if (pictoSide == Side.Right) {
                switch (_activeUser.userType) {
                    case UserType.ClassicUser: transform.localPosition = classicRightPictoPosition;
                        break;
                    case UserType.Cave5WallUser: transform.localPosition = caveRightPictoPosition;
                        break;
                    case UserType.RiftUser: transform.localPosition = riftRightPictoPosition;
                        break;
                    case UserType.ViveUser: transform.localPosition = viveRightPictoPosition;
                        break;
                    case UserType.QuestUser: transform.localPosition = questRightPictoPosition;
                        break;
                    default:
                        break;
                }
            } else if (pictoSide == Side.Left) {
                switch (this._activeUser.userType) {
                    case UserType.ClassicUser: transform.localPosition = classicLeftPictoPosition;
                        break;
                    case UserType.Cave5WallUser: transform.localPosition = caveLeftPictoPosition;
                        break;
                    case UserType.RiftUser: transform.localPosition = riftLeftPictoPosition;
                        break;
                    case UserType.ViveUser: transform.localPosition = viveLeftPictoPosition;
                        break;
                    case UserType.QuestUser: transform.localPosition = questLeftPictoPosition;
                        break;
                    default:
                        break;
                }
            }

            this.asyncInitDone = true;
        }

        void Update () {
            if (this.asyncInitDone && _activeUser != null) {
                transform.LookAt(_activeUser.head.transform);
                // Hiding happens only when hideIfRayHidden is set, but showing does not check that
                // flag. For example, with the flag off, a hidden controller and a disabled
                // renderer, neither branch runs, so the picto stays hidden until the controller is
                // shown again.
                if (hideIfRayHidden && _renderer.enabled && !_activeUser.GetControllerVisible(pictoSide)) {
                    _renderer.enabled = false;
                } else if (!_renderer.enabled && _activeUser.GetControllerVisible(pictoSide) && pictoVisible){
                    _renderer.enabled = true;
                }
            }
        }

        public void ShowPicto() {
            pictoVisible = true;
        }

        public void HidePicto() {
            pictoVisible = false;
        }


        public void UpdateAndShowPicto (Material material) {
            _renderer.material = material;
            ShowPicto();
        }

        public bool pictoVisible {
            get {
                return _pictoVisible;
            }
            // This writes to the renderer at once, and Update may undo it later. If ShowPicto is
            // called while the controller is hidden and hideIfRayHidden is true, the next frame
            // disables the renderer again. _pictoVisible stays true, so the picto comes back once
            // the controller is visible.
            set {
                _pictoVisible = value;
                _renderer.enabled = _pictoVisible;
            }
        }
    }
}
