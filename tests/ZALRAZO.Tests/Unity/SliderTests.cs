using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Core.Unity.UI;
using ZALRAZO.Unity.UI;
using Xunit;

namespace ZALRAZO.Tests.Unity
{
	[Collection("PlayerLoop")]
	public class SliderTests : IDisposable
	{
		public SliderTests()
		{
			PlayerLoop.Reset();
			PlayerLoop.frameDelta = 0.1f;
			PlayerLoop.CreateSceneObject(typeof(AsyncInitializerManager)).GetComponent<AsyncInitializerManager>().locked = false;
		}
		public void Dispose() { PlayerLoop.frameDelta = 0f; PlayerLoop.Reset(); }

		static UISliderButton NewSwitch(Transform parent)
		{
			GameObject go = new GameObject("switch", typeof(RectTransform), typeof(Image));
			go.transform.SetParent(parent, false);
			((RectTransform)go.transform).sizeDelta = new Vector2(100, 40);
			new GameObject("knob", typeof(RectTransform), typeof(Image)).transform.SetParent(go.transform, false);
			return go.AddComponent<UISliderButton>();
		}

		static float Knob(UISliderButton button) => ((RectTransform)button.transform.GetChild(0)).anchoredPosition.x;

		[Fact]
		public void GroupKeepsExactlyOneSwitchOn()
		{
			GameObject root = new GameObject("group", typeof(RectTransform));
			var switches = new[] { NewSwitch(root.transform), NewSwitch(root.transform), NewSwitch(root.transform) };
			UISliderButtonGroup group = root.AddComponent<UISliderButtonGroup>();
			PlayerLoop.RunFrames(20);
			Assert.True(group.asyncInitDone);

			switches[0].OnPointerDown(new PointerEventData(null));
			switches[1].OnPointerDown(new PointerEventData(null));
			PlayerLoop.RunFrames(20);
			Assert.Equal(new[] { false, true, false }, Array.ConvertAll(switches, s => s.value));
			Assert.Equal((-25f, 25f), (Knob(switches[0]), Knob(switches[1])));
			Assert.Equal(switches[1].onColor, switches[1].GetComponent<Image>().color);

			// The active switch cannot be turned off by the user.
			switches[1].OnPointerDown(new PointerEventData(null));
			PlayerLoop.RunFrames(20);
			Assert.True(switches[1].value);
			Assert.Equal(25f, Knob(switches[1]));
		}

		[Fact]
		public void AdvancedSliderReportsOnlyUserChangesAndShowsItsPreview()
		{
			GameObject go = new GameObject("slider", typeof(RectTransform), typeof(Slider));
			UIAdvancedSlider advanced = go.AddComponent<UIAdvancedSlider>();
			PlayerLoop.FillSerializedFields(advanced);
			PlayerLoop.RunFrames(10);
			Assert.True(advanced.asyncInitDone);
			Slider slider = advanced.selectable;
			int changes = 0;
			advanced.OnValueChanged += () => changes++;

			advanced.value = 0.3f;
			Assert.Equal((0.3f, 0), (slider.value, changes));
			PlayerLoop.RunFrame();

			advanced.OnPointerDown(new PointerEventData(null));
			slider.value = 0.6f;
			advanced.value = 0.1f;
			Assert.Equal((0.6f, 1), (slider.value, changes));
			advanced.OnPointerUp(new PointerEventData(null));
			slider.value = 0.8f;
			Assert.Equal(1, changes);
			// A change made by the click in the frame of the pointer-down is reported with it.
			advanced.OnPointerDown(new PointerEventData(null));
			Assert.Equal(2, changes);
			advanced.OnPointerUp(new PointerEventData(null));

			Transform preview = (Transform)typeof(UIAdvancedSlider).GetField("_previewObject", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(advanced);
			Assert.False(preview.gameObject.activeSelf);
			advanced.OnPointerEnter(new PointerEventData(null));
			Assert.True(preview.gameObject.activeSelf);
			advanced.OnPointerExit(new PointerEventData(null));
			Assert.False(preview.gameObject.activeSelf);
		}

		static UIAdvancedButton NewButtonWithPart(UISubAdvancedImageEntity.Transition transition, out UISubAdvancedImageEntity part, out GameObject icon)
		{
			GameObject go = new GameObject("button", typeof(RectTransform), typeof(Image), typeof(Button));
			icon = new GameObject("icon", typeof(RectTransform), typeof(Image));
			icon.transform.SetParent(go.transform, false);
			part = icon.AddComponent<UISubAdvancedImageEntity>();
			typeof(UISubAdvancedImageEntity).GetField("_transition", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(part, transition);
			return go.AddComponent<UIAdvancedButton>();
		}

		[Fact]
		public void AdvancedButtonRaisesClicksAndHighlightsItsPartsOnlyWhileUsable()
		{
			UIAdvancedButton button = NewButtonWithPart(UISubAdvancedImageEntity.Transition.ColorTint, out UISubAdvancedImageEntity part, out GameObject icon);
			PlayerLoop.RunFrames(10);
			Assert.True(button.asyncInitDone);
			int clicks = 0;
			button.OnClick += (sender, ped) => { Assert.Same(button, sender); clicks++; };

			button.OnPointerClick(new PointerEventData(null));
			button.OnPointerEnter(new PointerEventData(null));
			Assert.Equal(part.colorBlock.highlightedColor, icon.GetComponent<Image>().color);
			button.OnPointerExit(new PointerEventData(null));
			Assert.Equal(part.colorBlock.normalColor, icon.GetComponent<Image>().color);

			button.interactable = false;
			button.OnPointerClick(new PointerEventData(null));
			button.OnPointerEnter(new PointerEventData(null));
			Assert.Equal(1, clicks);
			Assert.Equal(part.colorBlock.normalColor, icon.GetComponent<Image>().color);
		}

		[Fact]
		public void AdvancedButtonMadeUnusableWhileHoveredStillLeavesTheHover()
		{
			UIAdvancedButton button = NewButtonWithPart(UISubAdvancedImageEntity.Transition.ColorTint, out UISubAdvancedImageEntity part, out GameObject icon);
			PlayerLoop.RunFrames(10);
			int exits = 0;
			button.OnExit += (sender, ped) => exits++;

			button.OnPointerEnter(new PointerEventData(null));
			button.interactable = false;
			button.OnPointerExit(new PointerEventData(null));
			Assert.Equal(1, exits);
			Assert.Equal(part.colorBlock.normalColor, icon.GetComponent<Image>().color);

			button.interactable = true;
			button.OnPointerEnter(new PointerEventData(null));
			button.SetActive(false);
			button.OnPointerExit(new PointerEventData(null));
			Assert.Equal(2, exits);
			Assert.Equal(part.colorBlock.disabledColor, icon.GetComponent<Image>().color);
		}

		[Fact]
		public void AdvancedButtonShowsAHiddenScalePartOnHover()
		{
			UIAdvancedButton button = NewButtonWithPart(UISubAdvancedImageEntity.Transition.Scale, out _, out GameObject icon);
			PlayerLoop.RunFrames(30);
			Assert.False(icon.activeSelf);

			button.OnPointerEnter(new PointerEventData(null));
			PlayerLoop.RunFrames(30);
			Assert.True(icon.activeSelf);
			Assert.Equal(1.5f, icon.transform.localScale.x, 3);
		}
	}
}
