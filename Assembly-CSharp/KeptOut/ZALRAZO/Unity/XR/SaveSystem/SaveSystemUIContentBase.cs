/*
 * Shared base for the save-system panels. Init caches the Canvas, CanvasGroup and GraphicRaycaster
 * on the same object and must run before Show, Hide or isActive. Show and Hide pass those three to
 * UIExtensions, and subclasses ask for another panel through OnRequestWindowChange, which forwards
 * the target type and arguments to RequestWindowChange.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using ZALRAZO.Unity;

namespace ZALRAZO.Unity.XR.SaveSystem
{
    public abstract class SaveSystemUIContentBase : MonoBehaviour
    {
        
        public bool isActive
        {
            get { return _canvas.enabled; }
        }

        private Canvas _canvas;
        private CanvasGroup _canvasGroup;
        private GraphicRaycaster _raycaster;

        internal event TypeEvent RequestWindowChange;

        internal virtual void Init()
        {
            _canvas = GetComponent<Canvas>();
            _canvasGroup = GetComponent<CanvasGroup>();
            _raycaster = GetComponent<GraphicRaycaster>();
        }

        protected virtual void OnRequestWindowChange(System.Type type, params object[] args)
        {
            RequestWindowChange?.Invoke(type, args);
        }

        internal virtual void Hide()
        {
            UIExtensions.HideElement(_canvasGroup, _canvas, _raycaster);
        }

        internal virtual void Show()
        {
            UIExtensions.ShowElement(_canvasGroup, _canvas, _raycaster);
        }
    }
}
