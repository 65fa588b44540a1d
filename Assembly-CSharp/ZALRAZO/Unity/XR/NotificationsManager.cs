/*
 * Shows toast notifications using a fixed pool of popup elements: new ones slide in from the right
 * while older ones move up, and each slides out after a time-to-live. Awake keeps one instance in
 * the static instance property. AsyncInit builds the pool and turns the manager off for observer
 * users. ShowNotification either takes a free element and starts a slide-in or queues the request.
 * Each ReplayUpdate call hides expired elements and, while no slide-in runs, takes one queued
 * request. _currentSequence allows only one slide-in at a time, while slide-outs run
 * independently.
 */
using System.Collections;
using System.Collections.Generic;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.UI;
using ZALRAZO.Unity.XR.UI;
using DG.Tweening;
using UnityEngine;
using Validator = ZALRAZO.Core.Unity.Validator;

namespace ZALRAZO.Unity.XR
{
    public class NotificationsManager : ReplayableBase
    {
        /// <summary>
        /// When no sprite is passed, the type selects the icon.
        /// </summary>
        public enum NotificationType
        {
            unknown ,
            user,
            information,
            taskDone,
            observer,
            error,
            warning
        }

        /// <summary>
        /// Arguments of a show request deferred to a later ReplayUpdate.
        /// </summary>
        private struct PendingNotification
        {
            public string title;
            public string message;
            public NotificationType type;
            public Sprite sprite;
        }

        /// <summary>
        /// Wraps one pooled popup and depends on the prefab's layout: icon at child 0/0, title at
        /// child 1/0, message at child 1/1. An element is free only while it is neither displayed
        /// nor hiding.
        /// </summary>
        private class NotificationElement
        {
            public bool isDisplayed { get; private set; }
            
            public bool isHiding { get; set; }
            
            public ITextMeshProUGUI_Wrapper title { get; private set; }
            
            public ITextMeshProUGUI_Wrapper message { get; private set; }
            
            public UnityEngine.UI.Image image { get; private set; }
            
            public GameObject gameObject { get; private set; }
            
            public RectTransform rectTransform { get; private set; }
            
            /// <summary>
            /// DateTime.Now ticks (100 ns units) at the moment the element was shown. Expiry is
            /// measured from this.
            /// </summary>
            public long displayTime { get; private set; }

            public NotificationElement(GameObject gameObject)
            {
                this.gameObject = gameObject;
                rectTransform = gameObject.transform as RectTransform;
                image = gameObject.transform.GetChild(0).GetChild(0).GetComponent<UnityEngine.UI.Image>();
                title = gameObject.transform.GetChild(1).GetChild(0).GetComponent<ITextMeshProUGUI_Wrapper>();
                message = gameObject.transform.GetChild(1).GetChild(1).GetComponent<ITextMeshProUGUI_Wrapper>();
                gameObject.SetActive(false);
            }

            public void ShowAndUpdateValues(string title, string message, Sprite sprite)
            {
                isDisplayed = true;
                displayTime = System.DateTime.Now.Ticks;
                this.title.text = title;
                this.message.text = message;
                image.sprite = sprite;
                // The icon's container is shown only when a sprite exists, so a null sprite hides
                // the frame as well.
                image.transform.parent.gameObject.SetActive(sprite != null);

                gameObject.SetActive(true);
            }

            public void Hide()
            {
                // Clears both flags, which returns the element to the free pool.
                isHiding = false;
                gameObject.SetActive(false);
                isDisplayed = false;
            }
        }

        public static NotificationsManager instance { get; private set; }

        /// <summary>
        /// Stored as UnityEngine.Object so the inspector can hold an interface. Every use casts it
        /// to IUIManualLayout.
        /// </summary>
        [SerializeField, Validator.Required]
        [Interface(typeof(IUIManualLayout))]
        private UnityEngine.Object _contentLayout;

        [SerializeField, Validator.Required, Range(1, 10)]
        private int _maxPopups = 5;

        [SerializeField, Validator.Required]
        private GameObject _popupElementPrefab;

        /// <summary>
        /// Lifetime in seconds. With 0, an element expires on the first ReplayUpdate after it is
        /// shown.
        /// </summary>
        [SerializeField, Validator.Required, Range(0, 10)]
        private float _timeToLive = 5;

        [SerializeField, Validator.Required]
        private Sprite _defaultSprite;

        [SerializeField, Validator.Required]
        private Sprite _userSprite;

        [SerializeField, Validator.Required]
        private Sprite _informationSprite;

