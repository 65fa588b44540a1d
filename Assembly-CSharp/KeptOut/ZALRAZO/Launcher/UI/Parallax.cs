using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;
using ZALRAZO.Unity;
using ZALRAZO.Unity.Validator;

namespace ZALRAZO.Launcher.UI
{
    /// Gère l'effet de parallax sur l'UI : un premier cadre de la vue suit les mouvements de la souris de manière inversée (effet : paysage qui tourne autour d'un point), un second cadre plus large que le premier suit le premier cadre de la vue de manière retardée par une animation.
    /// 
    /// Multiples étapes permettent d'arriver au résultat :  
    /// Calcul du point actuel de la souris relativement à la position de la vue  
    /// Calcul de la position cible du cadre en fonction de la position de la souris  
    /// Animation du cadre vers sa position cible si une animation n'est pas déjà en cours  
    /// Déplacement de la cible en fonction de l'avancement de la dernière animation si une animation est déjà en cours  
    /// 
    /// On a deux appels, StartParallax et UpdateParallax :  
    /// StartParallax lance direction une animation UpdateParallax active le déplacement de la cible pendant toute l'animation  
    /// UpdateParallax déplace directement la cible
    [Serializable]
    public class Parallax
    {
        // Types de déplacement
        enum MovementType
        {
            mouse,
            auto
        }

        private int _imageIndex;

        [SerializeField]
        private MovementType _movementType;

        [SerializeField, Required]
        private float _horizontalPadding = 40f;

        [SerializeField, Required]
        private RectTransform _parallax;

        [SerializeField, Required]
        private Image _image01;
        [SerializeField, Required]
        private Image _image02;

        private RectTransform _container;


        // The type of Ease that is used on this animation
        [SerializeField]
        private Ease _ease = Ease.OutExpo;


        // The speed of the animation
        [SerializeField, Range(0.01f, 0.5f)]
        private float _animationSpeed = 0.2f;


        // The speed of the fade
        [SerializeField, Range(0.01f, 1f)]
        private float _fadeSpeed = 0.2f;


        // A Sequence to manage all animations
        private Sequence _currentSequence;


        // A Sequence to manage all animations
        private Sequence _fadeSequence;

        // A Sequence to manage all animations
        private Sequence _autoAnimateSequence;


        /// <summary>
        /// Initializes the start position, the moving direction and step of the image position.
        /// @Original_Method Init
        /// </summary>
        public void Init(RectTransform container)
        {

            _container = container;
            Vector2 size = new Vector2(2048f, 512f);
            if (Screen.width <= 1024)
            {
                size = new Vector2(1024f, 256f);
            }
            else if (Screen.width > 1920)
            {
                size = new Vector2(4096f, 1024f);
            }

            float offsetDistance = _horizontalPadding * 2f;

            // Get size of parent fo Image containerSurface narbe
            Vector2 containerSize = container.sizeDelta;
            float calculatedWidthElement = containerSize.x + 128f;
            float calculatedHeightElement = calculatedWidthElement / 4f;
            if (calculatedHeightElement <= 382)
            {
                calculatedHeightElement = 512f;
                calculatedWidthElement = calculatedHeightElement * 4f;
            }
            size = new Vector2(calculatedWidthElement, calculatedHeightElement);
            _parallax.sizeDelta = size + new Vector2(offsetDistance, offsetDistance / 4f);
            _parallax.anchoredPosition = Vector2.zero;

            _image01.rectTransform.sizeDelta = (size) + new Vector2(offsetDistance, offsetDistance / 4f);
            _image01.rectTransform.anchoredPosition = Vector2.zero;

            _image02.rectTransform.sizeDelta = (size) + new Vector2(offsetDistance, offsetDistance / 4f);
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
                _fadeSequence.Kill();
            }

            image.transform.SetAsLastSibling();
            _fadeSequence = DOTween.Sequence();
            _fadeSequence.Append(image.DOFade(0f, _fadeSpeed));
            _fadeSequence.OnComplete(() =>
            {
                image.color = new Color(1f, 1f, 1f, 0f);
                _fadeSequence = null;
            });
        }

        /// <summary>
        /// Make the parallax move.
        /// </summary>
        public void Start(PointerEventData eventData)
        {
            float deltaAnimationTime = 0f;
            // If there is a sequence
            if (_currentSequence != null)
            {
                // The time elapsed in the last animation is stored
                deltaAnimationTime = _currentSequence.position;
                // This last animation is removed
                _currentSequence.Kill();
            }
            // Get the target position with animation adaptation form elapsed time and calculated depends on mouse position
            Vector2 triggerPosition = CalculateTargetPosition(eventData);
            // Launch animation for ech parallax image
            _currentSequence = DOTween.Sequence();
            _currentSequence.Append(_image01.rectTransform.DOAnchorPos(triggerPosition, _animationSpeed - deltaAnimationTime).SetEase(_ease));
            _currentSequence.Join(_image02.rectTransform.DOAnchorPos(triggerPosition, _animationSpeed - deltaAnimationTime).SetEase(_ease));
            _currentSequence.OnKill(() => this._currentSequence = null);
            _currentSequence.OnComplete(() => this._currentSequence = null);
        }

        /// <summary>
        /// Update the parallax position.
        /// </summary>
        public void Update(PointerEventData eventData)
        {
            if (_currentSequence == null)
            {
                // Get the target position with animation adaptation form elapsed time and calculated depends on mouse position
                Vector2 triggerPosition = CalculateTargetPosition(eventData);
                _image01.rectTransform.anchoredPosition = triggerPosition;
                _image02.rectTransform.anchoredPosition = triggerPosition;
                return;
            }
            else
            {
                Start(eventData);
            }
        }


        /// <summary>
        /// Calculates the coordinates of the destination point.
        /// </summary>
        private Vector2 CalculateTargetPosition(PointerEventData eventData)
        {
            // World coordinate of the mouse
            Vector2 mousePosWorld = eventData.position;
            // Check if position is out of size
            if (mousePosWorld.x < 0f || mousePosWorld.x >= _container.sizeDelta.x)
            {
                mousePosWorld = new Vector2(0, 0);
            }
            if (mousePosWorld.y > Screen.height || mousePosWorld.y < 0f)
            {
                mousePosWorld = new Vector2(0, 0);
            }

            // Parent size div by 2 for calacultae offset
            Vector2 parentSize = _container.sizeDelta / 2;
            // The mouse coords in the current ImageContainer Element
            Vector2 calculateMousePos;
            // Convert world coordinate in local coordinate where it's clicked
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_container, mousePosWorld, eventData.enterEventCamera, out calculateMousePos);
            Vector2 finalCalc = new Vector2((calculateMousePos.x - parentSize.x) / (_horizontalPadding / 4), (calculateMousePos.y + parentSize.y) / (_horizontalPadding / 8));

            return finalCalc;
        }


    }
}
