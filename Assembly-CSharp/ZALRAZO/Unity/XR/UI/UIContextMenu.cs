/*
 * Shows and hides a world-space context menu by switching its canvas group, canvas and raycaster
 * on or off. Across all instances, the static focusedMenu property tracks at most one menu as
 * focused. Setting that property hides the previous menu and shows the new one. It also remembers
 * the new menu's GameObject name, so a menu with the same name that finishes AsyncInit later takes
 * focus back. AsyncInit caches components and wires pointer triggers. Only after it sets
 * asyncInitDone does LateUpdate close the menu on a press outside it and fade its alpha each
 * frame.
 */
using ZALRAZO.Core;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Unity.Utils;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Unity.EventSystems;
using ZALRAZO.Unity.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace ZALRAZO.Unity.XR.UI
{
  [RequireComponent(typeof(Canvas))]
  [RequireComponent(typeof(GraphicRaycaster))]
  public class UIContextMenu : SimpleAsyncInitable, IPointerExitHandler, IEventSystemHandler, IPointerEnterHandler
  {
    [SerializeField, Optional]
    private EventTrigger _eventTrigger;
    /// <summary>
    /// When set, the menu is moved to this anchor's position each time it is shown.
    /// </summary>
    [SerializeField, Optional]
    private RectTransform _anchor;
    /// <summary>
    /// Set by the IPointerEnterHandler and IPointerExitHandler callbacks, separately from
    /// _pointerInside, which the EventTrigger entries set.
    /// </summary>
    private bool _focused;
    [NonSerialized]
    private static UIContextMenu _focusedMenu;
    [NonSerialized]
    private static readonly List<UIContextMenu> _instances = new List<UIContextMenu>();
    /// <summary>
    /// Survives the menu's destruction so that a new menu whose GameObject has the same name can
    /// reclaim focus in AsyncInit; cleared once the last instance is destroyed.
    /// </summary>
    [NonSerialized]
    private static string _focusedMenuName;
    private bool _visible;
    private bool _pointerInside;
    private CanvasGroup _canvasGroup;
    private Canvas _canvas;
    private GraphicRaycaster _graphicRaycaster;
    private RectTransform _rectTransform;
    private IUIManualLayout _layout;
    private UILayoutFitCanvasHeight _canvasFit;
    /// <summary>
    /// Deactivating the focused menu clears focusedMenu, and the setter then hides it.
    /// </summary>
    public override bool active
    {
      get
      {
        return this._active;
      }
      set
      {
        if (!value && UIContextMenu.focusedMenu == this)
          UIContextMenu.focusedMenu = null;
        this._active = value;
      }
    }

    public override string asyncInitFamily => ZALRAZOAssetsAsyncInitFamiliesData.UI_SCREENS;

    public event EmptyEvent OnShow;

    public event EmptyEvent OnHide;

    public event MonoObjectEvent OnShowArgument;

    public event MonoObjectEvent OnHideArgument;

    public static UIContextMenu focusedMenu
    {
      get => UIContextMenu._focusedMenu;
      set
      {
        // Reassigning the current menu is a no-op, so it is not hidden and shown again.
        if (UIContextMenu._focusedMenu == value)
          return;
        // The previous menu is hidden before the new value is checked, so an inactive value still
        // hides it but leaves it recorded as focused.
        if ((bool) (UnityEngine.Object) UIContextMenu._focusedMenu)
          UIContextMenu._focusedMenu.Hide();
        if (value != null)
        {
          if (!value.active)
            return;
          UIContextMenu._focusedMenu = value;
          // Unity's bool conversion fails for a destroyed menu even though the C# reference passed
          // the null check, so focus is then dropped from the event system's selection instead of
          // showing the menu.
          if ((bool) (UnityEngine.Object) UIContextMenu._focusedMenu)
          {
            UIContextMenu._focusedMenu.Show();
            UIContextMenu._focusedMenuName = UIContextMenu._focusedMenu.gameObject.name;
          }
          else
          {
            if (IGameObjectHelper.IsComponentDestroyed((UnityEngine.Object) UnityEngine.EventSystems.EventSystem.current))
              return;
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
          }
        }
        else
        {
          UIContextMenu._focusedMenu = value;
          // The event system may already be gone during scene teardown, so it is checked before
          // the selection is cleared.
          if (IGameObjectHelper.IsComponentDestroyed((UnityEngine.Object) UnityEngine.EventSystems.EventSystem.current))
            return;
          UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
        }
      }
    }

    public bool isAndroid { get; set; }

    private void SetVisible(bool state)
    {
      // Looked up lazily from the canvas group, so this needs _canvasGroup, which Show and Hide
      // guard and AsyncInit assigns.
      if (this._graphicRaycaster == null)
        this._graphicRaycaster = this._canvasGroup.GetComponent<GraphicRaycaster>();
      // The anchor is followed only when showing; hiding leaves the position where it is.
      if (state && this._anchor != null)
        this.transform.position = this._anchor.position;
      UIUtils.SetVisible(this._canvasGroup, this._canvas, this._graphicRaycaster, state);
    }

    private void Show()
    {
      if (!(this._canvasGroup != null))
        return;
      // The canvas is made visible before the layout rebuild, and both happen before the handlers
      // run, so handlers see a laid-out, visible menu.
      this.SetVisible(true);
      this.RebuildLayout();
      this._visible = true;
      // A throwing handler is logged instead of propagated, so _visible stays set and
      // focusedMenu's setter finishes its bookkeeping.
      try
      {
        EmptyEvent onShow = this.OnShow;
        if (onShow != null)
          onShow();
        MonoObjectEvent onShowArgument = this.OnShowArgument;
        if (onShowArgument != null)
          onShowArgument(null);
      }
      catch (Exception ex)
      {
        Debug.LogException(ex);
      }
    }

    public void Hide()
    {
      if (!(this._canvasGroup != null))
        return;
      this.SetVisible(false);
      this._visible = false;
      try
      {
        EmptyEvent onHide = this.OnHide;
        if (onHide != null)
          onHide();
        MonoObjectEvent onHideArgument = this.OnHideArgument;
        if (onHideArgument != null)
          onHideArgument(null);
      }
      catch (Exception ex)
      {
        Debug.LogException(ex);
      }
    }

    public override void Awake()
    {
      // Registration here pairs with removal in OnDestroy; the count decides when global focus
      // state is reset.
      UIContextMenu._instances.Add(this);
      base.Awake();
    }

    public override void OnDestroy()
    {
      if (UIContextMenu._instances != null)
      {
        UIContextMenu._instances.Remove(this);
        // Only the last menu's destruction resets focus and the remembered name, so a menu
        // reloaded later does not pick up stale focus.
        if (UIContextMenu._instances.Count == 0)
        {
          UIContextMenu.focusedMenu = null;
          UIContextMenu._focusedMenuName = string.Empty;
        }
      }
      base.OnDestroy();
    }

    public override IEnumerator AsyncInit()
    {
      // Waits one frame before reading components.
      yield return null;
      this._graphicRaycaster = this.GetComponent<GraphicRaycaster>();
      this._canvasGroup = this.GetComponent<CanvasGroup>();
      this._canvas = this.GetComponent<Canvas>();
      this._rectTransform = this.GetComponent<RectTransform>();
      this._layout = this.GetComponent<IUIManualLayout>();
      this._canvasFit = this.GetComponent<UILayoutFitCanvasHeight>();
      // Zeroing the anchored position makes the anchor, when set, the only thing that places the
      // menu.
      this._rectTransform.anchoredPosition = Vector2.zero;
      // A trigger is created when none is serialized, so the listeners below always have a target.
      if (this._eventTrigger == null)
        this._eventTrigger = this.gameObject.AddComponent<EventTrigger>();
  
      EventTrigger.Entry clickEntry = new EventTrigger.Entry();
      clickEntry.eventID = EventTriggerType.PointerClick;
      clickEntry.callback.AddListener((UnityAction<BaseEventData>) (eventData =>
      {
        if (!this._eventTrigger.enabled || !(eventData is PointerEventData pointerEventData1))
          return;
        int button = (int) pointerEventData1.button;
      }));
      this._eventTrigger.triggers.Add(clickEntry);
  
      EventTrigger.Entry enterEntry = new EventTrigger.Entry();
      enterEntry.eventID = EventTriggerType.PointerEnter;
      enterEntry.callback.AddListener((UnityAction<BaseEventData>) (eventData =>
      {
        if (!this._eventTrigger.enabled)
          return;
        this._pointerInside = true;
        // Hovering transfers focus only while some menu is already focused; with no focused menu,
        // hovering just marks the pointer inside.
        if (!(UIContextMenu.focusedMenu != null))
          return;
        UIContextMenu.focusedMenu = this;
      }));
      this._eventTrigger.triggers.Add(enterEntry);
  
      EventTrigger.Entry exitEntry = new EventTrigger.Entry();
      exitEntry.eventID = EventTriggerType.PointerExit;
      exitEntry.callback.AddListener((UnityAction<BaseEventData>) (eventData =>
      {
        if (!this._eventTrigger.enabled)
          return;
        this._pointerInside = false;
      }));
      this._eventTrigger.triggers.Add(exitEntry);
      this._focused = false;
      // Every menu starts hidden until something focuses it.
      this.SetVisible(false);
      // Restores focus to a menu whose GameObject has the remembered name. For example, if "Tools"
      // was focused and a new "Tools" menu initialises, it becomes focused and is shown.
      if (!string.IsNullOrEmpty(UIContextMenu._focusedMenuName) && UIContextMenu._focusedMenuName == this.name)
        UIContextMenu.focusedMenu = this;
      this.asyncInitDone = true;
      yield return null;
    }

    private void LateUpdate()
    {
      if (!this.asyncInitDone || !(this._canvasGroup != null))
        return;
      bool clickedOutside = false;
      // Outside presses are checked only while visible, and not while the menu is both focused and
      // under the pointer.
      if (this._visible && (!this._focused || !this._pointerInside))
      {
        // With the world input module, both tracked pointers are checked. A press that started on
        // neither this menu's raycaster nor the trigger object counts as outside.
        if (EventSystem.current.currentInputModule is WorldInputModule currentInputModule)
        {
          PointerEventData pointerEventData1 = currentInputModule.GetPointerEventData(-1);
          PointerEventData pointerEventData2 = currentInputModule.GetPointerEventData(-2);
          if ((pointerEventData1 != null && pointerEventData1.eligibleForClick) || (pointerEventData2 != null && pointerEventData2.eligibleForClick))
          {
            bool firstPointerOnMenu = false;
            bool secondPointerOnMenu = false;
            if (pointerEventData1 != null && pointerEventData1.pointerPressRaycast.module != null)
              firstPointerOnMenu = pointerEventData1.pointerPressRaycast.module.gameObject == this.gameObject || pointerEventData1.pointerPressRaycast.gameObject == this._eventTrigger.gameObject;
            if (pointerEventData2 != null && pointerEventData2.pointerPressRaycast.module != null)
              secondPointerOnMenu = pointerEventData2.pointerPressRaycast.module.gameObject == this.gameObject || pointerEventData2.pointerPressRaycast.gameObject == this._eventTrigger.gameObject;
            if (!firstPointerOnMenu && !secondPointerOnMenu)
              clickedOutside = true;
          }
        }
        else if (Mouse.current.leftButton.wasPressedThisFrame || Mouse.current.rightButton.wasPressedThisFrame || Mouse.current.middleButton.wasPressedThisFrame)
        {
          // With other input modules, any mouse button press this frame closes the menu unless the
          // selected object is the trigger's GameObject.
          clickedOutside = EventSystem.current.currentSelectedGameObject == null || EventSystem.current.currentSelectedGameObject != this._eventTrigger.gameObject;
        }
        if (clickedOutside)
        {
          // If this is the focused menu, clearing focus hides it through the setter; otherwise it
          // is hidden directly.
          if (UIContextMenu.focusedMenu == this)
            UIContextMenu.focusedMenu = null;
          else
            this.Hide();
        }
      }
      // Targets: hidden fades to 0 at speed 10, visible with hover or focus fades to 1, and
      // visible without them eases to 0.8 at speed 5.
      float targetAlpha = 0.0f;
      float fadeSpeed = 10f;
      if (this._visible)
      {
        if (this._pointerInside || this._focused)
        {
          targetAlpha = 1f;
        }
        else
        {
          fadeSpeed = 5f;
          targetAlpha = 0.8f;
        }
      }
      // Exponential approach: from alpha 1 toward 0 with deltaTime 0.016 and speed 10, t is 0.16,
      // so alpha becomes 0.84 this frame.
      this._canvasGroup.alpha = Mathf.Lerp(this._canvasGroup.alpha, targetAlpha, Time.deltaTime * fadeSpeed);
      // The canvas is switched off here only while _visible is still set and alpha has stayed
      // under 0.01 after this frame's step.
      if (!this._visible || (double) this._canvasGroup.alpha >= 0.00999999977648258)
        return;
      this.SetVisible(false);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
      // On Android the hover focus flag is left unchanged.
      if (this.isAndroid)
        return;
      bool keepFocus = false;
      // Focus is kept when the pointer moved onto this menu or one of its children, or onto a
      // GameObject named "Blocker" that carries a Button.
      if (eventData.pointerCurrentRaycast.gameObject != null)
      {
        UIContextMenu componentInParent = eventData.pointerCurrentRaycast.gameObject.GetComponentInParent<UIContextMenu>();
        if (componentInParent != null && componentInParent == this)
          keepFocus = true;
        else if (eventData.pointerCurrentRaycast.gameObject.name == "Blocker" && eventData.pointerCurrentRaycast.gameObject.GetComponent<Button>() != null)
          keepFocus = true;
      }
      if (keepFocus)
        return;
      this._focused = false;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
      if (this.isAndroid)
        return;
      this._focused = true;
    }

    public void RebuildLayout()
    {
      // Height is fitted first, so the rebuild below works from the fitted size.
      UILayoutFitCanvasHeight canvasFit = this._canvasFit;
      if (canvasFit != null)
        canvasFit.UpdateHeight();
      // With no manual layout, or with it disabled, every child is stretched to the menu's
      // transform instead.
      if (this._layout == null || !((IGameObject) this._layout).enabled)
        UIStretchToParent.PropagateToChildren(this.transform, this.transform);
      else
        this._layout.Rebuild();
    }

    /// <summary>
    /// Defers the rebuild by one frame via RebuildLayoutCoroutine.
    /// </summary>
    public void RebuildLayoutDelayed() => this.StartCoroutine(this.RebuildLayoutCoroutine());

    private IEnumerator RebuildLayoutCoroutine()
    {
      yield return null;
      this.RebuildLayout();
    }

    /// <summary>
    /// Runs the stretch from the component's inspector menu outside play logic.
    /// </summary>
    [ContextMenu("Stretch all childs")]
    private void StretchUpdate() => UIStretchToParent.PropagateToChildren(this.transform, this.transform);
  }
}
