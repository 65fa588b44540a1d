/*
 * Base for launcher popups, built on UIWindow. AsyncInit waits a frame, hooks a click-to-hide
 * entry onto the first child EventTrigger, then runs the subclass InternalInit and finally
 * UIWindow's own initialization, so subclasses can remove or change that trigger. Show resizes the
 * optional modal screen and the stretch component from the launcher width before showing, and logs
 * any exception instead of rethrowing it.
 */
using ZALRAZO.Core.Unity;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.XR;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ZALRAZO.Launcher.UI
{
    public abstract class PopupBase : UIWindow, IPopup
    {
        /// <summary>
        /// Share of the launcher width the popup takes outside a CAVE setup, limited to 0.1–1 in
        /// the inspector.
        /// </summary>
        [Header("Popup base fields"), SerializeField, ZALRAZO.Core.Unity.Validator.Required, Range(0.1f, 1)]
        private float _flexibleWidth = 0.4f;
        [SerializeField, ZALRAZO.Core.Unity.Validator.Optional]
        private RectTransform _modalScreen;

        protected abstract IEnumerator InternalInit();

        internal virtual bool isCave => false;

        public float flexibleWidth => _flexibleWidth;
        public override string asyncInitFamily => LauncherAsyncInitFamiliesData.LAUNCHER_UI_APPS;

        public override IEnumerator AsyncInit()
        {
            yield return null;

            // The click entry makes a click on this trigger, typically the backdrop, hide the
            // popup without a transition.
            EventTrigger eventTrigger = GetComponentInChildren<EventTrigger>();
            if (eventTrigger != null)
            {
                var pointerDownEntry = new EventTrigger.Entry();
                pointerDownEntry.eventID = EventTriggerType.PointerClick;
                pointerDownEntry.callback.AddListener((eventData) => { Hide(false); });
                eventTrigger.triggers.Add(pointerDownEntry);
            }

            // InternalInit runs before UIWindow's AsyncInit, so subclass setup is in place when
            // the base window initializes.
            yield return InternalInit();
            yield return base.AsyncInit();
        }

        /// <summary>
        /// Resize runs before every show so the popup follows the current launcher width.
        /// </summary>
        public override void Show(bool rebuildLayout = true)
        {
            try
            {
                Resize();

                base.Show(rebuildLayout);
            }
            catch (System.Exception ex)
            {
                UnityEngine.Debug.LogException(ex);
            }
        }

        protected void Resize()
        {
            float launcherWidth = LauncherRoot.instance.width;
            if (!IGameObjectHelper.IsComponentDestroyed(_modalScreen))
            {
                // The modal screen is made 10% larger than the launcher width and screen height,
                // for example 1000 wide gives 1100, so it covers the whole area behind the popup.
                _modalScreen.sizeDelta = new Vector2(launcherWidth * 1.1f, Screen.height * 1.1f);
            }

            // Outside a CAVE setup the width is launcher width times _flexibleWidth, for example
            // 1000 × 0.4 = 400; in a CAVE it is 95% of the launcher width, 950.
            if (!XREnvironment.isCave)
            {
                if (!IGameObjectHelper.IsDestroyed(_stretchComponent))
                {
                    _stretchComponent.fixedWidth = launcherWidth * _flexibleWidth;
                }

                return;
            }
            else
            {
                if(!IGameObjectHelper.IsDestroyed(_stretchComponent))
                { 
                    _stretchComponent.fixedWidth = launcherWidth * 0.95f;
                }
            }
        }
    }
}