        [SerializeField, Validator.Required]
        private Sprite _taskDoneSprite;

        [SerializeField, Validator.Required]
        private Sprite _observerSprite;

        [SerializeField, Validator.Required]
        private Sprite _errorSprite;

        [SerializeField, Validator.Required]
        private Sprite _warningSprite;

        /// <summary>
        /// Lets ReplayUpdate skip the pool scan while nothing visible can expire.
        /// </summary>
        private bool _atLeastOneElementDisplayed = false;

        /// <summary>
        /// Non-null while a slide-in runs. New requests are queued meanwhile.
        /// </summary>
        private Sequence _currentSequence = null;

        private NotificationElement[] _pool;

        /// <summary>
        /// FIFO, drained one request per ReplayUpdate.
        /// </summary>
        private readonly List<PendingNotification> _pendingNotifications = new List<PendingNotification>();

        public override void GenerateReplayId()
        {
            ApplyNewReplayId("_018_notifications_manager");
        }

        public override string asyncInitFamily => ZALRAZOAssetsAsyncInitFamiliesData.UI_SCREENS;

        public override void Awake()
        {
            // The first instance claims the singleton. A later one destroys its own GameObject and
            // skips base.Awake.
            if (IGameObjectHelper.IsDestroyed(instance))
            {
                instance = this;
                base.Awake();
            }
            else
                GameObject.Destroy(gameObject);
        }

        public override IEnumerator AsyncInit()
        {
            yield return null;
            
            // The pool holds _maxPopups plus two elements, e.g. 7 for the default of 5.
            _pool = new NotificationElement[_maxPopups + 2];
            for (int i = 0; i < _maxPopups + 2; i++)
            {
                GameObject element = UnityEngine.Object.Instantiate(_popupElementPrefab,
                    (_contentLayout as IUIManualLayout).transform);
                _pool[i] = new NotificationElement(element);
            }

            (_contentLayout as IUIManualLayout).Rebuild();
            // For observers the manager is inactive, and ShowNotification then drops requests
            // instead of queueing them.
            active = NotifyManager.instance.activeUser.userType != UserType.Observer;
            
            yield return base.AsyncInit();
        }

        public override void OnDestroy()
        {
            // Only the registered instance clears the property, so destroying a rejected duplicate
            // leaves the singleton in place.
            if (instance == this)
            {
                instance = null;
            }
            
            base.OnDestroy();
        }

        public override void ReplayUpdate()
        {
            if(active){
                if (_atLeastOneElementDisplayed)
                {
                    // The flag is cleared and set again only if some element is still inside its
                    // lifetime. Elements already hiding are skipped, so they never get a second
                    // slide-out.
                    _atLeastOneElementDisplayed = false;
                    bool showSequence = false;
                    long ticks = System.DateTime.Now.Ticks;
                    
                    
                    for (int i = 0; i < _pool.Length; i++)
                    {
                        if (_pool[i].isDisplayed && !_pool[i].isHiding)
                        {
                            System.DateTime time = new System.DateTime(_pool[i].displayTime);
                            time = time.AddSeconds(_timeToLive);
                            long elementTime = time.Ticks;

                            // Example: shown at time t with a 5 s lifetime, the element hides on
                            // the first call at or after t + 5 s.
                            if (ticks >= elementTime)
                            {
                                //hide
                                HideNotificationSequence(_pool[i]);
                                showSequence = true;
                            }
                            else
                            {
                                _atLeastOneElementDisplayed = true;
                            }
                        }
                    }

                    if (showSequence)
                    {
                        (_contentLayout as IUIManualLayout).Rebuild();
                    }
                }
            
                // A dequeued request that still finds no free element is appended again before
                // RemoveAt(0), so it moves to the back of the queue.
                if (_pendingNotifications.Count > 0 && _currentSequence == null)
                {
                    ShowNotificationInternal(_pendingNotifications[0]);
                    _pendingNotifications.RemoveAt(0);
                }
            }
        }

        /// <summary>
        /// Silently drops the request when there is no live instance or the manager is inactive.
        /// </summary>
        public static void ShowNotification(NotificationType notificationType, string title, string message, Sprite sprite = null)
        {
            if (!IGameObjectHelper.IsDestroyed(instance) && instance.active)
            {
                instance.ShowNotificationInternal(notificationType, title, message, sprite);
            }
        }

        private void ShowNotificationInternal(PendingNotification pendingNotification)
        {
            ShowNotificationInternal(pendingNotification.type, pendingNotification.title , pendingNotification.message, pendingNotification.sprite);
        }

