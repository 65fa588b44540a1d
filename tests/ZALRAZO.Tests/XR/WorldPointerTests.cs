using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using ZALRAZO.Unity.EventSystems;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.UI;

namespace ZALRAZO.Tests.XR
{
	[Collection("PlayerLoop")]
	public class WorldPointerTests : IDisposable
	{
		public WorldPointerTests() { PlayerLoop.Reset(); }
		public void Dispose() { PlayerLoop.Reset(); }

		// A world canvas turned by rotation, with an image at its centre under a right controller's hot spot.
		static (WorldInputModule, GameObject, ControllerInput) WorldButton(Quaternion rotation)
		{
			WorldInputModule module = new GameObject("EventSystem", typeof(WorldEventSystem), typeof(WorldInputModule)).GetComponent<WorldInputModule>();
			GameObject canvasGo = new GameObject("WorldCanvas", typeof(RectTransform), typeof(Canvas), typeof(CanvasGroup), typeof(WorldRaycaster));
			canvasGo.GetComponent<Canvas>().renderMode = RenderMode.WorldSpace;
			((RectTransform)canvasGo.transform).sizeDelta = new Vector2(2, 2);
			canvasGo.transform.rotation = rotation;
			GameObject buttonGo = new GameObject("Button", typeof(RectTransform));
			buttonGo.transform.SetParent(canvasGo.transform, false);
			buttonGo.AddComponent<Image>();
			((RectTransform)buttonGo.transform).sizeDelta = new Vector2(0.5f, 0.5f);
			// Left at the canvas origin, the hot spot sits over the centred button.
			RectTransform hotSpot = (RectTransform)new GameObject("HotSpot", typeof(RectTransform)).transform;
			hotSpot.SetParent(canvasGo.transform, false);
			ControllerInput input = new ControllerInput("right", Side.Right);
			// Ties the controller to this raycaster under its pointer id.
			canvasGo.GetComponent<WorldRaycaster>().AttachWorldInput(input.pointerId, new WorldRaycaster.WorldInput { hotSpot = hotSpot, controllerInput = input });
			module.GetPointerEventData(input.pointerId);
			return (module, buttonGo, input);
		}

		[Fact]
		public void ControllerPressOverAWorldButtonClicksIt()
		{
			(WorldInputModule module, GameObject buttonGo, ControllerInput input) = WorldButton(Quaternion.identity);
			int clicks = 0;
			buttonGo.AddComponent<Button>().onClick.AddListener(() => clicks++);

			PlayerLoop.RunFrame();
			input.UpdateButtonValues(ButtonID.Action_A, true, true, false); // the device's input arrives within the frame the module processes
			module.Process();
			PlayerLoop.RunFrame();
			// The release comes in the next frame and completes the click.
			input.UpdateButtonValues(ButtonID.Action_A, false, false, true);
			module.Process();

			Assert.Equal(buttonGo, module.GetPointerEventData(input.pointerId).pointerCurrentRaycast.gameObject);
			// One press and release give exactly one click.
			Assert.Equal(1, clicks);
		}

		[Fact]
		public void HotSpotOnARotatedWorldCanvasHitsTheButtonUnderIt()
		{
			(WorldInputModule module, GameObject buttonGo, ControllerInput input) = WorldButton(Quaternion.Euler(0, 90, 0));

			PlayerLoop.RunFrame();
			module.Process();

			Assert.Equal(buttonGo, module.GetPointerEventData(input.pointerId).pointerCurrentRaycast.gameObject);
		}

		[Fact]
		public void UserChangeOfAnAlreadyRecordedUserReachesTheLaterListeners()
		{
			new GameObject("EventSystem", typeof(WorldEventSystem), typeof(WorldInputModule));
			ClassicUser user = UserRigTests.CreateClassicUser();
			NotifyManager.SendMessage(user, "user_change", true);
			// Created after the first "user_change", the handler records the user that is active
			// at that point.
			WorldRaycasterDataHandler handler = WorldRaycasterDataHandler.instance; // records the active user
			int received = 0;
			// Subscribed after the handler, so this listener runs later in the order.
			NotifyManager.instance.OnMessage += (sender, message, parameters) => { if (message == "user_change") received++; };

			// The same user is announced again. The handler must not stop the message from
			// reaching later listeners.
			NotifyManager.SendMessage(user, "user_change", true);

			Assert.Equal(1, received);
			// Both controllers' pointer ids are recorded for the user, left first.
			Assert.Equal(new[] { user.input.left.pointerId, user.input.right.pointerId }, handler.worldInputIds[user]);
		}

		[Fact]
		public void AControllerPressOutsideAShownMenuClosesItAndAPressOnItKeepsItOpen()
		{
			WorldInputModule module = new GameObject("EventSystem", typeof(WorldEventSystem), typeof(WorldInputModule)).GetComponent<WorldInputModule>();
			UIContextMenu menu = new GameObject("Menu", typeof(RectTransform), typeof(Canvas), typeof(GraphicRaycaster), typeof(CanvasGroup), typeof(UIContextMenu)).GetComponent<UIContextMenu>();
			GraphicRaycaster other = new GameObject("Other", typeof(RectTransform), typeof(Canvas), typeof(GraphicRaycaster)).GetComponent<GraphicRaycaster>();
			menu.StartCoroutine(menu.AsyncInit());
			PlayerLoop.RunFrames(2);
			// Pointer id -1 is the mouse's left button in Unity's input modules.
			PointerEventData press = module.GetPointerEventData(-1);
			press.eligibleForClick = true;

			UIContextMenu.focusedMenu = menu;
			// A press landing on the menu's own raycaster keeps the menu focused.
			press.pointerPressRaycast = new RaycastResult { module = menu.GetComponent<GraphicRaycaster>(), gameObject = menu.gameObject };
			PlayerLoop.RunFrame();
			Assert.Same(menu, UIContextMenu.focusedMenu);

			// A press landing on another raycaster clears focusedMenu.
			press.pointerPressRaycast = new RaycastResult { module = other, gameObject = other.gameObject };
			PlayerLoop.RunFrame();
			Assert.Null(UIContextMenu.focusedMenu);
		}
	}
}
