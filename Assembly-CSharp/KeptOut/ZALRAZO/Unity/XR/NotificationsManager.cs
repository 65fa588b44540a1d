/*
 * Shows timed notification popups from a fixed pool of popup objects. Requests are queued while a
 * slide-in animation runs or when no popup is free. Callers go through the static
 * ShowNotification, and the single instance builds its pool in AsyncInit one frame after startup;
 * until then every request is queued. Each new popup slides in from the right while the displayed
 * ones move up by its height. Update starts hiding popups whose lifetime has expired and starts at
 * most one queued notification per frame; only slide-ins are tracked in _currentSequence, so hides
 * never hold back new popups.
 */
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR.UI;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

namespace ZALRAZO.Unity.XR
{
    public class NotificationsManager : MonoBehaviour, IAsyncInitable
    {
        /// <summary>
        /// Set in Awake by the first instance only and cleared in OnDestroy; while it is null,
        /// ShowNotification silently drops the request.
        /// </summary>
        public static NotificationsManager instance { get; private set; }

        public enum NotificationType
        {
            unknown,
            user,
            information,
            taskDone,
            observer,
            error,
            warning,
        }

        [SerializeField] [Validator.Required] private Transform _content;
        /// <summary>
        /// Fetched from _content in AsyncInit and rebuilt after init, after each slide-in completes
        /// and in any frame that starts a hide.
        /// </summary>
        private IUIManualLayout _contentLayout;

        [SerializeField] [Validator.Required] private GameObject _popupElementPrefab;

        [SerializeField] [Validator.Required] private Sprite _defaultSprite;
        [SerializeField] [Validator.Required] private Sprite _userSprite;
        [SerializeField] [Validator.Required] private Sprite _informationSprite;
        [SerializeField] [Validator.Required] private Sprite _taskDoneSprite;
        [SerializeField] [Validator.Required] private Sprite _observerSprite;
        [SerializeField] [Validator.Required] private Sprite _errorSprite;
        [SerializeField] [Validator.Required] private Sprite _warningSprite;
        [SerializeField] [Validator.Required] [Range(1, 10)] private int _maxPopups = 5;
        /// <summary>
        /// Lifetime in seconds, counted from the moment ShowAndUpdateValues runs.
        /// </summary>
        [SerializeField] [Validator.Required] [Range(0, 10)] private float _timeToLive = 5.0f;

        /// <summary>
        /// Wraps one pooled popup. The constructor expects the prefab's icon Image under the first
        /// child's first child, and the title and message wrappers under the second child's first
        /// and second children; each popup starts inactive.
        /// </summary>
        private class NotificationElement
        {
            public bool isDisplayed { get; private set; }
            /// <summary>
            /// True only while the slide-out runs, so such a popup is neither reused by
            /// ShowNotificationInternal nor expired again by Update.
            /// </summary>
            public bool isHiding { get; set; }
            public ITextMeshProUGUI_Wrapper title { get; private set; }
            public ITextMeshProUGUI_Wrapper message { get; private set; }
            public Image image { get; private set; }
            public GameObject gameObject { get; private set; }
            public RectTransform rectTransform { get; private set; }
            public float displayTime { get; private set; }

            public NotificationElement(GameObject gameObject)
            {
                this.gameObject = gameObject;
                rectTransform = gameObject.transform as RectTransform;
                image = gameObject.transform.GetChild(0).GetChild(0).GetComponent<Image>();
                title = gameObject.transform.GetChild(1).GetChild(0).GetComponent<ITextMeshProUGUI_Wrapper>();
                message = gameObject.transform.GetChild(1).GetChild(1).GetComponent<ITextMeshProUGUI_Wrapper>();

                gameObject.SetActive(false);
            }

            public void ShowAndUpdateValues(string title, string message, Sprite sprite)
            {
                isDisplayed = true;
                // Update expires the popup once Time.time >= displayTime + _timeToLive, e.g. shown
                // at 12.0 with the default 5 seconds, hiding starts on the first frame at or after
                // 17.0.
                displayTime = Time.time;

                this.title.text = title;
                this.message.text = message;
                image.sprite = sprite;

                gameObject.SetActive(true);
            }

