using System;
using System.Collections.Generic;
using UnityEngine;
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.XR;
using Xunit;

namespace ZALRAZO.Tests.Unity
{
	[Collection("PlayerLoop")]
	public class UIWindowTests : IDisposable
	{
		public UIWindowTests() { PlayerLoop.Reset(); PlayerLoop.frameDelta = 0.1f; }
		public void Dispose() { PlayerLoop.frameDelta = 0f; PlayerLoop.Reset(); Input.mousePosition = Vector3.zero; }

		static UIWindow NewWindow(List<string> events)
		{
			UIWindow window = new GameObject("window", typeof(RectTransform), typeof(CanvasGroup)).AddComponent<UIWindow>();
			window.OnShow += sender => events.Add("show");
			window.OnHide += (sender, result) => events.Add("hide " + result);
			return window;
		}

		[Fact]
		public void WindowsOpenAndCloseThroughTheManager()
		{
			PlayerLoop.CreateSceneObject(typeof(AsyncInitializerManager)).GetComponent<AsyncInitializerManager>().locked = false;
			var events = new List<string>();
			UIWindow window = NewWindow(events), other = NewWindow(new List<string>());
			CanvasGroup group = window.GetComponent<CanvasGroup>();
			for (int i = 0; i < 50 && !(window.asyncInitDone && other.asyncInitDone); i++) PlayerLoop.RunFrame();
			Assert.True(window.asyncInitDone && other.asyncInitDone);
			// A window never shown fades out and closes itself once, reporting no result.
			Assert.Equal(new[] { "hide False" }, events);
			Assert.False(other.GetComponent<CanvasGroup>().interactable);
			events.Clear();
			int visibleBefore = UIBase.modalCount;

			window.Show();
			PlayerLoop.RunFrames(60);
			Assert.True(window.visible);
			Assert.Equal(visibleBefore + 1, UIBase.modalCount);
			Assert.True(group.alpha > 0.99f && group.interactable);

			window.Hide(true);
			PlayerLoop.RunFrames(60);
			Assert.False(window.visible);
			Assert.True(group.alpha < 0.01f && !group.interactable);
			Assert.Equal(visibleBefore, UIBase.modalCount);
			Assert.Equal(new[] { "show", "hide True" }, events);
		}

		[Fact]
		public void HelperBarHidesWhenTheMouseLeavesAndComesBackAtTheBottomUnlessAWindowIsOpen()
		{
			PlayerLoop.CreateSceneObject(typeof(AsyncInitializerManager)).GetComponent<AsyncInitializerManager>().locked = false;
			RectTransform bar = (RectTransform)new GameObject("bar", typeof(RectTransform)).transform;
			bar.sizeDelta = new Vector2(1920, 80);
			GameObject menu = new GameObject("menu", typeof(RectTransform));
			menu.SetActive(false);
			menu.transform.SetParent(bar, false);
			new GameObject("button", typeof(RectTransform)).transform.SetParent(menu.transform, false);
			menu.AddComponent<UIHelper>().menuCanvasGroup = menu.AddComponent<CanvasGroup>();
			menu.SetActive(true);

			Input.mousePosition = new Vector3(500, 500, 0);
			PlayerLoop.RunFrames(30);
			Assert.Equal(-80f, bar.anchoredPosition.y, 3);

			UIWindow window = NewWindow(new List<string>());
			for (int i = 0; i < 50 && !window.asyncInitDone; i++) PlayerLoop.RunFrame();
			window.Show();
			Input.mousePosition = new Vector3(500, 5, 0);
			PlayerLoop.RunFrames(10);
			Assert.Equal(-80f, bar.anchoredPosition.y, 3);

			window.Hide(true);
			PlayerLoop.RunFrames(10);
			Assert.Equal(0f, bar.anchoredPosition.y, 3);
		}

		[Fact]
		public void ExitPopupRestartsOnceTheActivityReportsItFinished()
		{
			// The manager is a singleton that an earlier test can leave quitting; a new one refuses no restart.
			UnityEngine.Object.DestroyImmediate(NotifyManager.instance.gameObject);
			PlayerLoop.CreateSceneObject(typeof(AsyncInitializerManager)).GetComponent<AsyncInitializerManager>().locked = false;
			ExitPopup popup = new GameObject("popup", typeof(RectTransform), typeof(CanvasGroup), typeof(UIWindow)).AddComponent<ExitPopup>();
			PlayerLoop.FillSerializedFields(popup);
			for (int i = 0; i < 50 && !popup.asyncInitDone; i++) PlayerLoop.RunFrame();
			popup.popupType = ExitPopup.PopupType.Restart;
			popup.OnRequestFinishActivityEvent = () => { };

			popup.OnClickYes();
			Assert.False(NotifyManager.instance.isRestarting);
			NotifyManager.SendMessage(null, "activity_finished");
			Assert.True(NotifyManager.instance.isRestarting);
		}
	}
}
