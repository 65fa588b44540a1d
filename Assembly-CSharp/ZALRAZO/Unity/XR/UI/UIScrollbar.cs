/*
 * Lets two optional buttons move a Unity Scrollbar, and also applies a fixed shape to its handle.
 * AsyncInit waits one frame, then wires the buttons' click and hover events and reshapes the
 * handle. It then sets asyncInitDone, and Update does nothing until that flag is set. Each click
 * moves the value by one frame's deltaTime. While a button is hovered and a controller's primary
 * button is held, Update repeats that move every frame, so holding scrolls about one unit per
 * second.
 */
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Unity.UI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace ZALRAZO.Unity.XR.UI
{
    [ZALRAZOCustomEditor]
    public class UIScrollBar : SimpleAsyncInitable
    {
        public UIAdvancedButton upButton;
        private bool _upHighlighted;
        
        public UIAdvancedButton downButton;
        private bool _downHighlighted;
        
        public UnityEngine.UI.Scrollbar scrollbar;

        public override string asyncInitFamily => ZALRAZOAssetsAsyncInitFamiliesData.UI_02;

        public override System.Collections.IEnumerator AsyncInit()
        {
            yield return null;

            if (!IGameObjectHelper.IsDestroyed(upButton))
            {
                // Clears earlier runtime click listeners before adding, so a repeated init does
                // not call ButtonUp twice per click.
                upButton.selectable.onClick.RemoveAllListeners();
                upButton.selectable.onClick.AddListener(() => { ButtonUp(); });
                // The hover flags set here are what Update reads to keep scrolling while the
                // controller button is held.
                upButton.OnEnter += (a, b) => { _upHighlighted = true; };
                upButton.OnExit += (a, b) => { _upHighlighted = false; };
            }

            if (!IGameObjectHelper.IsDestroyed(downButton))
            {
                downButton.selectable.onClick.RemoveAllListeners();
                downButton.selectable.onClick.AddListener(() => { ButtonDown(); });
                downButton.OnEnter += (a, b) => { _downHighlighted = true; };
                downButton.OnExit += (a, b) => { _downHighlighted = false; };
            }

			// Disabling and re-enabling the scrollbar around the handle edits lets it re-apply its
			// own sizing to the reshaped handle when it is enabled again.
			scrollbar.enabled = false;

			RectTransform handle = scrollbar.handleRect;
			handle.anchorMin = Vector2.zero;
			handle.anchorMax = Vector2.one;
			handle.pivot = 0.5f * Vector2.one;
			// With anchors spanning 0..1, sizeDelta makes the handle 20 units larger than its
			// anchored area on each axis.
			handle.sizeDelta = Vector2.one * 20;
			scrollbar.enabled = true;

			asyncInitDone = true;
        }

        public void Show()
        {
            if (!gameObject.activeInHierarchy)
            {
                gameObject.SetActive(true);
            }
        }

        public void Hide()
        {
            if (gameObject.activeInHierarchy)
            {
                gameObject.SetActive(false);
            }
        }

        private void Update()
        {
            if (!asyncInitDone)
            {
                return;
            }

            // Mirrors the scrollbar's active state onto the buttons, so hiding the scrollbar also
            // hides the buttons.
            bool scrollbarActive = scrollbar.gameObject.activeInHierarchy;
            if (!IGameObjectHelper.IsDestroyed(upButton) && upButton.gameObject.activeSelf != scrollbarActive)
            {
                upButton.gameObject.SetActive(scrollbarActive);
            }

            if (!IGameObjectHelper.IsDestroyed(downButton) && downButton.gameObject.activeSelf != scrollbarActive)
            {
                downButton.gameObject.SetActive(scrollbarActive);
            }

            // Point at a button and hold primary on either hand to scroll. At 60 fps each frame
            // adds about 0.0167, so 0.5 s of holding moves about 0.5.
            if (_upHighlighted || _downHighlighted)
            {
	            if (NotifyManager.isCollaborativeUserAssigned)
	            {
		            if (NotifyManager.instance.collaborativeUser.input.right.IsButtonPressed(ButtonID.Primary) || NotifyManager.instance.collaborativeUser.input.left.IsButtonPressed(ButtonID.Primary))
		            {
			            if (_upHighlighted)
			            {
				            ButtonUp();
			            }

			            if (_downHighlighted)
			            {
				            ButtonDown();
			            }
		            }
	            }
            }
        }

        public void ButtonDown()
        {
            scrollbar.value = scrollbar.value - Time.deltaTime;
        }

        public void ButtonUp()
        {
            scrollbar.value = scrollbar.value + Time.deltaTime;
        }
    }
}