            public void Hide()
            {
                // Clearing both flags makes the popup free again for the next
                // ShowNotificationInternal.
                isHiding = false;
                gameObject.SetActive(false);
                isDisplayed = false;
            }
        }

        /// <summary>
        /// Lets Update skip the expiry scan while nothing is shown; it is only set after a pooled
        /// element was found, which implies _pool already exists.
        /// </summary>
        private bool _atLeastOneElementDisplayed = false;
        /// <summary>
        /// Non-null only while a slide-in runs, and cleared by its OnComplete or OnKill; while set,
        /// new requests go to the queue.
        /// </summary>
        private Sequence _currentSequence;

        private NotificationElement[] _pool;

        private struct PendingNotification
        {
            public string title;
            public string message;
            public NotificationType type;
            public Sprite sprite;
        }

        /// <summary>
        /// Queue drained in order, one entry per frame, by Update.
        /// </summary>
        private List<PendingNotification> _pendingNotifications = new List<PendingNotification>();

        public string asyncInitFamily => "003_XR_UI";
        public bool asyncInitDone { get; private set; }

        public void Awake()
        {
            if (instance == null)
            {
                instance = this;
            }

            // Registration happens for every instance, even one that did not become the singleton.
            AsyncInitializerManager.Register(this);
        }

        public IEnumerator AsyncInit()
        {
            //wait a frame so the layout group can have their elements contentSizeFitter take effect
            yield return null;

            _contentLayout = _content.GetComponent<IUIManualLayout>();
            Assert.IsNotNull(_contentLayout, "This shouldn't happen");

            // The pool holds _maxPopups + 2 popups, e.g. 7 with the default 5, and 3 to 12 over
            // the slider range.
            _pool = new NotificationElement[_maxPopups + 2];

            for (int i = 0; i < _maxPopups + 2; i++)
            {
                GameObject g = Instantiate(_popupElementPrefab, _content);
                _pool[i] = new NotificationElement(g);
            }

            _contentLayout.Rebuild();

            asyncInitDone = true;

        }

        public void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }

