/*
 * Runs a desktop-style inventory panel that slides off to the left once it has stayed visible for
 * 20 seconds while the pass lock is engaged or absent, and slides back when the mouse nears the
 * left screen edge. Update drives it every frame after async init: it finds the canvas and lock
 * lazily, runs the hide countdown, hands mouse checks to CheckDisplayInventory, re-shows a
 * disabled canvas, and maps number keys to slot indices while unlocked. Hide and show share one
 * DOTween sequence field, so only one runs at a time, and _isHidden flips when each one starts.
 */
using ZALRAZO.Unity.Events;
using UnityEngine;
using ZALRAZO.Unity.Validator;
using UnityEngine.EventSystems;
using System.Collections;
using ZALRAZO.Unity.XR;
using ZALRAZO.License;
using ZALRAZO.Unity.UI;
using UnityEngine.UI;
using DG.Tweening;
using DO = DG.Tweening.DOTween;
namespace ZALRAZO.Unity.XR.UserInventory
{
    public class UserClassicInventory : UserInventoryBase
    {
        /// <summary>
        /// True from the moment a hide animation starts until a show animation starts, not from
        /// when the tween finishes.
        /// </summary>
        private bool _isHidden;
        /// <summary>
        /// Time.time when the visible-panel countdown began, with -1 meaning not started; it is
        /// only set once here, so after the first 20 seconds the timeout stays elapsed for good.
        /// </summary>
        private float _initialHideEvent = -1f;
        /// <summary>
        /// Screen-pixel distance from the left edge: the mouse within 50 px reveals the panel, and
        /// beyond 3 times that (150 px) lets it hide again.
        /// </summary>
        private float mouseTriggerDelta = 50f;
        /// <summary>
        /// Set while the mouse lingers inside 150 px after the timeout, which blocks the auto-hide
        /// in Update.
        /// </summary>
        private bool _stay;
        private float positionDelta;
        private Image _arrowImage;

        public override IEnumerator AsyncInit()
        {
            yield return base.AsyncInit();
            // The arrow is taken as the fourth child (index 3) of the pass-lock screen and starts
            // fully transparent; the hide animation fades it in.
            _arrowImage = _passLockScreen.transform.GetChild(3).GetComponent<Image>();
            _arrowImage.color = _arrowImage.color.Alpha(0);
        }

        private DG.Tweening.Sequence _currentSequence;


