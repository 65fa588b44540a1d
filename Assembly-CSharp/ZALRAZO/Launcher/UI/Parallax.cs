/*
 * Sizes two overlapping images to a container, crossfades between them when the sprite changes,
 * and moves both together from the pointer position. Init must run first because it stores the
 * container that CalculateTargetPosition reads. ChangeImage alternates which image gets the new
 * sprite and fades the other one out on top of it with a DOTween sequence.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using DG.Tweening;

using ZALRAZO.Core.Unity.Validator;

namespace ZALRAZO.Launcher.UI
{
    [System.Serializable]
    public class Parallax
    {
        /// <summary>
        /// Extra width added in Init and also the base of the divisors in CalculateTargetPosition
        /// (a quarter for x, an eighth for y), so it must not be 0.
        /// </summary>
        [SerializeField]
        [Required]
        private float _horizontalPadding = 40;

        [SerializeField]
        private Ease _ease = Ease.OutExpo;
        [SerializeField]
        [Range(0.01f, 0.5f)]
        private float _animationSpeed = 0.2f;
        [SerializeField]
        [Range(0.01f, 1)]
        private float _fadeSpeed = 0.2f;

        [SerializeField]
        private MovementType _movementType;

        [SerializeField]
        [Required]
        private RectTransform _parallax;
        [SerializeField]
        [Required]
        private Image _image01;
        [SerializeField]
        [Required]
        private Image _image02;

        private RectTransform _container;
        /// <summary>
        /// 0 sends the next sprite to _image01, 1 to _image02.
        /// </summary>
        private int _imageIndex = 0;

        private Sequence _fadeSequence;
        private Sequence _autoAnimateSequence;

        public void Init(RectTransform container)
        {
            _container = container;

            Vector2 parallaxSize = new Vector2(2048, 512);
            if (Screen.width <= 1024)
            {
                parallaxSize = new Vector2(1024, 256);
            }
            else if (Screen.width > 1920)
            {
                parallaxSize = new Vector2(4096, 1024);
            }

            float horizontalPaddingTwice = _horizontalPadding * 2;
            // Height is a quarter of the container width plus 128. A 1920 container gives 2048 x
            // 512; a 1280 container gives 1408 x 352, which is at most 382, so the size becomes
            // 2048 x 512.
            float width = container.sizeDelta.x + 128f;
            float height = width / 4;
            if (height <= 382)
            {
                height = 512;
                width = height * 4;
            }

            parallaxSize = new Vector2(width, height);
            // With padding 40, 80 is added to the width and 20 to the height, so 2048 x 512
            // becomes 2128 x 532.
            _parallax.sizeDelta = parallaxSize + new Vector2(horizontalPaddingTwice, horizontalPaddingTwice / 4);
            _parallax.anchoredPosition = Vector2.zero;
            _image01.rectTransform.sizeDelta = parallaxSize + new Vector2(horizontalPaddingTwice, horizontalPaddingTwice / 4);
            _image01.rectTransform.anchoredPosition = Vector2.zero;
            _image02.rectTransform.sizeDelta = parallaxSize + new Vector2(horizontalPaddingTwice, horizontalPaddingTwice / 4);
            _image02.rectTransform.anchoredPosition = Vector2.zero;
        }

        public void ChangeImage(Sprite sprite)
        {
            if (_imageIndex == 0)
            {
                _image01.sprite = sprite;
                _image01.color = Color.white;
                FadeImage(_image02);
                _imageIndex = 1;
            }
            else
            {
                _image02.sprite = sprite;
                _image02.color = Color.white;
                FadeImage(_image01);
                _imageIndex = 0;
            }
        }

        private void FadeImage(Image image)
        {
            if (_fadeSequence != null)
            {
                // Killing without completing skips the previous OnComplete, so that image keeps
                // its partial alpha until it is reused.
                _fadeSequence.Kill(false);
            }
            // As the last sibling, the fading image is drawn above the new one, so the fade
            // reveals the new sprite.
            image.transform.SetAsLastSibling();
            _fadeSequence = DOTween.Sequence();
            _fadeSequence.Append(image.DOFade(0, _fadeSpeed));

            _fadeSequence.OnComplete(() =>
            {
                image.color = new Color(1f, 1f, 1f, 0f);
                _fadeSequence = null;
            });
        }

        public void Update(PointerEventData eventData)
        {
            Vector2 targetPosition = CalculateTargetPosition(eventData);
            _image01.rectTransform.anchoredPosition = targetPosition;
            _image02.rectTransform.anchoredPosition = targetPosition;
        }

        private Vector2 CalculateTargetPosition(PointerEventData eventData)
        {
            Vector2 fixedInput = eventData.position;
            // A pointer outside the container's width or the screen's height is treated as screen
            // point (0, 0).
            if (fixedInput.x < 0 || fixedInput.x >= _container.sizeDelta.x)
            {
                fixedInput = new Vector2(0, 0);
            }
            if (fixedInput.y > Screen.height || fixedInput.y < 0)
            {
                fixedInput = new Vector2(0, 0);
            }

            Vector2 size = _container.sizeDelta / 2f;
            Vector2 localPoint;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_container, fixedInput, eventData.enterEventCamera, out localPoint);

            // With padding 40 and a 1920 x 1080 container, a local point of (0, 0) gives (-960 /
            // 10, 540 / 5) = (-96, 108).
            return new Vector2((localPoint.x - size.x) / (_horizontalPadding / 4), (localPoint.y + size.y) / (_horizontalPadding / 8));
        }

        private enum MovementType
        {
            mouse = 0,
            auto = 1,
        }
    }
}
