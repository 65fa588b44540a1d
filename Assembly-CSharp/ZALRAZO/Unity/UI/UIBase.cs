using System.Collections;
using UnityEngine;
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Core.Unity.Interfaces;

namespace ZALRAZO.Unity.UI
{
    /// <summary>
    /// Base of the UI windows: async init, and show/hide through the canvas group, counting the visible windows.
    /// </summary>
    public abstract class UIBase : MonoBehaviour, IAsyncInitable, IGameObject
    {
        /// <summary>
        /// Counts the visible windows. Show and Hide change it only when visibility actually
        /// changes, so repeated calls never count twice.
        /// </summary>
        public static int modalCount { get; private set; }

        public event AsyncInitDoneEvent OnAsyncInitDone;
        public virtual string asyncInitFamily => string.Empty;
        public bool asyncInitDone { get; protected set; }
        public bool visible { get; private set; }

        protected CanvasGroup _canvasGroup;
        protected RectTransform _rectTransform;

        public virtual void Awake()
        {
            _rectTransform = transform as RectTransform;
            _canvasGroup = GetComponent<CanvasGroup>();
            AsyncInitializerManager.Register(this);
        }

        public virtual IEnumerator AsyncInit()
        {
            // Overrides that skip this base call must set asyncInitDone and raise OnAsyncInitDone
            // themselves.
            asyncInitDone = true;
            OnAsyncInitDone?.Invoke(this);
            yield break;
        }

        public virtual void OnDestroy()
        {
            AsyncInitializerManager.Unregister(this);
            // Destroying a visible window removes it from the count.
            if (visible) modalCount--;
        }

        public virtual void Show(bool rebuildLayout = true)
        {
            if (!visible) modalCount++;
            visible = true;
            SetInteractable(true);
        }

        public virtual void Hide(bool result = false)
        {
            if (visible) modalCount--;
            visible = false;
            SetInteractable(false);
        }

        /// <summary>
        /// Without a CanvasGroup, only the visible flag and the count change.
        /// </summary>
        private void SetInteractable(bool value)
        {
            if (_canvasGroup != null)
            {
                _canvasGroup.interactable = value;
                _canvasGroup.blocksRaycasts = value;
            }
        }
    }
}