        void Update()
        {
            if (asyncInitDone)
            {
                // With no slots, nothing else in Update runs, including number-key input.
                if (_slots.Length <= 0) return;
                
                if (_canvas == null)
                {
                    _canvas = GetComponentInChildren<Canvas>();
                }
                
                if (_passLockable == null)
                {
                    _passLockable = GetComponent<IPassLockable>();
                }
                
                if (!AsyncInitializerManager.instance.IsComponentDestroyed() && !AsyncInitializerManager.instance.needInit)
                {
                    if (_passLockable == null || _passLockable.lockState)
                    {

                        if (!_isHidden && _canvas.enabled && !_stay)
                        {
                            // The first qualifying frame starts the countdown; for example, if it
                            // starts at 3.0 s, the panel hides on the first frame after 23.0 s.
                            if (_initialHideEvent < 0)
                            {
                                _initialHideEvent = Time.time;
                            }

                            if (Time.time > _initialHideEvent + 20f)
                            {
                                HideInventoryAnimation();
                            }
                        }

                        if (_canvas.enabled)
                        {
                            CheckDisplayInventory();
                        }
                    }
                }
                
                
                
                // A disabled canvas is shown again once initialization no longer needs to run,
                // whatever the lock state.
                if (AsyncInitializerManager.instance != null && !AsyncInitializerManager.instance.needInit && !_canvas.enabled)
                {
                    _canvasGroup.ShowElement(_canvas, _raycaster);
                }

                if (!_activeUser.IsDestroyed() && !_activeUser.locked && _passLockable != null && !_passLockable.lockState)
                {
                    // Keys 1 to 9 give slots 0 to 8, and key 0 gives slot 9; if several keys go
                    // down in one frame, the later check wins, so Alpha0 overrides the rest.
                    int number = -1;
                    if (Input.GetKeyDown(KeyCode.Alpha1))
                        number = 0;
                    if (Input.GetKeyDown(KeyCode.Alpha2))
                        number = 1;
                    if (Input.GetKeyDown(KeyCode.Alpha3))
                        number = 2;
                    if (Input.GetKeyDown(KeyCode.Alpha4))
                        number = 3;
                    if (Input.GetKeyDown(KeyCode.Alpha5))
                        number = 4;
                    if (Input.GetKeyDown(KeyCode.Alpha6))
                        number = 5;
                    if (Input.GetKeyDown(KeyCode.Alpha7))
                        number = 6;
                    if (Input.GetKeyDown(KeyCode.Alpha8))
                        number = 7;
                    if (Input.GetKeyDown(KeyCode.Alpha9))
                        number = 8;
                    if (Input.GetKeyDown(KeyCode.Alpha0))
                        number = 9;
                    if (number > -1)
                    {
                        // The slot action goes to the left-hand device when the left input is
                        // active, otherwise to the right.
                        Side side = _activeUser.input.left.active ? Side.LEFT : Side.RIGHT;
                        IUserDevice device = _activeUser.GetDevice(side);
                        ProcessSlotIndex(number, device);
                    }
                }
            }
        }
        private void CheckDisplayInventory()
        {
            // Showing needs only the hidden state and the mouse inside the left strip; the timeout
            // is not checked.
            if (_isHidden && Input.mousePosition.x <= mouseTriggerDelta)
            {
                ShowInventoryAnimation();
            }
            else
            {
                // Hiding here needs the countdown started and past 20 s; for example, mouse x 100
                // sets _stay and keeps the panel, while x 200 clears it and hides.
                if (!_isHidden && _initialHideEvent > 0 && Time.time > _initialHideEvent + 20f)
                {
                    if (Input.mousePosition.x > mouseTriggerDelta * 3)
                    {
                        _stay = false;
                        HideInventoryAnimation();
                    }
                    else
                    {
                        _stay = true;
                    }
                }
            }
        }
        private void HideInventoryAnimation()
        {
            // A running show or hide sequence blocks a new one, so a request made during the
            // 2-second slide is dropped, not queued.
            if (_currentSequence == null)
            {
                var sequence = DO.Sequence();
                // Every direct child slides to anchored x = -150, joined so that all of them move
                // in parallel with the arrow fade.
                for (var i = 0; i < transform.childCount; i++)
                {
                    sequence.Join(
                        (transform.GetChild(i) as RectTransform)
                        .DOAnchorPos(new Vector3(-150, 0, 0), 2f, false)
                        .SetEase(DG.Tweening.Ease.InOutExpo));
                    ;
                }

                sequence.Join(_arrowImage.DOFade(1f, 1f).SetEase(DG.Tweening.Ease.InExpo));
                // Both completion and kill clear the field, so the next show or hide can start
                // after either one.
                sequence.OnComplete(() =>
                {
                    _currentSequence = null;
                });
                sequence.OnKill(() =>
                {
                    _currentSequence = null;
                });
                _currentSequence = sequence;
                // Because _isHidden flips as the slide begins, a show requested by
                // CheckDisplayInventory is held off until this sequence ends.
                _isHidden = true;
            }

        }

        private void ShowInventoryAnimation()
        {
            // This mirrors the hide: children slide back to anchored (0,0) with a different ease,
            // and the arrow fades out over 1 s.
            if (_currentSequence == null)
            {
                var sequence = DO.Sequence();
                for (var i = 0; i < transform.childCount; i++)
                {
                    sequence.Join(
                        (transform.GetChild(i) as RectTransform)
                        .DOAnchorPos(new Vector3(0, 0, 0), 2f, false)
                        .SetEase(DG.Tweening.Ease.OutQuart));
                    ;
                }

                sequence.Join(_arrowImage.DOFade(0f, 1f).SetEase(DG.Tweening.Ease.InExpo));
                sequence.OnComplete(() =>
                {
                    _currentSequence = null;
                });
                sequence.OnKill(() =>
                {
                    _currentSequence = null;
                });
                _currentSequence = sequence;
                _isHidden = false;
            }
           
        }
    }
}
