/*
 * A Canvas-based window that joins UIWindowsManager during async init and leaves it on destroy.
 * Show and Hide defer to the base class, then raise OnShow or OnHide and log any listener
 * exception. DoUpdate, when called, fades the canvas group toward the visible state and finishes a
 * hide once the fade-out makes the group invisible. RebuildLayout prefers the stretch component
 * over the manual layout, and the async variant defers it by a delay or by a single frame.
 */
using System.Collections;
using System;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using ZALRAZO.Unity;
using ZALRAZO.Core;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Unity.Utils;
using ZALRAZO.Unity.XR.UI;
using UnityEngine.Rendering;
using Debug = UnityEngine.Debug;

namespace ZALRAZO.Unity.UI
{
    [ZALRAZOCustomEditor(),
     RequireComponent(typeof(Canvas))]
    public class UIWindow : UIBase, IAsyncInitable
    {
        public event OnShowDelegate OnShow;
        public event OnHideDelegate OnHide;

        public virtual string windowName => string.Empty;

        protected IUIManualLayout        _manualLayout;
        protected IUIStretch             _stretchComponent;

        public void ClearShowEvents()
        {
            OnShow = null;
        }
        public void ClearHideEvents()
        {
            OnHide = null;
        }

        #region IAsyncInitable Implementation
        public override string asyncInitFamily => ZALRAZOAssetsAsyncInitFamiliesData.UI_WINDOW;

        public override IEnumerator AsyncInit()
        {
            UIWindowsManager.Register(this);

            // The layout helpers are looked up once here, and RebuildLayout relies on them.
            _manualLayout = this.GetComponent<IUIManualLayout>();
            _stretchComponent = GetComponent<IUIStretch>();

            yield return base.AsyncInit();
        }
        #endregion

        #region MonoBehaviour
        public override void OnDestroy()
        {
            UIWindowsManager.Unregister(this);
            base.OnDestroy();
        }
        #endregion

        public virtual void DoUpdate()
        {
            float targetAlpha = 0;
            if (visible)
            {
                targetAlpha = 1;
            }

            if (_canvasGroup != null)
            {
                // Each call closes a fraction deltaTime × 10 of the remaining gap, about one sixth
                // at 60 fps, so alpha approaches its target exponentially.
                _canvasGroup.alpha = Mathf.Lerp(_canvasGroup.alpha, targetAlpha, Time.deltaTime * 10f);

                if (visible == false)
                {
                    // Hide(false) is called only while the group is still interactable after the
                    // fade has made it invisible.
                    if (UIUtils.IsCanvasGroupVisible(_canvasGroup, false) == false)
                    {
                        if (_canvasGroup.interactable == true)
                        {
                            Hide(false);
                        }
                    }
                }
            }

            if (visible)
            {
                // A visible window is pinned to its anchor on every update.
                _rectTransform.anchoredPosition = Vector2.zero;
            }
        }

        private IEnumerator RebuildCoroutine(float seconds)
        {
            yield return new WaitForSeconds(seconds);

            RebuildLayout();
        }
        private IEnumerator RebuildCoroutine()
        {
            yield return null;

            RebuildLayout();
        }

        public override void Show(bool rebuildLayout = true)
        {
            base.Show(rebuildLayout);

            // A failing listener is logged so the layout rebuild still runs.
            try
            {
                OnShow?.Invoke(this);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            if (rebuildLayout)
            {
                RebuildLayout();
            }
        }

        public override void Hide(bool result)
        {
            base.Hide(result);

            try
            {
                OnHide?.Invoke(this, result);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public void RebuildLayout()
        {
            // Stretch takes priority; the manual layout is rebuilt only when the stretch component
            // is reported destroyed.
            if (_stretchComponent.IsDestroyed() == false)
            {
                _stretchComponent.Stretch();
            }
            else if(_manualLayout.IsDestroyed()==false)
            {
                _manualLayout.Rebuild();
            }
        }

        public void RebuildLayoutAsync(float secondsToWait=0f)
        {
            // A delay of zero or less waits one frame instead.
            if (secondsToWait > 0f)
            {
                StartCoroutine(RebuildCoroutine(secondsToWait));
            }
            else
            {
                StartCoroutine(RebuildCoroutine());
            }
        }
    }
}
