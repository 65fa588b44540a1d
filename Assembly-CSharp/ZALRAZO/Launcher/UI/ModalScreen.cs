/*
 * Provides a dark, 80 percent opaque layer that covers a window's parent and sits directly behind
 * that window, so the window stays visible on top. The constructor builds the layer once and
 * leaves it inactive. Each Show moves it next to the given window, replaces its click handler and
 * restretches it. Hide only deactivates it.
 */
using ZALRAZO.Core;
using ZALRAZO.Core.Unity.Extensions;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.XR.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ZALRAZO.Launcher.UI
{
    /// <summary>
    /// Create a modal screen for popup.
    /// </summary>
    public class ModalScreen
    {
        #region Attributes

        public GameObject modal
        {
            get;
            private set;
        }

        private UIStretchToParent _stretch;
        private EventTrigger _eventTrigger;

        #endregion Attributes

        #region Methods

        public ModalScreen(Transform parent)
        {
            modal = new GameObject("Modal", typeof(RectTransform), typeof(Image), typeof(EventTrigger), typeof(UIStretchToParent));
            _stretch = modal.GetComponent<UIStretchToParent>();
            _eventTrigger = modal.GetComponent<EventTrigger>();

            modal.transform.SetParent(parent);

            // Negative margins make the layer extend 10 units past every edge of its parent, so no
            // gap shows around it.
            _stretch.leftMargin = _stretch.rightMargin = _stretch.topMargin = _stretch.bottomMargin = -10;

            modal.gameObject.SetActive(false);

            modal.GetComponent<Image>().color = new Color(0.133f, 0.133f, 0.133f, 0.8f);
        }

        public void Show(UIWindow parent, EmptyEvent onClickEventTrigger)
        {
            modal.SetActive(true);

            // The modal is moved next to the window and placed directly before it, so it
            // renders just behind the window.
            modal.transform.SetParentResetLocals(parent.transform.parent);
            modal.transform.SetAsLastSibling();
            modal.transform.SetSiblingIndex(parent.transform.GetSiblingIndex());

            // Clearing the list drops the handler from the previous Show; passing null leaves the
            // layer with no click action.
            _eventTrigger.triggers.Clear();
            if (onClickEventTrigger != null)
            {
                EventTrigger.Entry onClickEventEntry = new EventTrigger.Entry
                {
                    eventID = EventTriggerType.PointerClick
                };
                onClickEventEntry.callback.AddListener((eventData) => { onClickEventTrigger.Invoke(); });
                _eventTrigger.triggers.Add(onClickEventEntry);
            }

            // The layer is stretched again after reparenting, so it fits its new parent.
            _stretch.Stretch();
        }

        public void Hide()
        {
            modal.SetActive(false);
        }

        #endregion Methods
    }
}
