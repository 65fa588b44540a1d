using ZALRAZO.Unity;
using ZALRAZO.Unity.EventSystems;
using ZALRAZO.Core.Unity.Validator;
using System;
using ZALRAZO.Unity.XR;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Unity;

//========================================================
namespace ZALRAZO.Unity.UI
//==================
{
    //////////////////////////////////////////////////////////////////////////
    /// <summary>A UI (highlight information) is any static/animated information panel that temporarily appears floating in front of an underlying interface(?)
    /// when interpreting an object ray, using pointer-enter/pointer-exit interface handlers </summary>
    public class UIAdvancedHighlightInformation: MonoBehaviour, IUIAdvancedHighlightInformation,
        IGameObject,
        IPointerEnterHandler,
        IPointerExitHandler
    ////////////////////////////////////////////
    {
        #region Constants
        /// <summary> trigger min trigger time before hovering information </summary>
        private const float triggerMinTime = 0.001f;
        
        /// <summary> trigger max trigger time before hovering information </summary>
        private const float triggerMaxTime = 3f;

        /// <summary> min distance from the cursor current position to refresh the pop-up </summary>
        private const float minPositionOffset = 5f;
        #endregion Constants

        #region Editor Fields
        /// <summary> text content of the hovering information </summary>
        [SerializeField, Required]
        private string _text;

        /// <summary> active state </summary>
        [SerializeField]
        private bool _active = true;

        /// <summary> trigger time before hovering information </summary>
        [SerializeField, Required, Range(triggerMinTime, triggerMaxTime)]
        private float _triggerTime = 1f;
        #endregion Editor Fields

        #region Fields
        /// <summary> "true" if a daze event occured otherwise "false" </summary>
        private bool _isEntered = false;

        /// <summary> "true" is we are in stay state otherwise "false" </summary>
        private bool _stay = false;

        /// <summary> last daze event frame date </summary>
        private float _enterTime;

        /// <summary> last pointer event data </summary>
        private PointerEventData _currentPED;

        /// <summary> last cursor position (screen position or world position if on a WorldCanvas) </summary>
        private Vector2 _lastCursorPos;
        #endregion Fields

        #region Properties
        /// <summary> State of the info-pop, with each component disabled besides itself </summary>
        public bool active
        {
            // Reports the serialized flag. The setter can only turn this component off, never on.
            get
            {
                return _active;
            }
            set
            {
                // Explicit setter removal to avoid accidental activation
                _active = false;
            }
        }

        /// <summary> texte content of the hover OD </summary>
        public string text
        {
            get { return _text; }
            set
            {
                // Assigning the same text does nothing. New text while the popup is showing is
                // written into it right away.
                if(_text != value)
                {
                    _text = value;

                    // Update the Info-Pop if visible
                    if(_stay && active)
                    {
                        UIHighlightInformationPopup popup = GetAppropriatePopup();
                        if (popup != null)
                        {
                            popup.UpdateText(value);
                            // Setting the entered flag makes the next DoUpdate show the popup
                            // again once the trigger time has passed since the last enter.
                            _isEntered = true;
                        }
                    }
                }
            }
        }
        #endregion Properties

        #region Unity Methods
        /// <summary> UIAdvancedHighlightInformation is automatically registered as UIAdvancedHighlightInformationManager。
        /// This will be used for system management (enable/disable) </summary>
        private void Start()
        {
            UIHighlightInformationPopupManager.Register(this);
        }
        
        /// <summary>  Unregistration  </summary>
        private void OnDestroy()
        {
            UIHighlightInformationPopupManager.Unregister(this);
        }
        #endregion Unity Methods

        #region Retrieves appropriate Info-Pop component
        /// <summary> Retrieve the appropriate Info-Pop based on the parent's world </summary>
        /// <returns></returns>
        private UIHighlightInformationPopup GetAppropriatePopup()
        {
            UIHighlightInformationPopup popup;

            // With no InteractiveCanvas above this object, the collaborative popup is used. A
            // world canvas uses the world popup.
            var interactiveCanvas = GetComponentInParent<InteractiveCanvas>();

            // If the HUD is closed (case 2D UI) or if this is a CollaborativeCanvas
            if (interactiveCanvas == null || interactiveCanvas.isCollaborativeCanvas)
            {
                popup = UIHighlightInformationPopupManager.collaborativeInstance;
            }
            else
            {
                popup = UIHighlightInformationPopupManager.worldInstance;
            }

            if(popup != null && interactiveCanvas != null)
            {
                // The chosen popup is given this canvas as parent so that positions are read in
                // this canvas's space.
                popup.parentCanvas = interactiveCanvas.GetComponent<Canvas>();
            }

            return popup;
        }
        #endregion Retrieves appropriate Info-Pop component

        #region Update states events 
        /// <summary>
        /// Called each frame by the popup manager. It shows the popup after _triggerTime, then
        /// follows the cursor while the pointer stays.
        /// </summary>
        public void DoUpdate(float time)
        {
            if (active)
            {
                // Daze event
                if (_isEntered)
                {
                    // Delayed-hovering event
                    if (Time.time >= _enterTime + _triggerTime)
                    {
                        Vector2 screenPosition = Vector2.zero;
                        // A hit on a child counts when the child's nearest
                        // UIAdvancedHighlightInformation is this one. A nested one of its own does
                        // not count.
                        bool accuratePosition = _currentPED.pointerCurrentRaycast.gameObject == gameObject;

                        // If the target UI isn't hovered directly (child hovering), check if the parent object is the target
                        if (!accuratePosition)
                        {
                            if(_currentPED.pointerCurrentRaycast.gameObject != null)
                            {
                                var advInfo = _currentPED.pointerCurrentRaycast.gameObject.GetComponentInParent<UIAdvancedHighlightInformation>();
                                if (advInfo != null && advInfo.gameObject == gameObject)
                                {
                                    accuratePosition = true;
                                }
                            }
                        }
                        
                        // Show the Info-Pop if the target is hovered
                        if (accuratePosition)
                        {
                            // World
                            if (_currentPED.pointerCurrentRaycast.module is WorldRaycaster)
                            {
                                // For world rays, the position is the hotspot of this pointer id
                                // on the world canvas, not a screen point.
                                screenPosition = (_currentPED.pointerCurrentRaycast.module as WorldRaycaster).GetActiveWorldInputs()[_currentPED.pointerId].hotSpot.anchoredPosition;
                            }
                            // Desktop
                            else
                            {
                                screenPosition = _currentPED.pointerCurrentRaycast.screenPosition;
                            }
                        }
                        
                        // Retrieves the Info-Pop depending of the current context
                        var popup = GetAppropriatePopup();

                        // Show or hide the popup based on the target hover check
                        if (!IGameObjectHelper.IsDestroyed(popup))
                        {
                                if (accuratePosition)
                                {
                                    _lastCursorPos = screenPosition;

                                    popup.Show(screenPosition, _text);
                                    _stay = true;
                                }
                                else
                                {
                                    popup.Hide();
                                }
                            }

                        // The delayed check runs only once per enter. If the target was not
                        // hovered, the popup stays hidden until the next enter.
                        _isEntered = false;
                    }
                }
                // Stay state event
                else if (_stay)
                {
                    Vector2 screenPosition;

                    // World
                    if (_currentPED.pointerCurrentRaycast.module is WorldRaycaster)
                    {
                        screenPosition = (_currentPED.pointerCurrentRaycast.module as WorldRaycaster).GetActiveWorldInputs()[_currentPED.pointerId].hotSpot.anchoredPosition;
                    }
                    else
                    {
                        screenPosition = _currentPED.pointerCurrentRaycast.screenPosition;
                    }

                    // Example: a move of 3 units is ignored and a move of 6 moves the popup, so
                    // small jitter does not reposition it every frame.
                    if (Vector2.Distance(screenPosition, _lastCursorPos) > minPositionOffset)
                    {
                        _lastCursorPos = screenPosition;
                        
                        // Retrieves the Info-Pop depending of the current context
                        var popup = GetAppropriatePopup();
                        if (popup)
                        {
                            popup.UpdatePosition(screenPosition);
                        }
                    }
                }
            }
        }
        #endregion Update states events 

        #region IPointerEnterHandler | IPointerExitHandler

        /// <summary> Enter </summary>
        /// <param name="ped"></param>
        public void OnPointerEnter(PointerEventData ped)
        {
            if (active)
            {
                // The event data is kept because later frames read its live raycast to check the
                // hover and find the position.
                _currentPED = ped;
                _enterTime = Time.time;
                _isEntered = true;
            }
        }

        /// <summary> Exit </summary>
        /// <param name="ped"></param>
        public void OnPointerExit(PointerEventData ped)
        {
            if (active)
            {
                // Clears every state, so DoUpdate does nothing until the next enter.
                _currentPED = null;
                _stay = false;
                _isEntered = false;

                UIHighlightInformationPopup popup = GetAppropriatePopup();
                if(popup != null)
                {
                    popup.Hide();
                }
            }
        }
        #endregion IPointerEnterHandler | IPointerExitHandler
    }
}
