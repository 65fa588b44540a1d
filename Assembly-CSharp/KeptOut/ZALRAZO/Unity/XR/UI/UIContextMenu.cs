/*
 * Implements a pop-up menu on its own canvas that opens from a parent Button or an assigned
 * EventTrigger. The static focusedMenu allows one open menu at a time: assigning it hides the
 * previous menu and shows the new one. Awake registers the component, and AsyncInit then caches
 * components, subscribes to notification messages and adds pointer-down, enter and exit entries to
 * the trigger. AsyncInit also hides the menu and gives focus back to a menu whose name matches the
 * remembered one. Each frame, Update detects presses outside the menu through touch, the world
 * input module or the mouse, drops focus or hides, and fades the canvas alpha.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

using ZALRAZO.Unity.EventSystems;
using ZALRAZO.Unity.Validator;
using ZALRAZO.Unity.UI;

namespace ZALRAZO.Unity.XR.UI
{
    /// <summary>
    /// Class for a context menu.
    /// </summary>
    /// <description>
    /// <B>This class is used for cross-device (VR, AR, desktop, handheld) 
    /// implementation of context menus.</B><BR>
    /// Context menus attach to a Unity Button object and have 
    /// a canvas with a graphics raycaster and a rect transform for
    /// positioning. The context menu is hidden by default, 
    /// so that it is not normally shown until needed.<BR>
    /// Typical implementation of a context menu is done by having a button
    /// on the UI, which attaches to the context menu. When the button is pressed,
    /// the context menu is popped up and activated allowing a user to make another
    /// choice. If nothing is chosen, the user can press again elsewhere in the UI
    /// to hide the Context Menu again.<BR>
    /// </description>
    [RequireComponent(typeof(Canvas))]
    [RequireComponent(typeof(GraphicRaycaster))]
    public class UIContextMenu :
        MonoBehaviour,
        IPointerClickHandler,
        IPointerExitHandler,
        IPointerEnterHandler,
        IAsyncInitable
    {
        /// <summary>
        /// Backing flag for active; the focusedMenu setter only stores a menu whose flag is true.
        /// </summary>
        private bool _active = true;

        /// <summary>
        /// Variable to determine if the context menu is currently active.
        /// </summary>
        public bool active
        {
            get { return _active; }
            set
            {
                // Deactivating the focused menu clears focus, and the focusedMenu setter then
                // hides this menu and clears the EventSystem selection.
                if (!value && focusedMenu == this) {
                    focusedMenu = null;
                }

                _active = value;
            }
        }

        /// <summary>
        /// If left empty while the parent has a Button, AsyncInit uses the parent's EventTrigger
        /// instead.
        /// </summary>
        [SerializeField]
        [Optional]
        private EventTrigger _eventTrigger;

        /// <summary>
        /// This is the parent we anchor to.
        /// </summary>
        [SerializeField]
        [Optional]
        private RectTransform _anchor;

        /// <summary>
        /// Event, called when the menu is made visible.
        /// </summary>
        public UnityEvent OnShow;
        /// <summary>
        /// Event, called when the menu is made invisible.
        /// </summary>
        public UnityEvent OnHide;


        /// <summary>
        /// Invoked by Show with a null argument.
        /// </summary>
        public UnityMonoObjectEvent OnShowArgument;

        /// <summary>
        /// Invoked by Hide with a null argument.
        /// </summary>
        public UnityMonoObjectEvent OnHideArgument;

        /// <summary>
        /// visible is set only by Show and Hide, focused by hover and taps, and pointerInside by
        /// the enter and exit entries added to the trigger.
        /// </summary>
        private bool visible,
                     focused,
                     pointerInside;

        /// <summary>
        /// Each menu adds itself in Awake and removes itself in OnDestroy.
        /// </summary>
        [NonSerialized]
        private static readonly List<UIContextMenu> instances = new List<UIContextMenu>(); 

        [NonSerialized]
        private static UIContextMenu _focusedMenu;

        /// <summary>
        /// Holds the name of the last menu shown through focusedMenu. It is not cleared when focus
        /// goes to null, so a menu later created with the same name takes focus back in AsyncInit.
        /// </summary>
        [NonSerialized]
        private static string _focusedMenuName;

        /// <summary>
        /// Set to true on the last step of AsyncInit.
        /// </summary>
        public bool asyncInitDone { get; private set; }

        public string asyncInitFamily { get { return "003_XR_UI"; } }

        #region Focus stuff
        /// <summary>
        /// Assigning the current value does nothing. Otherwise any current menu is hidden first. A
        /// non-null value is stored and shown only if it is active, while null clears both the
        /// field and the EventSystem selection.
        /// </summary>
        public static UIContextMenu focusedMenu
        {
            get {
                return _focusedMenu;
            }
            set {  
                if (_focusedMenu != value) {
                    if (_focusedMenu) {  
                        _focusedMenu.Hide();
                    }

                    if (value != null) {
                        if (value.active) {
                            _focusedMenu = value;
                            // Unity's bool conversion is false for a destroyed object, so a
                            // destroyed menu is stored but not shown, and the selection is cleared
                            // instead.
                            if (_focusedMenu){
                                _focusedMenu.Show();
                                _focusedMenuName = _focusedMenu.gameObject.name;
                            } else {
                                EventSystem.current.SetSelectedGameObject(null);
                            }                
                        }
                    } else {
                        _focusedMenu = value;
                        EventSystem.current.SetSelectedGameObject(null);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// When true, Update uses the touch path, and OnPointerEnter and OnPointerExit leave
        /// focused alone.
        /// </summary>
        public bool isAndroid { get; set; }

        private CanvasGroup _canvasGroup;
        private Canvas _canvas;
        private GraphicRaycaster _graphicRaycaster;

        private RectTransform rectTransform;

        /// <summary>
        /// Requires _canvasGroup to be set. The raycaster is fetched lazily from the canvas group's
        /// object. This method does not change visible and fires no events; Show and Hide do that.
        /// </summary>
        void SetVisible(bool state)
        {
            if (_graphicRaycaster == null)
            {
                _graphicRaycaster = _canvasGroup.GetComponent<GraphicRaycaster>();
            }

            if (state)
            {
                if (_anchor != null)
                {
                    // The menu is moved onto the anchor each time it opens, so it follows an
                    // anchor that has moved.
                    transform.position = _anchor.position;
                }

                _canvasGroup.ShowElement(_canvas, _graphicRaycaster);
            }
            else
            {
                _canvasGroup.HideElement(_canvas, _graphicRaycaster);
            }
        }

        /// <summary>
        /// Show is reached only through the focusedMenu setter. Layout is rebuilt after the canvas
        /// is shown, and the flag and events follow. An exception thrown in OnShow is logged, and
        /// OnShowArgument is then skipped.
        /// </summary>
        void Show()
        {
            if (_canvasGroup != null)
            {
                SetVisible(true);

                RebuildLayout();

                visible = true;

                try
                {
                    if (OnShow != null)
                    {
                        OnShow.Invoke();
                    }

                    if (OnShowArgument != null)
                    {
                        OnShowArgument.Invoke(null);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        /// <summary>
        /// Make the menu invisible and hide the GUI.
        /// </summary>
        public void Hide()
        {
            // Hide does not clear focusedMenu, so callers that also drop focus set it to null
            // themselves. Both Hide and Show do nothing until AsyncInit has found a CanvasGroup.
            if (_canvasGroup != null)
            {
                SetVisible(false);
                visible = false;
                try
                {
                    
                    if (OnHide != null)
                    {
                        OnHide.Invoke();
                    }

                    if (OnHideArgument != null)
                    {
                        OnHideArgument.Invoke(null);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        /// <summary>
        /// Both are optional components fetched in AsyncInit and used by RebuildLayout.
        /// </summary>
        private IUIManualLayout _layout;
        private UILayoutFitCanvasHeight _canvasFit;


        public void Awake()
        {
            instances.Add(this);
            // Registers this menu for asynchronous initialisation, and AsyncInit carries out the
            // setup.
            AsyncInitializerManager.Register(this, 1, null);
        }

        public void OnDestroy()
        {
            if (instances != null)
            {
                instances.Remove(this);
            }
            AsyncInitializerManager.Unregister(this);
        }


        /// <summary>
        /// Waits one frame before fetching components, then wires the trigger, hides the menu and
        /// restores remembered focus.
        /// </summary>
        public IEnumerator AsyncInit()
        {

            yield return null;

            _graphicRaycaster = GetComponent<GraphicRaycaster>();
            _canvasGroup = GetComponent<CanvasGroup>();
            _canvas = GetComponent<Canvas>();
            rectTransform = GetComponent<RectTransform>();
            _layout = GetComponent<IUIManualLayout>();
            _canvasFit = GetComponent<UILayoutFitCanvasHeight>();

            
            // Lets the assist-view message in OnMessage close this menu.
            XR.NotifyManager.instance.OnMessage += OnMessage;

            rectTransform.anchoredPosition = Vector2.zero;      

            // && binds tighter than ||, so the condition is true when the parent exists and has a
            // Button, or when a trigger was assigned.
            if (transform.parent && transform.parent.GetComponent<Button>() || _eventTrigger != null)
            {

                EventTrigger duplicateTrigger = null;
                // Without an assigned trigger the parent's trigger is used, and if it has none no
                // entries are added. With an assigned trigger, a new EventTrigger is added to this
                // object, so entering or leaving the menu itself also updates pointerInside.
                if (_eventTrigger == null)
                {
                    _eventTrigger = transform.parent.GetComponent<EventTrigger>();
                }
                else
                {
                    duplicateTrigger = this.gameObject.AddComponent<EventTrigger>();
                }

                if (_eventTrigger)
                {

                    EventTrigger.Entry pointerDownTrigger = new EventTrigger.Entry
                    {
                        eventID = EventTriggerType.PointerDown
                    };

                    // A left-button press toggles focus: an unfocused menu becomes focused and is
                    // shown, while the focused menu is cleared and hidden. Other buttons are
                    // ignored, and so is any event while the trigger is disabled.
                    pointerDownTrigger.callback.AddListener((eventData) =>
                    {
                        if (_eventTrigger.enabled)
                        {
                            PointerEventData pointerData = (eventData as PointerEventData);
                            if (pointerData != null)
                            {                                
                                if (pointerData.button == PointerEventData.InputButton.Left)
                                {                                    
                                    if (focusedMenu != this)
                                    {
                                        focusedMenu = this;
                                    }
                                    else
                                    {
                                        focusedMenu = null;
                                    }
                                }
                            }
                        }
                    });

                    _eventTrigger.triggers.Add(pointerDownTrigger);

                    EventTrigger.Entry pointerEnterTrigger = new EventTrigger.Entry{eventID = EventTriggerType.PointerEnter};
                    // If some menu is already open, moving onto this trigger switches focus to
                    // this menu, so sliding across buttons moves the open menu. If this menu is
                    // already focused, the setter does nothing.
                    pointerEnterTrigger.callback.AddListener((eventData) => {
                        if (_eventTrigger.enabled) {
                            pointerInside = true;                        
                            if (focusedMenu != null) {
                                focusedMenu = this;
                            }
                        }
                    });                    
                    _eventTrigger.triggers.Add(pointerEnterTrigger);
                    if (duplicateTrigger != null)
                    {
                        duplicateTrigger.triggers.Add(pointerEnterTrigger);
                    }



                    EventTrigger.Entry pointerExitTrigger = new EventTrigger.Entry { eventID = EventTriggerType.PointerExit };
                    // This listener checks _eventTrigger.enabled even when the event comes from
                    // the added trigger.
                    pointerExitTrigger.callback.AddListener((eventData) =>
                    {
                        if (_eventTrigger.enabled)
                        {
                            pointerInside = false;
                        }
                    });
                    _eventTrigger.triggers.Add(pointerExitTrigger);
                    if (duplicateTrigger != null)
                    {
                        duplicateTrigger.triggers.Add(pointerExitTrigger);
                    }                        
                }
            }

            //hide by default


            focused = false;

            // Hides the canvas without firing OnHide and leaves visible false.
            SetVisible(false);
            

            // Example: a focused menu is destroyed and recreated under the same object name; the
            // recreated menu matches the remembered name and is shown again through the setter.
            if (!String.IsNullOrEmpty(_focusedMenuName))
            {
                if (_focusedMenuName == this.name)
                {
                    focusedMenu = this;
                    //Prefab recreation for current menu, need focus back
                }
            }

         
            // Marks initialisation as complete.
            asyncInitDone = true;
            yield return null;
        }

        /// <summary>
        /// parameters[0] must be a bool, or the cast throws. When the view is no longer shown and
        /// this menu is visible, focus is cleared, which hides the focused menu. Hide then runs for
        /// this menu even when it was not the focused one.
        /// </summary>
        void OnMessage(MonoBehaviour sender, string message, params object[] parameters)
        {
            if (message == "assist_view_state_change")
            {
                bool shown = (bool)parameters[0];

                if (!shown)
                {
                    if (visible)
                    {
                        focusedMenu = null;
                        Hide();
                    }
                }
            }
        }
        
        #region Unity Methods
        /// <summary>
        /// Dismissal only runs while the menu is visible. The fade runs every frame once a
        /// CanvasGroup exists.
        /// </summary>
        void Update()
       
        {
            if (_canvasGroup != null)
            {
                if (visible)
                {
                    // Outside presses are only looked for unless the pointer is both inside and
                    // focused.
                    if (!focused || !pointerInside)
                    {
                        bool tapedOutside = false;

                        // Check for touches.
                        if (isAndroid)
                        {
                            // Each touch that began this frame and has pointer data is checked. A
                            // ray with no module, or one hitting another object, counts as outside
                            // and clears focus. A hit inside this menu focuses it and stops the
                            // loop. Example: an outside touch followed by a touch on the menu
                            // clears focus and then refocuses, showing the menu again.
                            WorldRaycasterDataHandler raycaster = WorldRaycasterDataHandler.instance;
                                                              
                            int numTouch = Input.touchCount;
                            for (var i = 0; i < numTouch; i++)
                            {
                                Touch touch = Input.touches[i];                            
                                if (touch.phase == TouchPhase.Began)
                                {   
                                    int touchId = touch.fingerId;                                
                                    if (raycaster.inputModule.pointerEventData.ContainsKey(touchId))
                                    {
                                        if (raycaster.inputModule.pointerEventData[touchId].pointerCurrentRaycast.module == null)
                                        {
                                            focused = false;
                                            tapedOutside = true;                                            
                                            focusedMenu = null;
                                        }
                                        else
                                        {
                                            GameObject go = raycaster.inputModule.pointerEventData[touchId].pointerCurrentRaycast.gameObject;
                                            if (go.GetComponentInParent<UIContextMenu>() == this)
                                            {
                                                tapedOutside = false; //Don't hide if we tap this menu
                                                focused = true;
                                                focusedMenu = this;
                                                break;
                                            }
                                            else
                                            {
                                                focused = false;
                                                tapedOutside = true;                                                
                                                focusedMenu = null;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        if (EventSystem.current.currentInputModule is WorldInputModule)
                        {
                            // Uses the pointer data stored under id -1. A press counts as outside
                            // when its raycast hit no module, or hit a module on another object
                            // other than the trigger's object.
                            PointerEventData data = (EventSystem.current.currentInputModule as WorldInputModule).GetPointerEventData(-1);
                            if(data != null && data.eligibleForClick){
                                if (data.pointerPressRaycast.module != null)
                                {
                                    if (data.pointerPressRaycast.module.gameObject != this.gameObject)
                                    {
                                        // Presses on the trigger's own object are left to the
                                        // pointer-down entry, which does its own toggling.
                                        if(data.pointerPressRaycast.gameObject != _eventTrigger.gameObject){ //Trigger should output
                                            tapedOutside = true;
                                        }
                                    }                                    
                                }
                                else
                                {
                                    tapedOutside = true;
                                }
                            }
                        }
                        else
                        {                                              
                            // Check for clicks.
                            if (Input.GetMouseButtonDown(0) ||
                                Input.GetMouseButtonDown(1) ||
                                Input.GetMouseButtonDown(2))
                            {
                                // Any mouse button counts. The press is outside unless the
                                // trigger's object is currently selected, and no selection at all
                                // also counts as outside.
                                if (EventSystem.current.currentSelectedGameObject != null)
                                {                                    
                                    if (EventSystem.current.currentSelectedGameObject == _eventTrigger.gameObject)
                                    {
                                        tapedOutside = false;
                                    } else {
                                        tapedOutside = true;
                                    }
                                }
                                else
                                {                                    
                                    tapedOutside = true;
                                }
                            }     
                        }
                                             

                        // While a modal UIMessage is visible, outside presses never dismiss the
                        // menu.
                        if (!UIMessage.isVisibleAndModal)
                        {
                            if (tapedOutside)
                            {
                                // The focused menu is dropped through the setter, which hides it
                                // and clears the selection. Otherwise the menu is hidden directly.
                                if (focusedMenu == this)
                                {                                       
                                    focusedMenu = null;
                                }
                                else
                                {
                                    Hide();
                                }
                            }
                        }
                    }
                } 

                // Fade in and out if appropriate.
                float targetAlpha = 0;
                // The target is 1 at speed 10 while hovered or focused, 0.8 at speed 5 otherwise,
                // and 0 at speed 10 when not visible. Example: at 60 fps with speed 10, t is about
                // 0.17, so alpha covers about a sixth of the remaining gap each frame. Mathf.Lerp
                // clamps t, so a frame longer than 0.1 s reaches the target at once.
                float fadeSpeed = 10f;

                if (visible)
                {
                    if (pointerInside || focused)
                    {
                        targetAlpha = 1f;
                    }
                    else
                    {
                        fadeSpeed = 5f;
                        targetAlpha = .8f;
                    }
                }
                _canvasGroup.alpha = Mathf.Lerp(_canvasGroup.alpha, targetAlpha, Time.deltaTime * fadeSpeed);

                // Hides the canvas once it is almost transparent but leaves visible true, so this
                // check runs again on later frames.
                if (visible && _canvasGroup.alpha < .01f)
                {
                    SetVisible(false);
                }
                #endregion 
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
        }

        /// <summary>
        /// Focus is kept when the pointer now lies on this menu's hierarchy, or on an object named
        /// Blocker that has a Button. Any other exit clears focused, so the next outside press
        /// dismisses the menu and the alpha settles at 0.8.
        /// </summary>
        public void OnPointerExit(PointerEventData eventData)
        {
            if (!isAndroid)
            {
                bool allowRemove = false;
                if (eventData.pointerCurrentRaycast.gameObject != null)
                {
                    // get source of ray
                    UIContextMenu isContect = eventData.pointerCurrentRaycast.gameObject.GetComponentInParent<UIContextMenu>();
                    if (isContect != null && isContect == this)
                    {
                        allowRemove = true;
                    }
                    else if (eventData.pointerCurrentRaycast.gameObject.name == "Blocker")
                    {

                        if (eventData.pointerCurrentRaycast.gameObject.GetComponent<Button>() != null)
                        {
                            allowRemove = true;
                        }
                    }
                }

                if(!allowRemove){
                    focused = false;
                }                
            }
        }

        /// <summary>
        /// Hovering the menu keeps Update from dismissing it and raises the alpha target to 1.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            if(!isAndroid){
                focused = true;
            }
        }

        /// <summary>
        /// The canvas height is fitted first, so the manual layout, or the stretch to the parent
        /// when there is no enabled layout, uses the new size.
        /// </summary>
        public void RebuildLayout()
        {
            if (_canvasFit != null)
            {
                _canvasFit.UpdateHeight(true);
            }

            if (_layout != null && _layout.enabled)
            {
                _layout.Rebuild();
            }
            else
            {
                UIStretchToParent.PropagateToChildren(transform, transform);
            }
        }

        /// <summary>
        /// Rebuild layout on the next frame.
        /// Context menu might forget to calculate eg. the text fitter in the card's height if
        /// the card's layout is rebuilt exactly when turning the layout group on, because of execution order.
        /// </summary>
        public void RebuildLayoutDelayed() {
            // Waits one frame through RebuildLayoutCoroutine, so it needs an active GameObject to
            // start the coroutine.
            StartCoroutine(RebuildLayoutCoroutine());
        }

        private IEnumerator RebuildLayoutCoroutine()
        {
            yield return null;

            RebuildLayout();
        }

    /// <summary>
    /// Unity's ContextMenu attribute makes this callable from the component's menu in the
    /// Inspector.
    /// </summary>
    [ContextMenu("Stretch all childs")]
        void StretchUpdate()
        {
            UIStretchToParent.PropagateToChildren(transform, transform);
        }
    }
}
