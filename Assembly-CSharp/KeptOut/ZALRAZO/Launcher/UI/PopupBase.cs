/*
 * Common base for the launcher popups, wrapping a UIWindow and an IUIStretch found on the same
 * object. Awake registers with AsyncInitializerManager. AsyncInit waits a frame, fetches the
 * components, makes a child EventTrigger close the popup on click, runs the subclass's
 * InternalInit, hides the window and sets asyncInitDone. FinalizeShow sizes the popup and shows
 * the window, and FinalizeShowCoroutine also stretches it a frame later.
 */
using ZALRAZO.Unity;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.Validator;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.UI;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ZALRAZO.Launcher.UI
{
    public abstract class PopupBase : MonoBehaviour, IPopup, IGameObject, IAsyncInitable
    {
        /// <summary>
        /// Null until AsyncInit runs. visible treats null as hidden, but OnShow, OnHide, Hide and
        /// RebuildLayout use it directly and need init to have run.
        /// </summary>
        protected UIWindow _uiWindow;

        private IUIStretch _stretchComponent;

        [Header("Popup base fields"), SerializeField, Required, Range(0.1f, 1.0f)]
        private float _flexibleWidth = 0.4f;

        public float flexibleWidth => _flexibleWidth;

        public bool visible
        {
            get
            {
                if (_uiWindow == null)
                {
                    return false;
                }
                return _uiWindow.visible;
            }
        }

        public event OnShowDelegate OnShow
        {
            add
            {
                _uiWindow.OnShow += value;
            }
            remove
            {
                _uiWindow.OnShow -= value;
            }
        }

        public event OnHideDelegate OnHide
        {
            add
            {
                _uiWindow.OnHide += value;
            }
            remove
            {
                _uiWindow.OnHide -= value;
            }
        }

        public abstract string asyncInitFamily { get; }

        public bool asyncInitDone { get; private set; }

        public virtual void Awake()
        {
            AsyncInitializerManager.Register(this);
        }

        public virtual void OnDestroy()
        {
            AsyncInitializerManager.Unregister(this);
        }

        /// <summary>
        /// The final Hide(false) makes every popup start hidden, and asyncInitDone becomes true
        /// only after the subclass setup has finished.
        /// </summary>
        public virtual IEnumerator AsyncInit()
        {
            yield return null;
            _stretchComponent = GetComponent<IUIStretch>();
            _uiWindow = GetComponent<UIWindow>();

            EventTrigger trigger = GetComponentInChildren<EventTrigger>();

            if (trigger != null)
            {
                EventTrigger.Entry entry = new EventTrigger.Entry();
                entry.eventID = EventTriggerType.PointerClick;

                // Any pointer click that reaches the trigger hides the popup with true.
                entry.callback.AddListener((eventData) =>
                {
                    Hide(true);
                });
                trigger.triggers.Add(entry);
            }

            yield return InternalInit();
            _uiWindow.Hide(false);


            asyncInitDone = true;
        }

        protected abstract IEnumerator InternalInit();

        /// <summary>
        /// Shows the window, then runs Stretch one frame later.
        /// </summary>
        public IEnumerator FinalizeShowCoroutine()
        {
            FinalizeShow();
            yield return null;
            _stretchComponent.Stretch();
        }

        /// <summary>
        /// Fetches UIWindow if AsyncInit has not done so yet. Exceptions, including one from Resize
        /// when the stretch component is missing, are logged and the show is abandoned.
        /// </summary>
        public void FinalizeShow()
        {
            try
            {
                Resize();
                if (_uiWindow == null)
                {
                    _uiWindow = GetComponent<UIWindow>();
                }
                _uiWindow.Show(true);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Outside a cave, the width is the screen width times _flexibleWidth, e.g. 1920 × 0.4 =
        /// 768 px. In a cave, it is 95% of the launcher's cave screen width.
        /// </summary>
        protected void Resize()
        {
            if (!XREnvironment.isCave)
            {
                _stretchComponent.fixedWidth = Screen.width * _flexibleWidth;
            }
            else
            {
                _stretchComponent.fixedWidth = LauncherStatic.caveScreenWidth * 0.95f;
            }
        }

        public virtual void Hide(bool result)
        {
            _uiWindow.Hide(result);
        }

        public void RebuildLayout()
        {
            _uiWindow.RebuildLayout();
        }

        UnityEngine.Transform IGameObject.transform => transform;

        GameObject IGameObject.gameObject => gameObject;

        bool IGameObject.enabled { get => enabled; set => enabled = value; }
    }
}
