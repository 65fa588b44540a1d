using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Unity;
using ZALRAZO.Unity.UI;
using Xunit;

namespace ZALRAZO.Tests.Unity
{
	/// <summary>
	/// Stores the label text so the test can read the percentage each slider shows.
	/// </summary>
	public class HighlightText : MonoBehaviour, IUIAdvancedHighlightInformation
	{
		public string text { get; set; }
		public bool active { get; set; }
		public void DoUpdate(float time) { }
		public void OnPointerEnter(PointerEventData eventData) { }
		public void OnPointerExit(PointerEventData eventData) { }
	}

	[Collection("PlayerLoop")]
	public class MultipleSlidersTests : IDisposable
	{
		public MultipleSlidersTests()
		{
			PlayerLoop.Reset();
			PlayerLoop.CreateSceneObject(typeof(AsyncInitializerManager)).GetComponent<AsyncInitializerManager>().locked = false;
		}
		public void Dispose() { PlayerLoop.Reset(); }

		/// <summary>
		/// Assigns private serialized fields through reflection.
		/// </summary>
		static T Field<T>(UIMultipleSliders sliders, string name, T value)
		{
			typeof(UIMultipleSliders).GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(sliders, value);
			return value;
		}

		[Fact]
		public void SlidersSplitOneHundredPercentAndKeepTheirOrder()
		{
			GameObject root = new GameObject("sliders", typeof(RectTransform));
			GameObject container = new GameObject("container", typeof(RectTransform));
			container.transform.SetParent(root.transform, false);
			Slider template = new GameObject("slider", typeof(RectTransform), typeof(HighlightText)).AddComponent<Slider>();
			template.transform.SetParent(container.transform, false);
			// A maxValue of 100 makes slider values percentages.
			template.maxValue = 100;
			template.fillRect = (RectTransform)new GameObject("fill", typeof(RectTransform), typeof(Image)).transform;
			template.fillRect.SetParent(template.transform, false);
			UIMultipleSliders sliders = root.AddComponent<UIMultipleSliders>();
			Field(sliders, "_baseSlider", template.gameObject);
			Field(sliders, "_legendParent", new GameObject("legend", typeof(RectTransform)).transform);
			Field(sliders, "_legendLabelPrefab", new GameObject("label", typeof(RectTransform), typeof(TextMeshProUGUI_Wrapper)));
			Field(sliders, "_background", new GameObject("background", typeof(RectTransform), typeof(HighlightText)).AddComponent<Image>());
			PlayerLoop.RunFrames(10);
			Assert.True(sliders.asyncInitDone);

			sliders.SetupSliders(new[] { Color.red, Color.green, Color.blue }, new[] { "A", "B", "C" });
			// 100 split three ways truncates to 33 each, which sums to 99.
			Assert.Equal(new Dictionary<string, int> { { "A", 33 }, { "B", 33 }, { "C", 33 } }, sliders.GetValues());
			sliders.UpdateValues(new Dictionary<string, int> { { "A", 20 }, { "B", 30 }, { "C", 50 } });
			Assert.Equal(new Dictionary<string, int> { { "A", 20 }, { "B", 30 }, { "C", 50 } }, sliders.GetValues());
			Assert.NotNull(Array.Find(container.GetComponentsInChildren<HighlightText>(), h => h.text == "B : 30%"));

			// Moving the first boundary past the second pushes the second along.
			Array.Find(container.GetComponentsInChildren<Slider>(), s => s.value == 20).value = 60;
			// The sliders hold running boundaries, 20 and 50 here. Moving the first to 60 pushes
			// the second to 60 as well, which gives B = 0 and C = 100 - 60 = 40.
			Assert.Equal(new Dictionary<string, int> { { "A", 60 }, { "B", 0 }, { "C", 40 } }, sliders.GetValues());

			sliders.OnClickReset();
			Assert.Equal(new Dictionary<string, int> { { "A", 33 }, { "B", 33 }, { "C", 33 } }, sliders.GetValues());
		}
	}
}
