using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Unity.UI.Interfaces;

namespace ZALRAZO.Core.Unity.UI
{
    public delegate void UIAdvancedPointerEvent(Object sender, PointerEventData eventData);

    /// <summary>
    /// Selectable of type T (looked up by GetSelectable) that raises its own pointer events, then passes each event to the
    /// IUISubAdvancedEntityBase parts below it (not one on this object unless _changeSelfRendering). Passing starts once AsyncInit has run.
    /// </summary>
    public abstract class UIAdvancedBehaviour<T> : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler,
        IPointerUpHandler, IPointerClickHandler, IMoveHandler, IAsyncInitable, IGameObject where T : Selectable
    {
        public event UIAdvancedPointerEvent OnEnter;
        public event UIAdvancedPointerEvent OnExit;
        public event UIAdvancedPointerEvent OnDown;
        public event UIAdvancedPointerEvent OnUp;
        public event UIAdvancedPointerEvent OnClick;
        public event AsyncInitDoneEvent OnAsyncInitDone;

        [SerializeField] protected bool _changeSelfRendering;
        protected IUISubAdvancedEntityBase[] _childEntities;

        public T selectable { get; protected set; }
        public virtual string asyncInitFamily => AsyncInitializerManager.Families.__XR_UI;
        public bool asyncInitDone { get; protected set; }

        public virtual void Awake() { GetSelectable(); AsyncInitializerManager.Register(this); }

        public virtual void OnDestroy() { AsyncInitializerManager.Unregister(this); }

        protected virtual void GetSelectable() { selectable = GetComponent<T>(); }

        public virtual IEnumerator AsyncInit()
        {
            GetSelectable();
            yield return null;
            _childEntities = System.Array.FindAll(GetComponentsInChildren<IUISubAdvancedEntityBase>(true), e => _changeSelfRendering || e.transform != transform);
            for (int i = 0; i < _childEntities.Length; i++)
                _childEntities[i].Init();
            asyncInitDone = true;
            OnAsyncInitDone?.Invoke(this);
        }

        public virtual void OnPointerEnter(PointerEventData ped) { Raise(OnEnter, ped); Pass(e => e.OnPointerEnter(ped)); }
        public virtual void OnPointerExit(PointerEventData ped) { Raise(OnExit, ped); Pass(e => e.OnPointerExit(ped)); }
        public virtual void OnPointerDown(PointerEventData ped) { Raise(OnDown, ped); Pass(e => e.OnPointerDown(ped)); }
        public virtual void OnPointerUp(PointerEventData ped) { Raise(OnUp, ped); Pass(e => e.OnPointerUp(ped)); }
        public virtual void OnPointerClick(PointerEventData ped) { Raise(OnClick, ped); Pass(e => e.OnPointerClick(ped)); }
        public virtual void OnMove(AxisEventData aed) { Pass(e => e.OnMove(aed)); }

        private void Raise(UIAdvancedPointerEvent handlers, PointerEventData ped)
        {
            try { handlers?.Invoke(this, ped); } catch (System.Exception e) { Debug.LogException(e); }
        }

        private void Pass(System.Action<IUISubAdvancedEntityBase> send)
        {
            if (_childEntities != null)
                for (int i = 0; i < _childEntities.Length; i++) send(_childEntities[i]);
        }
    }
}
