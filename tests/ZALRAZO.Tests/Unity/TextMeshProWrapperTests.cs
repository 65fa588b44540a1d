using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using ZALRAZO.Core.Unity.Culture;
using ZALRAZO.Unity;
using Xunit;

namespace ZALRAZO.Tests.Unity
{
	/// <summary>
	/// Translations registered under prefix "test"; the wrapper test reads "hello" both bare and as
	/// "test.hello".
	/// </summary>
	public class TestCulture : CultureData
	{
		protected override string prefix => "test";
		protected override void SetupTranslations()
		{
			CultureManagerUtils.TranslateString(GetLangKey("hello"), new LanguageValue(Language.FR, "Bonjour"), new LanguageValue(Language.EN, "Hello"));
		}
	}

	[Collection("PlayerLoop")]
	public class TextMeshProWrapperTests : IDisposable
	{
		public TextMeshProWrapperTests() { PlayerLoop.Reset(); }
		/// <summary>
		/// CultureManager is static and one test switches it to EN; FR is restored because the
		/// tests expect French before any change.
		/// </summary>
		public void Dispose() { CultureManager.currentLanguage = Language.FR; PlayerLoop.Reset(); }

		[Fact]
		public void TextTakesTheTranslationOfItsLanguageKey()
		{
			var wrapper = new GameObject("text", typeof(RectTransform)).AddComponent<TextMeshProUGUI_Wrapper>();
			wrapper.text = "plain";
			Assert.Equal("plain", wrapper.GetComponent<TextMeshProUGUI>().text);
			// A key with no translation leaves the plain text as it was.
			wrapper.langKey = "unknown";
			Assert.Equal("plain", wrapper.text);
			wrapper.langKey = "hello";
			Assert.Equal("Bonjour", wrapper.text);
			CultureManager.currentLanguage = Language.EN;
			wrapper.langKey = "test.hello";
			Assert.Equal("Hello", wrapper.text);
		}

		[Fact]
		public void DropdownWrapperDrivesItsDropdown()
		{
			GameObject go = new GameObject("dropdown", typeof(RectTransform), typeof(TMP_Dropdown));
			var wrapper = go.AddComponent<TextMeshProDropdown_Wrapper>();
			var changes = new List<int>();
			wrapper.onValueChanged.AddListener(changes.Add);
			wrapper.AddOptions(new List<string> { "A", "B", "C" });
			wrapper.value = 2;
			// Only the assignment notifies, so the listener sees 2 and never 1.
			wrapper.SetValueWithoutNotify(1);
			Assert.Equal((1, "B"), (go.GetComponent<TMP_Dropdown>().value, wrapper.options[1].text));
			Assert.Equal(new[] { 2 }, changes);
			// Options given as UGUI Dropdown.OptionData are expected on the TMP dropdown.
			wrapper.options = new List<Dropdown.OptionData> { new Dropdown.OptionData("X", null) };
			Assert.Equal("X", go.GetComponent<TMP_Dropdown>().options[0].text);
		}

		[Fact]
		public void InputFieldWrapperEditsAndValidatesItsField()
		{
			GameObject go = new GameObject("input", typeof(RectTransform));
			TMP_InputField field = go.AddComponent<TMP_InputField>();
			// The field gets a viewport and a text component so that ForceLabelUpdate has a label
			// to render.
			GameObject viewport = new GameObject("viewport", typeof(RectTransform), typeof(Image));
			viewport.transform.SetParent(go.transform, false);
			field.textViewport = (RectTransform)viewport.transform;
			field.textComponent = viewport.AddComponent<TextMeshProUGUI>();
			var wrapper = go.AddComponent<TextMeshProInputField_Wrapper>();
			string ended = null;
			wrapper.onEndEdit.AddListener(s => ended = s);

			wrapper.text = "secret";
			wrapper.contentType = (int)TMP_InputField.ContentType.Password;
			wrapper.ForceLabelUpdate();
			// The password label masks each character: six letters give six asterisks, while the
			// field keeps the real text.
			Assert.Equal(("secret", "******"), (field.text, field.textComponent.text));

			// A validator set through the wrapper must be the one on the field, and the wrapper
			// must read it back.
			wrapper.onValidateInput = (text, index, c) => char.ToUpperInvariant(c);
			Assert.Equal('Q', field.onValidateInput("", 0, 'q'));
			Assert.Equal('Z', wrapper.onValidateInput("", 0, 'z'));

			wrapper.OnPointerClick(new PointerEventData(null));
			Assert.True(field.isFocused);
			// Leaving the field reports its text through the wrapper's onEndEdit.
			field.DeactivateInputField();
			Assert.Equal("secret", ended);
		}

		[Fact]
		public void ClickOnALinkOpensItsUrl()
		{
			GameObject go = new GameObject("link", typeof(RectTransform));
			((RectTransform)go.transform).sizeDelta = new Vector2(100, 20);
			go.AddComponent<TextMeshProUGUI>().text = "Voir <b>le</b> <link=\"https://example.org/help\">site</link>";
			var link = go.AddComponent<TextMeshProUGUI_ClickableLink>();

			link.OnPointerClick(new PointerEventData(null) { position = new Vector2(-40, 0) });
			Assert.Empty(PlayerLoop.openedUrls);
			link.OnPointerClick(new PointerEventData(null) { position = new Vector2(40, 0) });
			Assert.Equal(new[] { "https://example.org/help" }, PlayerLoop.openedUrls);
		}
	}
}