        private void ShowNotificationInternal(NotificationType notificationType, string title, string message, Sprite sprite = null)
        {
            NotificationElement elementToShow = null;
            // Takes the first element that is neither displayed nor hiding. A null pool, before
            // AsyncInit, leaves no element and forces queueing.
            for (int i = 0; _pool != null && i < _pool.Length; i++)
            {
                if (!_pool[i].isDisplayed && !_pool[i].isHiding)
                {
                    elementToShow = _pool[i];
                    break;
                }
            }

            // The notification is queued while a slide-in runs, when every element is busy or
            // before AsyncInit has built the pool.
            if (_currentSequence != null || elementToShow == null)
            {
                PendingNotification pendingNotification = new PendingNotification()
                {
                    title = title ,
                    message = message ,
                    type = notificationType ,
                    sprite = sprite
                };
                _pendingNotifications.Add(pendingNotification);
                return;
            }

            _atLeastOneElementDisplayed = true;
            // Moves the new element first in sibling order before the layout is rebuilt.
            elementToShow.gameObject.transform.SetAsFirstSibling();

            Sprite elementSprite = sprite;

            // An explicit sprite wins. An enum value outside the listed cases leaves the sprite
            // null, which hides the icon frame.
            if (elementSprite == null)
            {
                switch (notificationType)
                {
                    case NotificationType.unknown:
                        elementSprite = _defaultSprite;
                        break;
                    
                    case NotificationType.user:
                        elementSprite = _userSprite;
                        break;

                    case NotificationType.information:
                        elementSprite = _informationSprite;
                        break;

                    case NotificationType.taskDone:
                        elementSprite = _taskDoneSprite;
                        break;

                    case NotificationType.observer:
                        elementSprite = _observerSprite;
                        break;

                    case NotificationType.error:
                        elementSprite = _errorSprite;
                        break;

                    case NotificationType.warning:
                        elementSprite = _warningSprite;
                        break;
                }
            }

            elementToShow.ShowAndUpdateValues(title , message , elementSprite);
            ShowNewNotificationSequence(elementToShow);
        }

        private void ShowNewNotificationSequence(NotificationElement elementToShow)
        {
            Sequence sequence = DOTweenUIUtils.CreateUnscaledSequence();
            for (int i = 0; i < _pool.Length; i++)
            {
                if (_pool[i].isDisplayed && _pool[i] != elementToShow)
                {
                    // Every other displayed element, including ones sliding out, moves up by the
                    // new element's height over 0.75 s. For example, an 80 px tall popup raises
                    // each one by 80.
                    sequence.Join( _pool[i].rectTransform.DOAnchorPosY(_pool[i].rectTransform.anchoredPosition.y + elementToShow.rectTransform.sizeDelta.y, 0.75f).SetEase(Ease.OutCubic));
                }
            }

            // Vector2.right is (1, 0), so the element is anchored and pivoted at the bottom-right.
            // It starts one width to the right and slides to x 0.
            elementToShow.rectTransform.pivot = Vector2.right;
            elementToShow.rectTransform.anchorMin = Vector2.right;
            elementToShow.rectTransform.anchorMax = Vector2.right;
            elementToShow.rectTransform.anchoredPosition = new Vector2(elementToShow.rectTransform.sizeDelta.x, 0);

            sequence.Join(elementToShow.rectTransform.DOAnchorPosX(0, 0.75f));
            sequence.OnComplete(() =>
            {
                (_contentLayout as IUIManualLayout).Rebuild();
                _currentSequence = null;
            });
            // OnKill also clears _currentSequence, so a killed slide-in cannot block the queue.
            sequence.OnKill(() =>
            {
                _currentSequence = null;
            });

            _currentSequence = sequence;
        }

        private void HideNotificationSequence(NotificationElement elementToHide)
        {
            // Set before the tween so that neither ReplayUpdate nor the pool search picks the
            // element while it leaves.
            elementToHide.isHiding = true;
            Sequence sequence = DOTweenUIUtils.CreateUnscaledSequence();
            // Slides right by 1.2× the width, e.g. 300 px to x 360, over 0.75 s. This sequence is
            // not stored in _currentSequence, so slide-outs never delay new notifications.
            sequence.Join(elementToHide.rectTransform.DOAnchorPosX(elementToHide.rectTransform.sizeDelta.x * 1.2f,0.75f).SetEase(Ease.OutExpo));
            sequence.OnComplete(() =>
            {
                elementToHide.Hide();
            });
        }
    }
}
