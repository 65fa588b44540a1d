using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ZALRAZO.Unity.UI;
using Xunit;

namespace ZALRAZO.Tests.Unity
{
	[Collection("PlayerLoop")]
	public class UIValueTests : IDisposable
	{
		public UIValueTests() { PlayerLoop.Reset(); }
		public void Dispose() { PlayerLoop.Reset(); }

		[Fact]
		public void ClickOpensADialogWhoseValueIsClampedAndSetOnOk()
		{
			// The value and the slider are siblings under one row; OK writes the dialog's value to
			// that slider.
			GameObject row = new GameObject("row", typeof(RectTransform));
			Slider slider = new GameObject("slider", typeof(RectTransform)).AddComponent<Slider>();
			slider.transform.SetParent(row.transform, false);
			// maxValue 100 is the clamp bound: typing 150 leaves 100 in the field.
			slider.maxValue = 100;
			UIValue value = new GameObject("value", typeof(RectTransform)).AddComponent<UIValue>();
			value.transform.SetParent(row.transform, false);

			value.OnPointerClick(new PointerEventData(null));
			PlayerLoop.RunFrames(5);
			Assert.True(UIMessage.instance.visible);
			UIInput input = UIMessage.instance.GetComponentInChildren<UIInput>();
			Button[] buttons = UIMessage.instance.GetComponentsInChildren<Button>();
			// buttons[0] below relies on this order, OK first.
			Assert.Equal(new[] { "OK", "Annuler" }, Array.ConvertAll(buttons, b => b.name));

			input.field.text = "150";
			Assert.Equal("100", input.field.text);
			buttons[0].onClick.Invoke();
			Assert.Equal(100f, slider.value);
			Assert.False(UIMessage.instance.visible);
		}
	}
}
