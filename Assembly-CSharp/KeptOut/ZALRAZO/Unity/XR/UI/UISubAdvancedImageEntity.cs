/*
 * Changes an Image's look on pointer events, either by tinting its color from a ColorBlock or by
 * swapping its sprite from a SpriteState, like a Selectable transition. Init caches the Image and
 * its current sprite, so it must run before any handler. Enter and exit set the shared _hasEntered
 * and _hasExited flags, and pointer up reads _hasExited to decide whether to return to the
 * highlighted look. SetSprites and SetColorBlock only store new values; the Image changes on the
 * next event.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace ZALRAZO.Unity.XR.UI
{
    [RequireComponent(typeof(Image))]
    public class UISubAdvancedImageEntity : UISubAdvancedEntityBase
    {
        /// <summary>
        /// Picks which visual change the handlers make; a mode other than ColorTint or SpriteSwap
        /// matches no case, so the Image stays as it is.
        /// </summary>
        [SerializeField]
        Selectable.Transition _transition = Selectable.Transition.SpriteSwap;
        [SerializeField]
        ColorBlock _colorBlock = ColorBlock.defaultColorBlock;
        [SerializeField]
        SpriteState _spriteState;

        public ColorBlock colorBlock { get { return _colorBlock; } }

        /// <summary>
        /// Sprite shown again on pointer exit; Init takes it from the Image, and SetSprites
        /// replaces it with its normal argument.
        /// </summary>
        Sprite _defaultSprite;
        public Sprite highlightedSprite { get { return _spriteState.highlightedSprite; } }
        Image _image;

        #region Init
        internal override void Init()
        {
            base.Init();
            // _graphics is read after base.Init, so base.Init has to come first; the cast gives
            // null if _graphics is not an Image.
            _image = _graphics as Image;
            _defaultSprite = _image.sprite;
        }

        /// <summary>
        /// A missing pressed sprite falls back to normal and a missing selected sprite falls back
        /// to highlight, so SetSprites(a, b) stores pressed = a and selected = b; the Image keeps
        /// its current sprite until the next pointer event.
        /// </summary>
        public void SetSprites(Sprite normal, Sprite highlight, Sprite pressed = null, Sprite selected = null)
        {
            _spriteState.highlightedSprite = highlight;
            if (pressed == null)
                _spriteState.pressedSprite = normal;
            else
                _spriteState.pressedSprite = pressed;
            if (selected == null)
                _spriteState.selectedSprite = highlight;
            else
                _spriteState.selectedSprite = selected;

            _defaultSprite = normal;
        }

        public void SetColorBlock(ColorBlock colorBlock)
        {
            _colorBlock = colorBlock;
        }
        #endregion //Init

        /// <summary>
        /// Only ColorTint reacts, choosing the normal color when state is true and the disabled
        /// color when false; under SpriteSwap the sprite is left alone.
        /// </summary>
        public override void SetActive(bool state)
        {
            if (_transition == Selectable.Transition.ColorTint)
            {
                if (state)
                    _image.color = _colorBlock.normalColor;
                else
                    _image.color = _colorBlock.disabledColor;
            }
        }

        #region event handlers
        internal override void OnPointerEnter(PointerEventData ped)
        {
            _hasEntered = true;
            _hasExited = false;

            switch (_transition)
            {
                case Selectable.Transition.ColorTint:
                    _image.color = _colorBlock.highlightedColor;

                    break;
                case Selectable.Transition.SpriteSwap:
                    _image.sprite = _spriteState.highlightedSprite;
                    break;
            }
        }

        internal override void OnPointerExit(PointerEventData ped)
        {
            _hasEntered = false;
            _hasExited = true;
            switch (_transition)
            {
                case Selectable.Transition.ColorTint:
                    _image.color = _colorBlock.normalColor;

                    break;
                case Selectable.Transition.SpriteSwap:
                    _image.sprite = _defaultSprite;
                    break;
            }
        }

        internal override void OnMove(AxisEventData aed)
        {}

        /// <summary>
        /// While the pointer is still inside, this replays the enter visuals to undo the pressed
        /// look; after an exit, the normal look set by OnPointerExit stays.
        /// </summary>
        internal override void OnPointerUp(PointerEventData ped)
        {
            if (!_hasExited)
            {
                OnPointerEnter(ped);
            }
        }

        internal override void OnPointerDown(PointerEventData ped)
        {
            switch (_transition)
            {
                case Selectable.Transition.ColorTint:
                    _image.color = _colorBlock.pressedColor;

                    break;
                case Selectable.Transition.SpriteSwap:
                    // Falls back to the highlighted sprite when no pressed sprite is set; after
                    // SetSprites, pressed is null only if normal was null.
                    if (_spriteState.pressedSprite != null)
                    {
                        _image.sprite = _spriteState.pressedSprite;
                    }
                    else
                    {
                        _image.sprite = _spriteState.highlightedSprite;
                    }
                    break;
            }
        }

        internal override void OnPointerClick(PointerEventData ped)
        { }

        #endregion
    }
}
