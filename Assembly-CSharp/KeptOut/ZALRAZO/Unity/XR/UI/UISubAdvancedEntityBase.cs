using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ZALRAZO.Unity.XR.UI
{
    /// <summary>
    /// Base advanced behaviour to made complex interaction with s pointer
    /// </summary>
    public abstract class UISubAdvancedEntityBase : MonoBehaviour
    {
        /// <summary>
        /// Graphic found by Init; null until Init runs.
        /// </summary>
        protected MaskableGraphic _graphics;
        protected bool            _hasEntered;
        /// <summary>
        /// Starts as exited so the first enter counts as a fresh entry.
        /// </summary>
        protected bool            _hasExited = true;

        /// <summary>
        /// The function triggered when pointer is entering the element in the UI
        /// </summary>
        internal abstract void OnPointerEnter(PointerEventData ped);

        /// <summary>
        /// The function triggered when pointer is over the element in the UI
        /// </summary>
        internal abstract void OnMove(AxisEventData aed);

        /// <summary>
        /// The function triggered when pointer is leaving the element in the UI
        /// </summary>
        internal abstract void OnPointerExit(PointerEventData ped);

        /// <summary>
        /// The function triggered when pointer clicks on the element in the UI
        /// </summary>
        internal abstract void OnPointerUp(PointerEventData ped);

        /// <summary>
        /// The function triggered when pointer down the element in the UI
        /// </summary>
        internal abstract void OnPointerDown(PointerEventData ped);

        /// <summary>
        /// The function triggered when pointer click on the element in the UI
        /// </summary>
        internal abstract void OnPointerClick(PointerEventData ped);

        /// <summary>
        /// Function to initialize the UI element
        /// </summary>
        internal virtual void Init()
        {
            // Needs a MaskableGraphic on the same object; otherwise this stays null.
            _graphics = GetComponent<MaskableGraphic>();
        }

        /// <summary>
        /// Function to active or not a UI element
        /// </summary>
        public virtual void SetActive(bool state)
        {
        }
    }
}