            AsyncInitializerManager.Unregister(this);
        }

        private void Update()
        {
            if (_atLeastOneElementDisplayed)
            {
                //we check every frame if an element have to be hided.
                //so we redefine _atLeastOneElementDisplayed to false at the beginning
                //and if at least one element is still displayed just after, we set it to true again.
                _atLeastOneElementDisplayed = false;

                bool hideOne = false;

                for (int i = 0; i < _pool.Length; i++)
                {
                    if (_pool[i].isDisplayed && !_pool[i].isHiding)
                    {
                        if (Time.time >= _pool[i].displayTime + _timeToLive)
                        {
                            HideNotificationSequence(_pool[i]);
                            hideOne = true;
                        }
                        else
                            _atLeastOneElementDisplayed = true;
                    }
                }

                if (hideOne)
                {
                    _contentLayout.Rebuild();
                }
            }

            // If no popup is free, ShowNotificationInternal appends the entry again before
            // RemoveAt(0) drops the original, so that entry moves to the back of the queue.
            if (_pendingNotifications.Count > 0 && _currentSequence == null && _pool != null)
            {
                ShowNotificationInternal(_pendingNotifications[0]);
                _pendingNotifications.RemoveAt(0);
            }
        }

        public static void ShowNotification(NotificationType notificationType, string title, string message, Sprite sprite = null)
        {
            if (instance != null)
            {
                instance.ShowNotificationInternal(notificationType, title, message, sprite);
            }
        }

        private void ShowNotificationInternal(PendingNotification pendingNotification)
        {
            ShowNotificationInternal(pendingNotification.type, pendingNotification.title, pendingNotification.message, pendingNotification.sprite);
        }

        private void ShowNotificationInternal(NotificationType notificationType, string title, string message, Sprite sprite = null)
        {
            NotificationElement elementToUse = null;

            // Picks the first popup that is neither displayed nor hiding; before AsyncInit _pool
            // is null, nothing is found and the request is queued.
            for (int i = 0; _pool != null && i < _pool.Length; i++)
            {
                if (!_pool[i].isDisplayed && !_pool[i].isHiding)
                {
                    elementToUse = _pool[i];
                    break;
                }
            }

            if (_currentSequence != null || elementToUse == null)
            {
                PendingNotification p = new PendingNotification();
                p.title = title;
                p.message = message;
                p.type = notificationType;
                p.sprite = sprite;

                _pendingNotifications.Add(p);

                return;
            }

            _atLeastOneElementDisplayed = true;
            elementToUse.gameObject.transform.SetAsFirstSibling();

            Sprite finalSprite = sprite;

            // An explicit sprite wins; otherwise the sprite comes from the type, and a value
            // outside the enum leaves it null.
            if (finalSprite == null)
            {
                switch (notificationType)
                {
                    case NotificationType.unknown:
                        finalSprite = _defaultSprite;
                        break;
                    case NotificationType.user:
                        finalSprite = _userSprite;
                        break;
                    case NotificationType.information:
                        finalSprite = _informationSprite;
                        break;
                    case NotificationType.taskDone:
                        finalSprite = _taskDoneSprite;
                        break;
                    case NotificationType.observer:
                        finalSprite = _observerSprite;
                        break;
                    case NotificationType.error:
                        finalSprite = _errorSprite;
                        break;
                    case NotificationType.warning:
                        finalSprite = _warningSprite;
                        break;
                    default:
                        break;
                }
            }

            elementToUse.ShowAndUpdateValues(title, message, finalSprite);
            ShowNewNotificationSequence(elementToUse);
        }

        /// <summary>
        /// All tweens are joined, so the whole sequence lasts 0.75 seconds and blocks further
        /// slide-ins until it ends.
        /// </summary>
        private void ShowNewNotificationSequence(NotificationElement elementToShow)
        {
            Sequence seq = DOTween.Sequence();

            //move the others anchorPosY by elementToShow sizeDelta.y
            for (int i = 0; i < _pool.Length; i++)
            {
                if (_pool[i].isDisplayed && _pool[i] != elementToShow)
                {
                    // Every displayed popup except the new one, including any still sliding out,
                    // moves up by the new popup's height, e.g. a 120-high popup moves an existing
                    // one from y 0 to y 120.
                    seq.Join(_pool[i].rectTransform.DOAnchorPosY(_pool[i].rectTransform.anchoredPosition.y + elementToShow.rectTransform.sizeDelta.y, 0.75f).SetEase(Ease.OutCubic));
                }
            }

            // Vector2.right is (1, 0), so the pivot and anchors sit at the bottom right of
            // _content. An x offset equal to the popup's own width starts it fully past the right
            // edge before it tweens to 0.
            elementToShow.rectTransform.pivot = Vector2.right; //bottom right
            elementToShow.rectTransform.anchorMin = Vector2.right;
            elementToShow.rectTransform.anchorMax = Vector2.right;
            elementToShow.rectTransform.anchoredPosition = new Vector2(elementToShow.rectTransform.sizeDelta.x, 0.0f); //move him before because we are going to see him from the right

            seq.Join(elementToShow.rectTransform.DOAnchorPosX(0, 0.75f));

            seq.OnComplete(
                    () =>
                    {
                        _contentLayout.Rebuild();
                        _currentSequence = null;
                    }
                    );

            // Clearing the field on kill as well keeps the queue from staying blocked if the
            // sequence is killed before it completes.
            seq.OnKill(
                    () =>
                    {
                        _currentSequence = null;
                    }
                    );

            _currentSequence = seq;
        }

        /// <summary>
        /// This sequence is not stored in _currentSequence. The popup slides right to 1.2 times its
        /// width over 0.75 seconds, and it only becomes reusable when Hide runs in OnComplete.
        /// </summary>
        private void HideNotificationSequence(NotificationElement elementToHide)
        {
            elementToHide.isHiding = true;

            Sequence seq = DOTween.Sequence();
            seq.Join(elementToHide.rectTransform.DOAnchorPosX(elementToHide.rectTransform.sizeDelta.x * 1.2f, 0.75f).SetEase(Ease.OutExpo));

            seq.OnComplete(
                    () =>
                    {
                        elementToHide.Hide();
                    }
                    );
        }
    }
}
